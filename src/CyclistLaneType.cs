/// <summary>Road lanes the group states steer riders to (the paceline uses the same numbers); UNASSIGNED lets the rider pick.</summary>
public enum CyclistLaneType
{
    UNASSIGNED = -1,
    GROUP_FRONT_HELPERS = 6,
    GROUP_FRONT = 7,
    GROUP_BACK = 8
}
