/*
 * Builds the chat preview of a clan purchase promotion's rewards, either as the player's own
 * rewards or as the rewards a clubmate receives. Both methods first work out one visibility flag
 * per reward kind. They call Setup only on the slots whose flag is set, and only after that switch
 * slot and group visibility, so a slot is filled before it appears. The upper row holds the main
 * rewards; SetContent may also show a lower row of additional rewards behind a plus icon, while
 * SetClubmateContent always hides that row. A slot whose flag is false is hidden but keeps
 * whatever an earlier call put into it.
 */
using UnityEngine;
using UnityEngine.UI;
using Selrolor.TdF;

namespace Selrolor.TdF
{
    public class ClanIAPPromotionViewChatContent : MonoBehaviour
    {
        /// <summary>
        /// Container for the upper row; it is shown when at least one main reward is present.
        /// </summary>
        [SerializeField] private GameObject ContentsParent             = null;
        [SerializeField] private CombinedPromotionPopupPack packContent = null;
        [SerializeField] private CombinedPromotionPopupSmallItem hardContent = null;
        [SerializeField] private CombinedPromotionPopupBikeSingle bikePartsContent = null;
        [SerializeField] private CombinedPromotionPopupBoostersSingle boosterContent = null;
        [SerializeField] private CombinedPromotionPopupSmallItem softContent = null;
        [SerializeField] private CombinedPromotionPopupSmallItem staminaContent = null;
        [SerializeField] private CombinedPromotionPopupSmallItem spinTokenContent = null;
        
        /// <summary>
        /// Plus sign between the two rows; it follows the lower row's own active flag.
        /// </summary>
        [SerializeField] private GameObject plusIconParent = null;
        /// <summary>
        /// Container for the row of additional rewards.
        /// </summary>
        [SerializeField] private GameObject lowerContentsParent = null;
        [SerializeField] private CombinedPromotionPopupSmallItem hardContent_Additional = null;
        [SerializeField] private CombinedPromotionPopupBikeSingle bikePartsContent_Additional = null;
        [SerializeField] private CombinedPromotionPopupBoostersSingle boosterContent_Additional = null;
        [SerializeField] private CombinedPromotionPopupSmallItem softContent_Additional = null;
        [SerializeField] private CombinedPromotionPopupSmallItem staminaContent_Additional = null;
        [SerializeField] private CombinedPromotionPopupSmallItem spinTokenContent_Additional = null;

