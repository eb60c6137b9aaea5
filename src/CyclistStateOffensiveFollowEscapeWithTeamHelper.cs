/// <summary>
/// Helper side of the team chase. Built with a leader and a target, it inherits the train-following
/// behaviour but never completes by itself. It fails once it has no leader link, the leader leaves
/// the team-chase action or changes group, or its own energy for the action runs short.
/// </summary>
public class CyclistStateOffensiveFollowEscapeWithTeamHelper : CyclistStateOffensiveFollowEscapeWithTeam
{
	public CyclistStateOffensiveFollowEscapeWithTeamHelper(Cyclist cyclistReference, Cyclist _teamLeader, Cyclist _targetCyclist) : base(cyclistReference, _teamLeader, _targetCyclist)
	{
		action = CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER;
	}

	public override bool IsPossible()
	{
		return teamLeader != null && cyclist.EnoughEnergyForAction(action);
	}

	protected override bool IsFailed()
	{
		return (teamLeader == null || teamLeader.State.GetActionType() != CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM || teamLeader.Group != this.cyclist.Group || !
			cyclist.EnoughEnergyForAction(action));
	}

	protected override bool IsCompleted()
	{
		return false;
	}

	public void End(CyclistStateOffensiveFollowEscapeWithTeam state)
	{
		if (state.GetCyclist() == teamLeader)
		{
			teamLeader = null;
			teamLeaderState = null;
		}
		cyclist.TargetLane = -1;
	}
}
