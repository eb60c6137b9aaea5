using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Orders riders and teams for the ranking tabs, leader first: in race from the riders' virtual
/// values, outside a race from the competition's stored data.
/// </summary>
public static class RankingsHelpers
{
    /// <summary>
    /// True while a race is loaded, so the tabs read the live riders.
    /// </summary>
    public static bool ShouldDisplayIngameRanking()
    {
        return GameplayController.Instance != null;
    }

    /// <summary>
    /// Time: least time first. Sprint and mountain: most points first, ties by time. Additional:
    /// under Vuelta rules the lowest combined points first, ties by general place; otherwise the
    /// best young rider ranking, riders of RANKING_TDF_WHITE_JERSEY_MAX_AGE or less by time.
    /// </summary>
    public static Cyclist[] OrderForJerseyRanking(List<Cyclist> cyclists, JerseyType jerseyType, CompetitionType competitionType)
    {
        IEnumerable<Cyclist> byTime = cyclists.OrderBy(c => c.VirtualTotalTime).ThenBy(c => c.AssignedId);
        switch (jerseyType)
        {
            case JerseyType.SPRINT_RANKING_JERSEY:
                return byTime.OrderByDescending(c => c.VirtualSprintPoints).ToArray();
            case JerseyType.MOUNTAIN_RANKING_JERSEY:
                return byTime.OrderByDescending(c => c.VirtualMountainPoints).ToArray();
            case JerseyType.ADDITIONAL_RANKING_JERSEY:
                if (competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION)
                    return byTime.OrderBy(c => c.VirtualLaVueltaCombinedRankingPoints).ToArray();
                return byTime.Where(c => c.Data.StaticData.Age <= Globals.RANKING_TDF_WHITE_JERSEY_MAX_AGE).ToArray();
            default:
                return byTime.ToArray();
        }
    }

    public static List<CyclistData> OrderForJerseyRanking(List<CyclistData> cyclists, JerseyType jerseyType, CompetitionType competitionType)
    {
        IEnumerable<CyclistData> byTime = cyclists.OrderBy(c => c.TotalTime);
        switch (jerseyType)
        {
            case JerseyType.SPRINT_RANKING_JERSEY:
                return byTime.OrderByDescending(c => c.SprintPoints).ToList();
            case JerseyType.MOUNTAIN_RANKING_JERSEY:
                return byTime.OrderByDescending(c => c.MountainPoints).ToList();
            case JerseyType.ADDITIONAL_RANKING_JERSEY:
                if (competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION)
                    return byTime.OrderBy(c => c.CombinedRankingPoints).ToList();
                return byTime.Where(c => c.StaticData.Age <= Globals.RANKING_TDF_WHITE_JERSEY_MAX_AGE).ToList();
            default:
                return byTime.ToList();
        }
    }

    /// <summary>
    /// Teams by the summed time of their riders, least first.
    /// </summary>
    public static List<Team> OrderForTeamRanking(List<Team> teams)
    {
        return teams.OrderBy(t => t.TotalVirtualTime()).ToList();
    }

    public static List<TeamData> OrderForTeamRanking(List<TeamData> teams)
    {
        return teams.OrderBy(t => t.TotalTime()).ToList();
    }

    /// <summary>
    /// A time trial is not ridden but worked out: every rider (in a team time trial every team, by
    /// its riders' mean) gets a time between the stage's best and worst time-trial times by overall
    /// value, the strongest the best time. The times go onto the general time and the competition is
    /// told the stage was ridden, with the player's best places; the progress is then saved.
    /// </summary>
    public static void SimulateTimeTrial(CompetitionStateData competition, EtapeData etape, bool isTeamTimeTrial)
    {
        Dictionary<CyclistData, float> values = new Dictionary<CyclistData, float>();
        foreach (TeamData team in competition.TourTeams)
        {
            if (team.Cyclists.Count == 0)
                continue;
            float teamValue = team.Cyclists.Average(c => c.GetOverallValue());
            foreach (CyclistData cyclist in team.Cyclists)
                values[cyclist] = isTeamTimeTrial ? teamValue : cyclist.GetOverallValue();
        }
        if (values.Count == 0)
            return;

        float best = etape.StaticData.BestTimeTrialTime;
        float worst = etape.StaticData.WorstTimeTrialTime;
        float min = values.Values.Min();
        float max = values.Values.Max();
        Dictionary<CyclistData, float> stageTimes = new Dictionary<CyclistData, float>();
        foreach (KeyValuePair<CyclistData, float> pair in values)
        {
            float weakness = max > min ? (max - pair.Value) / (max - min) : 0f;
            stageTimes[pair.Key] = best + (worst - best) * weakness;
            pair.Key.TotalTime += stageTimes[pair.Key];
        }

        List<CyclistData> stageRanking = stageTimes.OrderBy(p => p.Value).Select(p => p.Key).ToList();
        List<CyclistData> all = competition.TourCyclists;
        CompetitionType type = competition.StaticData.Type;
        List<CyclistData> timeRanking = OrderForJerseyRanking(all, JerseyType.TIME_RANKING_JERSEY, type);
        Func<List<CyclistData>, int> playerPlace = list => list.FindIndex(c => c.TeamData != null && c.TeamData.IsPlayerTeam) + 1;
        int secondPlaceGap = stageRanking.Count > 1 ? (int)(stageTimes[stageRanking[1]] - stageTimes[stageRanking[0]]) : int.MaxValue;
        CyclistData closestEnemy = timeRanking.FirstOrDefault(c => c.TeamData != null && !c.TeamData.IsPlayerTeam);

        competition.StageFinished(etape, playerPlace(stageRanking), secondPlaceGap, 0, 0, playerPlace(timeRanking),
            playerPlace(OrderForJerseyRanking(all, JerseyType.SPRINT_RANKING_JERSEY, type)),
            playerPlace(OrderForJerseyRanking(all, JerseyType.MOUNTAIN_RANKING_JERSEY, type)),
            closestEnemy != null ? closestEnemy.TeamData.Name : string.Empty);
        competition.SaveProgressIfNeeded();
    }
}
