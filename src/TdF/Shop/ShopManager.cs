/*
 * Front end for purchases. Item and package purchases are checked locally against the inventory
 * before a server buy request is sent. Both routes report through OnPurchaseSuccess and
 * OnPurchaseFail to the caller's callbacks. Store purchases go through IAPManager behind a waiting
 * popup, after rejecting non-consumables already bought. RestoreIAPPurchases credits the contents
 * of bought store packs whose label is missing from the inventory.
 */
using GameAnalyticsSDK;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using System;
using System.Collections.Generic;
using TdF.Localization;
using TdF.Player;
using TdF.ResourcesManagement;
using UnityEngine;

namespace TdF.Shop
{
    public class ShopManager : Singleton<ShopManager>
    {
        List<string> boughtProductsIdList;


        #region Public Methods

        public void BuyItem(InventoryItem item, Price price, Action onSuccess, Action<Exception> onFail, int quantity = 1)
        {
            // The local resource check spares a server request; when it fails, onFail is called at
            // once with an exception and no request is sent, and a null onFail is allowed.
            if (PlayerInventory.Instance.HasEnoughResourcesForPrice(price))
            {
                // The current profile's account ID and profile ID are both sent; the reply is
                // routed through the private handlers, which tolerate null callbacks.
                PlayliveItemsRequests.BuyItem(item.playliveItem, price, PlayerProfile.Instance.GetProfile().AccountId, PlayerProfile.Instance.GetProfile().Id, (BuyTransaction bt) => 
                {
                    OnPurchaseSuccess(bt, onSuccess);
                }, (Exception ex) => 
                {
                    OnPurchaseFail(ex, onFail);
                }, quantity);
            }
            else
            {
                if (onFail != null)
                {
                    onFail(new Exception("Not enough resources for this item"));
                }
            }
        }

        public void BuyPackage(ItemPackage package, Price price, Action onSuccess, Action<Exception> onFail)
        {
            if (PlayerInventory.Instance.HasEnoughResourcesForPrice(price))
            {
                PlayliveItemsRequests.BuyItemPackage(package, price, PlayerProfile.Instance.GetProfile().AccountId, PlayerProfile.Instance.GetProfile().Id, (BuyTransaction bt) =>
                {
                    OnPurchaseSuccess(bt, onSuccess);
                }, (Exception ex) =>
                {
                    OnPurchaseFail(ex, onFail);
                });
            }
            else
            {
                if (onFail != null)
                {
                    onFail(new Exception("Not enough resources for this package"));
                }
            }
        }

        public void BuyIAPPackage(IAPPackage _package, Action onSuccess, Action<Exception> onFail)
        {
            // Shown before any check, so every exit below hides it again: the duplicate check, the
            // success callback and the failure callback.
            Helpers.ShowWaitingPopup(true);

            List<string> boughtProducts = IAPManager.Instance.GetBoughtNonConsumables();
            List<IAPPackage> iapPackageList = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Packs);

            // Each bought non-consumable store ID is mapped to its pack; a match with the
            // requested package fails the purchase as already owned.
            foreach (string storeId in boughtProducts)
            {
                IAPPackage package = iapPackageList.Find(iap => iap.Content.StoreId == storeId);

                if (package == _package)
                {
                    Helpers.ShowWaitingPopup(false);

                    if (onFail != null)
                        onFail(new Exception("Already bought this item"));

                    return;
                }
            }

            IAPManager.Instance.BuyIAP(_package,
            () =>
            {
                Helpers.ShowWaitingPopup(false);

                onSuccess();
            },
            (ex) =>
            {
                Helpers.ShowWaitingPopup(false);

                onFail(ex);
            });

            // These start events are logged for every attempt that passes the duplicate check,
            // however the purchase ends.
            if (_package != null)
            {
                GameAnalytics.NewDesignEvent("PurchaseStart:" + _package.Label);
                FacebookManager.Instance.LogFacebookEvent("PurchaseStart", _package.Label, -1, true, null);
                FacebookManager.Instance.LogFacebookEvent("PurchaseStarted_" + _package.Label, null, -1, true, null);
            }            
        }

        public void RestoreIAPPurchases(System.Action callback)
        {
            ItemsCollection itemsToAdd = new ItemsCollection();
            List<string> boughtProducts = IAPManager.Instance.GetBoughtNonConsumables();
            List<IAPPackage> iapPackageList = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Packs);

            foreach (string storeId in boughtProducts)
            {
                Debug.Log("[Restore] StoreId: " + storeId);

                IAPPackage package = iapPackageList.Find(iap => iap.Content.StoreId == storeId);

                if (package == null)
                    continue;

                Debug.Log("[Restore] package.label: " + package.Label);

                // A pack counts as restored when its label is already an inventory key, so only
                // packs missing from the inventory contribute items.
                if (!PlayerInventory.Instance.GetInventory().ContainsKey(package.Label))
                {
                    Debug.Log("[Restore] Restoring: " + package.Label);

                    foreach (AddedValue addedValue in package.Content.AddedValue)
                    {
                        // Quantities are summed per item label across packs; for example, two
                        // packs each adding 100 of the same label give one entry of 200.
                        if (itemsToAdd.ContainsKey(addedValue.ItemLabel))
                        {
                            itemsToAdd[addedValue.ItemLabel] += addedValue.Quantity;
                        }
                        else
                        {
                            itemsToAdd.Add(addedValue.ItemLabel, addedValue.Quantity);
                        }
                    }
                }
            }

            if (itemsToAdd.Count > 0)
            {
                // One AddItems call grants all gathered items; the callback runs in its completion
                // handler whatever value success has.
                PlayerInventory.Instance.AddItems(itemsToAdd, success => 
                {
                    Debug.Log("[Restore] Restored purchases!");
                    
                    if (callback != null)
                    {
                        callback();
                    }

                    if (itemsToAdd != null && itemsToAdd.Count > 0)
                    {
                        foreach (KeyValuePair<string, uint> key in itemsToAdd)
                        {
                            // Underscores are stripped from the item label for the resource event,
                            // so a label like gold_coins is reported as goldcoins.
                            GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, key.Key.Replace("_", string.Empty), key.Value, "Purchase", "PurchaseRestore");
                        }
                    }
                }, null, null);
            }
            else
            {
                Debug.Log("[Restore] Nothing to restore!");
                // The callback also runs when there is nothing to restore, so callers are notified
                // on both paths.
                if (callback != null)
                {
                    callback();
                }
            }
        }

        #endregion


        #region Private Methods

        void OnPurchaseSuccess(BuyTransaction bt, Action onSuccess)
        {
            // The transaction is not used; only the caller's callback is invoked, if one is given.
            if (onSuccess != null)
                onSuccess();
        }

        void OnPurchaseFail(Exception ex, Action<Exception> onFail)
        {
            // Logged before the caller's callback, which may be null.
            Debug.LogError("[ShopManager] OnPurchaseFail. ex:" + ex.Message);
            if (onFail != null)
                onFail(ex);
        }

        public bool IsIAPProductOwned(string label)
        {
            Debug.Log("[IAP] final label: " + label);
            // Ownership means the label is a key in the inventory, the same test
            // RestoreIAPPurchases uses.
            bool containsProduct = PlayerInventory.Instance.GetInventory().ContainsKey(label);
            Debug.Log("Player has item: " + containsProduct);
            return containsProduct;
        }

        #endregion
    }
}
