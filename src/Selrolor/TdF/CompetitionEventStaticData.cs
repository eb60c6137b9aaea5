/*
 * Holds one competition event's configuration, including three jersey prize tables and the daily
 * goal rewards, and works out what a finishing rank earns. A rank matches a PrizeReward when it
 * lies between HighThreshold and LowThreshold inclusive, and the first matching entry in array
 * order is used. GetJerseyRewardForRank and GetJerseyRewardDataForRank multiply each reward amount
 * by the player's level, and the first also adds bike part rewards. The remaining helpers inspect
 * the unscaled tables for a cyclist reward of a given league, or for currency and bike part
 * rewards in the daily goals.
 */
using System;

using Selrolor.Playlive.Entities;
using System.Collections.Generic;
using TdF.ResourcesManagement;

namespace Selrolor.TdF
{
    public class CompetitionEventStaticData
    {
        public string EventID;
        public DateTime StartTime;
        public DateTime EndTime;
        public int StaminaCost;
        public int MatchmakingSystemId;
        public string CompetitionLeaderboardNameYellow;
        public string CompetitionLeaderboardNameGreen;
        public string CompetitionLeaderboardNamePolka;

        public CompetitionType Type;
        public string CompetitionEventName;
        public int StageEventParam;
        public string EndCity;
        public string EventName;
        public string EventNameShort;
        public int RewardsHighlightType;
        public string RewardsDescriptionLocalizationID;
        public bool ShowLogo;
        public string ButtonImageName;
        public string ButtonImageBundleName;
        public int ButtonImageOffset;
        public string PopupImageName;
        public string PopupImageBundleName;

        public long StageEtapeId;

        //weather
        public int WeatherId;
        public WeatherConfigStaticData WeatherConfigReference;

        /// <summary>
        /// Each array is a list of rank ranges where a smaller rank number is a better place, so
        /// HighThreshold holds the lower number. Example: HighThreshold 1 and LowThreshold 3 cover
        /// ranks 1, 2 and 3.
        /// </summary>
        public PrizeReward[] YellowJerseyCompRewards;
        public PrizeReward[] GreenJerseyCompRewards;
        public PrizeReward[] PolkaDotJerseyCompRewards;

        public ParticipationReward[] DailyGoalRewards;

