/*
 * Grants a bundle of rewards to the player as a chain of asynchronous steps. Currencies, spin
 * tokens, bike parts and boosters go out first as one inventory update, followed by a specific
 * cyclist, then stamina, then a cyclist pack. Each step calls the next only from its success
 * callback, so a failure stops the chain and goes to the error callback. A step with nothing to
 * grant calls its success callback at once. GrantRewards first turns counts of bike parts and
 * boosters into concrete lists and then runs the same chain as GrantSpecificRewards.
 */
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Protocol;
using Selrolor.TdF;
using System;
using System.Collections.Generic;
using Selrolor.Authentication;
using TdF.Player;
using UnityEngine;

namespace Selrolor.TdF
{
    public class RewardsService : IRewardsService
    {
        public RewardsService()
        {
        }

        #region public methods

        public void GrantRewards(int softCurrency, int hardCurrency, string packNameToGive, int defaultDistributionBikeParts, int premiumSpinTokens, int randomBoosters, int stamina, int specificCyclistId, int specificCyclistIdTrainingLevel, string analyticEventType, Action callback, Action<Exception> errorCallback)
        {
            // A count of 0 or less gives a null list, which the inventory step treats as nothing
            // to grant.
            List<BikePartItemReward> bikeParts = defaultDistributionBikeParts > 0 ? BikeManager.RandomizeBikePartRewards(defaultDistributionBikeParts, Int32.MaxValue, false, BikePartType.FRAME) : null;

            // Boosters follow the same rule: only a positive count asks BoostersManager for a
            // selection.
            List<BoosterRewardData> boosters = randomBoosters > 0 ? BoostersManager.Instance.SelectNeededBoosters(randomBoosters) : null;

            GrantSpecificRewards(softCurrency, hardCurrency, packNameToGive, bikeParts, premiumSpinTokens, boosters, stamina, specificCyclistId, specificCyclistIdTrainingLevel, analyticEventType, callback, errorCallback);
        }

        public void GrantSpecificRewards(int softCurrency, int hardCurrency, string packNameToGive, List<BikePartItemReward> bikeParts, int premiumSpinTokens, List<BoosterRewardData> boosters, int stamina, int specificCyclistId, int specificCyclistIdTrainingLevel, string analyticEventType, Action callback, Action<Exception> errorCallback)
        {
            // The nesting fixes the order: the pack is granted only after inventory, cyclist and
            // stamina have all succeeded, and callback runs only after the pack step succeeds or
            // is skipped.
            GrantInventoryItems(softCurrency, hardCurrency, bikeParts, premiumSpinTokens, boosters, analyticEventType, () =>
            {
                GrantSpecificCyclist(specificCyclistId, specificCyclistIdTrainingLevel, analyticEventType, () =>
                {
                    GrantStamina(stamina, analyticEventType, () => {
                        GrantPack(packNameToGive, analyticEventType, () =>
                        {
                            if (callback != null)
                            {
                                callback.Invoke();
                            }
                        }, errorCallback);
                    }, errorCallback);
                }, errorCallback);
            }, errorCallback);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Creates the collection on first use and sums repeated keys, so adding "C_SOFT" 100 and
        /// then 50 leaves one entry of 150.
        /// </summary>
        private ItemsCollection AddToItemsCollection(ItemsCollection collection, string key, uint value)
        {
            if (collection == null)
            {
                collection = new ItemsCollection();
            }

            if (collection.ContainsKey(key))
            {
                collection[key] += value;
            }
            else
            {
                collection.Add(key, value);
            }

            return collection;
        }

        private void GrantInventoryItems(int softCurrency, int hardCurrency, List<BikePartItemReward> bikeParts, int premiumSpinTokens, List<BoosterRewardData> boosters, string analyticEventType, Action successCallback, Action<Exception> errorCallback)
        {
            ItemsCollection items = null;
            // The positive check comes before each cast to uint, so negative amounts are skipped
            // instead of wrapping around.
            if (softCurrency > 0)
            {
                items = AddToItemsCollection(items, "C_SOFT", (uint)softCurrency);
            }
            if (hardCurrency > 0)
            {
                items = AddToItemsCollection(items, "C_HARD", (uint)hardCurrency);
            }

            if (premiumSpinTokens > 0)
            {
                items = AddToItemsCollection(items, "SPIN_TOKEN", (uint)premiumSpinTokens);
            }

            if (bikeParts != null && bikeParts.Count > 0)
            {
                // The collection is passed along and the returned one is kept, so bike parts and
                // boosters join the currency entries in a single AddItems call.
                items = BikeManager.ParseBikeRewardsToItemsCollection(bikeParts, items);
            }

            if (boosters != null && boosters.Count > 0)
            {
                items = BoostersManager.Instance.GiveBoosters_AddToCollection(boosters, items);
            }

            if (items != null && items.Count > 0)
            {
                foreach (var item in items)
                {
                    // Sends one analytics source event per item, with the key's underscores
                    // removed, so "C_SOFT" is reported as "CSOFT".
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, item.Key.Replace("_", string.Empty), item.Value, "Reward", analyticEventType);
                }


                // The waiting popup is shown before each server call in this chain.
                Helpers.ShowWaitingPopup(true);
                PlayerInventory.Instance.AddItems(items, (success) =>
                {
                    if (successCallback != null)
                    {
                        successCallback.Invoke();
                    }
                }, (ex) =>
                {
                    Debug.LogError("RewardsService::GrantInventoryItems - giving bike parts / soft / hard / booster / spin token error: " + ex);
                    if (errorCallback != null)
                    {
                        errorCallback.Invoke(ex);
                    }
                }, null);
            }
            else
            {
                if (successCallback != null)
                {
                    successCallback.Invoke();
                }
            }
        }

