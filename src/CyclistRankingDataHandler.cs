/*
 * Each frame, Update walks the stage's gates from the next unpassed one and enters the rider in
 * every gate his x position has reached. It then re-estimates the rider's general time from the
 * remaining road and his speed. PassGate scores sprint and mountain points by arrival rank and
 * stamps the arrival time. At the finish it also sets the group time, marks the rider finished and
 * starts the win animation for the first rider. The approach queries look ahead to the next
 * scoring gate and measure the distance in tiles.
 */
using UnityEngine;

/// <summary>
/// One rider's part in the rankings: detects the gates the rider crosses (in road order), enters
/// the rider in each gate's ranking, scores sprint and mountain points, stops the rider's clock at
/// the finishing line and keeps the rider's estimated general time up to date while riding.
/// </summary>
public class CyclistRankingDataHandler
{
    /// <summary>
    /// Within this many tiles of the next scoring gate the rider is approaching it.
    /// </summary>
    public const int APPROACHING_GATE_TILES = 30;
    public const int REALLY_CLOSE_TO_GATE_TILES = 5;

    private Cyclist cyclist;
    /// <summary>
    /// Index of the first gate not yet passed. Only this gate is tested against the position, so
    /// gates are taken in list order.
    /// </summary>
    private int nextGateIndex;
    /// <summary>
    /// General time at the start of the stage. Every virtual total is this value plus the scaled
    /// stage time.
    /// </summary>
    private float totalTimeBeforeStage;

    public float VirtualTotalTime;
    public int VirtualSprintPoints;
    public int VirtualMountainPoints;
    public int VirtualLaVueltaCombinedRankingPoints;
    public int VirtualTimeRankingPosition;
    public int VirtualMountainRankingPosition;
    public int VirtualSprintRankingPosition;
    public int VirtualAdditionalRankingPosition;

    public CyclistRankingDataHandler(Cyclist _cyclist)
    {
        cyclist = _cyclist;
    }

    public void Setup()
    {
    }

    public void Reset(CyclistData data)
    {
        nextGateIndex = 0;
        totalTimeBeforeStage = data != null ? data.TotalTime : 0f;
        VirtualTotalTime = totalTimeBeforeStage;
        VirtualSprintPoints = data != null ? data.SprintPoints : 0;
        VirtualMountainPoints = data != null ? data.MountainPoints : 0;
    }

    public void Update()
    {
        Map map = GameplayController.Instance.Map;
        if (map == null || cyclist.Finished)
            return;

        // A loop rather than a single check, so a rider who moved past several gates in one frame
        // enters all of them in order. Finishing ends the loop.
        while (!cyclist.Finished && nextGateIndex < map.Gates.Count && cyclist.Position.x >= map.Gates[nextGateIndex].Position.x)
        {
            PassGate(map, map.Gates[nextGateIndex]);
            nextGateIndex++;
        }

        if (!cyclist.Finished)
        {
            // Estimated stage time: time so far plus the rest of the road at the current speed.
            float remaining = Mathf.Max(0f, map.LengthInSceneValue - cyclist.Position.x);
            float estimatedStageTime = GroupManager.EstimateTimeToReach(map.LengthInSceneValue, cyclist.Position.x, cyclist.ForwardVelocity);
            // Past the end of the road, the race clock itself is used as the estimate.
            if (remaining <= 0f)
                estimatedStageTime = GameplayController.Instance.GetCurrentRaceTime();
            VirtualTotalTime = totalTimeBeforeStage + estimatedStageTime * GetTimeFakingMultiplicator(map);
        }
    }