        //--------------------------------------------------------------------------------------------------------------------
        public void SetContent(ClanIAPPromotionData promotionData)
        {
            // The pack depends only on its flag, with no amount check; each other reward counts as
            // present only when its amount is above zero.
            bool showPack             = promotionData.StaticData.ShouldGivePack;
            // Bike parts also need their special data: an amount of 5 with null
            // BikePartsSpecialData still leaves the slot hidden.
            bool showBikeParts        = (promotionData.StaticData.BikePartsAmountToGive > 0) && (promotionData.BikePartsSpecialData != null);
            bool showBoosters         = (promotionData.StaticData.BoostersAmountToGive > 0) && (promotionData.BoostersSpecialData != null);
            bool showSoft             = (promotionData.StaticData.SoftCurrencyToGive > 0);
            bool showHard             = (promotionData.StaticData.HardCurrencyToGive > 0);
            bool showStaminaTokens    = (promotionData.StaticData.StaminaToGive > 0);
            bool showSpintokens       = (promotionData.StaticData.SpinTokensAmountToGive > 0);

            // Additional rewards follow the same rules with their own amounts and special data,
            // independent of the main ones, so the lower row can show even when the upper row is
            // empty.
            bool showAdditionalBikeParts     = (promotionData.StaticData.AdditionalBikePartsAmountToGive > 0) && (promotionData.AdditionalBikePartsSpecialData != null);
            bool showAdditionalBoosters      = (promotionData.StaticData.AdditionalBoostersAmountToGive > 0) && (promotionData.AdditionalBoostersSpecialData != null);
            bool showAdditionalSoft          = (promotionData.StaticData.AdditionalSoftCurrencyToGive > 0);
            bool showAdditionalHard          = (promotionData.StaticData.AdditionalHardCurrencyToGive > 0);
            bool showAdditionalStaminaTokens = (promotionData.StaticData.AdditionalStaminaToGive > 0);
            bool showAdditionalSpintokens    = (promotionData.StaticData.AdditionalSpinTokensAmountToGive > 0);

            // Filling runs only for present rewards and always before any visibility change below.
            if (showPack)
            {
                packContent.Setup(promotionData, null);
            }

            if (showBikeParts)
            {
                // Bike parts take the whole promotion object; the additional slot gets the same
                // object with true instead of false, so that flag is what tells the two calls
                // apart.
                bikePartsContent.Setup(promotionData, null, false);
            }

            if (showBoosters)
            {
                // Boosters, unlike bike parts, get only their special data; the additional slot
                // gets AdditionalBoostersSpecialData instead.
                boosterContent.Setup(promotionData.BoostersSpecialData, null);
            }

            if (showSoft)
            {
                // Soft and hard currency, stamina and spin tokens are set up from the raw amount
                // alone.
                softContent.Setup(promotionData.StaticData.SoftCurrencyToGive, null);
            }

            if (showHard)
            {
                hardContent.Setup(promotionData.StaticData.HardCurrencyToGive, null);
            }

            if (showStaminaTokens)
            {
                staminaContent.Setup(promotionData.StaticData.StaminaToGive, null);
            }

            if (showSpintokens)
            {
                spinTokenContent.Setup(promotionData.StaticData.SpinTokensAmountToGive, null);
            }

            if (showAdditionalBikeParts)
            {
                bikePartsContent_Additional.Setup(promotionData, null, true);
            }

            if (showAdditionalBoosters)
            {
                boosterContent_Additional.Setup(promotionData.AdditionalBoostersSpecialData, null);
            }

            if (showAdditionalSoft)
            {
                softContent_Additional.Setup(promotionData.StaticData.AdditionalSoftCurrencyToGive, null);
            }

            if (showAdditionalHard)
            {
                hardContent_Additional.Setup(promotionData.StaticData.AdditionalHardCurrencyToGive, null);
            }

            if (showAdditionalStaminaTokens)
            {
                staminaContent_Additional.Setup(promotionData.StaticData.AdditionalStaminaToGive, null);
            }

            if (showAdditionalSpintokens)
            {
                spinTokenContent_Additional.Setup(promotionData.StaticData.AdditionalSpinTokensAmountToGive, null);
            }
            //----------------------------------------------------------------------------------------------
            ContentsParent.gameObject.SetActive(showPack || showBikeParts || showBoosters || showSoft || showHard || showStaminaTokens || showSpintokens);
            // Every main slot is switched on or off explicitly, so a slot left visible by an
            // earlier call is hidden if its reward is absent now.
            packContent.gameObject.SetActive(showPack);            
            bikePartsContent.gameObject.SetActive(showBikeParts);
            boosterContent.gameObject.SetActive(showBoosters);
            softContent.gameObject.SetActive(showSoft);
            hardContent.gameObject.SetActive(showHard);
            staminaContent.gameObject.SetActive(showStaminaTokens);
            spinTokenContent.gameObject.SetActive(showSpintokens);

            if (lowerContentsParent != null)
            {
                // The lower row appears when any additional reward is present; for example, only
                // AdditionalStaminaToGive = 3 shows the row with just the stamina slot inside.
                lowerContentsParent.gameObject.SetActive(showAdditionalBikeParts || showAdditionalBoosters || showAdditionalSoft || showAdditionalHard || showAdditionalStaminaTokens || showAdditionalSpintokens);
            }

            if (plusIconParent != null)
            {
                // activeSelf reads the flag set just above, so the plus icon appears exactly when
                // the lower row was enabled.
                plusIconParent.SetActive(lowerContentsParent.activeSelf);
            }

            // Each additional slot's visibility step is skipped when that slot is not assigned in
            // the Inspector.
            if(bikePartsContent_Additional != null)
            {
                bikePartsContent_Additional.gameObject.SetActive(showAdditionalBikeParts);
            }
            if (boosterContent_Additional != null)
            {
                boosterContent_Additional.gameObject.SetActive(showAdditionalBoosters);
            }
            if (softContent_Additional != null)
            {
                softContent_Additional.gameObject.SetActive(showAdditionalSoft);
            }
            if (hardContent_Additional != null)
            {
                hardContent_Additional.gameObject.SetActive(showAdditionalHard);
            }
            if (staminaContent_Additional != null)
            {
                staminaContent_Additional.gameObject.SetActive(showAdditionalStaminaTokens);
            }
            if (spinTokenContent_Additional != null)
            {
                spinTokenContent_Additional.gameObject.SetActive(showAdditionalSpintokens);
            }
        }

