/*
 * Keeps a cyclist tucked 1.45 tile widths behind a chosen rider of its group, matching that
 * rider's speed and lane instead of producing its own force. The target is picked in the
 * constructor and re-picked every 1.5 seconds through FindCyclistToWheelSuck, which prefers the
 * current target. That search skips riders serving a train or escape, riders another slipstreamer
 * already follows, and share-effort riders other than the tail of the rotation. The state fails
 * when the target is lost, drifts 15 tile widths away or either rider lacks energy, and then falls
 * back to sharing effort.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CyclistStateGroupSlipstream : CyclistState
{
    protected Cyclist slipstreamedCyclist;

    private static float mapTileWidthCache;

    private const float updateTime = 1.5f;

    private float updateTimer = updateTime;

    public CyclistStateGroupSlipstream(Cyclist cyclistReference) : base(cyclistReference)
    {
        action = CyclistActionType.GROUP_SLIPSTREAM;
        wantedVelocityNotDependantOnSlopes = false;
        forceFactor = 0f;
        slipstreamedCyclist = FindCyclistToWheelSuck();

        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
    }

    public override void UpdateState()
    {
        var dt = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        if(slipstreamedCyclist != null)
        {
            updateTimer -= dt;
            if(updateTimer <= 0)
            {
                // Adding instead of resetting keeps the overshoot, so re-picks stay on a steady
                // 1.5 second rhythm.
                updateTimer += updateTime;
                // Passing the current target makes it first choice while it still qualifies.
                slipstreamedCyclist = FindCyclistToWheelSuck(slipstreamedCyclist);
            }

            if(slipstreamedCyclist != null)
            {
                var wantedPosition = slipstreamedCyclist.Position.x - mapTileWidthCache * 1.45f;
                var offset = wantedPosition - cyclist.Position.x;
                // Same gap-to-speed rule as sharing effort, with a wider clamp of 0.3..1.2 so gaps
                // open and close faster.
                var velocityCompensationFactor = offset / mapTileWidthCache * 5f * dt + 1f;
                velocityCompensationFactor = velocityCompensationFactor < 0.3f ? 0.3f : velocityCompensationFactor > 1.2f ? 1.2f : velocityCompensationFactor;
                wantedVelocity = slipstreamedCyclist.ForwardVelocity * velocityCompensationFactor;
                cyclist.TargetLane = slipstreamedCyclist.RoadLane;
            }
        }

        base.UpdateState();
    }

    public override bool IsPossible()
    {
        // The target must be within 15 tile widths and have energy for sharing effort, not for
        // slipstreaming.
        return slipstreamedCyclist != null && Mathf.Abs(slipstreamedCyclist.Position.x - cyclist.Position.x) < mapTileWidthCache * 15f && cyclist.EnoughEnergyForAction(action) && slipstreamedCyclist.EnoughEnergyForAction(CyclistActionType.GROUP_SHARE_EFFORT);
    }

    protected override bool IsFailed()
    {
        return slipstreamedCyclist == null || Mathf.Abs(slipstreamedCyclist.Position.x - cyclist.Position.x) >= mapTileWidthCache * 15f || !cyclist.EnoughEnergyForAction(action) || !slipstreamedCyclist.EnoughEnergyForAction(CyclistActionType.GROUP_SHARE_EFFORT);
    }

    protected override bool IsCompleted()
    {
        // Never completes; the state ends only through IsFailed.
        return false;
    }

    protected override CyclistState GetFallbackState()
    {
        return new CyclistStateGroupShareEffort(cyclist);
    }

    public override void OnExitState()
    {
        cyclist.TargetLane = (int) CyclistLaneType.UNASSIGNED;
    }

    protected virtual Cyclist FindCyclistToWheelSuck(Cyclist preferedCyclist = null)
    {
        // Inside the peloton no target is chosen unless the short gameplay mode is active.
        if(cyclist.Group.Type != GroupType.PELOTON || GameplayController.Instance.IsPlayingShortGameplayMode)
        {
            // Riders in a train helper, train attack, escape helper or sprint-for-someone action
            // are never candidates.
            List<Cyclist> poolOfCyclists = cyclist.Group.Cyclists
                .FindAll(c => (c != cyclist) && (c.State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER) && (c.State.GetActionType() != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER) && (c.State.GetActionType() != CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER)
                                                                                                                                                                                                                                                                                          && (c.State.GetActionType() != CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE));

            if(poolOfCyclists != null && poolOfCyclists.Count > 0)
            {
                // Lowest score wins. The preferred rider saves 100000, a rider not slipstreaming
                // saves 50000, and a teammate saves 10000; the rest is the distance from a point
                // 1.3 tile widths ahead. Each rule outranks the next while distances stay below
                // these weights. A non-preferred, slipstreaming rival 2 away from that point
                // scores 160002.
                poolOfCyclists = poolOfCyclists
                    .OrderBy(c => (c == preferedCyclist ? 0 : 100000) + (c.State.GetActionType() != CyclistActionType.GROUP_SLIPSTREAM ? 0 : 50000) + (c.Team == cyclist.Team ? 0 : 10000)
                             + Mathf.Abs(c.Position.x - (cyclist.Position.x + mapTileWidthCache * 1.3f))).ToList();

                List<Cyclist> wheelSuckers = cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == CyclistActionType.GROUP_SLIPSTREAM);
                List<Cyclist> groupmates = cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == CyclistActionType.GROUP_SHARE_EFFORT);
                for(int i = 0; i < poolOfCyclists.Count; i++)
                {
                    bool found = true;

                    // A share-effort rider qualifies only if it is last in the rotation, ignoring
                    // this cyclist.
                    for(int j = 0; j < groupmates.Count; j++)
                    {
                        found = found && (poolOfCyclists[i] != groupmates[j] || ((CyclistStateGroupShareEffort) groupmates[j].State).IsLast(cyclist));

                        if(!found)
                        {
                            break;
                        }
                    }

                    if(!found)
                    {
                        continue;
                    }

                    // A candidate already followed by another slipstreamer is rejected, so no two
                    // riders chase the same wheel.
                    for(int j = 0; j < wheelSuckers.Count; j++)
                    {
                        if(wheelSuckers[j] == cyclist)
                        {
                            continue;
                        }
                        found = found && poolOfCyclists[i] != ((CyclistStateGroupSlipstream) wheelSuckers[j].State).GetSlipstreamedCyclist();

                        if(!found)
                        {
                            break;
                        }
                    }

                    if(found)
                    {
                        return poolOfCyclists[i];
                    }
                }
            }
        }

        // Null when no candidate passes, which makes IsPossible false and IsFailed true.
        return null;
    }

    public Cyclist GetSlipstreamedCyclist()
    {
        return slipstreamedCyclist;
    }
}
