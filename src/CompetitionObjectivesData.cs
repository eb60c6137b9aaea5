using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selrolor.Playlive.Entities;
using Selrolor.TdF;
using TdF.Player;

/// <summary>
/// A competition's objectives (from its static objectives) with the player's progress. Every
/// objective met is a level whose share of the competition's rewards can be claimed once; the
/// progress is saved with the competition's career data.
/// </summary>
public class CompetitionObjectivesData
{
    private CompetitionStateData competition;
    private List<CompetitionObjectivesSingleData> objectives = new List<CompetitionObjectivesSingleData>();
    private int claimedLevels;

    public List<BikePartItemReward> SelectedBikeRewards = new List<BikePartItemReward>();

    /// <summary>
    /// Set when the progress changed since the last save.
    /// </summary>
    public bool ShouldBeSaved { get; set; }

    /// <summary>
    /// Objectives met, as a count out of the performance levels (5).
    /// </summary>
    public int Performance
    {
        get { return objectives.Count > 0 ? DoneCount * Globals.NUMBER_OF_COMPETITION_OBJECTIVES_PERFORMANCE_LEVELS / objectives.Count : 0; }
    }

    public CompetitionObjectivesData(CompetitionStateData _competition)
    {
        competition = _competition;
        CompetitionObjectivesStaticData s = competition != null && competition.StaticData != null ? competition.StaticData.ObjectivesStaticData : null;
        if (s == null)
            return;
        Add(CareerObjectiveType.BE_TOP_1_STAGE_RANKING, s.BeTop1Amount, 1);
        Add(CareerObjectiveType.BE_TOP_X_STAGE_RANKING, s.BeTopXAmount, s.BeTopX);
        Add(CareerObjectiveType.SPRINT_POINTS, s.SprintPointsToGather, 0);
        Add(CareerObjectiveType.MOUNTAIN_POINTS, s.MountainPointsToGather, 0);
        Add(CareerObjectiveType.BE_TOP_X_TIME_RANKING, s.BeTopXTimeRanking > 0 ? 1 : 0, s.BeTopXTimeRanking);
        Add(CareerObjectiveType.DEFEND_TIME_RANKING_JERSEY, s.DefendTimeRankingJerseyXTimes, 1);
        Add(CareerObjectiveType.BE_TOP_X_SPRINT_RANKING, s.BeTopXSprintRanking > 0 ? Math.Max(1, s.BeTopXSprintRankingAmount) : 0, s.BeTopXSprintRanking);
        Add(CareerObjectiveType.DEFEND_SPRINT_RANKING_JERSEY, s.DefendSprintRankingJerseyXTimes, 1);
        Add(CareerObjectiveType.BE_TOP_X_MOUNTAIN_RANKING, s.BeTopXMountainRanking > 0 ? Math.Max(1, s.BeTopXMountainRankingAmount) : 0, s.BeTopXMountainRanking);
        Add(CareerObjectiveType.DEFEND_MOUNTAIN_RANKING_JERSEY, s.DefendMountainRankingJerseyXTimes, 1);
    }

    void Add(CareerObjectiveType type, int target, int special)
    {
        if (target > 0)
            objectives.Add(new CompetitionObjectivesSingleData { Type = type, TargetValue = target, TargetValueSpecial = special });
    }

    public List<CompetitionObjectivesSingleData> GetCurrentObjectives()
    {
        return objectives;
    }

    int DoneCount { get { return objectives.Count(o => o.IsDone); } }

    public bool AllDone { get { return objectives.Count > 0 && claimedLevels >= objectives.Count; } }

    public bool IsThereAnythingToClaim()
    {
        return DoneCount > claimedLevels;
    }

    public int GetNextLevelRewardExperience()
    {
        CompetitionObjectivesStaticData s = StaticObjectives();
        return s != null && objectives.Count > 0 ? s.RewardPlayerExperience / objectives.Count : 0;
    }

    public int GetNextLevelRewardSoftCurrency()
    {
        CompetitionObjectivesStaticData s = StaticObjectives();
        return s != null && objectives.Count > 0 ? s.RewardSoftCurrency / objectives.Count : 0;
    }

    CompetitionObjectivesStaticData StaticObjectives()
    {
        return competition != null && competition.StaticData != null ? competition.StaticData.ObjectivesStaticData : null;
    }

    public void Reset()
    {
        for (int i = 0; i < objectives.Count; i++)
            objectives[i].CurrentValue = 0;
        claimedLevels = 0;
        SelectedBikeRewards = new List<BikePartItemReward>();
        ShouldBeSaved = true;
    }

