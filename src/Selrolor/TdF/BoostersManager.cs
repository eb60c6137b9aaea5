/*
 * Keeps booster state for the player: it grants boosters (optionally charging hard currency),
 * consumes them, clears them from selection slots, builds reward collections, and tells registered
 * listeners when things change. Each booster type is first resolved to its item in the
 * ItemDatabase booster list, and inventory calls then use that item's label. GiveBoosters is
 * asynchronous: it adds the items first and charges currency only in the add-success callback. UI
 * refresh, analytics and listener notification happen only once the whole chain finishes.
 */
using System;
using System.Collections.Generic;
using GameAnalyticsSDK;
using Selrolor.Playlive.Entities;
using TdF.Player;
using TdF.ResourcesManagement;
using UnityEngine;

namespace Selrolor.TdF
{
    public class BoostersManager : Singleton<BoostersManager>
    {
        /// <summary>
        /// Listeners that OnBoosterChanged notifies, in the order they were registered; AddListener
        /// keeps each listener here at most once.
        /// </summary>
        private List<BoosterListener> listenersList = new List<BoosterListener>();
        public void OnBoosterChanged()
        {
            // Calls every registered listener in registration order.
            for (int i = 0; i < listenersList.Count; i++)
            {
                listenersList[i].OnBoosterChange();
            }
        }

        public void AddListener(BoosterListener listener)
        {
            // A listener that is already registered is not added again, so it is notified only
            // once for each change.
            if (!listenersList.Contains(listener))
            {
                listenersList.Add(listener);
            }
        }

        public void RemoveListener(BoosterListener listener)
        {
            if (listenersList.Contains(listener))
            {
                listenersList.Remove(listener);
            }
        }

        public void RemoveBoosterItem(BoosterType boosterType)
        {
            // Matches on BoosterType and takes the first booster item of that type; an unknown
            // type makes the method do nothing.
            BoosterItem booster = ItemDatabase.Instance.GetBoosterItemsList().Find(b => b.BoosterType == boosterType);

            if (booster != null)
            {
                int amountOfBoosters = PlayerInventory.Instance.GetAmountOfItemsPlayerHas(booster.label);

                // The slot is cleared when the player holds one booster or none, because after
                // this use none will be left. For example, holding 1 clears the selection and
                // removes 1, while holding 3 only removes 1.
                if (amountOfBoosters <= 1)
                {
                    UnsellectBooster(boosterType);
                }

                // At zero held nothing is removed, but the analytics event and used count below
                // are still recorded.
                if (amountOfBoosters >= 1)
                {
                    ItemsCollection items = new ItemsCollection { { booster.label, 1 } };
                    PlayerInventory.Instance.RemoveItems(items, null, null, null);
                }

                // Records one use per call, whatever the inventory count was.
                GameAnalytics.NewDesignEvent("Gameplay:Boosters:Used-" + boosterType.ToString());
                PlayerProfile.Instance.SetBoostersUsedCount();
            }
        }

        public void UnsellectBooster(BoosterType boosterType)
        {
            // Selection slots are numbered 1 to 3 inclusive. Every slot holding this type is reset
            // to NONE, not only the first match.
            for (int i = 1; i <= 3; i++)
            {
                BoosterType selectedBooster = PlayerProfile.Instance.GetSelectedBooster(i);

                if (boosterType == selectedBooster)
                {
                    PlayerProfile.Instance.SetSelectedBooster(i, BoosterType.NONE);
                }
            }
        }

        /// <summary>
        /// Merges booster rewards into a collection keyed by item label and returns it. For a null
        /// or empty list, the given collection comes back as it was, even if it is null. Otherwise
        /// a null collection is replaced with a new one.
        /// </summary>
        public ItemsCollection GiveBoosters_AddToCollection(List<BoosterRewardData> list, ItemsCollection collection)
        {
            if (list != null && list.Count > 0)
            {
                if (collection == null)
                {
                    collection = new ItemsCollection();
                }
                for (int i = 0; i < list.Count; i++)
                {
                    BoosterItem booster = ItemDatabase.Instance.GetBoosterItemsList().Find(b => b.BoosterType == list[i].BoosterType);
                    if (booster != null)
                    {
                        // Entries for the same label add up. For example, rewards of 2 and 3 of
                        // one type give a single entry of 5.
                        if (collection.ContainsKey(booster.label))
                        {
                            collection[booster.label] = collection[booster.label] + (uint)list[i].Quantity;
                        }
                        else
                        {
                            collection.Add(booster.label, (uint)list[i].Quantity);
                        }
                    }
                }
            }
            return collection;
        }

