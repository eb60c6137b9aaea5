/*
 * Drives one stamina offer in the stamina shop, selected by an integer id passed to Setup. Id 1 is
 * a free refill granted after a rewarded video, id 3 uses the B refill amount and price, and any
 * other id above 1 uses the A values. Setup fills the labels and switches between free and cost
 * display. Tapped repeats the same id choice to grant stamina, through the ad callback for id 1 or
 * by spending hard currency otherwise, so Setup must run first to set the id.
 */
using UnityEngine;
using System;
using TMPro;

using UnityEngine.UI;
using FenvaLin;
using TdF.Player;
using TdF.Localization;

namespace Selrolor.FenvaLin
{
    /// <summary>
    /// Controls an item in the stamina shop that is an offer for extra stamina.
    /// </summary>
    public class StaminaShopItem : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI titleLabel;
        [SerializeField]
        private TextMeshProUGUI descriptionLabel;
        [SerializeField]
        private TextMeshProUGUI freeLabel;
        [SerializeField]
        private TextMeshProUGUI costLabel;
        [SerializeField]
        private GameObject costIcon;
        [SerializeField]
        private Button buttonComponent;

        /// <summary>
        /// Compared against 1 and 3 in both Setup and Tapped; any other value above 1 selects offer
        /// A.
        /// </summary>
        private int id;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void Setup(int _id)
        {
            id = _id;

            int cost = 0;
            // Ids of 1 or below keep this default ad amount and a cost of 0.
            int stamina = GameDataManager.Instance.TourTicketStaticData.StaminaToGiveForAdsDefault;

            if(id == 1)
            {
                // Interactability reflects ad readiness only at the moment Setup runs.
                buttonComponent.interactable = AdinCube.Rewarded.IsReady();
            }

            if (id > 1)
            {
                // For example, id 2 takes RefillAmountForA and RefillPriceForA, and id 3 takes the
                // B values.
                stamina = id == 3 ? GameDataManager.Instance.TourTicketStaticData.RefillAmountForB : GameDataManager.Instance.TourTicketStaticData.RefillAmountForA;
                cost = id == 3 ? GameDataManager.Instance.TourTicketStaticData.RefillPriceForB : GameDataManager.Instance.TourTicketStaticData.RefillPriceForA;
            }

            // Show the elements that contain the right information
            freeLabel.gameObject.SetActive(cost <= 0);
            // A cost of 0 or less shows only the free label; a positive cost shows the cost label
            // together with its icon.
            costLabel.gameObject.SetActive(cost > 0);
            costIcon.gameObject.SetActive(cost > 0);

            freeLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_FREE");
            costLabel.text = cost.ToString();
            titleLabel.text = stamina.ToString() + "x";
            // The key is built from the id, so id 2 reads "ID_STAMINA_SHOP_ITEM_DESCRIPTION_2",
            // and "{1}" in that text is replaced with the stamina amount.
            descriptionLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_STAMINA_SHOP_ITEM_DESCRIPTION_" + id).Replace("{1}", stamina.ToString());
        }

        /// <summary>
        /// Called when a rewarded video has been watched and give the corresponding reward to the player
        /// </summary>
        private void OnRewardedVideoWatchedCallback()
        {
            // Grants the same default amount that Setup shows as the title for id 1.
            GameDataManager.Instance.PlayerStateData.RefillTourTickets(GameDataManager.Instance.TourTicketStaticData.StaminaToGiveForAdsDefault);
        }

        public void Tapped()
        {
            if (id == 1)
            {
                // The profile flag is set before readiness is checked, so it is set even when no
                // ad is shown.
                PlayerProfile.Instance.SetShowStaminaOfferForAds(true);

                if (AdinCube.Rewarded.IsReady())
                {
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Ads:StaminaRefillShop");
                    AdsManager.Instance.ShowRewardedAdvertisement(AdsManager.TypeOfRewardedAdvertisement.STAMINA_REFILL, OnRewardedVideoWatchedCallback, -1);
                }
            }
            else
            {
                int tourTicketsPurchased = id == 3 ? GameDataManager.Instance.TourTicketStaticData.RefillAmountForB : GameDataManager.Instance.TourTicketStaticData.RefillAmountForA;
                int cashCost = id == 3 ? GameDataManager.Instance.TourTicketStaticData.RefillPriceForB : GameDataManager.Instance.TourTicketStaticData.RefillPriceForA;

                // if the cash cost is less or equal to the player' total cash
                if (cashCost <= PlayerInventory.Instance.HardCurrencyAmount)
                {
                    // The waiting popup is hidden again inside the RemoveCurrencies callback.
                    Helpers.ShowWaitingPopup(true);

                    // Give the stamina to the player
                    GameDataManager.Instance.PlayerStateData.RefillTourTickets(tourTicketsPurchased);
					// Tickets are already granted before this call, and the callback hides the
					// popup and refreshes the UI whatever result it receives.
					PlayerInventory.Instance.RemoveCurrencies(0/*soft*/, (uint)cashCost /*hard*/, (result) =>
                    {
						// refresh screen
						if(ScreenManager.Instance != null)
						{
							(ScreenManager.Instance as TDFScreenManager).refreshUI();
						}
						Helpers.ShowWaitingPopup(false);
					});

                    // Logged right after the removal request without waiting for its result;
                    // "C_HARD" with its underscore removed is sent as "CHARD".
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
                        GameAnalyticsSDK.GAResourceFlowType.Sink,
                        "C_HARD".Replace("_", String.Empty),
                        cashCost,
                        "Refill",
                        "StaminaShop_" + id
                    );
                }
                else
                {
                    // Else show the annoying cash popup
                    (ScreenManager.Instance as TDFScreenManager).NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH);
                    // The modal type is set to CASH before the modal is opened, so it opens in the
                    // cash variant.
                    ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
                }
            }
        }
    }
}
