using System;
using System.Collections;
using System.Collections.Generic;
using Selrolor.FenvaLin;
using Selrolor.Playlive.Entities;
using Selrolor.TdF;
using TdF.Player;
using TdF.ResourcesManagement;
using UnityEngine;

/// <summary>
/// The player's part in one weekly or one-day event: participations, claimed participation
/// tiers and the three jersey leaderboards (time, sprint and mountain) the player's points go to.
/// Counters are saved with the multiplayer state; leaderboards and ranks live in memory and are
/// fetched again after loading. Also holds the leaderboard helpers the other events share.
/// </summary>
public class MultiEventData
{
    public MultiEventStaticData StaticData;
    public TournamentType TournamentType;

    public bool IsStarted { get; private set; }
    public int ParticipationsInTotal { get; private set; }
    public int ParticipationRewardsClaimed { get; private set; }

    private Leaderboard yellowJerseyLeaderboard;
    private Leaderboard greenJerseyLeaderboard;
    private Leaderboard polkaDotJerseyLeaderboard;

    // Null means the player has no entry on that leaderboard yet.
    private Score yellowRank;
    private Score greenRank;
    private Score polkaRank;

    public int YellowRank => GetPlayerRank(yellowRank);
    public int GreenRank => GetPlayerRank(greenRank);
    public int PolkaRank => GetPlayerRank(polkaRank);
    public int YellowScore => GetPlayerScore(yellowRank);
    public int GreenScore => GetPlayerScore(greenRank);
    public int PolkaScore => GetPlayerScore(polkaRank);

    public void Init(MultiEventStaticData staticData, TournamentType tournamentType)
    {
        if (staticData == null) Debug.LogError("Multi event static data is null! This should never be the case!");
        StaticData = staticData;
        TournamentType = tournamentType;
        IsStarted = false;
        ParticipationsInTotal = 0;
        ParticipationRewardsClaimed = 0;
    }

    public void StartEvent()
    {
        IsStarted = true;
    }

    public bool CanLaunchStage()
    {
        return StaticData.MaxtotalParticipations <= 0 || ParticipationsInTotal < StaticData.MaxtotalParticipations;
    }

    public void LaunchStage()
    {
        if (CanLaunchStage()) ParticipationsInTotal++;
    }

