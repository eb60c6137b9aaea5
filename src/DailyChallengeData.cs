/*
 * Tracks one player's run of a daily challenge: the static definition it is bound to, whether it
 * was started, how many stages were launched, how many participation rewards were claimed, and the
 * bike-part rewards picked for the final rank. State round-trips through a flat key map, either as
 * a JSON string or as a dictionary, and loading finds the static data again by challenge ID in
 * GameDataManager. Leaderboard work is asynchronous. FetchCurrentLeaderboardsAndRanks first
 * resolves the board for the challenge's date range, then loads the player's score into rank, and
 * Rank and Score are derived from that. Submitting and listing scores need that board to be
 * fetched first.
 */
using UnityEngine;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using System;
using System.Collections;
using System.Collections.Generic;

public class DailyChallengeData
{
    public DailyChallengeStaticData StaticData;
    /// <summary>
    /// Null until FetchLeaderboards succeeds. GetScores, SubmitScores and SubmitZeroScores do
    /// nothing while it is null.
    /// </summary>
    private Leaderboard leaderboard;
    /// <summary>
    /// The player's score entry. Every fetch or submit callback replaces it, and it becomes null
    /// when a rank fetch fails or no board is loaded. Rank and Score read it through
    /// MultiEventData.
    /// </summary>
    private Score rank;
    /// <summary>
    /// Filled by SelectBikeRewards only while empty, then kept. It is saved as bp_0, bp_1 and so
    /// on, so the same selection survives a reload.
    /// </summary>
    public List<Selrolor.TdF.BikePartItemReward> SelectedBikeRewards = new List<Selrolor.TdF.BikePartItemReward>();

    public DailyChallengeData()
    {
        IsStarted = default;
    }

    private string LEADERBOARD_NAME => "LB_DAILY_CHALLENGE";

    public bool IsStarted { get; private set; }

    public int Participations { get; private set; }

    public int ParticipationRewardsClaimed { get; private set; }

    public int Rank => MultiEventData.GetPlayerRank(rank);

    /// <summary>
    /// The two submit methods split on this value: SubmitScores needs it to be zero or more, and
    /// SubmitZeroScores needs it to be negative.
    /// </summary>
    public int Score => MultiEventData.GetPlayerScore(rank);


    public void Init(DailyChallengeStaticData staticData)
    {
        // The error is only logged. The null is still stored and the counters are still reset.
        if(staticData == null) Debug.LogError($"Daily challenge static data is null! This should never be the case!");
        StaticData = staticData;

        IsStarted = false;
        Participations = 0;
        ParticipationRewardsClaimed = 0;
    }

