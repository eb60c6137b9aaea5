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
}
