using System.Collections.Generic;

/// <summary>
/// How riders form groups from their positions: riders sorted front to back stay in one group
/// while the gap to the rider ahead is at most the splitting gap when they rode together, or the
/// merging gap when they did not. The largest group is the peloton; ahead of it the front group is
/// the escape, the next one the second break, further ones attacks or followers; behind it are the
/// laggers.
/// </summary>
public static class GroupFormation
{
    /// <summary>
    /// Group number (0 = front) of each rider; positions are sorted front to back and
    /// wereTogether[i] tells whether rider i rode in the same group as rider i - 1.
    /// </summary>
    public static int[] Form(IList<float> positions, IList<bool> wereTogether, float splittingGap, float mergingGap)
    {
        int[] groups = new int[positions.Count];
        for (int i = 1; i < positions.Count; i++)
        {
            float gap = positions[i - 1] - positions[i];
            bool together = wereTogether[i] ? gap <= splittingGap : gap <= mergingGap;
            groups[i] = groups[i - 1] + (together ? 0 : 1);
        }
        return groups;
    }

    /// <summary>
    /// The largest group; the front one of equal groups.
    /// </summary>
    public static int PelotonIndex(int[] groups)
    {
        Dictionary<int, int> counts = new Dictionary<int, int>();
        int best = 0;
        for (int i = 0; i < groups.Length; i++)
        {
            int count;
            counts.TryGetValue(groups[i], out count);
            counts[groups[i]] = ++count;
            if (count > counts[best] || (count == counts[best] && groups[i] < best))
                best = groups[i];
        }
        return best;
    }

    public static GroupType TypeOf(int group, int peloton, float groupEnding, float pelotonBegining, float splittingGap)
    {
        if (group == peloton)
            return GroupType.PELOTON;
        if (group > peloton)
            return GroupType.LAGGERS;
        if (group == 0)
            return GroupType.ECHAPE;
        if (group == 1)
            return GroupType.BREAK_2ND_CATEGORY;
        return groupEnding - pelotonBegining > splittingGap * 3f ? GroupType.ATTACK : GroupType.FOLLOWERS;
    }
}
