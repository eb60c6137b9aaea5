/*
 * Sends a cyclist toward the rider the game camera follows. While behind, it pushes with force
 * 0.6; when level or ahead, it stops pushing and aims for half the peloton's velocity so the
 * followed rider can close in. The state is offered only when the two are more than 3 tile widths
 * apart. It completes once they are within 3, after which the cyclist shares the group's effort.
 */
using UnityEngine;

public class CyclistStateGroupTryToGoToLeader : CyclistState
{
    private const float MINIMUM_SPEED_RELATIVE_TO_GROUP_SPEED = 0.5f;

    protected float defaultForceFactor;

    private float mapTileWidthCache;

    public CyclistStateGroupTryToGoToLeader(Cyclist cyclistReference) : base(cyclistReference)
    {
        action = CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER;
        defaultForceFactor = 0.6f;
        forceFactor = defaultForceFactor;
        wantedVelocityNotDependantOnSlopes = true;

        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
    }

    public override void UpdateState()
    {
        var dt = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        Cyclist leadingCyclist = GameplayController.Instance.GameCamera.CameraFollowedCyclist;
        if(leadingCyclist != null)
        {
            // Being exactly level counts as ahead, so the cyclist eases off.
            if(cyclist.Position.x < leadingCyclist.Position.x)
            {
                forceFactor = defaultForceFactor;
            }
            else
            {
                forceFactor = 0f;
                wantedVelocity = GameplayController.Instance.Peloton.Velocity * MINIMUM_SPEED_RELATIVE_TO_GROUP_SPEED;
            }
        }

        base.UpdateState();
    }

    public override bool IsPossible()
    {
        return GameplayController.Instance.GameCamera.CameraFollowedCyclist != cyclist && Mathf.Abs(GameplayController.Instance.GameCamera.CameraFollowedCyclist.Position.x - cyclist.Position.x) > mapTileWidthCache * 3f && cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsFailed()
    {
        return !cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsCompleted()
    {
        return GameplayController.Instance.GameCamera.CameraFollowedCyclist == cyclist || Mathf.Abs(GameplayController.Instance.GameCamera.CameraFollowedCyclist.Position.x - cyclist.Position.x) < mapTileWidthCache * 3f;
    }

    protected override CyclistState GetFallbackState()
    {
        return new CyclistStateGroupShareEffort(cyclist);
    }
}