        /// <summary>
        /// Shows what clubmates receive, using only the static promotion data. Bike parts and
        /// boosters appear from their amounts alone, without the special-data check used in
        /// SetContent, and are filled through SetupCount with just the count; the pack is set up by
        /// its name.
        /// </summary>
        public void SetClubmateContent(ClanIAPPromotionStaticData promotionStaticData)
        {
            bool showPack = promotionStaticData.ShouldGiveClubmatePack;
            bool showBikeParts = (promotionStaticData.ClubmateBikePartsAmountToGive > 0);
            bool showBoosters = (promotionStaticData.ClubmateBoostersAmountToGive > 0);
            bool showSoft = (promotionStaticData.ClubmateSoftCurrencyToGive > 0);
            bool showHard = (promotionStaticData.ClubmateHardCurrencyToGive > 0);
            bool showStaminaTokens = (promotionStaticData.ClubmateStaminaToGive > 0);
            bool showSpintokens = (promotionStaticData.ClubmateSpinTokensAmountToGive > 0);


            if (showPack)
            {
                packContent.SetupPack(promotionStaticData.ClubmatePackNameToGive);
            }

            if (showBikeParts)
            {
                bikePartsContent.SetupCount(promotionStaticData.ClubmateBikePartsAmountToGive);
            }

            if (showBoosters)
            {
                boosterContent.SetupCount(promotionStaticData.ClubmateBoostersAmountToGive);
            }

            if (showSoft)
            {
                softContent.Setup(promotionStaticData.ClubmateSoftCurrencyToGive, null);
            }

            if (showHard)
            {
                hardContent.Setup(promotionStaticData.ClubmateHardCurrencyToGive, null);
            }

            if (showStaminaTokens)
            {
                staminaContent.Setup(promotionStaticData.ClubmateStaminaToGive, null);
            }

            if (showSpintokens)
            {
                spinTokenContent.Setup(promotionStaticData.ClubmateSpinTokensAmountToGive, null);
            }

            //----------------------------------------------------------------------------------------------
            ContentsParent.gameObject.SetActive(showPack || showBikeParts || showBoosters || showSoft || showHard || showStaminaTokens || showSpintokens);
            // Upper-row visibility works the same way as in SetContent.
            packContent.gameObject.SetActive(showPack);
            bikePartsContent.gameObject.SetActive(showBikeParts);
            boosterContent.gameObject.SetActive(showBoosters);
            softContent.gameObject.SetActive(showSoft);
            hardContent.gameObject.SetActive(showHard);
            staminaContent.gameObject.SetActive(showStaminaTokens);
            spinTokenContent.gameObject.SetActive(showSpintokens);

            if (lowerContentsParent != null)
            {
                // Clubmate rewards have no additional row, so the lower row is always hidden here;
                // the additional slots themselves are left untouched.
                lowerContentsParent.gameObject.SetActive(false);
            }

            if (plusIconParent != null)
            {
                // Because the lower row was just switched off, the plus icon is hidden too.
                plusIconParent.SetActive(lowerContentsParent.activeSelf);
            }
        }
    }
}