    #region json
    public Dictionary<string, object> SaveToJSONObject()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("id", StaticData.EventID);
        data.Add("type", (int)TournamentType);
        data.Add("start", IsStarted.ToString());
        data.Add("parts", ParticipationsInTotal.ToString());
        data.Add("claimed", ParticipationRewardsClaimed.ToString());
        return data;
    }

    /// <summary>
    /// The event is looked up by id in the list of its tournament type; an unknown id leaves
    /// StaticData null.
    /// </summary>
    public void LoadFromJSONObject(object json)
    {
        Hashtable data = json is Dictionary<string, object> ? new Hashtable(json as Dictionary<string, object>) : json as Hashtable;
        if (data == null) return;
        if (data.ContainsKey("type")) TournamentType = (TournamentType)Convert.ToInt32(data["type"]);
        if (data.ContainsKey("id"))
        {
            string eventId = data["id"].ToString();
            StaticData = MultiplayerStateData.GetStaticDataList(TournamentType).Find(e => e.EventID == eventId);
        }
        if (data.ContainsKey("start")) IsStarted = bool.Parse(data["start"].ToString());
        if (data.ContainsKey("parts")) ParticipationsInTotal = int.Parse(data["parts"].ToString());
        if (data.ContainsKey("claimed")) ParticipationRewardsClaimed = int.Parse(data["claimed"].ToString());
    }
    #endregion

    #region leaderboards
    private string LeaderboardName(string jersey)
    {
        return PlayliveManager.GetLeaderBoardNameFromDates(StaticData.StartTime, StaticData.EndTime, "LB_MULTI_EVENT_" + StaticData.EventID + "_" + jersey);
    }

    public void FetchLeaderboardsFromStaticData(Action callback, Action<Exception> errorCallback)
    {
        FetchLeaderboards(callback, errorCallback);
    }

    public void FetchCurrentLeaderboardsAndRanks(Action callback, Action<Exception> errorCallback = null)
    {
        FetchLeaderboards(() => FetchCurrentLeaderboardsRanks(callback), errorCallback);
    }

    /// <summary>
    /// Yellow, green and polka are fetched one after another; a failed one is reported and left
    /// null, and the callback still runs once at the end.
    /// </summary>
    private void FetchLeaderboards(Action callback, Action<Exception> errorCallback)
    {
        GetLeaderboardOrNull(LeaderboardName("YELLOW"), errorCallback, yellow =>
        {
            yellowJerseyLeaderboard = yellow;
            GetLeaderboardOrNull(LeaderboardName("GREEN"), errorCallback, green =>
            {
                greenJerseyLeaderboard = green;
                GetLeaderboardOrNull(LeaderboardName("POLKA"), errorCallback, polka =>
                {
                    polkaDotJerseyLeaderboard = polka;
                    callback?.Invoke();
                });
            });
        });
    }

    private static void GetLeaderboardOrNull(string name, Action<Exception> errorCallback, Action<Leaderboard> next)
    {
        PlayliveLeaderboardsRequests.GetLeaderboard(name, next, ex =>
        {
            errorCallback?.Invoke(ex);
            next(null);
        });
    }

    public void FetchCurrentLeaderboardsRanks(Action callback)
    {
        GetRankOrNull(yellowJerseyLeaderboard, yellow =>
        {
            yellowRank = yellow;
            GetRankOrNull(greenJerseyLeaderboard, green =>
            {
                greenRank = green;
                GetRankOrNull(polkaDotJerseyLeaderboard, polka =>
                {
                    polkaRank = polka;
                    callback?.Invoke();
                });
            });
        });
    }

    private static void GetRankOrNull(Leaderboard leaderboard, Action<Score> next)
    {
        if (leaderboard == null)
        {
            next(null);
            return;
        }
        PlayliveLeaderboardsRequests.GetScoreOfPlayer(leaderboard, Singleton<PlayerProfile>.Instance.GetProfile().Id, next, ex => next(null));
    }

    /// <summary>
    /// Puts the player on every jersey leaderboard not joined yet, with 0 points.
    /// </summary>
    public void SubmitZeroScores()
    {
        if (YellowScore < 0 && yellowJerseyLeaderboard != null) SubmitScoreToLeaderboard(yellowJerseyLeaderboard, 0, s => yellowRank = s);
        if (GreenScore < 0 && greenJerseyLeaderboard != null) SubmitScoreToLeaderboard(greenJerseyLeaderboard, 0, s => greenRank = s);
        if (PolkaScore < 0 && polkaDotJerseyLeaderboard != null) SubmitScoreToLeaderboard(polkaDotJerseyLeaderboard, 0, s => polkaRank = s);
    }

    /// <summary>
    /// Adds a race's victories and points to every jersey leaderboard the player has joined.
    /// </summary>
    public void SubmitScores(int yellowScore, int greenScore, int polkaScore)
    {
        if (YellowScore >= 0 && yellowJerseyLeaderboard != null) SubmitScoreToLeaderboard(yellowJerseyLeaderboard, YellowScore + yellowScore, s => yellowRank = s);
        if (GreenScore >= 0 && greenJerseyLeaderboard != null) SubmitScoreToLeaderboard(greenJerseyLeaderboard, GreenScore + greenScore, s => greenRank = s);
        if (PolkaScore >= 0 && polkaDotJerseyLeaderboard != null) SubmitScoreToLeaderboard(polkaDotJerseyLeaderboard, PolkaScore + polkaScore, s => polkaRank = s);
    }

    public void GetYellowScores(int limit, int offset, Action<List<Score>> callback)
    {
        GetScores(yellowJerseyLeaderboard, limit, offset, callback);
    }

    public void GetGreenScores(int limit, int offset, Action<List<Score>> callback)
    {
        GetScores(greenJerseyLeaderboard, limit, offset, callback);
    }

    public void GetPolkaScores(int limit, int offset, Action<List<Score>> callback)
    {
        GetScores(polkaDotJerseyLeaderboard, limit, offset, callback);
    }
    #endregion

    #region rewards
    public uint GetMyYellowJerseyCurrencyReward(string currency) => GetMyJerseyCurrencyReward(StaticData.GetYellowJerseyRewardForRank(YellowRank, TournamentType), currency);
    public uint GetMyGreenJerseyCurrencyReward(string currency) => GetMyJerseyCurrencyReward(StaticData.GetGreenJerseyRewardForRank(GreenRank, TournamentType), currency);
    public uint GetMyPolkaJerseyCurrencyReward(string currency) => GetMyJerseyCurrencyReward(StaticData.GetPolkaDotJerseyRewardForRank(PolkaRank, TournamentType), currency);
    public uint GetMyYellowJerseyChancesReward() => GetChancesReward(StaticData.GetYellowJerseyRewardForRank(YellowRank, TournamentType), Globals.CHANCE_LA_VUELTA_TIME_RANKING);
    public uint GetMyGreenJerseyChancesReward() => GetChancesReward(StaticData.GetGreenJerseyRewardForRank(GreenRank, TournamentType), Globals.CHANCE_LA_VUELTA_SPRINT_RANKING);
    public uint GetMyPolkaJerseyChancesReward() => GetChancesReward(StaticData.GetPolkaDotJerseyRewardForRank(PolkaRank, TournamentType), Globals.CHANCE_LA_VUELTA_MOUNTAIN_RANKING);

    /// <summary>
    /// The reward's items whose item type is the given chance type.
    /// </summary>
    private static uint GetChancesReward(ItemsCollection reward, string chanceType)
    {
        uint chances = 0;
        if (reward != null)
        {
            foreach (KeyValuePair<string, uint> entry in reward)
            {
                if (ChanceTypeOf(entry.Key) == chanceType) chances += entry.Value;
            }
        }
        return chances;
    }

    private static string ChanceTypeOf(string label)
    {
        InventoryItem item = Singleton<ItemDatabase>.Instance.IsItemExists(label) ? Singleton<ItemDatabase>.Instance.GetItem(label) : null;
        object type;
        return item != null && item.playliveItem.Properties != null && item.playliveItem.Properties.TryGetValue("item_type", out type) && type != null ? type.ToString() : null;
    }

    /// <summary>
    /// The jersey rewards of the player's ranks, soft currency raised by the manager's bonus, are
    /// granted together; the callback gets false when there is nothing to grant.
    /// </summary>
    public void ClaimRewardsAndFinish(Action<bool> callback)
    {
        ItemsCollection rewards = new ItemsCollection();
        Helpers.AddItemsToItemCollection(ref rewards, StaticData.GetYellowJerseyRewardForRank(YellowRank, TournamentType));
        Helpers.AddItemsToItemCollection(ref rewards, StaticData.GetGreenJerseyRewardForRank(GreenRank, TournamentType));
        Helpers.AddItemsToItemCollection(ref rewards, StaticData.GetPolkaDotJerseyRewardForRank(PolkaRank, TournamentType));
        if (rewards.ContainsKey("C_SOFT"))
        {
            rewards["C_SOFT"] = GetMyJerseyCurrencyReward(rewards, "C_SOFT");
        }
        if (rewards.Count > 0)
        {
            foreach (KeyValuePair<string, uint> pair in rewards)
            {
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, pair.Key.Replace("_", string.Empty), pair.Value, "Reward", "MultiEventReward");
            }
            Singleton<PlayerInventory>.Instance.AddItems(rewards, success => callback?.Invoke(success));
        }
        else
        {
            callback?.Invoke(false);
        }
    }

    /// <summary>
    /// Every reached tier not claimed yet is granted at once; the claimed count is saved when the
    /// inventory answers.
    /// </summary>
    public void ClaimParticipationReward(Action callback)
    {
        int nextRewardId = -1;
        for (int i = 1; i <= StaticData.ParticipationRewards.Length; i++)
        {
            if (i > ParticipationRewardsClaimed && ParticipationsInTotal >= StaticData.ParticipationRewards[i - 1].participationsNeeded)
            {
                nextRewardId = i;
            }
        }
        ItemsCollection items = new ItemsCollection();
        for (int i = ParticipationRewardsClaimed + 1; i <= nextRewardId; i++)
        {
            Helpers.AddItemsToItemCollection(ref items, StaticData.ParticipationRewards[i - 1].reward);
        }
        if (items.Count > 0)
        {
            Singleton<PlayerInventory>.Instance.AddItems(items, success =>
            {
                if (success) ParticipationRewardsClaimed = nextRewardId;
                Singleton<PlayerProfile>.Instance.SaveMultiplayerStateData(callback, true);
            });
        }
        else
        {
            callback?.Invoke();
        }
    }
    #endregion

    #region shared helpers
    /// <summary>
    /// 0 when the player has no rank on the leaderboard.
    /// </summary>
    public static int GetPlayerRank(Score score)
    {
        return score != null && (object)score.Rank != null ? Convert.ToInt32(score.Rank) : 0;
    }

    /// <summary>
    /// -1 when the player has no score on the leaderboard yet.
    /// </summary>
    public static int GetPlayerScore(Score score)
    {
        return score != null && (object)score.Value != null ? Convert.ToInt32(score.Value) : -1;
    }

    public static void SubmitScoreToLeaderboard(Leaderboard leaderboard, int score, Action<Score> callback)
    {
        PlayliveLeaderboardsRequests.SubmitLeaderboardScore(leaderboard, score, Singleton<PlayerProfile>.Instance.GetProfile().Id, callback);
    }

    /// <summary>
    /// A page of a leaderboard with the profile data the ranking rows show; an offset below 0
    /// starts at the top. Nothing is fetched for a missing leaderboard.
    /// </summary>
    public static void GetScores(Leaderboard leaderboard, int limit, int offset, Action<List<Score>> callback)
    {
        if (leaderboard == null)
        {
            callback?.Invoke(new List<Score>());
            return;
        }
        PlayliveLeaderboardsRequests.GetLeaderboardScores(new Selrolor.Playlive.Services.ScoreFilteringParameters()
        {
            LeaderboardId = leaderboard.Id,
            Limit = (uint)limit,
            Offset = (uint)Mathf.Max(0, offset),
            WithProfileData = new List<string> { "Nationality", "Jersey", "UniqueTeamName", "FacebookId" }
        }, callback);
    }

    /// <summary>
    /// The amount of a currency in a reward; soft currency is raised by the manager's bonus and
    /// rounded up.
    /// </summary>
    public static uint GetMyJerseyCurrencyReward(ItemsCollection reward, string currency)
    {
        if (reward == null || !reward.ContainsKey(currency))
        {
            return 0;
        }
        if (currency == "C_SOFT")
        {
            float managerBonus = Singleton<ServiceLocator>.Instance.Staff.GetCurrentStaffEffect(StaffType.MANAGER);
            return (uint)Mathf.CeilToInt(reward[currency] * (1f + managerBonus));
        }
        return reward[currency];
    }

    /// <summary>
    /// Sends the number of chance items of each kind the player holds to the leaderboard of that
    /// kind (named after it), where the draws among holders are made.
    /// </summary>
    public static void SubmitCurrentChancesToLeaderboards()
    {
        foreach (string chanceType in new[] { Globals.CHANCE_LA_VUELTA_TIME_RANKING, Globals.CHANCE_LA_VUELTA_SPRINT_RANKING, Globals.CHANCE_LA_VUELTA_MOUNTAIN_RANKING })
        {
            int chances = 0;
            foreach (KeyValuePair<string, uint> entry in Singleton<PlayerInventory>.Instance.GetInventory())
            {
                if (ChanceTypeOf(entry.Key) == chanceType) chances += (int)entry.Value;
            }
            int count = chances;
            PlayliveLeaderboardsRequests.GetLeaderboard(chanceType, leaderboard => SubmitScoreToLeaderboard(leaderboard, count, null));
        }
    }
    #endregion
}
