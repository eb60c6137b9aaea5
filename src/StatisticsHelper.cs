using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The race's rankings, refreshed from the riders' virtual values: general time, sprint points,
/// mountain points and the combined (additional) ranking, plus the points a gate gives by place.
/// </summary>
public class StatisticsHelper : Singleton<StatisticsHelper>
{
    public Cyclist[] TimeRanking = new Cyclist[0];
    public Cyclist[] SprintRanking = new Cyclist[0];
    public Cyclist[] MountainRanking = new Cyclist[0];
    public Cyclist[] AdditionalRanking = new Cyclist[0];

    /// <summary>
    /// Sprint points for the rider finishing at rankIndex (0 is first; -1 asks for the winner's
    /// points). The finish line is a sprint too; its scale follows the stage's finish type.
    /// </summary>
    public static int SprintPointForGate(EtapeStaticData etape, EtapeGateStaticData gate, int rankIndex, int competitionRawType)
    {
        if (gate == null)
            return 0;
        return GatePoints.Sprint(gate.Type, gate.IsFinishLine, etape != null ? etape.FinishType : EtapeFinishType.ETAPE_FINISH_FLAT, rankIndex);
    }

    /// <summary>
    /// Mountain points for the rider at rankIndex at a climb, by the climb's category.
    /// </summary>
    public static int MountainPointForGate(EtapeStaticData etape, EtapeGateStaticData gate, int rankIndex, int competitionRawType)
    {
        return gate != null ? GatePoints.Mountain(gate.Type, rankIndex) : 0;
    }

    /// <summary>
    /// Sorts the riders into the four rankings and writes each rider's places back.
    /// </summary>
    public void UpdateRankings(List<Cyclist> cyclists)
    {
        // Riders on the same time are ranked by their order over the finishing line.
        EtapeGateData finish = GameplayController.Instance != null && GameplayController.Instance.Map != null ? GameplayController.Instance.Map.LastGateData : null;
        TimeRanking = cyclists.OrderBy(c => c.VirtualTotalTime).ThenBy(c => FinishPlace(finish, c)).ThenBy(c => c.AssignedId).ToArray();
        SprintRanking = cyclists.OrderByDescending(c => c.VirtualSprintPoints).ThenBy(c => Array.IndexOf(TimeRanking, c)).ToArray();
        MountainRanking = cyclists.OrderByDescending(c => c.VirtualMountainPoints).ThenBy(c => Array.IndexOf(TimeRanking, c)).ToArray();
        for (int i = 0; i < TimeRanking.Length; i++)
        {
            TimeRanking[i].VirtualTimeRankingPosition = i;
            SprintRanking[i].VirtualSprintRankingPosition = i;
            MountainRanking[i].VirtualMountainRankingPosition = i;
        }
        // Combined ranking: the sum of the three places, lowest first.
        for (int i = 0; i < TimeRanking.Length; i++)
        {
            Cyclist c = TimeRanking[i];
            c.VirtualLaVueltaCombinedRankingPoints = c.VirtualTimeRankingPosition + c.VirtualSprintRankingPosition + c.VirtualMountainRankingPosition + 3;
        }
        AdditionalRanking = TimeRanking.OrderBy(c => c.VirtualLaVueltaCombinedRankingPoints).ThenBy(c => c.VirtualTimeRankingPosition).ToArray();
        for (int i = 0; i < AdditionalRanking.Length; i++)
            AdditionalRanking[i].VirtualAdditionalRankingPosition = i;
    }

    static int FinishPlace(EtapeGateData finish, Cyclist cyclist)
    {
        int place = finish != null ? finish.Ranking.IndexOf(cyclist.AssignedId) : -1;
        return place >= 0 ? place : int.MaxValue;
    }

    /// <summary>
    /// The rider's place in the general time ranking; before the first update, riders are placed
    /// by the general time they start with.
    /// </summary>
    public int GetMainRankingIndex(Cyclist cyclist)
    {
        int index = Array.IndexOf(TimeRanking, cyclist);
        if (index >= 0)
            return index;
        if (GameplayController.Instance == null)
            return 0;
        List<Cyclist> all = GameplayController.Instance.Cyclists;
        float time = cyclist.Data != null ? cyclist.Data.TotalTime : 0f;
        return all.Count(c => c != cyclist && c.Data != null && c.Data.TotalTime < time);
    }
}
