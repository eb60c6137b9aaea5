/*
 * Shows one promotion as a shop tile with a countdown to its end, a price, a localized title and
 * description, and the reward widgets that apply to it. Setup stores the PromotionData and fills
 * everything. Update ticks the countdown about once per second of unscaled time and hides the tile
 * once the end time has passed. It also reruns Setup whenever the promotion's cyclist id or
 * cyclist training value differs from the values recorded at the last Setup. SetPromotionContent
 * shows upper and lower reward widgets, lets the upper ones write their values into the
 * description, and orders them with CombinedPromotionMainHub.SetCorrectPosition.
 */
using DG.Tweening;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Selrolor.Playlive.Entities;
using TdF.Localization;

namespace Selrolor.TdF
{
    public class CombinedPromotionInShop : MonoBehaviour
    {
        [SerializeField]
        protected TextMeshProUGUI titleLabel;
        [SerializeField]
        protected TextMeshProUGUI timerLabel;
        /// <summary>
        /// Its active state gates the countdown in Update, and Setup switches it on once valid data
        /// is present.
        /// </summary>
        [SerializeField]
        protected GameObject timeDependencyParent;
        /// <summary>
        /// Shown while the promotion history reports this promotion type as not yet seen.
        /// </summary>
        [SerializeField]
        protected GameObject notificationPin;
        /// <summary>
        /// Its spacing is set to -150 when the description text is visible and 0 otherwise, so the
        /// rows overlap the text area.
        /// </summary>
        [SerializeField]
        protected VerticalLayoutGroup layoutGroup;

        /// <summary>
        /// This label's parent is the price container that SetupPrice shows or hides as a whole.
        /// </summary>
        [SerializeField]
        protected TextMeshProUGUI priceLabel;
        [SerializeField]
        protected Image priceIcon;
        [SerializeField]
        protected Sprite coinSprite;
        [SerializeField]
        protected Sprite cashSprite;
        /// <summary>
        /// Legacy UI Text that is shown instead of the amount and icon when the in-game price is
        /// zero or less.
        /// </summary>
        [SerializeField]
        protected Text realMoneyPriceLabel;

        [SerializeField]
        private GameObject additionalTextParent;
        /// <summary>
        /// Holds the localized description, whose "{n}" placeholders are replaced by the upper
        /// reward widgets through FillDescriptionParam.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI additionalTextLabel;

        [SerializeField]
        private GameObject lowerContentsParent;
        [SerializeField]
        private GameObject upperContentsParent;
        //Upper
        [SerializeField]
        private CombinedPromotionPopupCyclist cyclistContent;
        [SerializeField]
        private CombinedPromotionPopupPack packContent;
        [SerializeField]
        private CombinedPromotionPopupBike bikePartsUpperContent;
        [SerializeField]
        private CombinedPromotionPopupBoosters boosterUpperContent;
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
        /// Cached end time, re-read from data on every countdown tick so that a changed end time
        /// shows without a new Setup.
        /// </summary>
        protected DateTime promotionEnd;
        /// <summary>
        /// Seconds until the next countdown refresh; Setup sets it to zero so the first refresh
        /// happens on the next frame.
        /// </summary>
        protected float updateTimer;

        private PromotionData data;

        /// <summary>
        /// Snapshots of CyclistIdDataToGive and CyclistTrainingData taken by Setup, -1 before any
        /// Setup; Update compares them every frame to detect late changes.
        /// </summary>
        private int cyclistDataCheck = -1;
        private int cyclistTrainingDataCheck = -1;

        public PromotionData PromotionData => data;

        private void Update()
        {
            //Time dependent stuff
            if (timeDependencyParent.activeSelf)
            {
                // Unscaled time keeps the countdown running when Time.timeScale is zero.
                updateTimer -= Time.unscaledDeltaTime;
                if (updateTimer <= 0)
                {
                    // Adding one instead of setting one carries the overshoot, e.g. -0.02 becomes
                    // 0.98, so refreshes stay about one second apart on average.
                    updateTimer++;
                    if (data != null)
                    {
                        if (promotionEnd != data.PromotionEndTime)
                        {
                            promotionEnd = data.PromotionEndTime;
                        }
                    }
                    // A negative span means the promotion is over; a span of exactly zero still
                    // shows a time string.
                    TimeSpan timePromotionEnd = promotionEnd.Subtract(ServerTime.Now);
                    if (timePromotionEnd >= TimeSpan.Zero)
                    {
                        timerLabel.text = Helpers.GetTimeLeftString(timePromotionEnd);
                    }
                    else
                    {
                        // Unity stops calling Update on an inactive GameObject, so the tile stays
                        // hidden and stops checking until something reactivates it.
                        this.gameObject.SetActive(false);
                    }
                }
            }
            if (data != null)
            {
                //Sadly there is no way to check if the secretary is done so we have to check every frame if we may have something new for the data so then we recalculate it
                if (cyclistDataCheck != data.CyclistIdDataToGive || cyclistTrainingDataCheck != data.CyclistTrainingData)
                {
                    // A full Setup redraws price, text and widgets and records the new snapshot
                    // values, so the comparison above is equal again on the next frame.
                    Setup(data);
                }
            }
        }

