/*
 * Presents a wheel-of-fortune screen. Init fetches the wheel component and hands it this screen's
 * token, date and reward-keeper helpers, with the screen itself as the spin-event handler. A spin
 * press either spins the wheel or, when the wheel cannot spin but a single-token IAP package is
 * loaded, buys one token and handles the press again. The wheel then calls back OnSpinStarted,
 * OnSpinFailure or OnSpinFinished, and claiming passes the won reward to the reward solver, whose
 * success path clears the pending reward and rebuilds the UI. Each frame the UI handler is updated
 * and the spin button's store price is polled until it loads.
 */
using System;
using System.Collections.Generic;
using GameAnalyticsSDK;
using Selrolor.Playlive.Entities;
using Selrolor.WheelOfFortune;
using TdF.Localization;
using TdF.Player;
using TdF.Shop;
using UnityEngine;
using UnityEngine.Purchasing;
using Selrolor.FenvaLin;


namespace Selrolor.TdF
{
    /// <summary>
    /// The wheel component must sit on the same object because Init looks it up with GetComponent.
    /// </summary>
    [RequireComponent(typeof(Selrolor.WheelOfFortune.WheelOfFortune))]
    public class WheelOfFortuneScreen : AbstractScreen, ISpinEventsHandler
    {
        [Header("Wheel of Fortune")]
        [SerializeField] private WoFScreenUIHandler UIHandler;

        /// <summary>
        /// Null until Init runs, and Update, TransitionIn and the callbacks read it, so Init has to
        /// come first.
        /// </summary>
        private IWheelOfFortune wheelController;
        private ISpinTokenHandler tokenHandler = new WoFSpinTokenHandler();
        private IDateProvider dateProvider = new WoFDateProvider();
        private IRewardKeeper rewardKeeper = new WoFRewardKeeper();
        private WoFRewardSolver rewardSolver = new WoFRewardSolver();
        private WoFPaymentHandler paymentHandler = new WoFPaymentHandler();
        /// <summary>
        /// Becomes true once the store returns a localized price longer than one character; after
        /// that CheckSpinPrice stops polling.
        /// </summary>
        private bool priceSetCorrectly;
        /// <summary>
        /// Seconds until the next price check: the first check waits 1 s and later retries come
        /// every 0.5 s.
        /// </summary>
        private float priceSetCorrectlyTimer = 1f;

        private void Update()
        {
            UIHandler.DoUpdate(wheelController);
            CheckSpinPrice();
        }

        public void Init()
        {
            if (wheelController == null)
            {
                wheelController = GetComponent<Selrolor.WheelOfFortune.WheelOfFortune>();
            }

            List<WoFConfiguration> configurations = Singleton<GameDataManager>.Instance.WheelOfFortuneConfigs;
            wheelController.Init(configurations, tokenHandler, dateProvider, rewardKeeper, this);

            CheckSpinPrice();
        }

        #region Base Screen overrides

        public override void TransitionIn()
        {
            base.TransitionIn();
            RefreshSpinButtonState();
        }

        #endregion

        #region UI callbacks

        private void RefreshSpinButtonState()
        {
            // A reward that was won but not yet claimed is shown again, with the button
            // non-interactable and tokens flagged as not enough.
            if (wheelController.RestorePendingReward())
            {
                WoFRewardTdF wofReward = wheelController.GetWonReward() as WoFRewardTdF;
                rewardSolver.GenerateBikePartsIfNeeded(wofReward);
                UIHandler.InitializeUI(wheelController.GetLastConfiguration(), false, false, tokenHandler.GetNumberOfSpinTokens(), tokenHandler.GetNumberOfBlueSpinTokens(), wofReward);
            }
            else
            {
                // The button stays pressable when the wheel cannot spin but a single-token package
                // exists, because pressing it then starts that purchase.
                bool interactableButton = wheelController.CanSpinTheWheel() || paymentHandler.spinTokenPackage != null;
                WoFConfiguration currentConfig = wheelController.GetCurrentConfiguration();
                // A price of 0 counts as enough even when the player holds no tokens.
                bool enoughTokens = currentConfig.PriceInTokens <= tokenHandler.GetNumberOfSpinTokens();
                UIHandler.InitializeUI(currentConfig, interactableButton, enoughTokens, tokenHandler.GetNumberOfSpinTokens(), tokenHandler.GetNumberOfBlueSpinTokens());
            }
        }

