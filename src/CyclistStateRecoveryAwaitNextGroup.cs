/*
 * Drops back at half the peloton's velocity, usable only from groups whose type is SLOW or later
 * in the GroupType order. It ends when the cyclist falls back to the peloton's midpoint, then
 * shares effort. For a player whose leveling effect at index 2 has reached its total, it ends at
 * the peloton's front instead.
 */
using System;
using Selrolor.FenvaLin;
using Selrolor.TdF;

public class CyclistStateRecoveryAwaitNextGroup : CyclistState
{
	const float MINIMUM_SPEED_RELATIVE_TO_GROUP_SPEED = 0.5f;

	bool shouldBeBackToHeadOfPeloton;

	public CyclistStateRecoveryAwaitNextGroup(Cyclist cyclistReference) : base(cyclistReference)
	{
		action = CyclistActionType.RECOVER_AWAIT_NEXT_GROUP;
		shouldBeBackToHeadOfPeloton = false;

		if (cyclistReference.IsPlayerCyclist)
		{
			var l = Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.RECOVER_AWAIT_NEXT_GROUP);
			shouldBeBackToHeadOfPeloton = l != null && l.GetCurrentEffect(2) >= l.GetTotalEffectValue(2);
		}
	}

	public override void UpdateState()
	{
		wantedVelocity = GameplayController.Instance.Peloton.Velocity * MINIMUM_SPEED_RELATIVE_TO_GROUP_SPEED;
		base.UpdateState();
	}

	public override bool IsPossible()
	{
		return cyclist.Group.Type >= GroupType.SLOW && cyclist.EnoughEnergyForAction(action);
	}

	protected override bool IsFailed()
	{
		return (!cyclist.EnoughEnergyForAction(action));
	}

	protected override bool IsCompleted()
	{
		if (shouldBeBackToHeadOfPeloton)
		{
			return cyclist.Position.x <= GameplayController.Instance.Peloton.GroupBegining;
		}
		// Midpoint of the peloton: with front 100 and end 80, the cyclist must be at or behind 90.
		return cyclist.Position.x <= GameplayController.Instance.Peloton.GroupBegining - ((GameplayController.Instance.Peloton.GroupBegining - GameplayController.Instance.Peloton.GroupEnding) / 2f);
	}

	protected override CyclistState GetFallbackState()
	{
		return new CyclistStateGroupShareEffort(cyclist, false);
	}
}
