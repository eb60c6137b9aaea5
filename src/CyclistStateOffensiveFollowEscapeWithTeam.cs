/*
 * Runs a team chase towards a rider further up the road. The cyclist built without a team leader
 * is the leader: it picks the target, turns eligible teammates in its group into helper states and
 * keeps them in a numbered train, with itself placed last. Each frame the train's first helper
 * pulls at the default force. Every other member, leader included, rides at a velocity matched to
 * that helper, 1.45 road-tile widths per train position behind it and on its lane. Helpers read
 * the train list through the leader's state, and leaving the leader state releases them.
 */
using System.Collections.Generic;
using System.Linq;
using System;

public class CyclistStateOffensiveFollowEscapeWithTeam : CyclistState
{
	const float MINIMUM_SPEED_RELATIVE_TO_PELOTON_SPEED = 0.96f;
	const float MAXIMUM_SPEED_RELATIVE_TO_PELOTON_SPEED = 1.8f;

	const float UPDATE_TIME = 1f;
	/// <summary>
	/// Counts down simulated time so the leader rebuilds its helper list once per UPDATE_TIME
	/// second.
	/// </summary>
	float updateTimer;

	protected Cyclist teamLeader;
	/// <summary>
	/// The leader's state as read at construction; helpers reach the shared helper list through it,
	/// and it is null for the leader itself.
	/// </summary>
	protected CyclistStateOffensiveFollowEscapeWithTeam teamLeaderState;

	public List<Cyclist> _helpingCyclists;
	/// <summary>
	/// Slot in the train: helpers are renumbered 0..n-1 and the leader takes n, so the spacing in
	/// UpdateState puts the leader at the rear.
	/// </summary>
	public int PositionInTrain;

	float mapTileWidthCache;

	Cyclist targetCyclist;
	float defaultForceFactor;

	bool actionStartedInPeloton;

	public CyclistStateOffensiveFollowEscapeWithTeam(Cyclist cyclistReference, Cyclist _teamLeader = null, Cyclist _targetCyclist = null) : base(cyclistReference)
	{
		action = CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM;
		defaultForceFactor = 0.78f;
		forceFactor = defaultForceFactor;
		wantedVelocityNotDependantOnSlopes = true;

		teamLeader = _teamLeader;
		teamLeaderState = teamLeader != null ? teamLeader.State as CyclistStateOffensiveFollowEscapeWithTeam : null;

		actionStartedInPeloton = cyclist.Group.Type == GroupType.PELOTON;

		mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;

		updateTimer = UPDATE_TIME;

		// teamLeader is assigned above, so isLeader is already valid here; helpers reuse the
		// target passed by the leader, and only the leader searches for one.
		if (!isLeader)
		{
			targetCyclist = _targetCyclist;
		}
		else
		{
			targetCyclist = CyclistStateOffensiveFollowEscape.FindFollowEscapeTargetCyclist(cyclistReference, mapTileWidthCache);
			if (targetCyclist != null)
			{
				HelpingCyclists = FindPossibleHelpingCyclists();
			}
		}
	}

	/// <summary>
	/// The leader owns the list; a helper returns its leader's list, or null when it has no leader
	/// state.
	/// </summary>
	public List<Cyclist> HelpingCyclists { get { return isLeader ? _helpingCyclists : (teamLeaderState != null ? teamLeaderState.HelpingCyclists : null); } set { _helpingCyclists = value; } }

	bool isLeader { get { return teamLeader == null; } }

	public override void OnEnterState()
	{
		if (teamLeader == null)
		{
			if (targetCyclist != null)
			{
				// Turns eligible teammates into helpers, then reads back the numbered train.
				HelpingCyclists = UpdateHelpingCyclists(true);

				// Recomputed on entry, overriding the value set in the constructor.
				actionStartedInPeloton = cyclist.Group.Type == GroupType.PELOTON;

				cyclist.TargetLane = ChooseTargetRoadLane();
				// Every helper is sent to the leader's lane so the train forms on one lane.
				for (int i = 0; i < HelpingCyclists.Count; i++)
				{
					HelpingCyclists[i].TargetLane = this.cyclist.TargetLane;
				}
			}
		}
	}