        /// <summary>
        /// With null data or null StaticData this only stores the reference and zeroes the timer,
        /// leaving every widget as it was.
        /// </summary>
        public void Setup(PromotionData _data)
        {
            data = _data;
            updateTimer = 0;
            if (data != null && data.StaticData != null)
            {
                promotionEnd = data.StaticData != null ? data.PromotionEndTime : ServerTime.Now;
                // Turning this on is what lets Update start the countdown.
                timeDependencyParent.gameObject.SetActive(true);
                cyclistDataCheck = data.CyclistIdDataToGive;
                cyclistTrainingDataCheck = data.CyclistTrainingData;

                SetupPrice(data.StaticData.PriceQuantity, data.StaticData.PriceItemType, data.GetRealMoneyPrice());
                // The description is reloaded before SetPromotionContent so the widgets replace
                // placeholders in fresh text; each Setup therefore starts from an unfilled string.
                additionalTextLabel.text = LocalizationManager.Instance.GetLocalizedString(data.GetPopupDescriptionId());
                titleLabel.text = LocalizationManager.Instance.GetLocalizedString(data.StaticData.TitleLocalizationId);

                SetPromotionContent();

                // Checked by promotion type, so every promotion of a type shares one seen flag.
                notificationPin.SetActive(!GameDataManager.Instance.PromotionHistory.WasGenericPromotionSeen(data.StaticData.Type));
            }
        }

        /// <summary>
        /// Replaces every occurrence of "{index}" in the current description, e.g. index 0 and
        /// value "500" turn "Get {0} coins" into "Get 500 coins"; a placeholder that no widget
        /// fills stays literal.
        /// </summary>
        private void FillDescriptionParam(int index, string value)
        {
            this.additionalTextLabel.text = this.additionalTextLabel.text.Replace("{" + index + "}", value);
        }

        public void TappedGeneric()
        {
            // Without data the tap goes to the wheel of fortune screen's token pack purchase,
            // reached by casting the screen manager and its screen to their specific types.
            if(data != null)
                ScreenManager.Instance.CombinedPromotionPopup.Setup(data, _fromShop: true, _fromMainHub: false);
            else
                ((ScreenManager.Instance as TDFScreenManager).WheelOfFortuneScreen as WheelOfFortuneScreen).PurchaseTokenPack();
        }

        /// <summary>
        /// Set price for promotions in Shop
        /// </summary>
        private void SetupPrice(int ingameCurrencyPrice, string ingameCurrencyPriceType, string realMoneyPriceText, bool disableAnyPrices = false)
        {
            // The whole price container is shown first and hidden again only when disableAnyPrices
            // is true.
            priceLabel.transform.parent.gameObject.SetActive(true);
            if (disableAnyPrices)
            {
                priceLabel.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                // A positive in-game price takes precedence; the real-money text is used only for
                // zero or negative amounts.
                if (ingameCurrencyPrice > 0)
                {
                    //in-game currency price
                    priceLabel.gameObject.SetActive(true);
                    priceIcon.gameObject.SetActive(true);
                    realMoneyPriceLabel.gameObject.SetActive(false);

                    priceLabel.text = ingameCurrencyPrice.ToString();
                    // "C_SOFT" selects the coin sprite; any other type string selects the cash
                    // sprite.
                    priceIcon.sprite = ingameCurrencyPriceType.Equals("C_SOFT") ? coinSprite : cashSprite;
                }
                else
                {
                    //real money price
                    priceLabel.gameObject.SetActive(false);
                    priceIcon.gameObject.SetActive(false);
                    realMoneyPriceLabel.gameObject.SetActive(true);

                    realMoneyPriceLabel.text = realMoneyPriceText;
                }
            }
            
        }

