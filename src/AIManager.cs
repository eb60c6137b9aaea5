using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Team tactics: which objective a team rides for on a stage, which rider carries it out, the gate
/// that matters next for it and the rival to watch.
/// </summary>
public static class AIManager
{
    /// <summary>
    /// Draws the team's objective from the objectives table, each weighted by its Probability and
    /// by how well it suits the stage and the team's leader: sprinters go for the final sprint on
    /// flat stages, climbers for the mountains where there are climbs, attackers for an escape.
    /// </summary>
    public static CyclistAIObjectiveStaticData SelectObjectiveForTeam(TeamData team, EtapeData etape)
    {
        if (team == null || team.Cyclists == null || team.Cyclists.Count == 0)
            return null;
        CyclistData leader = team.Cyclists.Find(c => c.IsLeader()) ?? team.Cyclists.OrderByDescending(c => c.GetOverallValue()).First();
        EtapeSubType subType = etape != null && etape.StaticData != null ? etape.StaticData.SubType : EtapeSubType.NORMAL_FLAT;
        bool mountain = subType == EtapeSubType.NORMAL_MOUNTAIN;
        bool hilly = subType == EtapeSubType.NORMAL_BUMPY;
        bool hasClimbs = etape != null && etape.StaticData != null && etape.StaticData.EtapeGatesStaticData != null && etape.StaticData.EtapeGatesStaticData.Any(g => g.IsMountainGate());
        CyclistType leaderType = leader.StaticData != null ? leader.StaticData.Type : CyclistType.UNKNOWN;

        List<CyclistAIObjectiveStaticData> objectives = Singleton<GameDataManager>.Instance != null ? Singleton<GameDataManager>.Instance.AIObjectiveStaticDataList : null;
        if (objectives == null || objectives.Count == 0)
            objectives = new List<CyclistAIObjectiveStaticData>
            {
                new CyclistAIObjectiveStaticData(CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT),
                new CyclistAIObjectiveStaticData(CyclistAIObjectiveType.WIN_BY_ESCAPE),
                new CyclistAIObjectiveStaticData(CyclistAIObjectiveType.FOCUS_ON_POINTS),
                new CyclistAIObjectiveStaticData(CyclistAIObjectiveType.FOCUS_ON_MOUNTAIN_POINTS)
            };

        float[] weights = new float[objectives.Count];
        float total = 0f;
        for (int i = 0; i < objectives.Count; i++)
        {
            float fit = 1f;
            switch (objectives[i].Type)
            {
                case CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT:
                    fit = mountain ? 0.1f : (leaderType == CyclistType.SPRINTER || leaderType == CyclistType.THE_LEAD_OUT_MAN ? 4f : 1f);
                    break;
                case CyclistAIObjectiveType.WIN_BY_ESCAPE:
                    fit = (leaderType == CyclistType.BAROUDEUR || leaderType == CyclistType.PUNCHER || leaderType == CyclistType.ROULEUR ? 3f : 1f) * (hilly || mountain ? 1.5f : 1f);
                    break;
                case CyclistAIObjectiveType.FOCUS_ON_MOUNTAIN_POINTS:
                    fit = !hasClimbs ? 0f : (leaderType == CyclistType.CLIMBER ? 4f : 1f) * (mountain ? 2f : 1f);
                    break;
            }
            weights[i] = System.Math.Max(0, objectives[i].Probability) * fit;
            total += weights[i];
        }
        if (total <= 0f)
            return objectives[0];
        float draw = UnityEngine.Random.Range(0f, total);
        for (int i = 0; i < objectives.Count; i++)
        {
            if (draw < weights[i])
                return objectives[i];
            draw -= weights[i];
        }
        return objectives[objectives.Count - 1];
    }

    /// <summary>
    /// The team's leader carries the objective; without one, the strongest rider.
    /// </summary>
    public static CyclistData SelectStrategyExecutor(CyclistAIObjectiveStaticData objective, List<CyclistData> cyclists)
    {
        if (cyclists == null || cyclists.Count == 0)
            return null;
        return cyclists.Find(c => c.IsLeader()) ?? cyclists.OrderByDescending(c => c.GetOverallValue()).First();
    }

    /// <summary>
    /// The next gate ahead of the rider that still gives what the objective wants: a sprint (or
    /// the finish) for sprint points, a climb for mountain points, else the finishing line.
    /// </summary>
    public static Gate GetPointOfInterest(CyclistAIObjectiveStaticData objective, Cyclist cyclist)
    {
        GameplayController controller = GameplayController.Instance;
        if (controller == null || controller.Map == null)
            return null;
        Map map = controller.Map;
        if (objective == null || cyclist == null)
            return map.FinishingLine;
        float x = cyclist.Position.x;
        Gate gate = null;
        if (objective.Type == CyclistAIObjectiveType.FOCUS_ON_POINTS)
            gate = map.Gates.Find(g => g.Position.x > x && g.Data.IsValid() && g.Data.StaticData.IsSprintGate());
        else if (objective.Type == CyclistAIObjectiveType.FOCUS_ON_MOUNTAIN_POINTS)
            gate = map.Gates.Find(g => g.Position.x > x && g.Data.IsValid() && g.Data.StaticData.IsMountainGate());
        return gate ?? map.FinishingLine;
    }

    /// <summary>
    /// The rider of another team just ahead in the ranking the objective plays for (time for
    /// stage wins, sprint or mountain points), or the leader of that ranking.
    /// </summary>
    public static Cyclist GetRival(CyclistAIObjectiveStaticData objective, Cyclist cyclist)
    {
        GameplayController controller = GameplayController.Instance;
        if (controller == null || cyclist == null)
            return null;
        StatisticsHelper statistics = Singleton<StatisticsHelper>.Instance;
        Cyclist[] ranking = statistics.TimeRanking;
        if (objective != null && objective.Type == CyclistAIObjectiveType.FOCUS_ON_POINTS)
            ranking = statistics.SprintRanking;
        else if (objective != null && objective.Type == CyclistAIObjectiveType.FOCUS_ON_MOUNTAIN_POINTS)
            ranking = statistics.MountainRanking;
        if (ranking == null || ranking.Length == 0)
            ranking = controller.Cyclists.OrderBy(c => statistics.GetMainRankingIndex(c)).ToArray();

        int own = System.Array.IndexOf(ranking, cyclist);
        for (int i = own - 1; i >= 0; i--)
        {
            if (ranking[i].Team != cyclist.Team)
                return ranking[i];
        }
        for (int i = 0; i < ranking.Length; i++)
        {
            if (ranking[i].Team != cyclist.Team)
                return ranking[i];
        }
        return null;
    }
}
