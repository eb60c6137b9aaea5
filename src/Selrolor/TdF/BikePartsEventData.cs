/*
 * Tracks one player's progress in a bike-parts event: the event's static definition, the
 * accumulated score, and the try and win counts. State is persisted as a dictionary with
 * single-letter keys, either directly or as MiniJSON text. Reloading resolves the event ID against
 * GameDataManager's static event list. AchievedScore adds win or loss points after each race and
 * saves the multiplayer state, and the reward methods map the score onto five tiers, checked from
 * highest to lowest. ClaimEventRewardsAndFinish turns the reached tier into currency and
 * randomized bike parts, adds them to the inventory asynchronously, then clears the current event
 * from the multiplayer state and saves.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Selrolor.Playlive.Entities;

namespace Selrolor.TdF
{
    public class BikePartsEventData
    {
        /// <summary>
        /// The definition the score is measured against. Scoring, reward and analytics methods log
        /// an error or do nothing when it is null, while saving needs it set because it reads its
        /// EventID.
        /// </summary>
        public BikePartsEventStaticData StaticData;
        public int NumberOfTries;
        public int NumberOfWins;

        public int CurrentScore { get; private set; }
        /// <summary>
        /// Score before the most recent AchievedScore call, so the gain from the last race is the
        /// difference from CurrentScore. It is not saved and is set equal to CurrentScore on load.
        /// </summary>
        public int PreviousScore { get; private set; }

        public BikePartsEventData() { }

        /// <summary>
        /// A null argument is logged but still assigned, leaving the object without a definition.
        /// All counters start at zero.
        /// </summary>
        public void Init(BikePartsEventStaticData staticData)
        {
            if (staticData == null)
            {
                Debug.LogError("Bike part event static data is null! This should never be the case!");
            }
            StaticData = staticData;
            CurrentScore = 0;
            NumberOfTries = 0;
            NumberOfWins = 0;
            PreviousScore = 0;
        }

        private Dictionary<string, object> SaveToJsonInternal(bool asObject)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add("I", StaticData.EventID);
            result.Add("S", CurrentScore);
            result.Add("T", NumberOfTries);
            result.Add("V", NumberOfWins);
            return result;
        }
        /// <summary>
        /// Returns the raw dictionary for embedding in a larger saved object, whereas SaveToJson
        /// wraps it in a Hashtable for MiniJSON to encode as a string.
        /// </summary>
        public Dictionary<string, object> SaveToJsonObject()
        {
            return SaveToJsonInternal(true);
        }
        public string SaveToJson()
        {
            return MiniJSON.JsonEncode(new Hashtable(SaveToJsonInternal(false)));
        }

        public void LoadFromJson(string json)
        {
            // Null input is ignored, leaving the current values untouched.
            if (json != null)
            {
                Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
                if (data != null)
                {
                    LoadFromJsonInternal(data);
                }
            }
        }

        public void LoadFromJsonObject(object json)
        {
            // Only a Dictionary<string, object> is accepted, and any other type is silently
            // ignored. It is copied into a Hashtable so both load paths share
            // LoadFromJsonInternal.
            if (json != null && json is Dictionary<string, object>)
            {
                Dictionary<string, object> data = json as Dictionary<string, object>;
                LoadFromJsonInternal(new Hashtable(data));
            }
        }


        private void LoadFromJsonInternal(Hashtable data)
        {
            if (data != null)
            {
                if (data.ContainsKey("I"))
                {
                    // If no static event has this ID, StaticData becomes null and an error is
                    // logged, but the remaining fields still load.
                    string eventId = data["I"].ToString();
                    StaticData = Singleton<GameDataManager>.Instance.BikePartsEventsStaticDataList.Find((BikePartsEventStaticData ev) =>
                    {
                        return ev.EventID.Equals(eventId);
                    });

                    if (StaticData == null)
                    {
                        Debug.LogError("Bike parts event static data not found - id: " + eventId);
                    }
                }
                else
                {
                    Debug.LogError("Bike parts event id not found!");
                }
                // Each value goes through ToString before int.Parse, so it loads whatever numeric
                // type the decoder produced, as long as its text is a whole number. Missing keys
                // keep their current values.
                if (data.ContainsKey("S"))
                {
                    CurrentScore = int.Parse(data["S"].ToString());
                }
                if (data.ContainsKey("T"))
                {
                    NumberOfTries = int.Parse(data["T"].ToString());
                }
                if (data.ContainsKey("V"))
                {
                    NumberOfWins = int.Parse(data["V"].ToString());
                }

                // A load counts as no change, so no score gain appears right after a reload.
                PreviousScore = CurrentScore;
            }
        }

        public void AchievedScore(int bestStageRank, int sprintPoints, int mountainPoints)
        {
            if (StaticData != null)
            {
                // Only a best stage rank of 1 or lower counts as a win.
                bool hasWon = bestStageRank <= 1;

                PreviousScore = CurrentScore;
                // Example: with 25 points and a win worth 10, PreviousScore becomes 25 and
                // CurrentScore 35. A loss adds PointsForLosing instead.
                CurrentScore += hasWon ? StaticData.PointsForWinning : StaticData.PointsForLosing;

                if (hasWon)
                {
                    NumberOfWins++;
                }

                // The multiplayer state is saved right after every recorded result.
                Singleton<GameDataManager>.Instance.MultiplayerStateData.Save(false);
            }
            else
            {
                Debug.LogError("BikePartsEventData::AchievedScore - StaticData is null!");
            }
        }

        public bool WonAnyReward()
        {
            if (StaticData != null)
            {
                // Every tier is tested, so the answer does not depend on how the tier thresholds
                // are ordered.
                if (CurrentScore >= StaticData.RewardLevel5.PointsNeededToGetReward
                    || CurrentScore >= StaticData.RewardLevel4.PointsNeededToGetReward
                    || CurrentScore >= StaticData.RewardLevel3.PointsNeededToGetReward
                    || CurrentScore >= StaticData.RewardLevel2.PointsNeededToGetReward
                    || CurrentScore >= StaticData.RewardLevel1.PointsNeededToGetReward)
                {
                    return true;
                }
            }
            else
            {
                Debug.LogError("BikePartsEventData::WonAnyReward - StaticData is null!");
            }

            return false;
        }

        /// <summary>
        /// Tiers are checked from 5 down to 1, and the first whose threshold the score meets is
        /// returned. For example, with thresholds 100, 200, 300, 400 and 500 for tiers 1 to 5, a
        /// score of 250 gives tier 2. Returns null below every threshold or without StaticData.
        /// </summary>
        private BikePartsRewardStaticData GetWonRewards()
        {
            if (StaticData != null)
            {
                if (CurrentScore >= StaticData.RewardLevel5.PointsNeededToGetReward)
                {
                    return StaticData.RewardLevel5;
                }
                else if (CurrentScore >= StaticData.RewardLevel4.PointsNeededToGetReward)
                {
                    return StaticData.RewardLevel4;
                }
                else if (CurrentScore >= StaticData.RewardLevel3.PointsNeededToGetReward)
                {
                    return StaticData.RewardLevel3;
                }
                else if (CurrentScore >= StaticData.RewardLevel2.PointsNeededToGetReward)
                {
                    return StaticData.RewardLevel2;
                }
                else if (CurrentScore >= StaticData.RewardLevel1.PointsNeededToGetReward)
                {
                    return StaticData.RewardLevel1;
                }
            }
            else
            {
                Debug.LogError("BikePartsEventData::GetWonRewards - StaticData is null!");
            }

            return null;
        }

        /// <summary>
        /// Null when no tier has been reached.
        /// </summary>
        public BikePartsEventPackStaticData GetWonPack()
        {
            BikePartsRewardStaticData wonRewards = GetWonRewards();
            if (wonRewards != null)
            {
                return wonRewards.RewardPack;
            }
            else
            {
                return null;
            }
        }

        public void ClaimEventRewardsAndFinish(Action<bool> callback)
        {
            Singleton<GameDataManager>.Instance.CareerStateData.InitInside();

            BikePartsRewardStaticData wonRewards = GetWonRewards();
            if (wonRewards != null)
            {
                var pack = wonRewards.RewardPack;
                var packId = pack.PackId;
                int softCurrencyReward = wonRewards.SoftReward;
                int hardCurrencyReward = wonRewards.HardReward;
                // Analytics are sent before the items are granted, so they are recorded even if
                // the inventory call later fails.
                SendEventAnalytics(pack.PackId, softCurrencyReward, hardCurrencyReward);

                // A pack count of zero for a level yields an empty list instead of a randomization
                // call. The nine lists are then concatenated in level order from 2 to 10.
                List<BikePartItemReward> bikePartsLvl2 = (pack.BikePartsLvl2 > 0) ? BikeManager.RandomizeBikePartRewards(pack.BikePartsLvl2, 5, false, BikePartType.FRAME, 1000, 2) : new List<BikePartItemReward>();
                List<BikePartItemReward> bikePartsLvl3 = (pack.BikePartsLvl3 > 0) ? BikeManager.RandomizeBikePartRewards(pack.BikePartsLvl3, 5, false, BikePartType.FRAME, 1000, 3) : new List<BikePartItemReward>();
                List<BikePartItemReward> bikePartsLvl4 = (pack.BikePartsLvl4 > 0) ? BikeManager.RandomizeBikePartRewards(pack.BikePartsLvl4, 5, false, BikePartType.FRAME, 1000, 4) : new List<BikePartItemReward>();
                List<BikePartItemReward> bikePartsLvl5 = (pack.BikePartsLvl5 > 0) ? BikeManager.RandomizeBikePartRewards(pack.BikePartsLvl5, 5, false, BikePartType.FRAME, 1000, 5) : new List<BikePartItemReward>();
                List<BikePartItemReward> bikePartsLvl6 = (pack.BikePartsLvl6 > 0) ? BikeManager.RandomizeBikePartRewards(pack.BikePartsLvl6, 5, false, BikePartType.FRAME, 1000, 6) : new List<BikePartItemReward>();
                List<BikePartItemReward> bikePartsLvl7 = (pack.BikePartsLvl7 > 0) ? BikeManager.RandomizeBikePartRewards(pack.BikePartsLvl7, 5, false, BikePartType.FRAME, 1000, 7) : new List<BikePartItemReward>();
                List<BikePartItemReward> bikePartsLvl8 = (pack.BikePartsLvl8 > 0) ? BikeManager.RandomizeBikePartRewards(pack.BikePartsLvl8, 5, false, BikePartType.FRAME, 1000, 8) : new List<BikePartItemReward>();
                List<BikePartItemReward> bikePartsLvl9 = (pack.BikePartsLvl9 > 0) ? BikeManager.RandomizeBikePartRewards(pack.BikePartsLvl9, 5, false, BikePartType.FRAME, 1000, 9) : new List<BikePartItemReward>();
                List<BikePartItemReward> bikePartsLvl10 = (pack.BikePartsLvl10 > 0) ? BikeManager.RandomizeBikePartRewards(pack.BikePartsLvl10, 5, false, BikePartType.FRAME, 1000, 10) : new List<BikePartItemReward>();
                List<BikePartItemReward> allParts = new List<BikePartItemReward>();
                allParts.AddRange(bikePartsLvl2);
                allParts.AddRange(bikePartsLvl3);
                allParts.AddRange(bikePartsLvl4);
                allParts.AddRange(bikePartsLvl5);
                allParts.AddRange(bikePartsLvl6);
                allParts.AddRange(bikePartsLvl7);
                allParts.AddRange(bikePartsLvl8);
                allParts.AddRange(bikePartsLvl9);
                allParts.AddRange(bikePartsLvl10);

                // Currencies use the keys C_SOFT and C_HARD and are added only when positive.
                ItemsCollection itemsToClaim = new ItemsCollection();
                if (softCurrencyReward > 0)
                {
                    itemsToClaim.Add("C_SOFT", (uint)softCurrencyReward);
                }

                if (hardCurrencyReward > 0)
                {
                    itemsToClaim.Add("C_HARD", (uint)hardCurrencyReward);
                }

                if (allParts != null)
                {
                    for (int i = 0; i < allParts.Count; i++)
                    {
                        // Null entries, entries without an item and non-positive quantities are
                        // skipped. Rewards sharing an item label are merged by summing, so 2 and 3
                        // of one part become a single entry of 5.
                        if (allParts[i] != null && allParts[i].Quantity > 0 && allParts[i].Item != null)
                        {
                            if (itemsToClaim.ContainsKey(allParts[i].Item.label))
                            {
                                itemsToClaim[allParts[i].Item.label] += (uint)allParts[i].Quantity;
                            }
                            else
                            {
                                itemsToClaim.Add(allParts[i].Item.label, (uint)allParts[i].Quantity);
                            }
                        }
                    }
                }

                if (itemsToClaim != null && itemsToClaim.Count > 0)
                {
                    // The waiting popup is shown before the asynchronous AddItems call and hidden
                    // again in both its success and failure branches.
                    Helpers.ShowWaitingPopup(true);
                    global::TdF.Player.PlayerInventory.Instance.AddItems(itemsToClaim, (bool itemsAdded) =>
                    {
                        if (itemsAdded)
                        {
                            // The popup's close callback returns to the main menu scene only when
                            // no bike-parts event is still ongoing.
                            ScreenManager.Instance.BikePartsEventClaimPopup.Setup(_callback: () =>
                            {
                                if (!Singleton<GameDataManager>.Instance.MultiplayerStateData.IsBikePartsEventOngoing())
                                {
                                    SceneRedirector.LoadScene("MainMenu", "menu-scene");
                                }
                            }, popupTitleLocId: packId, bikePartsReward: allParts, softReward: softCurrencyReward, hardReward: hardCurrencyReward);
                            // Player event data is updated before the current event is cleared,
                            // and the save comes after both, so the cleared state is what gets
                            // stored.
                            Singleton<GameDataManager>.Instance.MultiplayerStateData.UpdatePlayerBikePartsEventData();

                            //clear level as event is over
                            Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentBikePartsEventData = null;

                            Singleton<GameDataManager>.Instance.MultiplayerStateData.Save();

                            if (ScreenManager.Instance != null)
                            {
                                (ScreenManager.Instance as TDFScreenManager).topUI.refresh();
                            }

                            Helpers.ShowWaitingPopup(false);

                            if (callback != null)
                            {
                                callback(true);
                            }
                        }
                        else
                        {
                            // On this path the current event is not cleared and nothing is saved.
                            // The error is logged, passed to PlayliveManager, and the callback
                            // receives false.
                            var message = "BikePartsEventData::ClaimEventRewardsAndFinish - unidentified error";
                            Debug.LogError(message);
                            PlayliveManager.Instance.HandleErrors(new Exception(message));
                            Helpers.ShowWaitingPopup(false);
                            if (callback != null)
                            {
                                callback(false);
                            }
                        }
                    }, null, null);
                }
                else
                {
                    // Reached when a tier was met but produced nothing to add. The player's event
                    // data is updated, but the current event is not cleared.
                    Debug.LogError("BikePartsEventData::ClaimEventRewardsAndFinish - no rewards to claim!");
                    Singleton<GameDataManager>.Instance.MultiplayerStateData.UpdatePlayerBikePartsEventData();

                    if (callback != null)
                    {
                        callback(false);
                    }
                }
            }
            else
            {
                // Without a reached tier nothing is granted, and only the player's event data is
                // updated.
                Singleton<GameDataManager>.Instance.MultiplayerStateData.UpdatePlayerBikePartsEventData();
            }
        }

        public void SendEventAnalytics(string wonPackName, int softCurrencyReward, int hardCurrencyReward)
        {
            if (StaticData != null)
            {
                // The tier is reported three ways: the raw score, an event whose name carries the
                // tier number, and a generic tier event.
                int scoreTier = StaticData.GetScoreTierReachedFromScore(CurrentScore);
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikePartsEvent:ScoreAmount", CurrentScore);
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikePartsEvent:ScoreTier" + scoreTier.ToString(), scoreTier);
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikePartsEvent:ScoreTier", scoreTier);

                // NoPackReceived is 1 when no pack name is given. Otherwise each of the five tier
                // packs gets an event valued 1 if it is the won pack and 0 if not.
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikePartsEvent:PacksRewards:NoPackReceived", wonPackName == null ? 1 : 0);
                if (wonPackName != null)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikePartsEvent:PacksRewards:" + StaticData.RewardLevel5.RewardPack.PackId, StaticData.RewardLevel5.RewardPack.PackId.Equals(wonPackName) ? 1 : 0);
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikePartsEvent:PacksRewards:" + StaticData.RewardLevel4.RewardPack.PackId, StaticData.RewardLevel4.RewardPack.PackId.Equals(wonPackName) ? 1 : 0);
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikePartsEvent:PacksRewards:" + StaticData.RewardLevel3.RewardPack.PackId, StaticData.RewardLevel3.RewardPack.PackId.Equals(wonPackName) ? 1 : 0);
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikePartsEvent:PacksRewards:" + StaticData.RewardLevel2.RewardPack.PackId, StaticData.RewardLevel2.RewardPack.PackId.Equals(wonPackName) ? 1 : 0);
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikePartsEvent:PacksRewards:" + StaticData.RewardLevel1.RewardPack.PackId, StaticData.RewardLevel1.RewardPack.PackId.Equals(wonPackName) ? 1 : 0);
                }

                if (softCurrencyReward > 0)
                {
                    // Underscores are stripped from the currency key, so C_SOFT is reported as
                    // CSOFT. Only positive amounts are recorded, as a source flow.
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_SOFT".Replace("_", string.Empty), softCurrencyReward, "Reward", "BikePartsEvent");
                }

                if (hardCurrencyReward > 0)
                {
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_HARD".Replace("_", string.Empty), hardCurrencyReward, "Reward", "BikePartsEvent");
                }
            }
        }
    }
}