	public override void UpdateState()
	{
		float fastForwardModifier = UnityEngine.Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

		if (isLeader)
		{
			updateTimer -= fastForwardModifier;
			if (updateTimer <= 0f)
			{
				updateTimer = UPDATE_TIME;
				HelpingCyclists = UpdateHelpingCyclists(false);
			}
		}

		// Only the first helper pulls; everyone else takes the else branch, and so does the
		// leader, which is never in the list.
		if (HelpingCyclists != null && HelpingCyclists.Count > 0)
		{
			Cyclist helpingCyclist = HelpingCyclists[0];

			if (helpingCyclist == cyclist)
			{
				forceFactor = defaultForceFactor;

				float minimumPelotonGap = float.MaxValue;

				// In a peloton, the first cyclist found with a helper action sets a cap: the
				// puller may be at most count × 1.45 tiles ahead of it. With 3 helpers and a tile
				// width of 1, that is 4.35 units.
				if (helpingCyclist.Group.Type == GroupType.PELOTON)
				{
					for (int j = 0; j < helpingCyclist.Group.Cyclists.Count; j++)
					{
						if (helpingCyclist.Group.Cyclists[j].State.GetActionType() == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER)
						{
							minimumPelotonGap = helpingCyclist.Group.Cyclists[j].Position.x + (HelpingCyclists.Count * mapTileWidthCache * 1.45f);
							break;
						}
					}
				}

				// Same cap measured from the leader; past either cap the puller almost stops
				// pushing (0.01) so the train is not left behind.
				float mainGap = teamLeader.Position.x + (HelpingCyclists.Count * mapTileWidthCache * 1.45f);

				if ((minimumPelotonGap < helpingCyclist.Position.x || mainGap < helpingCyclist.Position.x))
				{
					forceFactor = 0.01f;
				}
				else
				{
					forceFactor = defaultForceFactor;
				}
			}
			else
			{
				forceFactor = 0f;

				// The slot is PositionInTrain × 1.45 tiles behind the puller. The multiplier rises
				// when the cyclist is behind its slot and falls when ahead, scaled by frame time
				// and clamped to 0.3..1.2. Example: 0.2 tiles short with a 0.02 step gives 1 + 0.2
				// × 5 × 0.02 = 1.02.
				float minimumDistance = helpingCyclist.Position.x - (PositionInTrain * mapTileWidthCache * 1.45f);
				float distanceToMinimumDistance = minimumDistance - cyclist.Position.x;
				float speedModifier = (distanceToMinimumDistance / mapTileWidthCache * 5f) * fastForwardModifier + 1f;
				speedModifier = speedModifier < 0.3f ? 0.3f : (speedModifier > 1.2f ? 1.2f : speedModifier);

				wantedVelocity = helpingCyclist.ForwardVelocity * speedModifier;

				cyclist.TargetLane = helpingCyclist.RoadLane;
			}
		}

		base.UpdateState();
	}

	public override bool IsPossible()
	{
		// A leader that started in the peloton may act only while its first helper is ahead of the
		// peloton front minus the splitting gap; helpers skip that check.
		return (targetCyclist != null && HelpingCyclists != null && HelpingCyclists.Count > 0 && cyclist.EnoughEnergyForAction(action) &&
			(!actionStartedInPeloton || (!isLeader) || (actionStartedInPeloton && isLeader && HelpingCyclists[0].Position.x > GameplayController.Instance.Peloton.GroupBegining - Globals.GROUPS_SPLITTING_GAP)));
	}

	protected override bool IsFailed()
	{
		return targetCyclist == null || HelpingCyclists == null || HelpingCyclists.Count <= 0 || !cyclist.EnoughEnergyForAction(action) ||
			(actionStartedInPeloton && isLeader && HelpingCyclists[0].Position.x < GameplayController.Instance.Peloton.GroupBegining - Globals.GROUPS_SPLITTING_GAP);
	}

	protected override bool IsCompleted()
	{
		// Done once the target is level with or behind this cyclist.
		return targetCyclist.Position.x <= cyclist.Position.x;
	}

	protected override CyclistState GetFallbackState()
	{
		return new CyclistStateGroupShareEffort(cyclist, false);
	}

	public override void OnExitState()
	{
		if (isLeader)
		{
			// Refreshes the list and calls End on each helper, which clears their link to this
			// leader so their IsFailed turns true.
			HelpingCyclists = UpdateHelpingCyclists(false);
			for (int i = 0; i < HelpingCyclists.Count; i++)
			{
				var c = HelpingCyclists[i];
				(c.State as CyclistStateOffensiveFollowEscapeWithTeamHelper).End(this);
			}
		}
		cyclist.TargetLane = -1;
	}

	public Cyclist GetCyclist()
	{
		return cyclist;
	}

	int ChooseTargetRoadLane()
	{
		GameplayController.Instance.RoadLaneChosingCounter += 1;
		// A shared counter cycles lanes 0..8, so successive team attacks get different lanes; the
		// clamp maps a negative remainder to 0.
		int randomNumber = GameplayController.Instance.RoadLaneChosingCounter % 9;
		return randomNumber < 0 ? 0 : (randomNumber > 8 ? 8 : randomNumber);
	}

	List<Cyclist> FindPossibleHelpingCyclists()
	{
		// Candidates come from the same group and team, are not already offensive and have enough
		// energy for the helper action.
		return cyclist.Group.Cyclists.FindAll(c => c != cyclist && c.Team == cyclist.Team && !c.IsOffensive() && c.EnoughEnergyForAction(CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER));
	}

	List<Cyclist> UpdateHelpingCyclists(bool initialize = false)
	{
		if (initialize)
		{
			var possibleHelpers = FindPossibleHelpingCyclists();
			for (int i = 0; i < possibleHelpers.Count; i++)
			{
				possibleHelpers[i].State = new CyclistStateOffensiveFollowEscapeWithTeamHelper(possibleHelpers[i], cyclist, this.targetCyclist);
			}
		}

		// Helpers are sorted by their previous slot and then renumbered contiguously, so cyclists
		// who left the group close the gap in numbering.
		var helpingCyclists = cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER && c != cyclist && c.Team == cyclist.Team).OrderBy(c =>
			(c.State as CyclistStateOffensiveFollowEscapeWithTeamHelper).PositionInTrain).ToList();

		for (int i = 0; i < helpingCyclists.Count; i++)
		{
			(helpingCyclists[i].State as CyclistStateOffensiveFollowEscapeWithTeamHelper).PositionInTrain = i;
		}

		if (isLeader)
		{
			PositionInTrain = helpingCyclists.Count;
		}

		return helpingCyclists;
	}
}