        private void GrantSpecificCyclist(int specificCyclistId, int specificCyclistIdTrainingLevel, string analyticEventType, Action successCallback, Action<Exception> errorCallback)
        {
            // A cyclist is granted only for a positive id and a training level of 0 or more;
            // otherwise the step is skipped.
            if (specificCyclistId > 0 && specificCyclistIdTrainingLevel >= 0)
            {
                Helpers.ShowWaitingPopup(true);
                PlayliveManager.Instance.GiveCyclist(specificCyclistId, specificCyclistIdTrainingLevel, () =>
                {
                    if (successCallback != null)
                    {
                        successCallback.Invoke();
                    }
                }, (ex) =>
                {
                    // Logs "Unknown exception" when the failure carries no exception object.
                    Debug.LogError("RewardsService::GrantSpecificCyclist - giving cyclist error: " + (ex == null ? "Unknown exception" : ex.ToString()));
                    if (errorCallback != null)
                    {
                        errorCallback.Invoke(ex);
                    }
                }
                    );
            }
            else
            {
                if (successCallback != null)
                {
                    successCallback.Invoke();
                }
            }
        }

        private void GrantStamina(int stamina, string analyticEventType, Action successCallback, Action<Exception> errorCallback)
        {
            if (stamina > 0)
            {
                Helpers.ShowWaitingPopup(true);
                GameDataManager.Instance.PlayerStateData.RefillTourTickets(stamina, false, () =>
                {
                    if (successCallback != null)
                    {
                        successCallback.Invoke();
                    }
                }, () =>
                {
                    // The stamina failure callback carries no exception, so errorCallback receives
                    // null.
                    Debug.LogError("RewardsService::GrantStamina - giving stamina error");
                    if (errorCallback != null)
                    {
                        errorCallback.Invoke(null);
                    }
                });
            }
            else
            {
                if (successCallback != null)
                {
                    successCallback.Invoke();
                }
            }
        }

        private void GrantPack(string packName, string analyticEventType, Action successCallback, Action<Exception> errorCallback)
        {
            // A null name or a name of zero or one character skips the pack step.
            if (packName != null && packName.Length > 1)
            {
                Helpers.ShowWaitingPopup(true);

                PacksController.GiveCyclistPack(packName, true, null, success =>
                {
                    // A false result from the pack grant ends the chain through errorCallback with
                    // a null exception.
                    if (success)
                    {
                        if (successCallback != null)
                        {
                            successCallback.Invoke();
                        }
                    }
                    else
                    {
                        if (errorCallback != null)
                        {
                            errorCallback.Invoke(null);
                        }
                    }
                }, false, analyticEventType, false);
            }
            else
            {
                if (successCallback != null)
                {
                    successCallback.Invoke();
                }
            }
        }
        #endregion
    }
}