        public void OnSpinButtonPressed()
        {
			UIHandler.OnSpinButonPressed();
            
            if (wheelController.CanSpinTheWheel())
            {
                PlayerProfile.Instance.SetStepDone("WoFUsed");
                wheelController.SpinTheWheel();
            }
            else if (paymentHandler.spinTokenPackage != null)
            {
                // After a successful purchase the press handler runs again with the new token
                // counted. On failure the UI is reset with a freshly computed token check.
                paymentHandler.BuySingleSpinToken(() =>
                {
                    Singleton<SoundManager>.Instance.PlaySound("BUY");
                    OnSpinButtonPressed();
                    GameAnalytics.NewDesignEvent("WoF:IAP:SingleTokenBought");
                },
                () =>
                {
                    bool enoughTokens = wheelController.GetCurrentConfiguration().PriceInTokens <= tokenHandler.GetNumberOfSpinTokens();
                    UIHandler.RefreshUIAfterSpinFailure(enoughTokens);
                });
            }
        }

        public void OnClaimRewardPressed()
        {
			UIHandler.OnClaimRewardPressed();
            // The claim outcome arrives through callbacks: success goes to
            // OnRewardsGivenSuccessfully and failure goes to the UI handler's claiming-failure
            // refresh.
            rewardSolver.GiveRewardToPlayer(wheelController.GetWonReward() as WoFRewardTdF, wheelController.GetLastConfiguration(), OnRewardsGivenSuccessfully, UIHandler.RefreshUIAfterClaimingFailure);
        }

        #endregion

        #region Wheel callbacks

        public void OnSpinStarted()
        {
            SendSpinStartedAnalytics();


            PlayerProfile.Instance.UpdateProfile(()=>
            {
            },
            null
            );

            UIHandler.RefreshUIAfterSpinStarted();
        }

        public void OnSpinFailure()
        {
            SendSpinFailureAnalytics();

            bool enoughTokens = wheelController.GetCurrentConfiguration().PriceInTokens <= tokenHandler.GetNumberOfSpinTokens();
            UIHandler.RefreshUIAfterSpinFailure(enoughTokens);
        }

        public void OnSpinFinished()
        {
            // Bike parts are generated for the won reward before the rewards and their animation
            // are shown, as RefreshSpinButtonState also does when it restores a pending reward.
            WoFRewardTdF wofReward = wheelController.GetWonReward() as WoFRewardTdF;
            rewardSolver.GenerateBikePartsIfNeeded(wofReward);
            UIHandler.ShowRewards(wofReward);
            UIHandler.ShowRewardsAnimation(wofReward);
        }

        private void OnRewardsGivenSuccessfully()
        {
            // The wheel's rewards and the shared screen UI are refreshed before the pending reward
            // is cleared. Both outcomes of clearing rebuild the button state, and a failed clear
            // also requests a profile update.
            wheelController.CleanAndRefreshRewards();
            (ScreenManager.Instance as TDFScreenManager).refreshUI();
            rewardKeeper.ClearPendingReward(() =>
            {
				RefreshUIWhenRewardsGiven();
            },
            () =>
            {
				RefreshUIWhenRewardsGiven();
                PlayerProfile.Instance.UpdateProfile(() => { }, null);
            });
        }

        #endregion

        #region Helpers

