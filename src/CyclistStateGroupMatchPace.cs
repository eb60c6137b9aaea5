/*
 * Keeps a rider moving with its group while it is in a peloton. Each update, a player's cyclist
 * follows the frontmost teammate in the same group that is also matching pace; the timer refreshes
 * that choice once a second. If there is no such teammate, or it is less than three tiles ahead,
 * the rider holds a slot near the group's front based on its index among matching riders. The
 * state fails outside a peloton or when energy runs short, falling back to sharing the effort.
 */
using UnityEngine;
using System.Collections.Generic;
using Selrolor.TdF;
using System.Linq;

public class CyclistStateGroupMatchPace : CyclistState {
    
    private float mapTileWidthCache;
    private float updatePositionInGroupIndexTimer;
    private float updateTargetCyclistTimer;
    private Cyclist targetCyclist;
    private int positionInGroup;

    private const float UPDATE_TARGET_CYCLIST_TIME = 1f;

    public CyclistStateGroupMatchPace(Cyclist cyclistReference) : base(cyclistReference){
		this.action = CyclistActionType.GROUP_MATCH_PACE;
        this.mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
        this.forceFactor = 0f;
        this.wantedVelocityNotDependantOnSlopes = false;
    }

    public override void UpdateState () {
        
        float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        updateTargetCyclistTimer -= deltaTime;
        // The timer starts at zero, so the first update picks a target at once.
        if (updateTargetCyclistTimer <= 0f) {
            updateTargetCyclistTimer = UPDATE_TARGET_CYCLIST_TIME;
            targetCyclist = FindTargetCyclist();
        }

        bool behindcalc = true;

        this.forceFactor = 0f;
        if (cyclist.IsPlayerCyclist && targetCyclist != null) {

            // A target behind the rider sets the speed to 90% of the target's; the slot logic then
            // stays off.
            if (targetCyclist.Position.x < cyclist.Position.x) {
                this.wantedVelocity = targetCyclist.ForwardVelocity * 0.9f;
                this.forceFactor = 0f;
                behindcalc = false;
            } else if (targetCyclist.Position.x - cyclist.Position.x < mapTileWidthCache * 3){
                this.forceFactor = 0f;
                behindcalc = true;
            }else {
                
                float distDif = targetCyclist.Position.x - cyclist.Position.x;
                // This branch only runs when the target is at least three tiles ahead, so with a
                // positive tile width the product is at least 0.75 and the clamp below yields 0.5.
                forceFactor = distDif / mapTileWidthCache * 0.25f;
                this.forceFactor = this.forceFactor > 0.1f ? this.forceFactor < 0.5f ? this.forceFactor : 0.5f : 0.1f;
                behindcalc = false;
            }            
        }
        if (behindcalc) {
            updatePositionInGroupIndexTimer -= deltaTime;
            if (updatePositionInGroupIndexTimer <= 0f) {
                updatePositionInGroupIndexTimer = 2f;
                // Refreshed every two seconds; the index counts only riders of the group in this
                // state.
                positionInGroup = cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == CyclistActionType.GROUP_MATCH_PACE).IndexOf(this.cyclist);
            }
            // Each place sits 1.45*0.14 = 0.203 tile widths behind the group's front.
            float posX = cyclist.Group.GroupBegining - positionInGroup * mapTileWidthCache * 1.45f * 0.14f;
            float distDif = posX - cyclist.Position.x;
            float multiplier = distDif / mapTileWidthCache * 5f * deltaTime + 1f;
            // Clamped to 0.8..1.2 of group speed; e.g. 0.5 tile short with delta 0.02 gives 1 +
            // 0.5*5*0.02 = 1.05.
            multiplier = multiplier < 0.8f ? 0.8f : multiplier > 1.2f ? 1.2f : multiplier;
            this.wantedVelocity = cyclist.Group.Velocity * multiplier;
        }

        base.UpdateState();
	}

    #region Callbacks

    public override bool IsPossible() {
        return cyclist.Group.Type == GroupType.PELOTON && cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsFailed() {
        return cyclist.Group.Type != GroupType.PELOTON || !cyclist.EnoughEnergyForAction(action);
    }

    protected override CyclistState GetFallbackStateInCaseOfFailure() {
        return new CyclistStateGroupShareEffort(cyclist);
    }

    protected override bool IsCompleted() {
        return false;
    }

    #endregion

    #region System

    /// <summary>
    /// Returns the frontmost matching teammate, or null when there is none or when even the
    /// frontmost is behind this rider.
    /// </summary>
    private Cyclist FindTargetCyclist() {
        List<Cyclist> cyclists = cyclist.Team.Cyclists.FindAll((Cyclist c) => c.Group == this.cyclist.Group && c.State.GetActionType() == CyclistActionType.GROUP_MATCH_PACE && c != cyclist);
        if (cyclists.Count > 0) {
            Cyclist closestCyclist = cyclists.OrderByDescending((Cyclist c) => c.Position.x).ToList()[0];
            if (closestCyclist.Position.x < cyclist.Position.x) {
                return null;
            } else {
                return closestCyclist;
            }
        }
        return null;
    }
    #endregion

}
