/*
 * Rides at a cyclist in a group further up the road and sets IsSlowingDown when close enough to
 * hold that group back. Entering records this cyclist in a single global slot that IsPossible
 * checks, so only one such action runs at a time, and leaving clears it. It succeeds once the
 * target's group is the camera-followed cyclist's group, then shares effort; on failure it tries
 * to reach the group leader.
 */
using System.Linq;
using System;
using Selrolor.FenvaLin;
using Selrolor.TdF;

public class CyclistStateOffensiveSlowDownGroupAhead : CyclistState
{
	Cyclist targetCyclist;
	float mapTileWidthCache;
	float defaultForceFactor;

	public bool IsSlowingDown;
	/// <summary>
	/// Largest target group that can be slowed: 5 for non-player cyclists; for a player, the
	/// current leveling effect at index 3, or 100 when no leveling data exists.
	/// </summary>
	int amountOfCyclistsPossibleToSlowDown = 5;

	public CyclistStateOffensiveSlowDownGroupAhead(Cyclist cyclistReference) : base(cyclistReference)
	{
		action = CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD;
		defaultForceFactor = 0.7f;
		forceFactor = defaultForceFactor;
		mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;

		targetCyclist = FindFollowEscapeTargetCyclist(cyclistReference, mapTileWidthCache);

		amountOfCyclistsPossibleToSlowDown = 5;
		if (cyclistReference.IsPlayerCyclist)
		{
			var l = Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD);
			amountOfCyclistsPossibleToSlowDown = l != null ? l.GetCurrentEffect(3) : 100;
		}
	}

	public override void OnEnterState()
	{
		GameplayController.Instance.PlayerCyclistDoingSlowDownGroupAhead = cyclist;
	}

	public override void UpdateState()
	{
		IsSlowingDown = false;
		// Slowing applies only within 4 road-tile widths of the target and only when its group is
		// small enough.
		if (Math.Abs(targetCyclist.Position.x - cyclist.Position.x) < mapTileWidthCache * 4f && targetCyclist.Group.CyclistsCount <= amountOfCyclistsPossibleToSlowDown)
		{
			IsSlowingDown = true;
		}

		// Pushes at 0.7 while behind the target and drops to 0.1 once level or ahead, so the
		// cyclist settles beside the target.
		if (cyclist.Position.x < targetCyclist.Position.x)
		{
			forceFactor = defaultForceFactor;
		}
		else
		{
			forceFactor = 0.1f;
		}

		base.UpdateState();
	}

	public override void OnExitState()
	{
		GameplayController.Instance.PlayerCyclistDoingSlowDownGroupAhead = null;
	}

	public override bool IsPossible()
	{
		return (targetCyclist != null && cyclist.EnoughEnergyForAction(action) && GameplayController.Instance.PlayerCyclistDoingSlowDownGroupAhead == null);
	}

	protected override bool IsFailed()
	{
		return (targetCyclist == null || (!cyclist.EnoughEnergyForAction(action)));
	}

	protected override bool IsCompleted()
	{
		return (targetCyclist != null && targetCyclist.Group == GameplayController.Instance.GameCamera.CameraFollowedCyclist.Group);
	}

	protected override CyclistState GetFallbackStateInCaseOfSuccess()
	{
		return new CyclistStateGroupShareEffort(cyclist, false);
	}

	protected override CyclistState GetFallbackStateInCaseOfFailure()
	{
		return new CyclistStateGroupTryToGoToLeader(cyclist);
	}

	public static Cyclist FindFollowEscapeTargetCyclist(Cyclist cyclist, float mapTileWidthCache)
	{
		// Candidates are cyclists in other groups whose front is further ahead. The second
		// ordering ranks them by group front × 1000 plus overall value; for example, front 120
		// with overall 75 scores 120075. LINQ sorting is stable, so ties keep the furthest-forward
		// cyclist first.
		var ahead = GameplayController.Instance.Cyclists.FindAll(c => c.Group != cyclist.Group && c.Group.GroupBegining > cyclist.Group.GroupBegining).OrderByDescending(c => c.Position.x).ToList();

		if (ahead != null && ahead.Count > 0)
		{
			ahead = ahead.OrderByDescending(c => c.Group.GroupBegining * 1000 + c.Data.GetOverallValue()).ToList();
			var target = ahead[0];

			var distance = target.Position.x - cyclist.Position.x;

			// The chosen cyclist must also be ahead of this cyclist's own position, not only of
			// its group front; otherwise the result is null.
			if (distance > 0f)
			{
				return target;
			}
		}
		return null;
	}
}