        /// <summary>
        /// Needs data and StaticData to be non-null, which Setup checks before calling it. Each
        /// flag decides whether a widget is set up, shown and ordered.
        /// </summary>
        private void SetPromotionContent()
        {
            // The cyclist also needs a positive id; because that id can arrive after Setup,
            // Update's snapshot check reruns Setup to show it.
            bool ExistsCyclistContent = data.StaticData.ShouldGiveCyclist && data.CyclistIdDataToGive > 0;
            bool ExistsPackContent = data.StaticData.ShouldGivePack;
            bool ExistBikePartsContent = data.StaticData.BikePartsAmountToGive > 0 && data.BikePartsSpecialData != null;
            bool ExistBoostersContent = data.StaticData.BoostersAmountToGive > 0 && data.BoostersSpecialData != null;
            bool ExistsSoftContent = data.StaticData.SoftCurrencyToGive > 0;
            bool ExistsHardContent = data.StaticData.HardCurrencyToGive > 0;
            bool ExistsStaminaContent = data.StaticData.StaminaToGive > 0;
            bool ExistsSpinTokenContent = data.StaticData.SpinTokensAmountToGive > 0;
            bool ExistBikePartsContent_Additional = data.StaticData.AdditionalBikePartsAmountToGive > 0 && data.AdditionalBikePartsSpecialData != null;
            bool ExistBoostersContent_Additional = data.StaticData.AdditionalBoostersAmountToGive > 0;
            bool ExistsSoftContent_Additional = data.StaticData.AdditionalSoftCurrencyToGive > 0;
            bool ExistsHardContent_Additional = data.StaticData.AdditionalHardCurrencyToGive > 0;
            bool ExistsStaminaContent_Additional = data.StaticData.AdditionalStaminaToGive > 0;
            bool ExistsSpinTokenContent_Additional = data.StaticData.AdditionalSpinTokensAmountToGive > 0;

            if (ExistsCyclistContent)
            {
                // Upper widgets receive FillDescriptionParam so they can put their values into the
                // description text.
                cyclistContent.Setup(data, FillDescriptionParam, true);
            }
            if (ExistsPackContent)
            {
                packContent.Setup(data, FillDescriptionParam);
            }
            if (ExistBikePartsContent)
            {
                bikePartsUpperContent.Setup(data, FillDescriptionParam, false);
            }
            if (ExistBoostersContent)
            {
                boosterUpperContent.Setup(data.BoostersSpecialData, FillDescriptionParam);
            }
            if (ExistsSoftContent)
            {
                softUpperContent.Setup(data.StaticData.SoftCurrencyToGive, FillDescriptionParam);
            }
            if (ExistsHardContent)
            {
                hardUpperContent.Setup(data.StaticData.HardCurrencyToGive, FillDescriptionParam);
            }
            if (ExistsStaminaContent)
            {
                staminaUpperContent.Setup(data.StaticData.StaminaToGive, FillDescriptionParam);
            }
            if (ExistsSpinTokenContent)
            {
                spinTokenUpperContent.Setup(data.StaticData.SpinTokensAmountToGive, FillDescriptionParam);
            }
            // Lower widgets receive a null callback, so they never change the description.
            if (ExistBikePartsContent_Additional)
            {
                bikePartsUpperContent_Additional.Setup(data, null, true);
            }
            if (ExistBoostersContent_Additional)
            {
                boosterUpperContent_Additional.Setup(data.AdditionalBoostersSpecialData, null);
            }
            if (ExistsSoftContent_Additional)
            {
                softUpperContent_Additional.Setup(data.StaticData.AdditionalSoftCurrencyToGive, null);
            }
            if (ExistsHardContent_Additional)
            {
                hardUpperContent_Additional.Setup(data.StaticData.AdditionalHardCurrencyToGive, null);
            }
            if (ExistsStaminaContent_Additional)
            {
                staminaUpperContent_Additional.Setup(data.StaticData.AdditionalStaminaToGive, null);
            }
            if (ExistsSpinTokenContent_Additional)
            {
                spinTokenUpperContent_Additional.Setup(data.StaticData.AdditionalSpinTokensAmountToGive, null);
            }

            // The upper group is shown if at least one upper flag is true; the lower group is
            // handled below.
            upperContentsParent.gameObject.SetActive(ExistsCyclistContent || ExistsPackContent || ExistBikePartsContent || ExistBoostersContent || ExistsSoftContent || ExistsHardContent || ExistsStaminaContent || ExistsSpinTokenContent);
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

            // Counts the upper widgets placed; SetCorrectPosition moves each to the front, so the
            // order of these calls sets the final arrangement.
            int priorityOfMainContent = 0;

            //Set order to make sure it will be arranged in special way
            if (ExistsCyclistContent)
            {
                priorityOfMainContent = CombinedPromotionMainHub.SetCorrectPosition(priorityOfMainContent, cyclistContent.transform);
            }
            if (ExistsPackContent)
            {
                priorityOfMainContent = CombinedPromotionMainHub.SetCorrectPosition(priorityOfMainContent, packContent.transform);
            }
            if (ExistBikePartsContent)
            {
                priorityOfMainContent = CombinedPromotionMainHub.SetCorrectPosition(priorityOfMainContent, bikePartsUpperContent.transform);
            }
            if (ExistsHardContent)
            {
                priorityOfMainContent = CombinedPromotionMainHub.SetCorrectPosition(priorityOfMainContent, hardUpperContent.transform);
            }
            if (ExistsSoftContent)
            {
                priorityOfMainContent = CombinedPromotionMainHub.SetCorrectPosition(priorityOfMainContent, softUpperContent.transform);
            }
            if (ExistsSpinTokenContent)
            {
                priorityOfMainContent = CombinedPromotionMainHub.SetCorrectPosition(priorityOfMainContent, spinTokenUpperContent.transform);
            }
            if (ExistBoostersContent)
            {
                priorityOfMainContent = CombinedPromotionMainHub.SetCorrectPosition(priorityOfMainContent, boosterUpperContent.transform);
            }
            if (ExistsStaminaContent)
            {
                priorityOfMainContent = CombinedPromotionMainHub.SetCorrectPosition(priorityOfMainContent, staminaUpperContent.transform);
            }

            // The description is shown only when zero or one upper widget exists, e.g. soft
            // currency alone gives a count of 1 and shows it.
            additionalTextParent.SetActive(priorityOfMainContent <= 1);

            // Reads activeSelf right after setting it, so this must stay after the line above.
            layoutGroup.spacing = additionalTextParent.activeSelf ? -150 : 0;
            lowerContentsParent.gameObject.SetActive(ExistBikePartsContent_Additional || ExistBoostersContent_Additional || ExistsSoftContent_Additional || ExistsHardContent_Additional || ExistsStaminaContent_Additional || ExistsSpinTokenContent_Additional);

            // Raises the text's bottom anchor to 0.33 when the lower row is visible so the text
            // stays above it, else 0.03; this depends on the lower group being set on the line
            // before.
            additionalTextLabel.rectTransform.anchorMin = new Vector2(0.03f, lowerContentsParent.activeSelf ? 0.33f : 0.03f);
        }