    /// <summary>
    /// The string form stores each bike reward as its own JSON string, while the object form nests
    /// each reward's dictionary.
    /// </summary>
    public string SaveToJSON() => MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternal(false)));
    public Dictionary<string, object> SaveToJSONObject() => SaveToJSONInternal(true);
    /// <summary>
    /// Flags and counters are written as text (bool.ToString, decimal numbers), matching the Parse
    /// calls in LoadFromJSONInternal.
    /// </summary>
    public Dictionary<string, object> SaveToJSONInternal(bool asObject)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();

        data.Add("ID", StaticData.ChallengeID);
        data.Add("s", IsStarted.ToString());
        data.Add("played", Participations.ToString());
        data.Add("claim", ParticipationRewardsClaimed.ToString());

        // Keys run without gaps from bp_0, which the loader relies on because it stops at the
        // first missing index.
        for(int i = 0; i < SelectedBikeRewards.Count; i++)
        {
            if (asObject)
            {
                data.Add("bp_" + i, SelectedBikeRewards[i].SaveToJsonObject());
            }
            else
            {
                data.Add("bp_" + i, SelectedBikeRewards[i].SaveToJson());
            }
        }

        return data;
    }

    public void LoadFromJSON(string json)
    {
        if (json != null)
        {
            Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
            if (data != null)
            {
                LoadFromJSONInternal(data);
            }
        }
    }

    public void LoadFromJSONObject(object json)
    {
        if (json != null && json is Dictionary<string, object>)
        {
            Dictionary<string, object> dictData = json as Dictionary<string, object>;
            // The dictionary is copied into a Hashtable so that both load entry points share one
            // parser.
            LoadFromJSONInternal(new Hashtable(dictData));
        }
    }

    private void LoadFromJSONInternal(Hashtable data)
    {
        if(data != null)
        {
            // A missing key keeps the current value. If no static entry has this ID, List.Find
            // returns null and StaticData becomes null.
            if (data.ContainsKey("ID"))
            {
                string challengeId = data["ID"].ToString();
                StaticData = Singleton<GameDataManager>.Instance.DailyChallengesStaticDataList.Find((DailyChallengeStaticData ev) => { return ev.ChallengeID == challengeId; });
            }

            if (data.ContainsKey("s")) IsStarted = bool.Parse(data["s"].ToString());
            if (data.ContainsKey("played")) Participations = int.Parse(data["played"].ToString());
            if (data.ContainsKey("claim")) ParticipationRewardsClaimed = int.Parse(data["claim"].ToString());

            // Clearing first makes a load replace the list rather than append to it. The loop
            // reads at most 1000 entries and stops at the first gap, so bp_0, bp_1, bp_3 loads two
            // rewards.
            SelectedBikeRewards.Clear();
            for (int i = 0; i < 1000; i++)
            {
                string key = "bp_" + i;
                if(data.ContainsKey(key))
                {
                    // A string came from SaveToJSON. Anything else, such as a nested dictionary
                    // from SaveToJSONObject, goes to the object constructor.
                    if(data[key] is string)
                    {
                        SelectedBikeRewards.Add(new Selrolor.TdF.BikePartItemReward(data[key].ToString()));
                    }
                    else
                    {
                        SelectedBikeRewards.Add(new Selrolor.TdF.BikePartItemReward(data[key], true));
                    }
                }
                else break;
            }
        }
    }

    public void StartChallenge()
    {
        IsStarted = true;
    }

    public void LaunchStage()
    {
        if (CanLaunchStage()) Participations++;
    }

    public bool CanLaunchStage()
    {
        // The tutorial flag lifts the cap, so LaunchStage can then push Participations above
        // MaxParticipations.
        return Participations < StaticData.MaxParticipations || Selrolor.TdF.DailyChallengeTutorialScenario.TutorialStarted;
    }

    public void SubmitScores(int achievedScore)
    {
        // For an outdated challenge nothing is sent, and there is no callback.
        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsDailyChallengeOutdated()) return;

        if (Score >= 0 && leaderboard != null)
        {
            // The board holds a running total. With Score 120 and achievedScore 30, the submitted
            // value is 150, and the returned entry becomes the new rank.
            PlayliveLeaderboardsRequests.SubmitLeaderboardScore(leaderboard, Score + achievedScore, Singleton<TdF.Player.PlayerProfile>.Instance.GetProfile().Id, (Score score) => {
                rank = score;
            });
        }
    }

    public void SubmitZeroScores()
    {
        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsDailyChallengeOutdated()) return;

        if (Score < 0 && leaderboard != null)
        {
            // Creates a zero entry only when no score exists, so an existing score is never
            // overwritten.
            PlayliveLeaderboardsRequests.SubmitLeaderboardScore(leaderboard, 0, Singleton<TdF.Player.PlayerProfile>.Instance.GetProfile().Id, (Score score) => {
                rank = score;
            });
        }
    }

    public void GetScores(int limit, int offset, Action<List<Score>> callback)
    {
        // With no board loaded, callback is never invoked. The listed profile fields are requested
        // along with each score.
        if (leaderboard == null) return;

        List<string> profileDataNames = new List<string>();
        profileDataNames.Add("Nationality");
        profileDataNames.Add("Jersey");
        profileDataNames.Add("UniqueTeamName");
        profileDataNames.Add("FacebookId");

        PlayliveLeaderboardsRequests.GetLeaderboardScores(new Selrolor.Playlive.Services.ScoreFilteringParameters()
        {
            LeaderboardId = leaderboard.Id,
            Limit = (uint)limit,
            Offset = (uint)offset,
            WithProfileData = profileDataNames
        }, callback);
    }

    public void FetchLeaderboardsFromStaticData(Action callback, Action<Exception> errorCallback)
    {
        // The board name is built from the challenge's start and end times plus the base name.
        string leaderboardName = PlayliveManager.GetLeaderBoardNameFromDates(StaticData.StartTime, StaticData.EndTime, LEADERBOARD_NAME);
        FetchLeaderboards(leaderboardName, () => 
        {
            callback?.Invoke();
        }, errorCallback);
    }

    public void FetchCurrentLeaderboardsAndRanks(Action callback, Action<Exception> errorCallback = null)
    {
        // When the challenge is outdated, callback runs at once and rank keeps its last value.
        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsDailyChallengeOutdated()) callback?.Invoke();
        else
        {
            // Ranks are fetched inside the board callback. That callback also fires on error, so
            // the rank step still runs; it then uses whatever leaderboard already holds, or falls
            // back to a null rank when that is null.
            FetchCurrentLeaderboards(() => {
                FetchCurrentLeaderboardsRanks(
                    () => { callback?.Invoke(); }
                );
            }, errorCallback);
        }
    }

    private void FetchCurrentLeaderboards(Action callback, Action<Exception> errorCallback)
    {
        FetchLeaderboardsFromStaticData(callback, errorCallback);
    }

    private void FetchLeaderboards(string leaderboardName, Action callback, Action<Exception> errorCallback)
    {
        PlayliveLeaderboardsRequests.GetLeaderboard(leaderboardName,
                (Leaderboard lb) => {
                    leaderboard = lb;
                    callback?.Invoke();
                },
                (Exception ex) => {
                    // On failure the error callback runs first and then the normal callback, while
                    // leaderboard keeps its previous value.
                    errorCallback?.Invoke(ex);
                    callback?.Invoke();
                }
        );
    }

    public void FetchCurrentLeaderboardsRanks(Action callback)
    {
        // Success, error and the no-board case all go through this handler, so callback fires once
        // on every path.
        Action<Score> OnGetRank = (score) => {
            rank = score;
            if (rank != null && rank.Value.HasValue && rank.Value.Value > 0) CheckExploitPossibility(rank.Value.Value);
            callback?.Invoke();
        };

        if (leaderboard != null)
        {
            PlayliveLeaderboardsRequests.GetScoreOfPlayer(
                leaderboard,
                Singleton<TdF.Player.PlayerProfile>.Instance.GetProfile().Id,
                OnGetRank,
                (ex) => {
                    OnGetRank(null);
                }
            );
        }
        else
        {
            OnGetRank(null);
        }
    }

    /// <summary>
    /// A leaderboard total at least as large as the cap uses up all participations. With
    /// MaxParticipations 5 and 8 points, Participations becomes 5 and CanLaunchStage is false
    /// unless the tutorial is running.
    /// </summary>
    private void CheckExploitPossibility(int points)
    {
        if(points >= StaticData.MaxParticipations)
        {
            Participations = StaticData.MaxParticipations;
        }
    }

    public bool IsThereAnythingToClaim()
    {
        // Calling GetRewards here also fixes the bike-part selection if none has been made yet.
        return GetRewards(Rank).Count > 0;
    }

    void ClaimJerseyRewards(int rank, Action<bool> callback)
    {
        ItemsCollection rewards = GetRewards(rank);

        float managerBonus = Singleton<Selrolor.TdF.ServiceLocator>.Instance.Staff.GetCurrentStaffEffect(Selrolor.TdF.StaffType.MANAGER);
        if(rewards.Count > 0)
        {
            ItemsCollection rewardsWithModifier = new ItemsCollection();
            foreach(KeyValuePair<string, uint> keyValue in rewards)
            {
                if(keyValue.Key != null && keyValue.Key.Equals("C_SOFT"))
                {
                    // The manager bonus applies only to C_SOFT and is rounded up: 101 with a bonus
                    // of 0.25 gives ceil(126.25) = 127. Entries with a null key are dropped.
                    rewardsWithModifier.Add(keyValue.Key, (uint)Mathf.CeilToInt(keyValue.Value * (1f + managerBonus)));
                }
                else if (keyValue.Key != null)
                {
                    rewardsWithModifier.Add(keyValue.Key, keyValue.Value);
                }
            }
            rewards = rewardsWithModifier;
        }

        if (rewards.Count > 0)
        {
            foreach (var reward in rewards)
            {
                // Resource events cover only the rank rewards; bike parts are merged in
                // afterwards. Underscores are stripped from each key.
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, reward.Key.Replace("_", string.Empty), reward.Value, "Reward", "DailyChallengeMainReward");
            }
        }

        rewards = Selrolor.TdF.BikeManager.ParseBikeRewardsToItemsCollection(SelectedBikeRewards, rewards);
        if (rewards.Count > 0)
        {
            // callback runs before the bike-part quantity events are sent. When there is nothing
            // to add, callback receives false.
            Singleton<TdF.Player.PlayerInventory>.Instance.AddItems(rewards,
                (bool success) =>
                {
                    callback?.Invoke(success);
                    for (int i = 0; i < SelectedBikeRewards.Count; i++)
                    {
                        int rewardLvl = SelectedBikeRewards[i].Item.Level;
                        int overallAmount = Singleton<TdF.Player.PlayerInventory>.Instance.GetAmountOfBikeParts(SelectedBikeRewards[i].Item.Type, rewardLvl);
                        GameAnalyticsSDK.GameAnalytics.NewDesignEvent($"BikeParts:Quantity:{SelectedBikeRewards[i].Item.Type}{rewardLvl}", overallAmount);
                    }
                });
        }
        else callback?.Invoke(false);
    }

    public ItemsCollection GetRewards(int rank)
    {
        ItemsCollection rewards = new ItemsCollection();
        // Besides building the rank's items, this call fixes the bike-part selection as a side
        // effect.
        Helpers.AddItemsToItemCollection(ref rewards, StaticData.GetRewardForRank(rank));
        SelectBikeRewards(rank);
        return rewards;
    }

    void SelectBikeRewards(int rank)
    {
        // The selection is made only once. A later change of rank does not redraw it, and the list
        // stays empty when the rank has no prize data.
        if(SelectedBikeRewards.Count <= 0)
        {
            var prizeReward = StaticData.GetRewardDataForRank(rank);
            if(prizeReward != null) SelectedBikeRewards = Selrolor.TdF.BikeManager.RandomizeBikePartRewards(prizeReward.bikeRewardsCountOverride, 3, false, BikePartType.FRAME, 1000);
        }
    }

    public uint GetMyCurrencyReward(string rewardType)
    {
        SelectBikeRewards(Rank);
        return MultiEventData.GetMyJerseyCurrencyReward(StaticData.GetRewardForRank(Rank), rewardType);
    }

    public void ClaimRewardsAndFinish(Action<bool> callback)
    {
        ClaimJerseyRewards(Rank, callback);
    }

    /// <summary>
    /// nextRewardId ends as the highest 1-based index that is both unclaimed and reached. All
    /// unclaimed rewards up to it are granted together. With 1 claimed, 4 participations and
    /// thresholds 1, 3 and 4, it is 3, and rewards 2 and 3 are added.
    /// </summary>
    public void ClaimParticipationReward(Action callback)
    {
        int nextRewardId = -1;
        for(int i=1; i<=StaticData.ParticipationRewards.Length; i++)
        {
            if(i > ParticipationRewardsClaimed && Participations >= StaticData.ParticipationRewards[i-1].participationsNeeded)
            {
                nextRewardId = i;
            }
        }

        ItemsCollection items = new ItemsCollection();
        for (int i = 1; i <= nextRewardId; i++)
        {
            if (i > ParticipationRewardsClaimed)
            {
                Helpers.AddItemsToItemCollection(ref items, StaticData.ParticipationRewards[i - 1].reward);
            }
        }

        // When there is nothing to claim, callback is never invoked. Analytics events are sent
        // right after AddItems is called, whatever its result.
        if (items.Count > 0)
        {
            Singleton<TdF.Player.PlayerInventory>.Instance.AddItems(items, (bool success) => {
                // The claim counter advances only when the items were added. callback is passed to
                // the save and also invoked directly.
                if (success) ParticipationRewardsClaimed = nextRewardId;
                Singleton<TdF.Player.PlayerProfile>.Instance.SaveMultiplayerStateData(callback, true);
                callback?.Invoke();
            });
            foreach (var reward in items)
            {
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, reward.Key.Replace("_", string.Empty), reward.Value, "Reward", "DailyChallengeParticipationReward");
            }
        }
    }

    public ParticipationReward GetParticipationRewardToClaim()
    {
        // The index is 0-based against a claimed count, so with 1 claimed the scan starts at the
        // second reward. It returns the first reachable one, or null.
        for (int i = 0; i < StaticData.ParticipationRewards.Length; i++)
        {
            if (i >= ParticipationRewardsClaimed && Participations >= StaticData.ParticipationRewards[i].participationsNeeded)
            {
                return StaticData.ParticipationRewards[i];
            }
        }
        return null;
    }
}