        /// <summary>
        /// Builds a new ItemsCollection rather than changing the table entry, multiplying every
        /// amount by the player level cast to uint. Example: 50 of an item at player level 4
        /// becomes 200. Returns null when no range covers the rank.
        /// </summary>
        public static ItemsCollection GetJerseyRewardForRank(int rank, PrizeReward[] rewards)
        {
            foreach (PrizeReward pr in rewards)
            {
                if (rank <= pr.LowThreshold && rank >= pr.HighThreshold)
                {
                    ItemsCollection ret = new ItemsCollection();
                    foreach (KeyValuePair<string, uint> item in pr.reward)
                    {
                        ret.Add(item.Key, item.Value * (uint)GameDataManager.Instance.PlayerStateData.Level);
                    }

                    // When the entry overrides the bike reward count, that many bike part rewards
                    // are requested from BikeManager with fixed arguments and merged into the
                    // collection. A null or empty result leaves the collection as it was.
                    if (pr.bikeRewardsCountOverride > 0)
                    {
                        List<BikePartItemReward> bikeRewards = BikeManager.RandomizeBikePartRewards(pr.bikeRewardsCountOverride, 6, false, BikePartType.FRAME, 1000, -1, false);
                        if (bikeRewards != null && bikeRewards.Count > 0)
                        {
                            ret = BikeManager.ParseBikeRewardsToItemsCollection(bikeRewards, ret);
                        }
                    }
                    return ret;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the one-based position of the matching range, or 0 if none matches. The sprint
        /// jersey uses the green rewards, the mountain jersey the polka dot rewards, and any other
        /// jersey type the yellow rewards.
        /// </summary>
        public int GetRewardTier(int rank, JerseyType jerseyType)
        {
            var rewards = YellowJerseyCompRewards;
            if (jerseyType == JerseyType.SPRINT_RANKING_JERSEY)
                rewards = GreenJerseyCompRewards;
            if (jerseyType == JerseyType.MOUNTAIN_RANKING_JERSEY)
                rewards = PolkaDotJerseyCompRewards;
            // Ranges are tested in order and the first hit wins. Example: with ranges 1–1, 2–5 and
            // 6–10, rank 4 matches at i = 1 and the method returns 2.
            for (int i = 0; i < rewards.Length; i++)
            {
                if (rank <= rewards[i].LowThreshold && rank >= rewards[i].HighThreshold)
                {
                    return i + 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// get items collection from yellow jersey rank reward
        /// </summary>
        public ItemsCollection GetYellowJerseyRewardForRank(int rank)
        {
            return GetJerseyRewardForRank(rank, YellowJerseyCompRewards);
        }

        /// <summary>
        /// get items collection from green jersey rank reward
        /// </summary>
        public ItemsCollection GetGreenJerseyRewardForRank(int rank)
        {
            return GetJerseyRewardForRank(rank, GreenJerseyCompRewards);
        }

        /// <summary>
        ///  get items collection from polka dot jersey rank reward
        /// </summary>
        public ItemsCollection GetPolkaDotJerseyRewardForRank(int rank)
        {
            return GetJerseyRewardForRank(rank, PolkaDotJerseyCompRewards);
        }




        /// <summary>
        /// Uses the same matching and level scaling as GetJerseyRewardForRank. It returns a new
        /// PrizeReward that copies the thresholds, bike count override and multiplier, and it adds
        /// no bike part rewards.
        /// </summary>
        public static PrizeReward GetJerseyRewardDataForRank(int rank, PrizeReward[] rewards)
        {
            foreach (PrizeReward pr in rewards)
            {
                if (rank <= pr.LowThreshold && rank >= pr.HighThreshold)
                {
                    ItemsCollection ret = new ItemsCollection();
                    foreach (KeyValuePair<string, uint> item in pr.reward)
                    {
                        ret.Add(item.Key, item.Value * (uint)GameDataManager.Instance.PlayerStateData.Level);
                    }

                    return new PrizeReward(pr.LowThreshold, pr.HighThreshold, ret, pr.bikeRewardsCountOverride, pr.rewardMultiplierByXPLevel);
                }
            }
            return null;
        }

        /// <summary>
        /// These three wrappers pick the yellow, green or polka dot table.
        /// </summary>
        public PrizeReward GetYellowJerseyRewardDataForRank(int rank)
        {
            return GetJerseyRewardDataForRank(rank, YellowJerseyCompRewards);
        }

        public PrizeReward GetGreenJerseyRewardDataForRank(int rank)
        {
            return GetJerseyRewardDataForRank(rank, GreenJerseyCompRewards);
        }

        public PrizeReward GetPolkaDotJerseyRewardDataForRank(int rank)
        {
            return GetJerseyRewardDataForRank(rank, PolkaDotJerseyCompRewards);
        }

        /// <summary>
        /// Checks the yellow, then green, then polka dot tables, and stops at the first cyclist
        /// reward in the given league.
        /// </summary>
        public bool MainRewardsContainCyclist(LeagueCategory league)
        {
            if (RewardContainsCyclist(YellowJerseyCompRewards, league) == true)
                return true;
            if (RewardContainsCyclist(GreenJerseyCompRewards, league) == true)
                return true;
            if (RewardContainsCyclist(PolkaDotJerseyCompRewards, league) == true)
                return true;
            return false;
        }

        /// <summary>
        /// A null table counts as having no cyclist.
        /// </summary>
        private bool RewardContainsCyclist(PrizeReward[] rewards, LeagueCategory league)
        {
            if (rewards != null)
            {
                for (int i = 0; i < rewards.Length; i++)
                {
                    CyclistStaticData cyclistData = GetCyclistRewardFromCollection(rewards[i]);
                    if (cyclistData != null && cyclistData.LeagueLevel == league)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the unscaled reward collection and stops at the first key containing "I_Cyclist_",
        /// even if no cyclist matches it. Example: "I_Cyclist_42" becomes 42, and the cyclist with
        /// that id is looked up.
        /// </summary>
        public CyclistStaticData GetCyclistRewardFromCollection(PrizeReward rewardSetup)
        {
            if (rewardSetup != null && rewardSetup.reward != null)
            {
                ItemsCollection itemsCollection = rewardSetup.reward;
                foreach (KeyValuePair<string, uint> item in itemsCollection)
                {
                    if (item.Key.Contains("I_Cyclist_") == true)
                    {
                        string cyclistIdString = item.Key.Replace("I_Cyclist_", string.Empty);
                        int cyclistIdValue = -1;
                        // When the parse fails, TryParse sets the value to 0 and overwrites the
                        // -1, so the lookup then searches for id 0.
                        int.TryParse(cyclistIdString, out cyclistIdValue);

                        return GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == cyclistIdValue);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// is daily goal rewards contain soft currency?
        /// </summary>
        public bool DailyGoalRewardsContainSoftCurrency()
        {
            if (DailyGoalRewards != null)
            {
                for (int i = 0; i < DailyGoalRewards.Length; i++)
                {
                    if (DailyGoalRewards[i].reward.ContainsKey("C_SOFT") && DailyGoalRewards[i].reward["C_SOFT"] > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// is daily goal rewards contain hard currency?
        /// </summary>
        public bool DailyGoalRewardsContainHardCurrency()
        {
            if (DailyGoalRewards != null)
            {
                for (int i = 0; i < DailyGoalRewards.Length; i++)
                {
                    if (DailyGoalRewards[i].reward.ContainsKey("C_HARD") && DailyGoalRewards[i].reward["C_HARD"] > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// is daily goal rewards contain bike parts?
        /// </summary>
        public bool DailyGoalRewardsContainBikeParts()
        {
            if (DailyGoalRewards != null)
            {
                for (int i = 0; i < DailyGoalRewards.Length; i++)
                {
                    if (DailyGoalRewards[i].BikePartsToGive > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }


}
