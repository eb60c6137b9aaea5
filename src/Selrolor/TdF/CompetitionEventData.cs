/*
 * Keeps one competition event's progress for the player: the static event definition it belongs
 * to, whether it has started, stage wins toward daily goals and how many of those goal rewards are
 * claimed, saved and loaded as string-valued key/value data. It also fetches the three jersey
 * leaderboards and the player's Score on each through sequential callback chains, caching them in
 * private fields. The rank and score properties, score submissions, leaderboard slices and reward
 * claims all read those cached fields. Leaderboards must therefore be fetched before ranks, and
 * ranks before submitting, showing scores or claiming jersey rewards; otherwise those steps see
 * nulls and skip or return empty results.
 */
using Selrolor.Playlive.Entities;
using TdF.Player;
using GameAnalyticsSDK;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using System.Collections;

namespace Selrolor.TdF
{
    /// <summary>
    /// This class holds parameters for a single competition event.
    /// </summary>
    public class CompetitionEventData
    {
        /// <summary>
        /// Set by Init, or by loading when the saved id matches an entry in the static event list.
        /// A lookup miss sets it to null.
        /// </summary>
        public CompetitionEventStaticData StaticData;

        public bool IsStarted
        {
            get;
            private set;
        }

        /// <summary>
        /// Compared against each DailyGoalRewards entry's participationsNeeded to decide which
        /// daily-goal rewards are earned.
        /// </summary>
        public int StageVictoriesForDailyGoal;
        /// <summary>
        /// Counts daily-goal rewards already granted, in 1-based order. Reward i is only claimable
        /// while i is greater than this value.
        /// </summary>
        public int StageVictoriesRewardsClaimed
        {
            get;
            private set;
        }

        //Leaderboards references
        private Leaderboard yellowJerseyLeaderboard;
        /// <summary>
        /// Set by FetchLeaderboards like the yellow field and left null when its request failed. A
        /// null board makes submits for that jersey skip and its score queries return an empty
        /// list.
        /// </summary>
        private Leaderboard greenJerseyLeaderboard;
        private Leaderboard polkaDotJerseyLeaderboard;

        //Rank of the player at certain leaderboards
        //! Null means that the player doesn't participate at the leaderboard (and therefore can't view leaderboards - watch out for bugs)
        private Score yellowRank = null;
        /// <summary>
        /// Replaced by each successful submit callback and by FetchCurrentLeaderboardsRanks, which
        /// stores null when the board is missing or the request fails.
        /// </summary>
        private Score greenRank = null;
        private Score polkaRank = null;

        /// <summary>
        /// Derived from the cached Score, so it reflects the last fetch or submit, not the live
        /// leaderboard.
        /// </summary>
        public int YellowRank
        {
            get
            {
                return MultiEventData.GetPlayerRank(yellowRank);
            }
        }

        public int GreenRank
        {
            get
            {
                return MultiEventData.GetPlayerRank(greenRank);
            }
        }

        public int PolkaRank
        {
            get
            {
                return MultiEventData.GetPlayerRank(polkaRank);
            }
        }

        /// <summary>
        /// SubmitScores and SubmitZeroScores read a negative value here as the player having no
        /// entry on that board yet.
        /// </summary>
        public int YellowScore
        {
            get
            {
                return MultiEventData.GetPlayerScore(yellowRank);
            }
        }

        public int GreenScore
        {
            get
            {
                return MultiEventData.GetPlayerScore(greenRank);
            }
        }

        public int PolkaScore
        {
            get
            {
                return MultiEventData.GetPlayerScore(polkaRank);
            }
        }

        /// <summary>
        /// StaticData stays null until Init or one of the load methods sets it.
        /// </summary>
        public CompetitionEventData()
        {
            IsStarted = false;
        }