    /// <summary>
    /// Progress after a stage, from the player's best stage place (from 1), the team's points
    /// and the best general, sprint and mountain places (from 1) of the player's riders.
    /// </summary>
    public void UpdateAfterStage(int bestStagePlace, int teamSprintPoints, int teamMountainPoints, int bestTimePlace, int bestSprintPlace, int bestMountainPlace)
    {
        foreach (CompetitionObjectivesSingleData o in objectives)
        {
            switch (o.Type)
            {
                case CareerObjectiveType.BE_TOP_1_STAGE_RANKING: if (bestStagePlace == 1) o.CurrentValue++; break;
                case CareerObjectiveType.BE_TOP_X_STAGE_RANKING: if (bestStagePlace > 0 && bestStagePlace <= o.TargetValueSpecial) o.CurrentValue++; break;
                case CareerObjectiveType.SPRINT_POINTS: o.CurrentValue = teamSprintPoints; break;
                case CareerObjectiveType.MOUNTAIN_POINTS: o.CurrentValue = teamMountainPoints; break;
                case CareerObjectiveType.BE_TOP_X_TIME_RANKING: o.CurrentValue = bestTimePlace > 0 && bestTimePlace <= o.TargetValueSpecial ? 1 : 0; break;
                case CareerObjectiveType.DEFEND_TIME_RANKING_JERSEY: if (bestTimePlace == 1) o.CurrentValue++; break;
                case CareerObjectiveType.BE_TOP_X_SPRINT_RANKING: if (bestSprintPlace > 0 && bestSprintPlace <= o.TargetValueSpecial) o.CurrentValue++; break;
                case CareerObjectiveType.DEFEND_SPRINT_RANKING_JERSEY: if (bestSprintPlace == 1) o.CurrentValue++; break;
                case CareerObjectiveType.BE_TOP_X_MOUNTAIN_RANKING: if (bestMountainPlace > 0 && bestMountainPlace <= o.TargetValueSpecial) o.CurrentValue++; break;
                case CareerObjectiveType.DEFEND_MOUNTAIN_RANKING_JERSEY: if (bestMountainPlace == 1) o.CurrentValue++; break;
            }
        }
        ShouldBeSaved = true;
        if (IsThereAnythingToClaim() && SelectedBikeRewards.Count == 0 && StaticObjectives() != null && StaticObjectives().RewardBikeCount > 0)
            SelectedBikeRewards = ShortenBikePartsList(BikeManager.RandomizeBikePartRewards(StaticObjectives().RewardBikeCount, 1));
    }

    /// <summary>
    /// Gives the next level's soft currency, bike parts and experience, then saves and calls back.
    /// </summary>
    public void Claim(Action callback)
    {
        if (!IsThereAnythingToClaim())
        {
            if (callback != null) callback();
            return;
        }
        int soft = GetNextLevelRewardSoftCurrency();
        int xp = GetNextLevelRewardExperience();
        ItemsCollection items = new ItemsCollection();
        if (soft > 0)
            items.Add(Globals.SOFT_KEY, (uint)soft);
        if (SelectedBikeRewards != null && SelectedBikeRewards.Count > 0)
            items = BikeManager.ParseBikeRewardsToItemsCollection(SelectedBikeRewards, items);
        claimedLevels++;
        SelectedBikeRewards = new List<BikePartItemReward>();
        ShouldBeSaved = true;

        Action save = () =>
        {
            if (xp > 0)
                Singleton<GameDataManager>.Instance.PlayerStateData.GrantXP(xp, null);
            if (competition != null)
                competition.SaveDynamicData(callback, xp > 0);
            else if (callback != null)
                callback();
        };
        if (items.Count > 0)
            Singleton<PlayerInventory>.Instance.AddItems(items, success => save());
        else
            save();
    }

    /// <summary>
    /// One entry per kind of part, with the quantities of the same kind added up.
    /// </summary>
    public static List<BikePartItemReward> ShortenBikePartsList(List<BikePartItemReward> list)
    {
        List<BikePartItemReward> result = new List<BikePartItemReward>();
        if (list == null)
            return result;
        foreach (BikePartItemReward reward in list)
        {
            BikePartItemReward same = result.Find(r => r.Item == reward.Item);
            if (same != null)
                same.Quantity += reward.Quantity;
            else
                result.Add(new BikePartItemReward(reward.Item, reward.Quantity));
        }
        return result;
    }

    #region json
    public Dictionary<string, object> SaveToJsonObject()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("Cl", claimedLevels.ToString());
        foreach (CompetitionObjectivesSingleData o in objectives)
            data.Add("O" + (int)o.Type, o.CurrentValue.ToString());
        return data;
    }

    public string SaveToJson()
    {
        return MiniJSON.JsonEncode(new Hashtable(SaveToJsonObject()));
    }

    public void LoadFromJson(string json)
    {
        Hashtable data = json != null ? MiniJSON.JsonDecode(json) as Hashtable : null;
        if (data != null)
            Load(data);
    }

    public void LoadFromJsonObject(object json)
    {
        Dictionary<string, object> data = json as Dictionary<string, object>;
        if (data != null)
            Load(new Hashtable(data));
        else if (json is Hashtable)
            Load((Hashtable)json);
    }

    void Load(Hashtable data)
    {
        if (data.ContainsKey("Cl"))
            claimedLevels = int.Parse(data["Cl"].ToString());
        foreach (CompetitionObjectivesSingleData o in objectives)
        {
            string key = "O" + (int)o.Type;
            if (data.ContainsKey(key))
                o.CurrentValue = int.Parse(data[key].ToString());
        }
    }
    #endregion
}
