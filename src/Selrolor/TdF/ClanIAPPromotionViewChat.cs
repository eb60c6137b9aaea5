/*
 * Shows a clan promotion in chat with its title, countdown, price and the contents for the player
 * and for clubmates. Setup must supply the data. Update then refreshes the timer and price once
 * per second of unscaled time and hides the view once the end time passes. Buying confirms the
 * purchase and hides the view.
 */
using System;
using TMPro;
using TdF.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF {
    public class ClanIAPPromotionViewChat : MonoBehaviour {
        #region Serialized
        [SerializeField]
        private TextMeshProUGUI promotionName;

        [SerializeField]
        private TextMeshProUGUI timerLabel;

        [SerializeField]
        private Sprite coinSprite;
        [SerializeField]
        private Sprite cashSprite;
        [SerializeField]
        private Button buyButton;
        [SerializeField]
        private Text buyButtonIAPCost;
        [SerializeField]
        private TextMeshProUGUI buyButtonCurrencyCost;
        [SerializeField]
        private Image buyButtonCurrencyIcon;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private ClanIAPPromotionViewChatContent playerContent;
        [SerializeField]
        private ClanIAPPromotionViewChatContent clubmateContent;


        #endregion

        private ClanIAPPromotionData promotionData;

        #region CPU: Timer
        private DateTime dateTimeToUpdateTimer;
        private float updateTimerTimer = 0f;
        #endregion

        /// <summary>
        /// Unscaled time keeps the countdown running when the time scale is changed. Adding 1
        /// rather than resetting keeps a steady one-second cadence, and the starting value 0 makes
        /// the first frame tick. Before Setup the end time is the default value, so the first tick
        /// closes the view.
        /// </summary>
        void Update() {
            updateTimerTimer -= Time.unscaledDeltaTime;
            
            if( updateTimerTimer <= 0f ) {
                updateTimerTimer += 1f;

                TimeSpan timeLeft = this.dateTimeToUpdateTimer.Subtract( ServerTime.Now );

                // Once the end time passes, the view deactivates itself, which stops further
                // Update calls, and the label shows zero.
                if( timeLeft >= TimeSpan.Zero ) {
                    this.timerLabel.text = Helpers.GetTimeLeftStringHM( timeLeft );
                } else {
                    this.CloseTapped();
                    this.timerLabel.text = "0h 00m";
                }

                // For sales - update prices
                if( promotionData != null && promotionData.StaticData != null ) {
                    // The price is re-applied each tick, so the button follows the promotion's
                    // current values.
                    SetupPrice( promotionData.StaticData.PriceQuantity, promotionData.StaticData.PriceItemType, promotionData.GetRealMoneyPrice() );
                }
            }
        }

        /// <summary>
        /// A null promotion leaves earlier labels untouched; a non-null one needs StaticData, since
        /// its title is read without a check.
        /// </summary>
        public void Setup( ClanIAPPromotionData _promotionData ) {
            promotionData = _promotionData;

            if( promotionData != null ) {
                this.dateTimeToUpdateTimer = promotionData.PromotionEndTime;

                promotionName.text = LocalizationManager.Instance.GetLocalizedString( promotionData.StaticData.TitleLocalizationId );

                SetupPrice( promotionData.StaticData.PriceQuantity, promotionData.StaticData.PriceItemType, promotionData.GetRealMoneyPrice() );

                playerContent.SetContent( promotionData );
                clubmateContent.SetClubmateContent( promotionData.ClanIAPPromotionStaticData );
            }
        }

        #region Button methods        
        public void PurchaseTapped() {
            if( promotionData != null ) {
                // An empty callback is passed; the view closes afterwards whether or not data was
                // set.
                promotionData.PurchaseConfirmed(delegate() {}, false, false, false);
            }

            CloseTapped();
        }
        
        public void CloseTapped() {
            gameObject.SetActive( false );
        }

        #endregion

        /// <summary>
        /// A positive in-game price shows the amount and icon and hides the real-money label;
        /// otherwise only the real-money text shows. "C_SOFT" selects the coin sprite, and any
        /// other type the cash sprite.
        /// </summary>
        private void SetupPrice( int ingameCurrencyPrice, string ingameCurrencyPriceType, string realMoneyPriceText ) {
            if( ingameCurrencyPrice > 0 ) {
                buyButtonCurrencyCost.gameObject.SetActive( true );
                buyButtonCurrencyIcon.gameObject.SetActive( true );

                buyButtonIAPCost.gameObject.SetActive( false );

                buyButtonCurrencyCost.text = ingameCurrencyPrice.ToString();

                if( ingameCurrencyPriceType.Equals( "C_SOFT" ) ) {
                    buyButtonCurrencyIcon.sprite = coinSprite;
                }
                else {
                    buyButtonCurrencyIcon.sprite = cashSprite;
                }
            }
            else {
                buyButtonCurrencyCost.gameObject.SetActive( false );
                buyButtonCurrencyIcon.gameObject.SetActive( false );

                buyButtonIAPCost.gameObject.SetActive( true );

                buyButtonIAPCost.text = realMoneyPriceText;
            }
        }
    }
}
