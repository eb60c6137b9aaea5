/*
 * Shows a modal that lets the player claim an IAP that was detected but not granted, and then
 * finishes that claim. Setup stores the purchase data and opens the modal only when a product and
 * a transaction exist. ClaimClicked registers the package with IAPManager, passing
 * ClaimingFinished and ClaimingError as callbacks, starts validation, starts a 30-second timer and
 * closes. Update counts that timer down in unscaled time and reports a timeout through
 * ClaimingError. ClaimingFinished first tries to finish an interrupted promotion bought with the
 * same IAP label, and otherwise reloads the inventory.
 */
using System;
using System.Collections.Generic;
using Selrolor.Playlive.Entities;
using TdF.Localization;
using TdF.Player;
using TdF.Shop;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using Selrolor.TdF;

namespace Selrolor.FenvaLin {
	public class IAPGrantedClaimModal : AbstractModalController {
		private IAPManager.PurchaseData purchaseData;
		[SerializeField]
		private TextMeshProUGUI descriptionLabel = null;
		/// <summary>
		/// A value of 0 or less means the timer is off. Setup sets it to -1 and ClaimClicked sets
		/// it to 30 seconds.
		/// </summary>
		float timeoutTimer = -1;

        private void Start() {
			if(descriptionLabel != null) {
				// The description is followed on a new line by the player's UniqueTeamName,
				// wrapped in a color tag.
				descriptionLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_DETECTED_NOT_GRANTED_IAP_POPUP_DESCRIPTION") + "\n" + LocalizationManager.Instance.GetLocalizedString("ID_YOUR_ID") + " <color=#FF9900FF>" + PlayerProfile.Instance.UniqueTeamName + "</color>";
			}
		}

        void Update() {
			if(timeoutTimer > 0) {
				timeoutTimer -= Time.unscaledDeltaTime;
				// The timer ends at 0 or below, so on later frames the outer check fails and the
				// timeout fires only once per arming.
				if(timeoutTimer <= 0) {
					Helpers.ShowWaitingPopup(false);
					ClaimingError(new Exception("Timeout"));
					this.Close();
				}
			}
		}
		
		public void Setup(IAPManager.PurchaseData _purchaseData) {
			purchaseData = _purchaseData;
			timeoutTimer = -1;
			// The data is stored even when incomplete, but the modal is opened only when the
			// product and transaction are both present.
			if(purchaseData != null && purchaseData.product != null && purchaseData.transaction != null) {
				Debug.LogWarning(purchaseData.package.Label.ToString());
				global::ScreenManager.Instance.OpenInteractiveElement(this);
			}
		}

		public void ClaimClicked() {
			// The timer starts even when purchase data is missing, so a timeout error can still
			// follow the error logged below.
			timeoutTimer = 30;
			if(purchaseData != null && purchaseData.product != null) {
				Debug.Log("IAPGrantedClaimModal::ClaimClicked - product: " + purchaseData.product.definition.storeSpecificId + " - transaction: " + purchaseData.transaction);
				Helpers.ShowWaitingPopup(true);
				IAPManager.Instance.AddIAPToProcessingList(purchaseData.package, ClaimingFinished, ClaimingError, purchaseData.transaction, purchaseData.product);
				// The transaction id is captured before validation so that the validation callback
				// can invalidate it and report it to analytics and the logging service.
				string transactionId = purchaseData != null && purchaseData.transaction != null ? purchaseData.transaction.Id : null;
				IAPManager.Instance.ValidatePurchase(purchaseData.product, () => {
					if(transactionId != null) {
						PlayliveManager.Instance.InvalidateIAPTransaction(transactionId);
						GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Warning, "IAP - Invalidating started transaction FROM granted claim popup: " + transactionId);
						ServiceLocator.Instance.Logging.Log(LoggingCategory.IAP, LoggingPiority.WARNING, "IAP - Invalidating started transaction FROM granted claim popup: " + transactionId);
					}
				});
			} else {
				Debug.LogError("IAPGrantedClaimModal::ClaimClicked - purchaseData or product is null!");
			}
			// The modal closes at once. The claim result arrives later through ClaimingFinished or
			// ClaimingError, with the waiting popup shown meanwhile.
			this.Close();
		}
		
