using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Forms the groups from the riders' positions every update: riders of one group stay together
/// while the gap to the rider ahead is at most GROUPS_SPLITTING_GAP, riders of different groups
/// join once the gap closes to GROUPS_MERGING_GAP. The largest group is the peloton; groups ahead
/// of it are the escape (the front one) and its chasers, groups behind it are laggers. It also
/// keeps each rider's intermediate times, taken every INTERMEDIATE_TIMES_CHECK_FREQUENCY tiles.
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

        List<List<Cyclist>> members = new List<List<Cyclist>>();
        List<Cyclist> current = new List<Cyclist> { riding[0] };
        members.Add(current);
        for (int i = 1; i < riding.Count; i++)
        {
            Cyclist ahead = riding[i - 1];
            Cyclist rider = riding[i];
            float gap = ahead.Position.x - rider.Position.x;
            bool together = ahead.Group == rider.Group ? gap <= Globals.GROUPS_SPLITTING_GAP : gap <= Globals.GROUPS_MERGING_GAP;
            if (!together)
            {
                current = new List<Cyclist>();
                members.Add(current);
            }
            current.Add(rider);
        }

        int pelotonIndex = 0;
        for (int i = 1; i < members.Count; i++)
        {
            if (members[i].Count > members[pelotonIndex].Count)
                pelotonIndex = i;
        }

        List<Group> groups = new List<Group>();
        for (int i = 0; i < members.Count; i++)
        {
            Group group = new Group(GroupType.UNKNOWN);
            group.Cyclists = members[i];
            group.Refresh();
            groups.Add(group);
        }
        Group peloton = groups[pelotonIndex];
        peloton.Type = GroupType.PELOTON;
        for (int i = 0; i < groups.Count; i++)
        {
            if (i == pelotonIndex)
                continue;
            if (i > pelotonIndex)
                groups[i].Type = GroupType.LAGGERS;
            else if (i == 0)
                groups[i].Type = GroupType.ECHAPE;
            else if (i == 1)
                groups[i].Type = GroupType.BREAK_2ND_CATEGORY;
            else
                groups[i].Type = groups[i].GroupEnding - peloton.GroupBegining > Globals.GROUPS_SPLITTING_GAP * 3f ? GroupType.ATTACK : GroupType.FOLLOWERS;
        }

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
