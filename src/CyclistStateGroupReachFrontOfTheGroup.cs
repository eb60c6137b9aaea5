/*
 * Steers a rider toward a slot at the front of its peloton. The slot is set by the rider's index
 * among riders in this state and refreshed every half second, each place 0.203 tile widths back.
 * Target speed is the group's speed scaled by 0.8..1.2 depending on the gap. `reached` records
 * being within two tiles. The state fails outside a peloton or on low energy and falls back to
 * sharing the effort.
 */
using UnityEngine;
using Selrolor.TdF;

public class CyclistStateGroupReachFrontOfTheGroup : CyclistState {
    
    private float mapTileWidthCache;
    private float updatePositionInGroupIndexTimer;
    private int positionInGroup;
    private bool reached;

    
    public CyclistStateGroupReachFrontOfTheGroup(Cyclist cyclistReference) : base(cyclistReference){
		this.action = CyclistActionType.GROUP_REACH_FRONT;
        this.mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
        this.forceFactor = 0f;
        this.wantedVelocityNotDependantOnSlopes = false;
    }

    public override void UpdateState () {
        
        float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        
        updatePositionInGroupIndexTimer -= deltaTime;
        if (updatePositionInGroupIndexTimer <= 0f) {
            updatePositionInGroupIndexTimer = 0.5f;
            positionInGroup = cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == CyclistActionType.GROUP_REACH_FRONT).IndexOf(this.cyclist);
        }
        
        float posX = cyclist.Group.GroupBegining - positionInGroup * mapTileWidthCache * 1.45f * 0.14f;
        float distDif = posX - cyclist.Position.x;
        float multiplier = distDif / mapTileWidthCache * 5f * deltaTime + 1f;
        multiplier = multiplier < 0.8f ? 0.8f : multiplier > 1.2f ? 1.2f : multiplier;
        this.wantedVelocity = cyclist.Group.Velocity * multiplier;
        this.reached = Mathf.Abs(distDif) < mapTileWidthCache * 2f;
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
    

}
