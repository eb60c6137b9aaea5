using UnityEngine;

/// <summary>
/// The train launches the sprint: the helpers ride all out in front of their leader, who follows
/// in their slipstream; a helper out of strength drops off and the leader goes on behind the rest.
/// </summary>
public class CyclistStateSprintingAttackWithTrain : CyclistStateSprintingCreateTrain
{
    public CyclistStateSprintingAttackWithTrain(Cyclist cyclistReference, Cyclist _teamLeader = null) : base(cyclistReference, _teamLeader)
    {
        action = teamLeader == null ? CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN : CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER;
        forceFactor = teamLeader == null ? 0.9f : 1f;
    }

    protected override CyclistState CreateHelperState(Cyclist helper, Cyclist leader)
    {
        return new CyclistStateSprintingAttackWithTrain(helper, leader);
    }

    public override void UpdateState()
    {
        if (IsLeader)
        {
            helpingCyclists.RemoveAll(c => c.Finished || !(c.State is CyclistStateSprintingAttackWithTrain));
            // Without a train ahead any more the leader sprints on his own.
            forceFactor = helpingCyclists.Count > 0 ? 0.9f : 1f;
        }
        base.UpdateState();
    }

    protected override bool IsFailed()
    {
        if (!cyclist.EnoughEnergyForAction(action))
            return true;
        return !IsLeader && (teamLeader.Finished || !(teamLeader.State is CyclistStateSprintingAttackWithTrain));
    }

    protected override CyclistState GetFallbackStateInCaseOfFailure()
    {
        if (!IsLeader)
            return new CyclistStateRecoveryTryToFinishTheStage(cyclist);
        return GetFallbackState();
    }
}