        /// <summary>
        /// Resets the counters and the started flag, so calling it again on a used instance starts
        /// the event from scratch.
        /// </summary>
        public void Init(CompetitionEventStaticData staticData)
        {
            if (staticData == null)
            {
                // Only logged; the null is still stored and the counters are still reset.
                Debug.LogError("Competition event static data is null! This should never be the case!");
            }

            StaticData = staticData;
            IsStarted = false;
            StageVictoriesForDailyGoal = 0;
            StageVictoriesRewardsClaimed = 0;
        }

        /// <summary>
        /// Wraps the dictionary in a Hashtable because that is what MiniJSON encodes.
        /// </summary>
        public string SaveToJSON()
        {
            return MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternal(false)));
        }

        /// <summary>
        /// Returns the raw dictionary so a caller can embed it inside a larger JSON object.
        /// </summary>
        public Dictionary<string, object> SaveToJSONObject()
        {
            return SaveToJSONInternal(true);
        }

        /// <summary>
        /// Every value is written as a string, and LoadFromJSONInternal parses them back with
        /// ToString and Parse. For example, a started event with 3 wins and 1 claim yields start
        /// "True", wins "3", claimed "1". StaticData must be set first, because its EventID is
        /// read.
        /// </summary>
        public Dictionary<string, object> SaveToJSONInternal(bool asObject)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();

            data.Add("id", StaticData.EventID);
            data.Add("start", IsStarted.ToString());
            data.Add("wins", StageVictoriesForDailyGoal.ToString());
            data.Add("claimed", StageVictoriesRewardsClaimed.ToString());

            return data;
        }

        /// <summary>
        /// A null string or one that decodes to null leaves every field unchanged.
        /// </summary>
        public void LoadFromJSON(string json)
        {
            if(json != null)
            {
                Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
                if (data != null)
                {
                    LoadFromJSONInternal(data);
                }
            }
        }

        /// <summary>
        /// Input that is not a Dictionary&lt;string, object&gt; is ignored. A valid dictionary is
        /// copied into a Hashtable so both load paths share one parser.
        /// </summary>
        public void LoadFromJSONObject(object json)
        {
            if(json != null && json is Dictionary<string, object>)
            {
                Dictionary<string, object> dictionary = json as Dictionary<string, object>;
                LoadFromJSONInternal(new Hashtable(dictionary));
            }
        }

        /// <summary>
        /// Each key is optional, and a missing key keeps the field's current value. Malformed
        /// "start", "wins" or "claimed" values make Parse throw.
        /// </summary>
        private void LoadFromJSONInternal(Hashtable data)
        {
            if (data != null)
            {
                if (data.ContainsKey("id"))
                {
                    string eventId = data["id"].ToString();
                    // List.Find returns null when no event has this id, so an unknown id replaces
                    // any previous StaticData with null.
                    StaticData = GameDataManager.Instance.CompetitionEventStaticDataList.Find(ev => ev.EventID == eventId);
                }

                if (data.ContainsKey("start"))
                {
                    IsStarted = bool.Parse(data["start"].ToString());
                }

                if (data.ContainsKey("wins"))
                {
                    StageVictoriesForDailyGoal = int.Parse(data["wins"].ToString());
                }

                if (data.ContainsKey("claimed"))
                {
                    StageVictoriesRewardsClaimed = int.Parse(data["claimed"].ToString());
                }
            }
        }

        /// <summary>
        /// Only flips the flag; it persists when the instance is next saved.
        /// </summary>
        public void StartEvent()
        {
            IsStarted = true;
        }

        public void LaunchStage()
        {
        }

        /// <summary>
        /// The arguments are increments added to the cached totals. For example, a cached
        /// YellowScore of 120 and yellowScore 30 submit 150. The callback then replaces the cached
        /// Score so the next call adds to 150. Boards where the player has no entry (negative
        /// score) are skipped; SubmitZeroScores creates those entries.
        /// </summary>
        public void SubmitScores(int yellowScore, int greenScore, int polkaScore)
        {
            //Postpone submit results until player boots the game and the event is outdated
            if (GameDataManager.Instance.MultiplayerStateData.IsCompetitionEventOutdated())
            {
                // Nothing is submitted and the cached Score entries stay as they are.
                return;
            }

            //Submit scores
            if (YellowScore >= 0)
            {
                if (yellowJerseyLeaderboard != null)
                {
                    MultiEventData.SubmitScoreToLeaderboard(yellowJerseyLeaderboard, YellowScore + yellowScore, delegate (Score score)
                    {
                        yellowRank = score;
                    });
                }
            }

            if (GreenScore >= 0)
            {
                if (greenJerseyLeaderboard != null)
                {
                    MultiEventData.SubmitScoreToLeaderboard(greenJerseyLeaderboard, GreenScore + greenScore, delegate (Score score)
                    {
                        greenRank = score;
                    });
                }
            }

            if (PolkaScore >= 0)
            {
                if (polkaDotJerseyLeaderboard != null)
                {
                    MultiEventData.SubmitScoreToLeaderboard(polkaDotJerseyLeaderboard, PolkaScore + polkaScore, delegate (Score score)
                    {
                        polkaRank = score;
                    });
                }
            }
        }

        /// <summary>
        /// Registers the player with a score of 0 only on boards where the cached score is
        /// negative. This gives later SubmitScores calls a base to add to; boards that already have
        /// an entry are left alone.
        /// </summary>
        public void SubmitZeroScores()
        {
            //Postpone submit results until player boots the game and the event is outdated
            if (GameDataManager.Instance.MultiplayerStateData.IsCompetitionEventOutdated())
            {
                return;
            }

            //Submit scores
            if (YellowScore < 0)
            {
                if (yellowJerseyLeaderboard != null)
                {
                    MultiEventData.SubmitScoreToLeaderboard(yellowJerseyLeaderboard, 0, delegate (Score score)
                    {
                        yellowRank = score;
                    });
                }
            }

            if (GreenScore < 0)
            {
                if (greenJerseyLeaderboard != null)
                {
                    MultiEventData.SubmitScoreToLeaderboard(greenJerseyLeaderboard, 0, delegate (Score score)
                    {
                        greenRank = score;
                    });
                }
            }

            if (PolkaScore < 0)
            {
                if (polkaDotJerseyLeaderboard != null)
                {
                    MultiEventData.SubmitScoreToLeaderboard(polkaDotJerseyLeaderboard, 0, delegate (Score score)
                    {
                        polkaRank = score;
                    });
                }
            }
        }

        /// <summary>
        /// Uses the cached rank, so FetchCurrentLeaderboardsRanks should have run for this to
        /// include the player's neighbourhood.
        /// </summary>
        public void GetYellowScores(Action<List<Score>> callback)
        {
            GetNeededScores(yellowJerseyLeaderboard, YellowRank, callback);
        }

        public void GetGreenScores(Action<List<Score>> callback)
        {
            GetNeededScores(greenJerseyLeaderboard, GreenRank, callback);
        }

        public void GetPolkaScores(Action<List<Score>> callback)
        {
            GetNeededScores(polkaDotJerseyLeaderboard, PolkaRank, callback);
        }

        /// <summary>
        /// Builds up to six distinct entries: up to three from the top, then entries near the
        /// player, then the rest of the top list to fill gaps, all sorted by rank. A null
        /// leaderboard yields an empty list. Without a positive player rank, the top query's result
        /// is returned as it came.
        /// </summary>
        public void GetNeededScores(Leaderboard leaderboard, int playerRank, Action<List<Score>> callback)
        {
            if (leaderboard == null)
            {
                if (callback != null)
                {
                    callback(new List<Score>());
                }

                return;
            }

            //First get top scores
            MultiEventData.GetScores(leaderboard, 6, 0, delegate (List<Score> topScores)
            {
                //Then get scores which players can be closest to (if the player has no rank, then instead of this query we show only top scores)
                if (playerRank > 0)
                {
                    // Starts the second query three places above the player; for example, rank 10
                    // passes 7.
                    MultiEventData.GetScores(leaderboard, 6, playerRank - 3, delegate (List<Score> closeToPlayerScores)
                    {
                        List<Score> scores = new List<Score>();

                        //First of all let's add top 3
                        if (topScores != null)
                        {
                            for (int i = 0; i < topScores.Count; i++)
                            {
                                // Stops after three entries, so this pass keeps at most the top
                                // three distinct profiles.
                                if (scores.Count > 2)
                                {
                                    break;
                                }

                                // Entries without a ProfileId are skipped, because duplicates are
                                // detected by ProfileId.
                                if(topScores[i].ProfileId != null)
                                {
                                    if(scores.Find(s => (s.ProfileId != null && s.ProfileId.Equals(topScores[i].ProfileId))) == null)
                                    {
                                        scores.Add(topScores[i]);
                                    }
                                }
                            }
                        }

                        //Then let's add close scores, but avoid duplicates
                        if (closeToPlayerScores != null)
                        {
                            for (int i = 0; i < closeToPlayerScores.Count; i++)
                            {
                                // Caps the combined list at six entries.
                                if (scores.Count > 5)
                                {
                                    break;
                                }

                                if (closeToPlayerScores[i].ProfileId != null)
                                {
                                    if (scores.Find(s => (s.ProfileId != null && s.ProfileId.Equals(closeToPlayerScores[i].ProfileId))) == null)
                                    {
                                        scores.Add(closeToPlayerScores[i]);
                                    }
                                }
                            }
                        }

                        //Let's add the rest of the top scores to see other domestiques instead of duplicates, which were cut off by scores duplication checking
                        if (topScores != null)
                        {
                            // When neighbour entries duplicate the top three, fewer than six
                            // remain. This pass fills the gap with the next top entries not yet
                            // listed.
                            for (int i = 0; i < topScores.Count; i++)
                            {
                                if (scores.Count > 5)
                                {
                                    break;
                                }

                                if (topScores[i].ProfileId != null)
                                {
                                    if (scores.Find(s => (s.ProfileId != null && s.ProfileId.Equals(topScores[i].ProfileId))) == null)
                                    {
                                        scores.Add(topScores[i]);
                                    }
                                }
                            }
                        }

                        //Sort the list according to the rank field of the score
                        if(scores != null && scores.Count > 0)
                        {
                            // Entries with no Rank sort as 0, ahead of every ranked entry.
                            scores = scores.OrderBy(s => (s.Rank.HasValue ? s.Rank : 0)).ToList();
                        }

                        if (callback != null)
                        {
                            callback(scores);
                        }
                    });
                }
                else
                {
                    // This list may be null and is not deduplicated, filtered or sorted.
                    if (callback != null)
                    {
                        callback(topScores);
                    }
                }
            });
        }

        /// <summary>
        /// Fetches only the three boards named in StaticData, without ranks. It reports errors
        /// through errorCallback but still calls callback when the chain ends.
        /// </summary>
        public void FetchLeaderboardsFromStaticData(Action callback, Action<Exception> errorCallback)
        {
            FetchLeaderboards(StaticData.CompetitionLeaderboardNameYellow, StaticData.CompetitionLeaderboardNameGreen, StaticData.CompetitionLeaderboardNamePolka, delegate
            {
                if(callback != null)
                {
                    callback();
                }

            }, errorCallback);
        }

        /// <summary>
        /// Runs the board fetch, then the rank fetch. errorCallback only covers the board requests;
        /// failed rank requests just leave that rank null. callback still runs after failures,
        /// because each failed step passes null onward.
        /// </summary>
        public void FetchCurrentLeaderboardsAndRanks(Action callback, Action<Exception> errorCallback = null)
        {
            FetchCurrentLeaderboards(delegate
            {
                FetchCurrentLeaderboardsRanks(delegate
                {
                    if (callback != null)
                    {
                        callback();
                    }
                });
            }, errorCallback);
        }

        private void FetchCurrentLeaderboards(Action callback, Action<Exception> errorCallback)
        {
            FetchLeaderboards(StaticData.CompetitionLeaderboardNameYellow, StaticData.CompetitionLeaderboardNameGreen, StaticData.CompetitionLeaderboardNamePolka, callback, errorCallback);
        }

        /// <summary>
        /// Requests yellow, then green, then polka, each starting from the previous one's handler.
        /// A failure reports to errorCallback and continues with null, so callback always runs
        /// once, while errorCallback can fire up to three times. The handlers are declared in
        /// reverse order because each lambda captures the next handler, which must already be
        /// assigned.
        /// </summary>
        private void FetchLeaderboards(string yellowName, string greenName, string polkaName, Action callback, Action<Exception> errorCallback)
        {
            Action<Leaderboard> OnGetPolkaLB = delegate (Leaderboard lb)
            {
                polkaDotJerseyLeaderboard = lb;

                if (callback != null)
                {
                    callback();
                }
            };

            Action<Leaderboard> OnGetGreenLB = delegate (Leaderboard lb)
            {
                greenJerseyLeaderboard = lb;

                PlayliveLeaderboardsRequests.GetLeaderboard(polkaName, OnGetPolkaLB, delegate (Exception ex)
                {
                    if (errorCallback != null)
                    {
                        errorCallback(ex);
                    }

                    OnGetPolkaLB(null);
                });
            };

            Action<Leaderboard> OnGetYellowLB = delegate (Leaderboard lb)
            {
                yellowJerseyLeaderboard = lb;

                PlayliveLeaderboardsRequests.GetLeaderboard(greenName, OnGetGreenLB, delegate (Exception ex)
                {
                    if (errorCallback != null)
                    {
                        errorCallback(ex);
                    }

                    OnGetGreenLB(null);
                });
            };

            PlayliveLeaderboardsRequests.GetLeaderboard(yellowName, OnGetYellowLB, delegate (Exception ex)
            {
                if (errorCallback != null)
                {
                    errorCallback(ex);
                }

                OnGetYellowLB(null);
            });
        }

        /// <summary>
        /// Fetches the player's Score on yellow, then green, then polka, using the current profile
        /// Id. A missing board or a failed request stores null for that jersey and moves on, so
        /// callback runs exactly once.
        /// </summary>
        public void FetchCurrentLeaderboardsRanks(Action callback)
        {
            Action<Score> OnGetPolkaRank = delegate (Score score)
            {
                polkaRank = score;

                if (callback != null)
                {
                    callback();
                }
            };

            Action<Score> OnGetGreenRank = delegate (Score score)
            {
                greenRank = score;

                if (polkaDotJerseyLeaderboard != null)
                {
                    PlayliveLeaderboardsRequests.GetScoreOfPlayer(polkaDotJerseyLeaderboard, Singleton<PlayerProfile>.Instance.GetProfile().Id, OnGetPolkaRank, delegate (Exception ex)
                    {
                        OnGetPolkaRank(null);
                    });
                }
                else
                {
                    OnGetPolkaRank(null);
                }
            };

            Action<Score> OnGetYellowRank = delegate (Score score)
            {
                yellowRank = score;

                if (greenJerseyLeaderboard != null)
                {
                    PlayliveLeaderboardsRequests.GetScoreOfPlayer(greenJerseyLeaderboard, Singleton<PlayerProfile>.Instance.GetProfile().Id, OnGetGreenRank, delegate (Exception ex)
                    {
                        OnGetGreenRank(null);
                    });
                }
                else
                {
                    OnGetGreenRank(null);
                }
            };

            if (yellowJerseyLeaderboard != null)
            {
                PlayliveLeaderboardsRequests.GetScoreOfPlayer(yellowJerseyLeaderboard, Singleton<PlayerProfile>.Instance.GetProfile().Id, OnGetYellowRank, delegate (Exception ex)
                {
                    OnGetYellowRank(null);
                });
            }
            else
            {
                OnGetYellowRank(null);
            }
        }

        /// <summary>
        /// Grants jersey rewards only when this is the final event sharing its yellow leaderboard
        /// name. Ranks become items through GetJerseyRewards. callback receives the inventory add's
        /// success, or false when the event is not the last one or there are no rewards.
        /// </summary>
        private void ClaimJerseyRewards(int yellowRank, int greenRank, int polkaDotRank, Action<bool> callback)
        {
            //Claim rewards, but only when this is the last event in whole competition.
            if (IsThisLastEventOfWholeCompetition())
            {
                ItemsCollection allRewards = GetJerseyRewards(yellowRank, greenRank, polkaDotRank);
                if (allRewards.Count > 0)
                {
                    foreach (KeyValuePair<string, uint> pair in allRewards)
                    {
                        // Underscores are removed from item keys for the analytics names; for
                        // example, "a_b" is logged as "ab".
                        GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, pair.Key.Replace("_", string.Empty), pair.Value, "Reward", "CompEventReward");
                        GameAnalytics.NewDesignEvent("CompEvent:Rewards:" + pair.Key.Replace("_", string.Empty), pair.Value);
                    }
                }

                if(StaticData != null)
                {
                    // Reward tiers are logged even when the ranks earned no items.
                    GameAnalytics.NewDesignEvent("CompEvent:CompRewardsTime:RewardTier_" + StaticData.GetRewardTier(yellowRank, JerseyType.TIME_RANKING_JERSEY));
                    GameAnalytics.NewDesignEvent("CompEvent:CompRewardsSprint:RewardTier_" + StaticData.GetRewardTier(greenRank, JerseyType.SPRINT_RANKING_JERSEY));
                    GameAnalytics.NewDesignEvent("CompEvent:CompRewardsMountain:RewardTier_" + StaticData.GetRewardTier(polkaDotRank, JerseyType.MOUNTAIN_RANKING_JERSEY));
                }

                if (allRewards.Count > 0)
                {
                    // The cyclist popup uses the first jersey in yellow, green, polka order whose
                    // prize includes a cyclist.
                    CyclistStaticData rewardCyclist = GetCyclistRewardForRank(yellowRank, JerseyType.TIME_RANKING_JERSEY);
                    if (rewardCyclist == null)
                    {
                        rewardCyclist = GetCyclistRewardForRank(greenRank, JerseyType.SPRINT_RANKING_JERSEY);
                    }
                    if (rewardCyclist == null)
                    {
                        rewardCyclist = GetCyclistRewardForRank(polkaDotRank, JerseyType.MOUNTAIN_RANKING_JERSEY);
                    }

                    if (rewardCyclist != null)
                    {
                        ScreenManager.Instance.SpecialEventCyclistRewardInfoModal.Setup(rewardCyclist, true);
                    }

                    //Get bike part rewards from item collection
                    List<BikePartItemReward> bikeRewards = new List<BikePartItemReward>();
                    // Replaces the empty list allocated above; a null result just skips the popup.
                    bikeRewards = Helpers.GetBikePartsFromItemCollection(allRewards);
                    if (bikeRewards != null && bikeRewards.Count > 0)
                    {
                        ScreenManager.Instance.BikePartsReceivedInfoPopup.Setup(bikeRewards);
                    }

                    //Add all rewards to inventory
                    Singleton<PlayerInventory>.Instance.AddItems(allRewards, delegate (bool success)
                    {
                        if (callback != null)
                        {
                            callback(success);
                        }
                    });
                }
                else if (callback != null)
                {
                    callback(false);
                }
            }
            else if (callback != null)
            {
                callback(false);
            }
        }

        /// <summary>
        /// Merges the three per-jersey rank rewards into one collection. It reads StaticData, so
        /// StaticData must be set.
        /// </summary>
        public ItemsCollection GetJerseyRewards(int yellowRank, int greenRank, int polkaDotRank)
        {
            ItemsCollection allRewards = new ItemsCollection();
            Helpers.AddItemsToItemCollection(ref allRewards, StaticData.GetYellowJerseyRewardForRank(yellowRank));
            Helpers.AddItemsToItemCollection(ref allRewards, StaticData.GetGreenJerseyRewardForRank(greenRank));
            Helpers.AddItemsToItemCollection(ref allRewards, StaticData.GetPolkaDotJerseyRewardForRank(polkaDotRank));

            return allRewards;
        }

        /// <summary>
        /// Jersey rewards are claimed first. Participation rewards follow whatever the jersey
        /// outcome, but callback only reports the jersey claim's success.
        /// </summary>
        public void ClaimRewardsAndFinish(Action<bool> callback)
        {
            ClaimJerseyRewards(YellowRank, GreenRank, PolkaRank, delegate (bool success)
            {
                ClaimParticipationReward(delegate
                {
                    if (callback != null)
                    {
                        callback(success);
                    }
                });
            });
        }

        /// <summary>
        /// rewardIndex becomes the highest 1-based reward whose threshold is met and which is not
        /// yet claimed. Every unclaimed reward up to that index is then granted. With thresholds 1,
        /// 3, 5, four wins and nothing claimed, rewardIndex is 2 and rewards 1 and 2 are granted.
        /// With no such reward, rewardIndex stays -1 and nothing is granted.
        /// </summary>
        public void ClaimParticipationReward(Action callback)
        {
            //See if there is some reward index to give
            int rewardIndex = -1;
            for (int i = 1; i <= StaticData.DailyGoalRewards.Length; i++)
            {
                if (i > StageVictoriesRewardsClaimed && StageVictoriesForDailyGoal >= StaticData.DailyGoalRewards[i - 1].participationsNeeded)
                {
                    rewardIndex = i;
                }
            }

            //Issue reward
            ItemsCollection participationRewards = new ItemsCollection();
            for (int i = 1; i <= rewardIndex; i++)
            {
                if (StaticData.DailyGoalRewards[i - 1] != null && i > StageVictoriesRewardsClaimed)
                {
                    Helpers.AddItemsToItemCollection(ref participationRewards, StaticData.DailyGoalRewards[i - 1].reward);
                    if(StaticData.DailyGoalRewards[i - 1].BikePartsToGive > 0)
                    {
                        // Randomized bike parts are shown in a popup and merged into the same
                        // collection, so they go to the inventory with the rest.
                        List<BikePartItemReward> bikeParts = BikeManager.RandomizeBikePartRewards(StaticData.DailyGoalRewards[i - 1].BikePartsToGive, 6, false);
                        if (bikeParts != null && bikeParts.Count > 0)
                        {
                            ScreenManager.Instance.BikePartsReceivedInfoPopup.Setup(bikeParts);
                            participationRewards = BikeManager.ParseBikeRewardsToItemsCollection(bikeParts, participationRewards);
                        }
                    }
                }
            }

            if (participationRewards.Count > 0)
            {
                Singleton<PlayerInventory>.Instance.AddItems(participationRewards, delegate (bool success)
                {
                    if (success)
                    {
                        // The claimed counter only advances, and is only saved, when the inventory
                        // add succeeds. After a failure the same rewards stay claimable.
                        StageVictoriesRewardsClaimed = rewardIndex;
                        Singleton<PlayerProfile>.Instance.SaveMultiplayerStateData();
                    }

                    if (callback != null)
                    {
                        callback();
                    }
                });

                // Logged right after the add is requested, whatever its outcome.
                foreach (KeyValuePair<string, uint> pair in participationRewards)
                {
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, pair.Key.Replace("_", string.Empty), pair.Value, "Reward", "CompEventParticipationReward");
                }
            }
            else if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Looks the prize up in the current event held by MultiplayerStateData, not in this
        /// instance's StaticData. Returns null when there is no current event or the jersey type
        /// matches none of the three.
        /// </summary>
        public PrizeReward GetRewardsForJersey(int rank, JerseyType jersey)
        {
            if(GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData != null)
            {
                if (jersey == JerseyType.TIME_RANKING_JERSEY)
                {
                    return GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData.StaticData.GetYellowJerseyRewardDataForRank(rank);
                }
                else if (jersey == JerseyType.SPRINT_RANKING_JERSEY)
                {
                    return GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData.StaticData.GetGreenJerseyRewardDataForRank(rank);
                }
                else if (jersey == JerseyType.MOUNTAIN_RANKING_JERSEY)
                {
                    return GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData.StaticData.GetPolkaDotJerseyRewardDataForRank(rank);
                }
            }

            return null;
        }

        public CyclistStaticData GetCyclistRewardForRank(int rank, JerseyType jersey)
        {
            PrizeReward reward = GetRewardsForJersey(rank, jersey);
            // Returns null when StaticData is null, whatever the prize.
            return StaticData != null ? StaticData.GetCyclistRewardFromCollection(reward) : null;
        }

        /// <summary>
        /// Returns the lowest-index claimable reward. With thresholds 1, 3, 5, four wins and
        /// nothing claimed, this returns the first entry, while GetDailyGoalRewardsToClaimIndex
        /// returns 1, the zero-based index of the second.
        /// </summary>
        public ParticipationReward GetParticipationRewardToClaim()
        {
            for (int i = 1; i <= StaticData.DailyGoalRewards.Length; i++)
            {
                if (i > StageVictoriesRewardsClaimed && StageVictoriesForDailyGoal >= StaticData.DailyGoalRewards[i - 1].participationsNeeded)
                {
                    return StaticData.DailyGoalRewards[i - 1];
                }
            }

            return null;
        }

        public bool AreThereDailyGoalRewardsToClaim()
        {
            return GetParticipationRewardToClaim() != null;
        }

        /// <summary>
        /// Same test as ClaimParticipationReward, but it returns the highest claimable zero-based
        /// index, or -1 when none is claimable.
        /// </summary>
        public int GetDailyGoalRewardsToClaimIndex()
        {
            int rewardIndex = -1;
            for (int i = 1; i <= StaticData.DailyGoalRewards.Length; i++)
            {
                if (i > StageVictoriesRewardsClaimed && StageVictoriesForDailyGoal >= StaticData.DailyGoalRewards[i - 1].participationsNeeded)
                {
                    rewardIndex = i - 1;
                }
            }

            return rewardIndex;
        }

        /// <summary>
        /// True when no event in the static list shares this yellow leaderboard name and still ends
        /// after ServerTime.Now. This event itself must therefore have ended. A null list gives
        /// false.
        /// </summary>
        public bool IsThisLastEventOfWholeCompetition()
        {
            string yellowLBName = StaticData.CompetitionLeaderboardNameYellow;
            if(Singleton<GameDataManager>.Instance.CompetitionEventStaticDataList != null)
            {
                return Singleton<GameDataManager>.Instance.CompetitionEventStaticDataList.Find(c => ( c.CompetitionLeaderboardNameYellow.Equals(yellowLBName) && c.EndTime > ServerTime.Now)) == null;
            }

            return false;
        }

        /// <summary>
        /// Requires this event to have ended and be the competition's last. It then checks whether
        /// the cached ranks earn any jersey items, so ranks must be fetched first.
        /// </summary>
        public bool AreThereWholeCompetitionRewardsToClaim()
        {
            if (StaticData.EndTime < ServerTime.Now && IsThisLastEventOfWholeCompetition())
            {
                ItemsCollection jerseyRewards = GetJerseyRewards(YellowRank, GreenRank, PolkaRank);
                return jerseyRewards != null && jerseyRewards.Count > 0;
            }

            return false;
        }
    }
}
