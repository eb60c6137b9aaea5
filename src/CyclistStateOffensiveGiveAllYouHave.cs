/*
 * Full-effort attack at force factor 1 aimed at the first map gate ahead of the cyclist when the
 * state is created; it succeeds on reaching that gate and fails when energy for the action runs
 * short.
 */
using System.Linq;

public class CyclistStateOffensiveGiveAllYouHave : CyclistState
{
	float defaultForceFactor;

	Gate targetGate;

	public CyclistStateOffensiveGiveAllYouHave(Cyclist cyclistReference) : base(cyclistReference)
	{
		action = CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE;
		defaultForceFactor = 1f;
		forceFactor = defaultForceFactor;

		var gates = GameplayController.Instance.Map.Gates.FindAll(g => g.Position.x > cyclist.Position.x).OrderBy(g => g.Position.x).ToList();

		// With no gate ahead, targetGate stays null and IsCompleted never succeeds, so only
		// failure ends the state.
		if (gates != null && gates.Count > 0)
		{
			if (gates[0].Position.x > cyclist.Position.x)
			{
				targetGate = gates[0];
			}
		}
	}

	public override bool IsPossible()
	{
		return (cyclist.EnoughEnergyForAction(action));
	}

	protected override bool IsFailed()
	{
		return (!cyclist.EnoughEnergyForAction(action));
	}

	protected override bool IsCompleted()
	{
		return targetGate != null && targetGate.Position.x <= cyclist.Position.x;
	}

	protected override CyclistState GetFallbackState()
	{
		// A player cyclist who shares a group with the camera-followed cyclist, without being that
		// cyclist, falls back to trying to reach the leader; everyone else shares effort.
		if (cyclist.IsPlayerCyclist && GameplayController.Instance.GameCamera.CameraFollowedCyclist != cyclist && GameplayController.Instance.GameCamera.CameraFollowedCyclist.Group == cyclist.Group)
		{
			return new CyclistStateGroupTryToGoToLeader(cyclist);
		}
		return new CyclistStateGroupShareEffort(cyclist, false);
	}
}
