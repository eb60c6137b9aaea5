/*
 * Runs a rotating pace line among the riders of a non-peloton group who are all sharing effort.
 * The rider at position 0 pulls on its own force, and the others hold slots behind it by matching
 * its speed. Only the leader runs the timers: every second it rebuilds the position-ordered list
 * of participants, and when the exchange timer expires it moves the last rider to the front. Each
 * rebuild writes every rider's index into its state and gives all participants the same list and
 * leader. If the leader leaves the action, the next follower to update takes position 0 and
 * redistributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CyclistStateGroupShareEffort : CyclistState
{
    /// <summary>
    /// Base seconds between lead changes; GetExchangeTime adds 5 divided by the participant count.
    /// </summary>
    private const float DEFAULT_EXCHANGE_TIME = 3f;
    private const float UPDATE_TIME = 1f;

    /// <summary>
    /// Static, so all instances share the road element width written by the latest constructor.
    /// </summary>
    private static float mapTileWidthCache;

    private float exchangeTimer;
    private float updateTimer;
    private Cyclist leadingCyclist;

    protected float defaultForceFactor;
    /// <summary>
    /// Participants ordered by PositionInGroup; after a redistribution every participant's state
    /// references this same list instance.
    /// </summary>
    private List<Cyclist> exchangingGroupmates = new List<Cyclist>();

    private bool forScenario;

    public CyclistStateGroupShareEffort(Cyclist cyclistReference, bool _forScenario = false) : base(cyclistReference)
    {
        action = CyclistActionType.GROUP_SHARE_EFFORT;
        defaultForceFactor = _forScenario ? 0.51f : 0.45f;
        forceFactor = defaultForceFactor;
        wantedVelocityNotDependantOnSlopes = true;
        forScenario = _forScenario;

        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
        exchangeTimer = GetExchangeTime();
        updateTimer = UPDATE_TIME;

        // A rider not yet in the list is appended, so a newcomer joins at the tail of the
        // rotation.
        SetSharingEffortGroupmates();
    }

    public int PositionInGroup { get; private set; }

    public override void OnEnterState()
    {
        UpdateSharingEffortGroupmates(true);
        cyclist.TargetLane = (int) CyclistLaneType.GROUP_BACK;
    }

    public override void UpdateState()
    {
        float dt = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        // Position 0 pulls; outside scenarios it eases to 0.35 once its x is more than 12 tile
        // widths past the peloton's front.
        if(PositionInGroup == 0)
        {
            forceFactor = defaultForceFactor;
        if(cyclist.Position.x > GameplayController.Instance.Peloton.GroupBegining + mapTileWidthCache * 12f && !forScenario) {
            forceFactor = 0.35f;
        }
            cyclist.TargetLane = (int) CyclistLaneType.GROUP_FRONT;
        }
        else if(leadingCyclist != null)
        {
            forceFactor = 0f;

            int positionInGroup = PositionInGroup;
            // Back-half riders move to the helper lane and count back toward the front: with 6
            // riders, position 4 gives |4 % 3 - 3| = 2 and position 5 gives 1; with 5 riders,
            // position 3 gives |0 - 2| = 2.
            if(PositionInGroup > exchangingGroupmates.Count / 2)
            {
                positionInGroup = Mathf.Abs(PositionInGroup % Mathf.CeilToInt(exchangingGroupmates.Count / 2f) - exchangingGroupmates.Count / 2);
                cyclist.TargetLane = (int) CyclistLaneType.GROUP_FRONT_HELPERS;
            }
            else
            {
                positionInGroup = PositionInGroup;
                cyclist.TargetLane = (int) CyclistLaneType.GROUP_BACK;
            }

            // Slots are 1.45 tile widths apart behind the leader.
            float wantedPosition = leadingCyclist.Position.x - mapTileWidthCache * 1.45f * positionInGroup;
            float offset = wantedPosition - cyclist.Position.x;
            // A rider one tile width short of its slot at dt 0.02 gets 1 + 5 * 0.02 = 1.1; results
            // are clamped to 0.8..1.1.
            float velocityCompensationFactor = offset / mapTileWidthCache * 5f * dt + 1f;
            velocityCompensationFactor = velocityCompensationFactor < 0.8f ? 0.8f : velocityCompensationFactor > 1.1f ? 1.1f : velocityCompensationFactor;
            wantedVelocity = leadingCyclist.ForwardVelocity * velocityCompensationFactor;
        }

        // The leader is missing or left the action, so this rider takes position 0 and resets
        // everyone's positions and timers.
        if(leadingCyclist == null || leadingCyclist.State.GetActionType() != CyclistActionType.GROUP_SHARE_EFFORT)
        {
            PositionInGroup = 0;
            leadingCyclist = cyclist;

            UpdateSharingEffortGroupmates(true);
            exchangeTimer = GetExchangeTime();
            updateTimer = UPDATE_TIME;
        }

        // Timers advance only on the leader, so rebuilds and lead changes come from a single
        // rider.
        if(PositionInGroup == 0 || leadingCyclist == cyclist)
        {
            updateTimer -= dt;
            exchangeTimer -= dt;
            if(updateTimer <= 0 || exchangeTimer <= 0)
            {
                bool toExchange = false;
                if(exchangeTimer <= 0)
                {
                    exchangeTimer = GetExchangeTime();
                    toExchange = true;
                }
                updateTimer = UPDATE_TIME;

                // A plain refresh keeps the order; an exchange also rotates the last rider to the
                // front.
                UpdateSharingEffortGroupmates(false, toExchange);
            }
        }

        base.UpdateState();
    }

    public override void OnExitState()
    {
        cyclist.TargetLane = (int) CyclistLaneType.UNASSIGNED;
        base.OnExitState();
    }

    public override bool IsPossible()
    {
        return cyclist.Group.Type != GroupType.PELOTON && leadingCyclist != null && cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsFailed()
    {
        return cyclist.Group.Type == GroupType.PELOTON || leadingCyclist == null || leadingCyclist.State.GetActionType() != CyclistActionType.GROUP_SHARE_EFFORT || !cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsCompleted()
    {
        // Never completes, so the state ends only when IsFailed turns true.
        return false;
    }

    private void SetSharingEffortGroupmates(bool toExchange = false)
    {
        // The ordering below casts each match to this state type, so every share-effort rider must
        // hold one.
        exchangingGroupmates = cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == CyclistActionType.GROUP_SHARE_EFFORT);

        if(exchangingGroupmates != null && exchangingGroupmates.Count > 0)
        {
            exchangingGroupmates = exchangingGroupmates.OrderBy(c => ((CyclistStateGroupShareEffort) c.State).PositionInGroup).ToList();
            // Lead change: order A, B, C becomes C, A, B.
            if(toExchange)
            {
                Cyclist first = exchangingGroupmates[exchangingGroupmates.Count - 1];
                exchangingGroupmates.Remove(first);
                exchangingGroupmates.Insert(0, first);
            }
        }

        leadingCyclist = exchangingGroupmates != null && exchangingGroupmates.Count > 0 ? exchangingGroupmates[0] : null;

        // A rider not yet counted joins at the tail and restarts its own timers.
        if(!exchangingGroupmates.Contains(cyclist))
        {
            exchangingGroupmates.Add(cyclist);
            PositionInGroup = exchangingGroupmates.Count - 1;

            exchangeTimer = GetExchangeTime();
            updateTimer = UPDATE_TIME;
        }

        // A rider at position 0 treats itself as leader even if another rider sorted first.
        if(PositionInGroup <= 0)
        {
            leadingCyclist = cyclist;
        }
    }

    private void UpdateSharingEffortGroupmates(bool reset = false, bool toExchange = false)
    {
        SetSharingEffortGroupmates(toExchange);
        // Index i becomes each rider's position; all riders receive the same list and leader.
        for(int i = 0; i < exchangingGroupmates.Count; i++)
        {
            CyclistStateGroupShareEffort updatedCyclistState = (CyclistStateGroupShareEffort) exchangingGroupmates[i].State;
            updatedCyclistState.UpdateGroupPosition(i);
            if(reset)
            {
                updatedCyclistState.ResetExchangeTimer();
            }
            updatedCyclistState.UpdateSharingEffortGroupmates(exchangingGroupmates, leadingCyclist);
        }
    }

    private void UpdateSharingEffortGroupmates(List<Cyclist> _groupmates, Cyclist _leadingCyclist)
    {
        exchangingGroupmates = _groupmates;
        leadingCyclist = _leadingCyclist;
    }

    public void UpdateGroupPosition(int _positionInGroup)
    {
        PositionInGroup = _positionInGroup;
    }

    public void ResetExchangeTimer()
    {
        exchangeTimer = GetExchangeTime();
        updateTimer = UPDATE_TIME;
    }

    public float GetExchangeTime()
    {
        // With 5 riders: 3 + 5 / 5 = 4 seconds; a lone rider waits 8; an empty list gives 3.
        return exchangingGroupmates.Count > 0 ? DEFAULT_EXCHANGE_TIME + 5f / exchangingGroupmates.Count : DEFAULT_EXCHANGE_TIME;
    }

    /// <summary>
    /// True when no participant other than this rider and ignoreCyclist has a higher position,
    /// meaning this rider is at the tail.
    /// </summary>
    public bool IsLast(Cyclist ignoreCyclist)
    {
        for(int i = 0; i < exchangingGroupmates.Count; i++)
        {
            if(exchangingGroupmates[i] != cyclist && exchangingGroupmates[i] != ignoreCyclist && exchangingGroupmates[i].State is CyclistStateGroupShareEffort && ((CyclistStateGroupShareEffort) exchangingGroupmates[i].State).PositionInGroup > PositionInGroup)
            {
                return false;
            }
        }
        return true;
    }
}