		private void ClaimingFinished() {
			Debug.Log("IAPGrantedClaimModal::ClaimingFinished - product: " + purchaseData.product.definition.storeSpecificId);
			// The general promotion list is checked before a copy of the clan IAP promotions. The
			// first one that handles the purchase ends the method, before the inventory reload.
			if(TryHandleInterruptedPromotion(GameDataManager.Instance.PromotionsStaticDataList)) return;
			List<PromotionStaticData> spawningPromosClanAndIAP = new List<PromotionStaticData>();
			for(int i = 0;i < GameDataManager.Instance.ClanIAPPromotions.Count;i++) {
				spawningPromosClanAndIAP.Add(GameDataManager.Instance.ClanIAPPromotions[i]);
			}
			if(TryHandleInterruptedPromotion(spawningPromosClanAndIAP)) return;

			PlayerInventory.Instance.LoadPlayerInventory(() => {
				(global::ScreenManager.Instance as TDFScreenManager).refreshUI();
				Helpers.ShowWaitingPopup(false);
			}, (Exception ex) => {
				Helpers.ShowWaitingPopup(false);
			});
		}

		/// <summary>
		/// Returns true only when a promotion priced with this package's label was being bought. It
		/// prefers the player's current promotion that the pre-purchase history marks as attempted.
		/// Failing that, it starts a new PromotionData from the attempted static entry. Either way
		/// it confirms the purchase, and the callback clears that promotion id from the history. If
		/// nothing matches, it returns false and changes nothing.
		/// </summary>
		bool TryHandleInterruptedPromotion(List<PromotionStaticData> list) {
			if(purchaseData != null && purchaseData.package != null && purchaseData.package.Label != null && list != null && list.Find(p => p.PriceIAPDefault.Equals(purchaseData.package.Label)) != null) {
				PromotionData promotionCache = GameDataManager.Instance.PlayerStateData.CurrentPlayerPromotions.Find(p => p.StaticData.PriceIAPDefault.Equals(purchaseData.package.Label) && PlayerProfile.Instance.PrePurchaseHistory.WasTryingToBuyPromotion(p.StaticData.Id));
				if(promotionCache != null) {
					int promoId = promotionCache.StaticData.Id;
					promotionCache.PurchaseConfirmed(()=> { PlayerProfile.Instance.PrePurchaseHistory.RemovePromotionsWithId(promoId); }, false, true, false);
					return true;
				} else {
					PromotionStaticData staticPromos = list.Find(p => p.PriceIAPDefault.Equals(purchaseData.package.Label) && PlayerProfile.Instance.PrePurchaseHistory.WasTryingToBuyPromotion(p.Id));
					if(staticPromos != null) {
						int promoId = staticPromos.Id;
						PromotionData promoSpawningCache = new PromotionData();
						promoSpawningCache.StartPromotion(staticPromos.Id, false, false, false, false);
						promoSpawningCache.PurchaseConfirmed(()=> { PlayerProfile.Instance.PrePurchaseHistory.RemovePromotionsWithId(promoId); }, false, true, false);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Reached from IAPManager on a failed claim and from Update on a timeout. It hides the
		/// waiting popup, hands the exception to the error handler and invalidates the stored
		/// transaction, if there is one.
		/// </summary>
		private void ClaimingError(System.Exception ex) {
			Helpers.ShowWaitingPopup(false);
			PlayliveManager.Instance.HandleErrors(ex);
			if(ex != null) {
				Debug.LogError(ex);
			}
			ServiceLocator.Instance.Logging.Log(LoggingCategory.IAP, LoggingPiority.ERROR, "IAP claim - error, invalidating transaction");
			if(purchaseData != null && purchaseData.transaction != null) {
				PlayliveManager.Instance.InvalidateIAPTransaction(purchaseData.transaction.Id);
			}
		}
	}
}
