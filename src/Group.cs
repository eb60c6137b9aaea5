using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Riders close enough to ride together. GroupManager rebuilds the groups from the riders'
/// positions; a group knows its front, its back, its speed and where a rider sits in it.
/// </summary>
public class Group
{
    public GroupType Type;
    public List<Cyclist> Cyclists = new List<Cyclist>();

    /// <summary>
    /// Position of the front-most rider.
    /// </summary>
    public float GroupBegining;
    /// <summary>
    /// Position of the rear-most rider.
    /// </summary>
    public float GroupEnding;
    /// <summary>
    /// Mean forward velocity of the riders.
    /// </summary>
    public float Velocity;
    public bool IsGroupBeingSlowedDown;

    public Group(GroupType type)
    {
        Type = type;
    }

    public int CyclistsCount { get { return Cyclists.Count; } }

    public float GroupCenter { get { return (GroupBegining + GroupEnding) * 0.5f; } }

    /// <summary>
    /// Index of the last intermediate-time checkpoint the group's front has passed.
    /// </summary>
    public int CurrentTileCalculatingIntermediateTimes
    {
        get
        {
            int best = -1;
            for (int i = 0; i < Cyclists.Count; i++)
                best = Mathf.Max(best, GroupManager.GetLastIntermediateIndex(Cyclists[i]));
            return Mathf.Max(0, best);
        }
    }

    /// <summary>
    /// Race time at which the group's first rider passed the checkpoint; a group that has not
    /// reached it yet gets its expected time at its current speed.
    /// </summary>
    public float GetIntermediateTime(int index)
    {
        float best = float.MaxValue;
        for (int i = 0; i < Cyclists.Count; i++)
        {
            float time = GroupManager.GetIntermediateTime(Cyclists[i], index);
            if (time >= 0f && time < best)
                best = time;
        }
        if (best < float.MaxValue)
            return best;
        return GroupManager.EstimateTimeToReach(GroupManager.GetIntermediatePosition(index), GroupBegining, Velocity);
    }

    public void Refresh()
    {
        GroupBegining = float.MinValue;
        GroupEnding = float.MaxValue;
        float velocitySum = 0f;
        for (int i = 0; i < Cyclists.Count; i++)
        {
            Cyclist c = Cyclists[i];
            GroupBegining = Mathf.Max(GroupBegining, c.Position.x);
            GroupEnding = Mathf.Min(GroupEnding, c.Position.x);
            velocitySum += c.ForwardVelocity;
        }
        if (Cyclists.Count == 0)
        {
            GroupBegining = GroupEnding = 0f;
            Velocity = Globals.DEFAULT_VELOCITY;
        }
        else
            Velocity = velocitySum / Cyclists.Count;
    }

    /// <summary>
    /// Thirds of the group's length give BACK, MIDDLE and FRONT; riders outside it are BEHIND or
    /// AHEAD.
    /// </summary>
    public GroupPositioning PositioningForCyclist(Cyclist cyclist)
    {
        if (cyclist == null || Cyclists.Count == 0)
            return GroupPositioning.UNKNOWN;
        float x = cyclist.Position.x;
        if (x < GroupEnding)
            return GroupPositioning.BEHIND;
        if (x > GroupBegining)
            return GroupPositioning.AHEAD;
        float length = GroupBegining - GroupEnding;
        if (length <= 0f)
            return GroupPositioning.FRONT;
        float relative = (x - GroupEnding) / length;
        return relative >= 2f / 3f ? GroupPositioning.FRONT : relative >= 1f / 3f ? GroupPositioning.MIDDLE : GroupPositioning.BACK;
    }
}
