using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Forms the race's groups from the riders' positions every update (see GroupFormation, with the
/// GROUPS_SPLITTING_GAP and GROUPS_MERGING_GAP of Globals) and keeps each rider's intermediate
/// times, taken every INTERMEDIATE_TIMES_CHECK_FREQUENCY tiles.
/// </summary>
public static class GroupManager
{
    /// <summary>
    /// Finish time of the group now crossing the line; riders finishing in the same group get it.
    /// </summary>
    public static float CyclistsGroupFinishTime;
    public static Cyclist LastFinishedCyclist;

    static Dictionary<Cyclist, List<float>> intermediateTimes = new Dictionary<Cyclist, List<float>>();

    public static void Reset()
    {
        CyclistsGroupFinishTime = 0f;
        LastFinishedCyclist = null;
        intermediateTimes.Clear();
    }

    public static float GetIntermediatePosition(int index)
    {
        Map map = GameplayController.Instance.Map;
        return map.GetTileDistance(index * Globals.INTERMEDIATE_TIMES_CHECK_FREQUENCY);
    }

    public static int GetLastIntermediateIndex(Cyclist cyclist)
    {
        List<float> times;
        return intermediateTimes.TryGetValue(cyclist, out times) ? times.Count - 1 : -1;
    }

    /// <summary>
    /// Negative when the rider has not passed that checkpoint.
    /// </summary>
    public static float GetIntermediateTime(Cyclist cyclist, int index)
    {
        List<float> times;
        if (index >= 0 && intermediateTimes.TryGetValue(cyclist, out times) && index < times.Count)
            return times[index];
        return -1f;
    }

    /// <summary>
    /// Race time at which something at fromX moving at velocity reaches targetX (0.08 scene units
    /// per second per unit of velocity, as the riders' physics moves them).
    /// </summary>
    public static float EstimateTimeToReach(float targetX, float fromX, float velocity)
    {
        float speed = Mathf.Max(Globals.MINIMUM_CYCLIST_VELOCITY, velocity) * 0.08f;
        return GameplayController.Instance.GetCurrentRaceTime() + (targetX - fromX) / speed;
    }

    public static void UpdateIntermediateTimes(List<Cyclist> cyclists, float raceTime)
    {
        Map map = GameplayController.Instance.Map;
        for (int i = 0; i < cyclists.Count; i++)
        {
            Cyclist c = cyclists[i];
            List<float> times;
            if (!intermediateTimes.TryGetValue(c, out times))
            {
                times = new List<float>();
                intermediateTimes[c] = times;
            }
            int reached = map.GetRoadTile(c.Position.x) / Globals.INTERMEDIATE_TIMES_CHECK_FREQUENCY;
            while (times.Count <= reached)
                times.Add(raceTime);
        }
    }

    public static void UpdateGroups(GameplayController controller)
    {
        List<Cyclist> riding = controller.Cyclists.FindAll(c => c != null && !c.Finished && c.Group != null);
        if (riding.Count == 0)
            return;
        riding.Sort((a, b) => b.Position.x.CompareTo(a.Position.x));

        float[] positions = new float[riding.Count];
        bool[] wereTogether = new bool[riding.Count];
        for (int i = 0; i < riding.Count; i++)
        {
            positions[i] = riding[i].Position.x;
            wereTogether[i] = i > 0 && riding[i - 1].Group == riding[i].Group;
        }
        int[] groupOfRider = GroupFormation.Form(positions, wereTogether, Globals.GROUPS_SPLITTING_GAP, Globals.GROUPS_MERGING_GAP);
        int pelotonIndex = GroupFormation.PelotonIndex(groupOfRider);

        List<Group> groups = new List<Group>();
        for (int i = 0; i < riding.Count; i++)
        {
            if (groupOfRider[i] == groups.Count)
                groups.Add(new Group(GroupType.UNKNOWN));
            groups[groupOfRider[i]].Cyclists.Add(riding[i]);
        }
        for (int i = 0; i < groups.Count; i++)
            groups[i].Refresh();
        Group peloton = groups[pelotonIndex];
        for (int i = 0; i < groups.Count; i++)
            groups[i].Type = GroupFormation.TypeOf(i, pelotonIndex, groups[i].GroupEnding, peloton.GroupBegining, Globals.GROUPS_SPLITTING_GAP);

        // A player rider slowing down the group ahead brakes the group right in front of his own.
        Cyclist slowing = controller.PlayerCyclistDoingSlowDownGroupAhead;
        CyclistStateOffensiveSlowDownGroupAhead slowingState = slowing != null ? slowing.State as CyclistStateOffensiveSlowDownGroupAhead : null;
        if (slowingState != null && slowingState.IsSlowingDown)
        {
            int index = groups.FindIndex(g => g.Cyclists.Contains(slowing));
            if (index > 0)
                groups[index - 1].IsGroupBeingSlowedDown = true;
        }

        for (int i = 0; i < groups.Count; i++)
        {
            for (int j = 0; j < groups[i].Cyclists.Count; j++)
                groups[i].Cyclists[j].Group = groups[i];
        }
        controller.Groups = groups;
        controller.Peloton = peloton;
    }
}