        /// <summary>
        /// Instantiates the card prefab under the given parent, moves it to the first sibling and
        /// resets its rect before filling it. It optionally applies predefined training data, then
        /// builds the card as a scouting card with its action button disabled.
        /// </summary>
        public static CyclistCardView SetupCyclistCardWithSpecificTrainingLevel(GameObject cyclistCardPrefab, GameObject cyclistPromotionParent, CyclistData cyclistPromotionData, int trainingLevel)
        {
            CyclistCardView cyclistPromotionCardView = GameObject.Instantiate(cyclistCardPrefab, cyclistPromotionParent.transform).GetComponent<CyclistCardView>();
            cyclistPromotionCardView.transform.SetAsFirstSibling();
            Helpers.ResetAnchorsPositionAndSize(cyclistPromotionCardView.GetComponent<RectTransform>());

            //Let's setup this manually
            int leagueIndex = (int)cyclistPromotionData.StaticData.LeagueLevel - 1;
            // Level n uses entry n-1 of the row, so only levels from 1 up to the row's count
            // apply. Otherwise, or without a training manager or table, the card keeps the
            // cyclist's existing training data.
            if (Singleton<TrainingManager>.Instance != null && Singleton<TrainingManager>.Instance.TrainingStaticDataList != null && Singleton<TrainingManager>.Instance.TrainingStaticDataList.Count > 1 &&
                    trainingLevel > 0 && trainingLevel <= Singleton<TrainingManager>.Instance.TrainingStaticDataList[leagueIndex].Count)
            {
                //Setup training level and stats
                cyclistPromotionData.SetPredefinedTrainingData(new TrainingBenefits(null, trainingLevel, Singleton<TrainingManager>.Instance.TrainingStaticDataList[leagueIndex][trainingLevel - 1].Benefits.Stats));
            }
            cyclistPromotionCardView.IsForScoutingPopup = true;
            // Building happens after the training data is set so the card shows those stats.
            cyclistPromotionCardView.buildCard(cyclistPromotionData, true);
            cyclistPromotionCardView.actionButton.enabled = false;
            cyclistPromotionCardView.ShowBottomLevelValue();
            return cyclistPromotionCardView;
        }
    }
}