        public void GiveBoosters(BoosterType boosterType, int amount, int hardCurrencyPriceToPay, Action successCallback, Action<Exception> errorCallback)
        {
            ItemsCollection itemsToAdd = new ItemsCollection();
            BoosterItem booster = ItemDatabase.Instance.GetBoosterItemsList().Find(b => b.BoosterType == boosterType);

            // Affordability is checked against the current balance before anything is granted.
            // When the price is 0, this check passes for any balance that is not negative.
            if (hardCurrencyPriceToPay <= PlayerInventory.Instance.HardCurrencyAmount)
            {
                if (booster != null)
                {
                    itemsToAdd.Add(booster.label, (uint)amount);

                    // Items are added first, and the currency is charged inside the add-success
                    // callback, so the charge runs only after the server accepts the items.
                    PlayerInventory.Instance.AddItems(itemsToAdd, success =>
                    {
                        // Shared completion step for both the paid and the free path. It refreshes
                        // the top bar and the team screen, hides the waiting popup, and reports
                        // the outcome.
                        Action<bool> pricePayed = ok =>
                        {
                            if (ok)
                            {
                                (ScreenManager.Instance as TDFScreenManager).topUI.refresh();
                                ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();

                                Helpers.ShowWaitingPopup(false);
                                // A price of 0 marks the purchase as PROMO in both analytics
                                // events. For example, 3 free boosters give the resource event
                                // name "BoughtPROMO_3_" followed by the type name.
                                GameAnalytics.NewDesignEvent("Boosters:Bought" + (hardCurrencyPriceToPay > 0 ? "" : "PROMO") + ":" + boosterType.ToString());
                                GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "C_HARD".Replace("_", String.Empty), hardCurrencyPriceToPay, "Boosters", "Bought" + (hardCurrencyPriceToPay > 0 ? "" : "PROMO") + "_" + amount.ToString() + "_" + boosterType.ToString());

                                if (successCallback != null)
                                {
                                    successCallback();
                                }
                            }
                            else
                            {
                                Debug.LogError("BuyBoostersError - with payment");

                                (ScreenManager.Instance as TDFScreenManager).topUI.refresh();
                                ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();

                                Helpers.ShowWaitingPopup(false);
                                (ScreenManager.Instance as TDFScreenManager).ShowServerErrorPopup();

                                if (errorCallback != null)
                                {
                                    errorCallback(null);
                                }
                            }

                            // Listeners are notified whether the payment succeeded or failed, but
                            // not when adding the items failed.
                            BoostersManager.Instance.OnBoosterChanged();
                        };

                        // Currency is only removed for a positive price, so free or promo grants
                        // skip the payment request.
                        if (hardCurrencyPriceToPay > 0)
                        {
                            PlayerInventory.Instance.RemoveCurrencies(0, hardCurrencyPriceToPay, success2 => pricePayed(success2));
                        }
                        else
                        {
                            pricePayed(true);
                        }
                    },
                    ex =>
                    {
                        // Failure to add the items: the same UI refresh and waiting-popup
                        // dismissal as the payment path, plus a server error popup, with the
                        // exception passed on to the caller.
                        Debug.LogError("BuyBoostersError: " + (ex != null ? ex.ToString() : "(exception is null)"));
                        (ScreenManager.Instance as TDFScreenManager).topUI.refresh();
                        ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                        Helpers.ShowWaitingPopup(false);
                        (ScreenManager.Instance as TDFScreenManager).ShowServerErrorPopup();
                        if (errorCallback != null)
                        {
                            errorCallback(ex);
                        }
                    }, null);
                }
                else
                {
                    if (errorCallback != null)
                        errorCallback(new Exception("No such booster: " + boosterType.ToString()));
                }
            }
            else
            {
                // Not enough hard currency: the cash modal is shown instead, and the caller gets a
                // null exception.
                Helpers.ShowWaitingPopup(false);
                ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH, true);
                ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
                if (errorCallback != null)
                    errorCallback(null);
            }
        }

        /// <summary>
        /// Builds a list of active boosters whose quantities add up to amountToSelect. The first
        /// pass takes active entries in data order, one each. The second pass shares out the
        /// remainder round-robin. For example, with 2 active types and a target of 5, the first
        /// pass gives A1 and B1, and the loop raises these to A3 and B2.
        /// </summary>
        public List<BoosterRewardData> SelectNeededBoosters(int amountToSelect)
        {
            List<BoosterRewardData> _boosters = new List<BoosterRewardData>();

            List<BoosterStaticData> eventVehiclesPrizePool = GameDataManager.Instance.BoostersDataList;

            int amount = 0;
            for (int i = 0; i < eventVehiclesPrizePool.Count; i++)
            {
                if (eventVehiclesPrizePool[i].Active)
                {
                    _boosters.Add(new BoosterRewardData(eventVehiclesPrizePool[i].BoosterType, 1));
                    amount++;
                }

                // The check runs after each entry, so the first pass never takes more than
                // amountToSelect entries when that number is positive.
                if (amount >= amountToSelect)
                {
                    break;
                }
            }

            int counter = 0;
            while (amount < amountToSelect)
            {
                // Wraps the index back to the first selected booster to keep the round-robin
                // going.
                if (counter >= _boosters.Count)
                    counter = 0;

                _boosters[counter].Quantity++;
                amount++;

                counter++;
            }
            return _boosters;
        }

        public int GetTotalAmountOfBoosters()
        {
            int amountOfBoosters = 0;

            // With no owned-boosters list, the total is 0; otherwise it adds up the inventory
            // count for each owned booster's label.
            if (PlayerInventory.Instance.OwnedBoosters != null)
            {
                for (int i = 0; i < PlayerInventory.Instance.OwnedBoosters.Count; i++)
                {
                    amountOfBoosters += PlayerInventory.Instance.GetAmountOfItemsPlayerHas(PlayerInventory.Instance.OwnedBoosters[i].label);
                }
            }

            return amountOfBoosters;
        }
    }
}
