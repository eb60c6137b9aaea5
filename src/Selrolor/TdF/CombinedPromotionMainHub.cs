/*
 * Rotates the main-hub promotion banner through the player's ongoing promotions in ascending
 * PromotionId order, skipping the generic transaction-hook type. Every exchangeContentTime
 * seconds, and right after enabling or a click, SetNewContent picks the next id and plays a "Flip"
 * animation. A quarter second later SetContent loads that promotion's title, end time and reward
 * widgets. The container is hidden when no promotion qualifies. Update refreshes the
 * hours-and-minutes countdown and the price about once per second of unscaled time, and a click
 * opens the combined promotion popup for the shown id.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Selrolor.Playlive.Entities;
using TdF.Localization;

namespace Selrolor.TdF
{
    public class CombinedPromotionMainHub : MonoBehaviour
    {
        /// <summary>
        /// Clickable banner root, hidden when no promotion qualifies and shown again by SetContent
        /// when one is found.
        /// </summary>
        [SerializeField]
        private GameObject container;
        [SerializeField]
        private TextMeshProUGUI promotionNameLabel;
        [SerializeField]
        private TextMeshProUGUI promotionTimerLabel;
        /// <summary>
        /// Legacy UI Text showing the real-money price when the in-game price is zero or less.
        /// </summary>
        [SerializeField]
        private Text promotionPriceLabel;
        [SerializeField]
        private TextMeshProUGUI promotionPriceIngameCurrencyLabel;
        [SerializeField]
        private Image promotionPriceIconImage;

        [SerializeField]
        private Sprite coinSprite;
        [SerializeField]
        private Sprite cashSprite;

        [SerializeField]
        private GameObject upperContentsParent;
        [SerializeField]
        private GameObject lowerContentsParent;
        //Upper
        [SerializeField]
        private CombinedPromotionPopupCyclistSimple cyclistContent;
        [SerializeField]
        private CombinedPromotionPopupPack packContent;
        [SerializeField]
        private CombinedPromotionPopupBikeSingle bikePartsUpperContent;
        [SerializeField]
        private CombinedPromotionPopupBoostersSingle boosterUpperContent;
        [SerializeField]
        private CombinedPromotionPopupSmallItem softUpperContent;
        [SerializeField]
        private CombinedPromotionPopupSmallItem hardUpperContent;
        [SerializeField]
        private CombinedPromotionPopupSmallItem staminaUpperContent;
        [SerializeField]
        private CombinedPromotionPopupSmallItem spinTokenUpperContent;
        //Lower
        [SerializeField]
        private CombinedPromotionPopupBikeSingle bikePartsUpperContent_Additional;
        [SerializeField]
        private CombinedPromotionPopupBoostersSingle boosterUpperContent_Additional;
        [SerializeField]
        private CombinedPromotionPopupSmallItem softUpperContent_Additional;
        [SerializeField]
        private CombinedPromotionPopupSmallItem hardUpperContent_Additional;
        [SerializeField]
        private CombinedPromotionPopupSmallItem staminaUpperContent_Additional;
        [SerializeField]
        private CombinedPromotionPopupSmallItem spinTokenUpperContent_Additional;

        /// <summary>
        /// Seconds each promotion stays on the banner before rotating, limited to 1 to 100 in the
        /// inspector.
        /// </summary>
        [SerializeField, Range(1, 100)]
        private float exchangeContentTime;

        /// <summary>
        /// Promotion currently shown; it stays null until SetContent finds a matching id.
        /// </summary>
        private PromotionData promotionData;
        private Animator animatorComponent;
        /// <summary>
        /// Counts down in scaled time, so rotation pauses when Time.timeScale is zero, unlike the
        /// countdown refresh.
        /// </summary>
        private float exchangeContentTimer;
        /// <summary>
        /// End time copied once in SetContent; it is not re-read from the data afterwards.
        /// </summary>
        private DateTime dateTimeToUpdateTimer;
        /// <summary>
        /// Seconds until the next countdown and price refresh; SetContent's coroutine zeroes it so
        /// a new promotion refreshes on the next frame.
        /// </summary>
        private float updateTimerTimer;
        /// <summary>
        /// -1 means nothing is shown yet, which makes SetNewContent start from the first available
        /// promotion.
        /// </summary>
        private int currentPromotionId = -1;

        private void Awake()
        {
            container.GetComponent<Button>().onClick.AddListener(ClickedPromotion);
            // The animator must be fetched before SetNewContent, which may call Play on it.
            animatorComponent = gameObject.GetComponent<Animator>();
            // Unity calls OnEnable after Awake on an enabled object, which zeroes this again, so
            // the first Update also runs a rotation.
            exchangeContentTimer = exchangeContentTime;
            SetNewContent();
        }

        private void OnEnable()
        {
            // Zero makes the next Update rotate or re-validate the banner right away after each
            // re-enable.
            exchangeContentTimer = 0;
        }

        private void Update()
        {
            //Flip between currently ongoing promotions
            exchangeContentTimer -= Time.deltaTime;
            if (exchangeContentTimer <= 0)
            {
                // Adding the period instead of resetting keeps rotations evenly spaced when a
                // frame overshoots.
                exchangeContentTimer += exchangeContentTime;
                SetNewContent();
            }
            //Time to end of promotion
            updateTimerTimer -= Time.unscaledDeltaTime;
            if (updateTimerTimer <= 0)
            {
                // Same carry-over as the rotation timer, giving roughly one refresh per second.
                updateTimerTimer++;
                TimeSpan promotionTimeLeft = dateTimeToUpdateTimer.Subtract(ServerTime.Now);
                // An expired promotion shows a fixed zero text here; the banner moves away from it
                // only when rotation no longer finds it.
                if (promotionTimeLeft >= TimeSpan.Zero)//This may caused problems if someone changed time in device... perhaps this should be ignored at all
                {
                    promotionTimerLabel.text = Helpers.GetTimeLeftStringHM(promotionTimeLeft);
                }
                else
                {
                    promotionTimerLabel.text = "0h 00m";
                }
                if (promotionData != null && promotionData.StaticData != null)
                {
                    // The price is re-applied on every tick, so changes to the promotion's price
                    // show within about a second.
                    SetupPrice(promotionData.StaticData.PriceQuantity, promotionData.StaticData.PriceItemType, promotionData.GetRealMoneyPrice());
                }
            }
        }

        public void ClickedPromotion()
        {
            // Clicks are ignored while the mandatory tutorial is running.
            if (!TutorialController.IsMandatoryTutorialInProgress())
            {
                // Matched by PromotionId, which the rotation stores in currentPromotionId.
                PromotionData foundData = Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions.Find(p => p.PromotionId == currentPromotionId);
                // If the shown promotion is no longer in the player's list, no popup opens, but
                // the timer below is still zeroed.
                if (foundData != null)
                    ScreenManager.Instance.CombinedPromotionPopup.Setup(foundData, _fromShop: false, _fromMainHub: true);
                // Zeroing the timer makes the next Update move the banner to the following
                // promotion.
                exchangeContentTimer = 0;
            }
        }

        /// <summary>
        /// Finds the id after the shown one and starts the flip; with no candidate it hides the
        /// container.
        /// </summary>
        private void SetNewContent()
        {
            int nextPromotionId = currentPromotionId;

            // Caps the loop at eight passes so a list with no eligible promotion cannot loop
            // forever.
            int numberOfTriesLimit = 8;
            //fail safe if currently displayed promotion is no longer in player data
            while (true)
            {
                // A negative id, either from the start or from a pass that found nothing, restarts
                // from the lowest eligible id.
                if (nextPromotionId < 0)
                {
                    nextPromotionId = GetFirstPromotionAvailable();//go to the first in list
                }
                else
                {
                    nextPromotionId = -1;//If it won't found then the loop will stop later trying to find this promotion.
                    List<PromotionData> promotionDatas = Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions.FindAll(p => p.PromotionStillOngoing());
                    if (promotionDatas != null && promotionDatas.Count > 0)
                    {
                        promotionDatas = promotionDatas.OrderBy(p => p.PromotionId).ToList();
                        for (int i = 0; i < promotionDatas.Count; i++)
                        {
                            // Compares with currentPromotionId, e.g. ongoing ids 3, 5 and 9 with 5
                            // shown give 9; with 9 shown nothing is greater, the pass yields -1
                            // and the next pass wraps to 3.
                            if (promotionDatas[i].PromotionId > currentPromotionId && promotionDatas[i].StaticData.Type != (int)PromotionTypes.GenericHookForCapturingTransactions)//Then Generic promotion will not be handled here.
                            {
                                nextPromotionId = promotionDatas[i].PromotionId;
                                break;
                            }
                        }
                    }
                }
                // Only positive ids end the search, so a PromotionId of 0 is never chosen.
                if (nextPromotionId > 0)
                {
                    break;
                }
                // Pre-decrement: the eighth failed pass gives up with -1.
                if(--numberOfTriesLimit <= 0)
                {
                    nextPromotionId = -1;
                    break;
                }
            }

            if (nextPromotionId == -1)
            {
                // currentPromotionId is left unchanged, so the next rotation searches onward from
                // the old id.
                container.SetActive(false);
            }
            else if (currentPromotionId != nextPromotionId)//prevent double flip
            {
                animatorComponent.Play("Flip");
                StartCoroutine(ExchangeContent(nextPromotionId));
            }
        }

        /// <summary>
        /// Returns the lowest PromotionId among ongoing promotions that are not the generic hook
        /// type, or -1 when there are none.
        /// </summary>
        private int GetFirstPromotionAvailable()
        {
            List<PromotionData> promotionDatas = Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions.FindAll(p => p.PromotionStillOngoing() && p.StaticData.Type != (int)PromotionTypes.GenericHookForCapturingTransactions);//Then Generic promotion will not be handled here.
            if (promotionDatas != null && promotionDatas.Count > 0)
            {
                promotionDatas = promotionDatas.OrderBy(p => p.PromotionId).ToList();
                return promotionDatas[0].PromotionId;
            }
            return -1;
        }

        private IEnumerator ExchangeContent(int promotionId)
        {
            // SetContent runs only after this delay, so currentPromotionId still holds the old id
            // until then.
            yield return new WaitForSeconds(.25f);//exchange data in the middle of animation
            // Forces the countdown and price to refresh on the next frame for the new promotion.
            updateTimerTimer = 0;
            SetContent(promotionId);
            yield return null;

        }

        /// <summary>
        /// Stores the id before the lookup, so a promotion that ended in the meantime still becomes
        /// the starting point for the next search.
        /// </summary>
        private void SetContent(int promotionId)
        {
            currentPromotionId = promotionId;
            promotionData = Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions.Find(p => p.PromotionId == currentPromotionId);
            if (promotionData != null)
            {
                container.SetActive(true);//prevent set if promotion is not available
                promotionNameLabel.text = LocalizationManager.Instance.GetLocalizedString(promotionData.StaticData.TitleLocalizationId);
                // The end time is captured here once and used by every later countdown tick.
                dateTimeToUpdateTimer = promotionData.PromotionEndTime;
                SetPromotionContent();
            }
        }

        /// <summary>
        /// Uses the same presence rules as the shop tile, except that every widget gets a null
        /// callback because the banner has no description text. Ordering is the only layout step.
        /// </summary>
        private void SetPromotionContent()
        {
            bool ExistsCyclistContent = promotionData.StaticData.ShouldGiveCyclist && promotionData.CyclistIdDataToGive > 0;
            bool ExistsPackContent = promotionData.StaticData.ShouldGivePack;
            bool ExistBikePartsContent = promotionData.StaticData.BikePartsAmountToGive > 0 && promotionData.BikePartsSpecialData != null;
            bool ExistBoostersContent = promotionData.StaticData.BoostersAmountToGive > 0 && promotionData.BoostersSpecialData != null;
            bool ExistsSoftContent = promotionData.StaticData.SoftCurrencyToGive > 0;
            bool ExistsHardContent = promotionData.StaticData.HardCurrencyToGive > 0;
            bool ExistsStaminaContent = promotionData.StaticData.StaminaToGive > 0;
            bool ExistsSpinTokenContent = promotionData.StaticData.SpinTokensAmountToGive > 0;
            bool ExistBikePartsContent_Additional = promotionData.StaticData.AdditionalBikePartsAmountToGive > 0 && promotionData.AdditionalBikePartsSpecialData != null;
            // Unlike the upper check for boosters, this one also requires the additional boosters
            // special data.
            bool ExistBoostersContent_Additional = promotionData.StaticData.AdditionalBoostersAmountToGive > 0 && promotionData.AdditionalBoostersSpecialData != null;
            bool ExistsSoftContent_Additional = promotionData.StaticData.AdditionalSoftCurrencyToGive > 0;
            bool ExistsHardContent_Additional = promotionData.StaticData.AdditionalHardCurrencyToGive > 0;
            bool ExistsStaminaContent_Additional = promotionData.StaticData.AdditionalStaminaToGive > 0;
            bool ExistsSpinTokenContent_Additional = promotionData.StaticData.AdditionalSpinTokensAmountToGive > 0;

            if (ExistsCyclistContent)
            {
                cyclistContent.Setup(promotionData, null);
            }
            if (ExistsPackContent)
            {
                packContent.Setup(promotionData, null);
            }
            if (ExistBikePartsContent)
            {
                bikePartsUpperContent.Setup(promotionData, null, false);
            }
            if (ExistBoostersContent)
            {
                boosterUpperContent.Setup(promotionData.BoostersSpecialData, null);
            }
            if (ExistsSoftContent)
            {
                softUpperContent.Setup(promotionData.StaticData.SoftCurrencyToGive, null);
            }
            if (ExistsHardContent)
            {
                hardUpperContent.Setup(promotionData.StaticData.HardCurrencyToGive, null);
            }
            if (ExistsStaminaContent)
            {
                staminaUpperContent.Setup(promotionData.StaticData.StaminaToGive, null);
            }
            if (ExistsSpinTokenContent)
            {
                spinTokenUpperContent.Setup(promotionData.StaticData.SpinTokensAmountToGive, null);
            }
            if (ExistBikePartsContent_Additional)
            {
                bikePartsUpperContent_Additional.Setup(promotionData, null, true);
            }
            if (ExistBoostersContent_Additional)
            {
                boosterUpperContent_Additional.Setup(promotionData.AdditionalBoostersSpecialData, null);
            }
            if (ExistsSoftContent_Additional)
            {
                softUpperContent_Additional.Setup(promotionData.StaticData.AdditionalSoftCurrencyToGive, null);
            }
            if (ExistsHardContent_Additional)
            {
                hardUpperContent_Additional.Setup(promotionData.StaticData.AdditionalHardCurrencyToGive, null);
            }
            if (ExistsStaminaContent_Additional)
            {
                staminaUpperContent_Additional.Setup(promotionData.StaticData.AdditionalStaminaToGive, null);
            }
            if (ExistsSpinTokenContent_Additional)
            {
                spinTokenUpperContent_Additional.Setup(promotionData.StaticData.AdditionalSpinTokensAmountToGive, null);
            }

            // Each group is shown if at least one of its widgets exists.
            upperContentsParent.gameObject.SetActive(ExistsCyclistContent || ExistsPackContent || ExistBikePartsContent || ExistBoostersContent || ExistsSoftContent || ExistsHardContent || ExistsStaminaContent || ExistsSpinTokenContent);
            lowerContentsParent.gameObject.SetActive(ExistBikePartsContent_Additional || ExistBoostersContent_Additional || ExistsSoftContent_Additional || ExistsHardContent_Additional || ExistsStaminaContent_Additional || ExistsSpinTokenContent_Additional);
            cyclistContent.gameObject.SetActive(ExistsCyclistContent);
            packContent.gameObject.SetActive(ExistsPackContent);
            bikePartsUpperContent.gameObject.SetActive(ExistBikePartsContent);
            boosterUpperContent.gameObject.SetActive(ExistBoostersContent);
            softUpperContent.gameObject.SetActive(ExistsSoftContent);
            hardUpperContent.gameObject.SetActive(ExistsHardContent);
            staminaUpperContent.gameObject.SetActive(ExistsStaminaContent);
            spinTokenUpperContent.gameObject.SetActive(ExistsSpinTokenContent);

            bikePartsUpperContent_Additional.gameObject.SetActive(ExistBikePartsContent_Additional);
            boosterUpperContent_Additional.gameObject.SetActive(ExistBoostersContent_Additional);
            softUpperContent_Additional.gameObject.SetActive(ExistsSoftContent_Additional);
            hardUpperContent_Additional.gameObject.SetActive(ExistsHardContent_Additional);
            staminaUpperContent_Additional.gameObject.SetActive(ExistsStaminaContent_Additional);
            spinTokenUpperContent_Additional.gameObject.SetActive(ExistsSpinTokenContent_Additional);

            // The returned count is the number of upper widgets placed and drives the sibling
            // moves in SetCorrectPosition.
            int priorityOfMainContent = 0;

            //Set order to make sure it will be arranged in special way
            if (ExistsCyclistContent)
            {
                priorityOfMainContent = SetCorrectPosition(priorityOfMainContent, cyclistContent.transform);
            }
            if (ExistsPackContent)
            {
                priorityOfMainContent = SetCorrectPosition(priorityOfMainContent, packContent.transform);
            }
            if (ExistBikePartsContent)
            {
                priorityOfMainContent = SetCorrectPosition(priorityOfMainContent, bikePartsUpperContent.transform);
            }
            if (ExistsHardContent)
            {
                priorityOfMainContent = SetCorrectPosition(priorityOfMainContent, hardUpperContent.transform);
            }
            if (ExistsSoftContent)
            {
                priorityOfMainContent = SetCorrectPosition(priorityOfMainContent, softUpperContent.transform);
            }
            if (ExistsSpinTokenContent)
            {
                priorityOfMainContent = SetCorrectPosition(priorityOfMainContent, spinTokenUpperContent.transform);
            }
            if (ExistBoostersContent)
            {
                priorityOfMainContent = SetCorrectPosition(priorityOfMainContent, boosterUpperContent.transform);
            }
            if (ExistsStaminaContent)
            {
                priorityOfMainContent = SetCorrectPosition(priorityOfMainContent, staminaUpperContent.transform);
            }
        }

        /// <summary>
        /// Moves tr to the front, and for the third item to index 2. For example, placing cyclist,
        /// pack, bike and hard in turn gives C, then P C, then P C B, then H P C B. Returns the
        /// incremented count.
        /// </summary>
        public static int SetCorrectPosition(int priorityOfMainContent, Transform tr)
        {
            tr.SetAsFirstSibling();
            priorityOfMainContent++;
            if (priorityOfMainContent == 3)
            {
                tr.SetSiblingIndex(2);
            }
            return priorityOfMainContent;
        }

        /// <summary>
        /// Set price for promotions in hub
        /// </summary>
        private void SetupPrice(int ingameCurrencyPrice, string ingameCurrencyPriceType, string realMoneyPriceText)
        {
            // A positive in-game price takes precedence; otherwise the real-money text label is
            // shown instead.
            if (ingameCurrencyPrice > 0)
            {
                //in-game currency price
                promotionPriceIngameCurrencyLabel.gameObject.SetActive(true);
                promotionPriceIconImage.gameObject.SetActive(true);
                promotionPriceLabel.gameObject.SetActive(false);

                promotionPriceIngameCurrencyLabel.text = ingameCurrencyPrice.ToString();
                // "C_SOFT" selects the coin sprite; any other type string selects the cash sprite.
                promotionPriceIconImage.sprite = ingameCurrencyPriceType.Equals("C_SOFT") ? coinSprite : cashSprite;
            }
            else
            {
                //real money price
                promotionPriceIngameCurrencyLabel.gameObject.SetActive(false);
                promotionPriceIconImage.gameObject.SetActive(false);
                promotionPriceLabel.gameObject.SetActive(true);

                promotionPriceLabel.text = realMoneyPriceText;
            }
        }
    }
}
