/*
 * Static lookups over CyclistActionType. They give a short debug label for each action, two
 * membership tests that classify actions, and a pair of switches that translate actions to and
 * from small integer ids. The two id switches are inverses of each other only for the eight listed
 * actions, so a change to one must be mirrored in the other.
 */
using UnityEngine;

public static class CyclistActionHelpers
{
	#region helper functions
	/// <summary>
	/// OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER and OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER have no
	/// case here. They, like any other unlisted action, fall through to "ERROR".
	/// </summary>
	public static string GetShortDebugName(CyclistActionType action)
	{
		switch (action)
		{
		case CyclistActionType.GROUP_MATCH_PACE:
			return "MatchPelotonPace";
		case CyclistActionType.GROUP_REACH_FRONT:
			return "ReachPelotonFront";
		case CyclistActionType.GROUP_SHARE_EFFORT:
			return "ExchangeEffort";
		case CyclistActionType.GROUP_MAKE_A_PACELINE:
			return "MakeAPaceline";
		case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
			return "GoToLeader";
		case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
			return "GivaAllYouHave";
		case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
			return "SlowGroupAhead";
		case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
			return "TryToEscape";
		case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
			return "FollowEscape";
		case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
			return "FollowEscapeWithTeam";
		case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
			return "AwaitNextGroup";
		case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
			return "TryToFinishTheStage";
        case CyclistActionType.RECOVER_BRING_SUPPLIES:
            return "BringSupplies";
		case CyclistActionType.SPRINTING_CREATE_TRAIN:
			return "CreateTrain";
		case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
			return "CreateTrainHelper";
		case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
			return "AttackWithTrain";
		case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
			return "AttackWithTrainHelper";
		case CyclistActionType.GROUP_SLIPSTREAM:
			return "Slipstream";
		case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
			return "SprintingWithTeammate";
		case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
			return "HelpingTeammateSprint";
        case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
            return "EscapingPeloton";
		}
		return "ERROR";
	}

	/// <summary>
	/// Sixteen actions count as aggressive. GROUP_MATCH_PACE, GROUP_REACH_FRONT,
	/// GROUP_TRY_TO_GO_TO_LEADER, GROUP_SLIPSTREAM and the three RECOVER_ actions return false.
	/// </summary>
	public static bool IsAggresive(CyclistActionType action)
	{
        switch (action)
        {
	    case CyclistActionType.GROUP_SHARE_EFFORT:
        case CyclistActionType.GROUP_MAKE_A_PACELINE:
        case CyclistActionType.SPRINTING_CREATE_TRAIN:
        case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
        case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
        case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
        case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
        case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
        case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
        case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
        case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
        case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
        case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
        case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:            
        case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
        case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
            return true;
        }
        return false;
	}

    /// <summary>
    /// The allowed set is the aggressive set minus GROUP_SHARE_EFFORT,
    /// OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM and its helper. As a result, every action allowed here
    /// also returns true from IsAggresive.
    /// </summary>
    public static bool IsMoraleBoosterAllowed(CyclistActionType action)
    {
        switch (action)
        {       
        case CyclistActionType.GROUP_MAKE_A_PACELINE:
        case CyclistActionType.SPRINTING_CREATE_TRAIN:
        case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
        case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
        case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
        case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
        case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
        case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
        case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
        case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
        case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
        case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
        case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
            return true;
        }
        return false;
    }

	/// <summary>
	/// Any id outside 1 to 8, including 0, yields GROUP_MATCH_PACE.
	/// </summary>
	public static CyclistActionType GetActionTypeFromId(int id)
	{
		switch(id)
        {
        case 1: return CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON;
        case 2: return CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN;
        case 3: return CyclistActionType.GROUP_MAKE_A_PACELINE;
        case 4: return CyclistActionType.RECOVER_BRING_SUPPLIES;
        case 5: return CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD;
        case 6: return CyclistActionType.GROUP_SLIPSTREAM;
        case 7: return CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE;
        case 8: return CyclistActionType.RECOVER_AWAIT_NEXT_GROUP;
        default: return CyclistActionType.GROUP_MATCH_PACE;
        }
	}

    /// <summary>
    /// Unlisted actions map to 0, which GetActionTypeFromId turns back into GROUP_MATCH_PACE.
    /// GROUP_MATCH_PACE survives a round trip, but e.g. OFFENSIVE_TRY_ESCAPE becomes 0 and then
    /// GROUP_MATCH_PACE.
    /// </summary>
    public static int GeIdFromActionType(CyclistActionType actionType)
    {
        switch (actionType)
        {    
        case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON: return 1;
        case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN: return 2;
        case CyclistActionType.GROUP_MAKE_A_PACELINE: return 3;
        case CyclistActionType.RECOVER_BRING_SUPPLIES: return 4;
        case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD: return 5;
        case CyclistActionType.GROUP_SLIPSTREAM: return 6;
        case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE: return 7;
        case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP: return 8;
        default: return 0;
        }
    }
	#endregion
}