    private void PassGate(Map map, Gate gate)
    {
        EtapeGateData gateData = gate.Data;
        float raceTime = GameplayController.Instance.GetCurrentRaceTime();
        // Rank is the number of riders already in the gate's ranking, so the first to arrive has
        // rank 0.
        int rank = gateData.Ranking.Count;
        EtapeStaticData etape = map.EtapeData != null ? map.EtapeData.StaticData : null;
        int competitionRawType = GameplayController.Instance.CompetitionRawType;

        int sprintPoints = gateData.IsValid() ? StatisticsHelper.SprintPointForGate(etape, gateData.StaticData, rank, competitionRawType) : 0;
        int mountainPoints = gateData.IsValid() ? StatisticsHelper.MountainPointForGate(etape, gateData.StaticData, rank, competitionRawType) : 0;

        if (gate.IsFinishingLine())
        {
            // Riders crossing in the same group as the rider before them get the group's time.
            Cyclist previous = GroupManager.LastFinishedCyclist;
            float previousCrossTime = gateData.CyclistsTime.Count > 0 ? gateData.CyclistsTime[gateData.CyclistsTime.Count - 1] : -1f;
            // The gap to the previous finisher is seconds times speed (at least the minimum
            // velocity) times 0.08. The group time restarts when there is no previous finisher or
            // the gap exceeds the splitting gap; otherwise the rider takes the group's time. For
            // example, 0.5 s at speed 20 gives 0.8.
            float gapInScene = (raceTime - previousCrossTime) * Mathf.Max(Globals.MINIMUM_CYCLIST_VELOCITY, cyclist.ForwardVelocity) * 0.08f;
            if (previous == null || previousCrossTime < 0f || gapInScene > Globals.GROUPS_SPLITTING_GAP)
                GroupManager.CyclistsGroupFinishTime = raceTime;
            GroupManager.LastFinishedCyclist = cyclist;
            VirtualTotalTime = totalTimeBeforeStage + GroupManager.CyclistsGroupFinishTime * GetTimeFakingMultiplicator(map);
        }

        gateData.Ranking.Add(cyclist.AssignedId);
        gateData.CyclistsTime.Add(raceTime);
        VirtualSprintPoints += sprintPoints;
        VirtualMountainPoints += mountainPoints;
        cyclist.OnGatePassed(gateData, rank, mountainPoints, sprintPoints);

        if (gate.IsFinishingLine())
        {
            cyclist.Finished = true;
            // The first finisher's time is set only once. A zero or negative value counts as
            // unset.
            if (GameplayController.Instance.TimeOfFirstRiderFinished <= 0f)
                GameplayController.Instance.TimeOfFirstRiderFinished = raceTime;
            if (rank == 0 && GameplayUI.Instance != null)
                GameplayController.Instance.PlayWinAnimation(cyclist);
        }
    }

    static float GetTimeFakingMultiplicator(Map map)
    {
        // A missing or non-positive multiplier counts as 1, leaving times unscaled.
        return map.EtapeData != null && map.EtapeData.StaticData != null && map.EtapeData.StaticData.TimeFakingMultiplicator > 0f ? map.EtapeData.StaticData.TimeFakingMultiplicator : 1f;
    }

    /// <summary>
    /// The next gate ahead that scores (sprint, climb or finish), however far.
    /// </summary>
    private Gate GetNextScoringGate()
    {
        Map map = GameplayController.Instance.Map;
        if (map == null)
            return null;
        for (int i = nextGateIndex; i < map.Gates.Count; i++)
        {
            EtapeGateStaticData staticData = map.Gates[i].Data.StaticData;
            if (map.Gates[i].IsFinishingLine() || staticData.IsSprintGate() || staticData.IsMountainGate())
                return map.Gates[i];
        }
        return null;
    }

    public EtapeGateData GetApproachingGate()
    {
        Gate gate = GetNextScoringGate();
        return gate != null ? gate.Data : null;
    }

    public bool IsApproachingAGate()
    {
        Gate gate = GetNextScoringGate();
        // Distance is the gate's tile minus the rider's current tile. For example, a gate at tile
        // 120 with the rider at 95 is 25 tiles away: approaching, but not really close.
        return gate != null && gate.Data.StaticData.TilePosition - cyclist.GetCurrentTile() <= APPROACHING_GATE_TILES;
    }

    public bool IsApproachingAGateAndReallyClose()
    {
        Gate gate = GetNextScoringGate();
        return gate != null && gate.Data.StaticData.TilePosition - cyclist.GetCurrentTile() <= REALLY_CLOSE_TO_GATE_TILES;
    }

    public bool ApproachingAGateIsAFinishLine()
    {
        Gate gate = GetNextScoringGate();
        // True only when the next scoring gate is the finish and lies within the approach
        // distance.
        return gate != null && gate.IsFinishingLine() && IsApproachingAGate();
    }
}
