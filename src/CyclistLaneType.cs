/// <summary>
/// Road lanes (0 to 8) a rider heads for while working in a group; UNASSIGNED (-1) leaves the
/// lane to the rider's physics. Faster riders move to higher lanes, so the riders working at the
/// front ride high and those dropping back ride low.
/// </summary>
public enum CyclistLaneType
{
    UNASSIGNED = -1,
    GROUP_BACK = 2,
    GROUP_FRONT_HELPERS = 5,
    GROUP_FRONT = 6
}
