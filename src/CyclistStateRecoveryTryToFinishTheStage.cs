/*
 * Rides at force factor 0.1 to recover. It fails when energy for the action runs short and
 * succeeds once the cyclist is in the peloton with VirtualEnergy of at least 300, then matches the
 * group's pace.
 */
using System;

public class CyclistStateRecoveryTryToFinishTheStage : CyclistState
{
	public CyclistStateRecoveryTryToFinishTheStage(Cyclist cyclistReference) : base(cyclistReference)
	{
		action = CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE;
	}

	public override void UpdateState()
	{
		forceFactor = 0.1f;
		base.UpdateState();
	}

	public override bool IsPossible()
	{
		return cyclist.EnoughEnergyForAction(action);
	}

	protected override bool IsFailed()
	{
		return (!cyclist.EnoughEnergyForAction(action));
	}

	protected override bool IsCompleted()
	{
		return cyclist.Group.Type == GroupType.PELOTON && cyclist.VirtualEnergy >= 300f;
	}

	protected override CyclistState GetFallbackStateInCaseOfSuccess()
	{
		return new CyclistStateGroupMatchPace(cyclist);
	}
}