        private void CheckSpinPrice()
        {
            if (!priceSetCorrectly)
            {
                // Unscaled time keeps the countdown running while the game's time scale is 0.
                priceSetCorrectlyTimer -= Time.unscaledDeltaTime;

                if (priceSetCorrectlyTimer <= 0)
                {
                    priceSetCorrectlyTimer = 0.5f;

                    // Each attempt reloads the IAP packages. Without a single-token package the
                    // label is set to an empty string and polling continues.
                    paymentHandler.LoadSpinTokenIAP();
                    string priceStr = string.Empty;

                    if(paymentHandler.spinTokenPackage != null)
                    {
                        Product spinTokenProduct = IAPManager.Instance.GetStoreProduct(paymentHandler.spinTokenPackage.Content.StoreId);
                        // The label is the upper-cased localized spin text, a newline, then the
                        // store's localized price, or nothing after the newline when the product
                        // isn't found.
                        priceStr = LocalizationManager.Instance.GetLocalizedString("ID_WOF_SPIN_BUTTON").ToUpper() + "\n" + (spinTokenProduct != null ? spinTokenProduct.metadata.localizedPriceString : string.Empty);
                        priceSetCorrectly = spinTokenProduct != null && spinTokenProduct.metadata != null && spinTokenProduct.metadata.localizedPriceString != null && spinTokenProduct.metadata.localizedPriceString.Length > 1;
                        // Refreshing here re-evaluates whether the button is interactable, now
                        // that the package may have just loaded.
                        RefreshSpinButtonState();
                    }

                    UIHandler.SetSpinPrice(priceStr);
                }
            }
        }

        private void RefreshUIWhenRewardsGiven()
        {
            bool interactableButton = wheelController.CanSpinTheWheel() || paymentHandler.spinTokenPackage != null;
            WoFConfiguration currentConfig = wheelController.GetCurrentConfiguration();
            bool enoughTokens = currentConfig.PriceInTokens <= tokenHandler.GetNumberOfSpinTokens();
            UIHandler.InitializeUI(currentConfig, interactableButton, enoughTokens, tokenHandler.GetNumberOfSpinTokens(), tokenHandler.GetNumberOfBlueSpinTokens());
            Singleton<SoundManager>.Instance.PlaySound("TRAINING_SPEEDUP");
        }

        private void SendSpinStartedAnalytics()
        {
            GameAnalytics.NewDesignEvent("WoF:SpinState:Started");

            int spinsToday = tokenHandler.GetNumberOfSpinsPerformedToday();
            // A spin counts as free when the configuration just used costs 0 tokens. Premium
            // events are numbered from today's spin count minus one: with 3 spins today the event
            // is "WoF:Spin:Premium2", and from 101 spins on it is "WoF:Spin:Premium100plus".
            if (wheelController.GetLastConfiguration().PriceInTokens == 0)
            {
                GameAnalytics.NewDesignEvent("WoF:Spin:Free");
            }
            else
            {
                int premiumSpin = spinsToday - 1;
                GameAnalytics.NewDesignEvent("WoF:Spin:Premium" + (premiumSpin < 100 ? premiumSpin.ToString() : "100plus"));
            }
            // Today's spin count is sent as the event value.
            GameAnalytics.NewDesignEvent("WoF:DailySpins", spinsToday);
        }

        private void SendSpinFailureAnalytics()
        {
            GameAnalytics.NewDesignEvent("WoF:SpinState:Failure");
        }

        private void SendSpinFinishedAnalytics()
        {
            GameAnalytics.NewDesignEvent("WoF:SpinState:Finished");
        }

        public void PurchaseTokenPack(Action callback = null)
        {
            // On a successful pack purchase this sends the analytics event, switches the screen
            // manager to the wheel screen, records the token-use date in the profile, then runs
            // the optional callback. No failure handler is passed.
            paymentHandler.BuySpinTokenPack(() =>
            {
                GameAnalytics.NewDesignEvent("WoF:IAP:TokenPackBought");
                ScreenManager.Instance.Change((ScreenManager.Instance as TDFScreenManager).WheelOfFortuneScreen);
                PlayerProfile.Instance.SetDateOfLastWoFTokenUsed();

                if(callback != null)
                {
                    callback();
                }
            },
            null);
        }

        public void LoadSpinTokenIAP()
        {
            paymentHandler.LoadSpinTokenIAP();
        }

        public IAPPackage GetTokenPackIAP()
        {
            return paymentHandler.spinTokenPackPackage;
        }

        public string GetTokenPackIAPPriceString()
        {
            return paymentHandler.GetSpinTokenPackPriceString();
        }

        public int GetTokenPackIAPSpinsAmount()
        {
            return paymentHandler.GetSpinTokenPackSpinsAmount();
        }

        #endregion
    }
}
