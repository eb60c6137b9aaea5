/*
 * Sells spin tokens through the store. LoadSpinTokenIAP finds the single and pack packages by
 * label in the feature shop list, and the price, quantity and buy methods read those two
 * properties. A purchase shows the waiting popup, buys through ShopManager and reloads the player
 * inventory. It then calls the caller's success callback and IAPFinishedCallback, which hides the
 * popup. Each failure path calls the fail callback and hides the popup itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TdF.Shop;
using Selrolor.Playlive.Entities;
using TdF.ResourcesManagement;
using UnityEngine.Purchasing;

namespace Selrolor.FenvaLin
{
    public class WoFPaymentHandler
    {
        const string IAP_LABEL_NAME = "IAP_Spin_Token-1";
        const string IAP_PACK_LABEL_NAME = "IAP_Spin_Token-5";

        public IAPPackage spinTokenPackage { get; private set; }
        public IAPPackage spinTokenPackPackage { get; private set; }

        /// <summary>
        /// While spinTokenPackage is still null, this does nothing and calls neither callback, so
        /// LoadSpinTokenIAP has to have found the package first.
        /// </summary>
        public void BuySingleSpinToken(System.Action onSuccessCallback, System.Action onFailCallback)
        {
            if (spinTokenPackage != null)
            {
                BuySpinIAP(spinTokenPackage, onSuccessCallback, onFailCallback);
            }
        }

        public void BuySpinTokenPack(System.Action onSuccessCallback, System.Action onFailCallback)
        {
            if (spinTokenPackPackage != null)
            {
                BuySpinIAP(spinTokenPackPackage, onSuccessCallback, onFailCallback);
            }
        }

        /// <summary>
        /// On success the order is: the inventory reload completes, then onSuccessCallback runs,
        /// then IAPFinishedCallback runs. The waiting popup stays up until that last step.
        /// </summary>
        public void BuySpinIAP(IAPPackage iap, System.Action onSuccessCallback, System.Action onFailCallback)
        {
            Helpers.ShowWaitingPopup(true);

            ShopManager.Instance.BuyIAPPackage(iap, () =>
            {
                // Success is reported only once the inventory reload succeeds. A reload error
                // shows the server error popup and takes the fail path, even though BuyIAPPackage
                // already reported success.
                global::TdF.Player.PlayerInventory.Instance.LoadPlayerInventory(() =>
                {
                    if (onSuccessCallback != null)
                    {
                        onSuccessCallback();
                    }
                    IAPFinishedCallback(iap);
                },
                (Exception ex) =>
                {
                    PlayliveManager.Instance.HandleErrors(ex);
                    (ScreenManager.Instance as TDFScreenManager).ShowServerErrorPopup();
                    if (onFailCallback != null)
                    {
                        onFailCallback();
                    }
                    Helpers.ShowWaitingPopup(false);
                });

                // This analytics resource event depends only on the store purchase succeeding, not
                // on the reload result. The pack label counts as 10 tokens and any other label as
                // 1. The currency name becomes "SPINTOKEN" once underscores are stripped.
                uint spinTokenAmount = (uint)(iap.Label.Equals(IAP_PACK_LABEL_NAME) ? 10 : 1);
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "SPIN_TOKEN".Replace("_", string.Empty), spinTokenAmount, "Purchase", "WoF");
            },
            (Exception ex) =>
            {
                if (onFailCallback != null)
                {
                    onFailCallback();
                }
                Helpers.ShowWaitingPopup(false);
            });
        }

        /// <summary>
        /// Grants tokens directly with PlayerInventory.AddItems instead of going through the store.
        /// It uses the same label-to-amount rule (pack 10, otherwise 1) and sends the same
        /// analytics event before the grant result is known. A false result or an exception takes
        /// the fail path.
        /// </summary>
        public void BuySpinIAPEditor(IAPPackage iap, System.Action onSuccessCallback, System.Action onFailCallback)
        {
            ItemsCollection itemsCollection = new ItemsCollection();
            uint spinTokenAmount = (uint)(iap.Label.Equals(IAP_PACK_LABEL_NAME) ? 10 : 1);
            itemsCollection.Add("SPIN_TOKEN", spinTokenAmount);
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "SPIN_TOKEN".Replace("_", string.Empty), spinTokenAmount, "Purchase", "WoF");
            global::TdF.Player.PlayerInventory.Instance.AddItems(itemsCollection,
            (bool success) =>
            {
                if (success)
                {
                    if (onSuccessCallback != null)
                    {
                        onSuccessCallback();
                    }
                    IAPFinishedCallback(iap);
                }
                else
                {
                    if (onFailCallback != null)
                    {
                        onFailCallback();
                    }
                    Helpers.ShowWaitingPopup(false);
                }
            },
            (Exception ex) =>
            {
                if (onFailCallback != null)
                {
                    onFailCallback();
                }
                Helpers.ShowWaitingPopup(false);
            });
        }

        /// <summary>
        /// Shared success tail. It refreshes the ads player configuration and sends a design event
        /// built from the label, so "IAP_Spin_Token-5" becomes "WoF:IAP:Spin_Token-5". It then
        /// hides the waiting popup.
        /// </summary>
        private void IAPFinishedCallback(IAPPackage iap)
        {
            AdsManager.Instance.RefreshPlayerConfiguration();

            string cleanPackName = iap.Label.Replace("IAP_", string.Empty);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("WoF:IAP:" + cleanPackName);

            Helpers.ShowWaitingPopup(false);
        }

        public void LoadSpinTokenIAP()
        {
            // The shop list is scanned only while at least one of the two packages is missing. If
            // a label appears more than once, the last match wins.
            if (spinTokenPackage == null || spinTokenPackPackage == null)
            {
                List<IAPPackage> iaps = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Feature);
                for (int i = 0; i < iaps.Count; i++)
                {
                    if (iaps[i].Label.Equals(IAP_LABEL_NAME))
                    {
                        spinTokenPackage = iaps[i];
                    }
                    else if (iaps[i].Label.Equals(IAP_PACK_LABEL_NAME))
                    {
                        spinTokenPackPackage = iaps[i];
                    }
                }
            }
        }

        public string GetSingleSpinTokenPriceString()
        {
            return GetIAPPriceString(spinTokenPackage);
        }

        public string GetSpinTokenPackPriceString()
        {
            return GetIAPPriceString(spinTokenPackPackage);
        }

        /// <summary>
        /// Returns the store's localized price text. It returns an empty string when the package is
        /// null, when the store has no product for its StoreId, or when the product has no
        /// metadata.
        /// </summary>
        public string GetIAPPriceString(IAPPackage iap)
        {
            if (iap != null)
            {
                Product product = IAPManager.Instance.GetStoreProduct(iap.Content.StoreId);
                return product != null && product.metadata != null ? product.metadata.localizedPriceString : string.Empty;
            }
            return string.Empty;
        }

        public int GetSingleSpinTokenSpinsAmount()
        {
            return GetSpinsAmountForIAP(spinTokenPackage);
        }

        public int GetSpinTokenPackSpinsAmount()
        {
            return GetSpinsAmountForIAP(spinTokenPackPackage);
        }

        /// <summary>
        /// Takes the quantity of the first SPIN_TOKEN item in the package content, cast to int. It
        /// gives 0 when the package, its content or the item list is null, or when no item matches.
        /// </summary>
        public int GetSpinsAmountForIAP(IAPPackage iap)
        {
            int spinTokensAmount = 0;
            if (iap != null && iap.Content != null && iap.Content.AddedValue != null)
            {
                for (int i = 0; i < iap.Content.AddedValue.Count; i++)
                {
                    if (iap.Content.AddedValue[i].ItemLabel.Equals("SPIN_TOKEN"))
                    {
                        spinTokensAmount = (int)iap.Content.AddedValue[i].Quantity;
                        break;
                    }
                }
            }
            return spinTokensAmount;
        }
    }
}
