/*
 * Makes riders in the same group that share this state form an ordered line that rotates its front
 * rider. The rider at index 0 leads with a fixed force factor on lane 7. Each follower drops its
 * force factor to zero and sets a target speed from the leader's position and velocity, so it
 * holds a slot 1.45 tile widths per place behind, with the line split between lanes 8 and 6. Only
 * the leader's instance runs the timers: every second it rebuilds the line, and every five seconds
 * it moves the last rider to the front. `UpdatePaceliningTeammates` then pushes the same list
 * object, the leader and each rider's index into every member's state.
 */
using UnityEngine;
using System.Collections.Generic;
using Selrolor.TdF;
using System.Linq;

public class CyclistStateGroupMakeAPaceline : CyclistState {

	/// <summary>
	/// Seconds between rotations of the line.
	/// </summary>
	private const float DEFAULT_EXCHANGE_TIME = 5f;
	/// <summary>
	/// Seconds between rebuilds of the line without rotation.
	/// </summary>
	private const float UPDATE_TIME = 1f;
	private float mapTileWidthCache;
	/// <summary>
	/// After a push from the leader, every member holds a reference to this same list instance.
	/// </summary>
	private List<Cyclist> exchangingTeammates = new List<Cyclist>();
	/// <summary>
	/// Index in the shared list; 0 is the leader, and `SetPaceliningTeammates` sorts by this value.
	/// </summary>
	public int PositionInLine { get; private set; }
	private float exchangeTimer;
	private float updateTimer;
	/// <summary>
	/// At least 1 for the player; it both speeds up gap closing and widens the clamp on the speed
	/// multiplier.
	/// </summary>
	private float formationSpeedModifier = 1f;
	private Cyclist leadingCyclist;
	protected float defaultForceFactor;


    public CyclistStateGroupMakeAPaceline (Cyclist cyclistReference) : base(cyclistReference) {
		this.action = CyclistActionType.GROUP_MAKE_A_PACELINE;
        this.defaultForceFactor = 0.6f;
		this.forceFactor = defaultForceFactor;
		this.wantedVelocityNotDependantOnSlopes = true;
		mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
		exchangeTimer = GetExchangeTime();
		updateTimer = UPDATE_TIME;
		// When built from `MakeAction`, the cyclist's current state is not a paceline one, so the
		// rider is not found in the group and is appended as last.
		SetPaceliningTeammates();
		formationSpeedModifier = 1f;
		if (cyclistReference.IsPlayerCyclist) {
			ActionLevelingData data = ActionsLevelingManager.Instance.GetActionData_AllowNull(CyclistActionType.GROUP_MAKE_A_PACELINE);
			// Effect ratio halved plus one: current 3 of total 6 gives 1.25, which widens the
			// multiplier bounds to 0.64..1.375.
			formationSpeedModifier = data != null ? data.GetCurrentEffect(0) / (float)data.GetTotalEffectValue(0) * 0.5f + 1f : 1f;
		}
	}

    /// <summary>
    /// Pushes with reset, so every member's timers restart when a rider joins.
    /// </summary>
    public override void OnEnterState() {
		UpdatePaceliningTeammates(true);
		cyclist.TargetLane = 8;
	}

    public override void UpdateState () {
		float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

		if (PositionInLine == 0) {
			forceFactor = defaultForceFactor;
			cyclist.TargetLane = 7;
		} else {
			if (leadingCyclist != null) { 
				forceFactor = 0f;

				int formationIndex = PositionInLine;
				// With 6 riders, half is 3. Positions 1..3 keep their index on lane 8. Position 4
				// gives |4%3-3| = 2 and position 5 gives 1 on lane 6, so the second column counts
				// back toward the leader.
				if (PositionInLine > exchangingTeammates.Count / 2) {
					formationIndex = Mathf.Abs (PositionInLine % Mathf.CeilToInt(exchangingTeammates.Count / 2f) - exchangingTeammates.Count / 2);
					cyclist.TargetLane = 6;
				} else {
					formationIndex = PositionInLine;
					cyclist.TargetLane = 8; 
				}

                float positionX = leadingCyclist.Position.x - mapTileWidthCache * 1.45f * formationIndex;
                float distanceDif = positionX - cyclist.Position.x;

				// Example: tile width 1, 0.5 behind the slot, modifier 1 and delta 0.02 give
				// 0.5*6*0.02+1 = 1.06, inside 0.8..1.1, so the target is the leader's speed times
				// 1.06.
				float multiplier = distanceDif / mapTileWidthCache * (5f + formationSpeedModifier) * deltaTime + 1f;
				multiplier = multiplier < 0.8f/formationSpeedModifier ? 0.8f/formationSpeedModifier : multiplier > 1.1f*formationSpeedModifier ? 1.1f*formationSpeedModifier : multiplier;
				wantedVelocity = leadingCyclist.ForwardVelocity * multiplier;
			}
		}

		// If the leader is gone or no longer pacelining, this rider takes over and rebuilds the
		// line; the rebuild may hand leadership to whoever sorts first.
		if ((leadingCyclist == null) || (leadingCyclist.State.GetActionType () != CyclistActionType.GROUP_MAKE_A_PACELINE)) {
			PositionInLine = 0;
			leadingCyclist = cyclist;
			UpdatePaceliningTeammates (true);
			exchangeTimer = GetExchangeTime();
			updateTimer = UPDATE_TIME;
		}

		// Only the leader counts down, so rebuilds and rotations come from one instance per line.
		if (PositionInLine == 0 || leadingCyclist == cyclist) {
			updateTimer -= deltaTime;
			exchangeTimer -= deltaTime;
			if ((updateTimer <= 0f) || (exchangeTimer <= 0f)) {
				bool toExchange = false;
				if (exchangeTimer <= 0f) {
					exchangeTimer = GetExchangeTime();
					toExchange = true;
				}
				updateTimer = UPDATE_TIME;

				// No reset here, so followers keep their timers and only the leader's timers drive
				// the schedule.
				UpdatePaceliningTeammates(false, toExchange);
			}
		} 

		base.UpdateState();
	}

	/// <summary>
	/// The lane is released before the base clears the cyclist reference it needs.
	/// </summary>
	public override void OnExitState() {
		cyclist.TargetLane = -1;
		base.OnExitState();
	}

    /// <summary>
    /// Needs a leader (set in the constructor), enough energy and at least one teammate in the same
    /// group.
    /// </summary>
    public override bool IsPossible() {
		return (leadingCyclist != null) && 
			cyclist.EnoughEnergyForAction(action) && 
			cyclist.Group.CyclistsCount > 1 &&
			cyclist.Team.Cyclists.Find(c => c != cyclist && c.Group == cyclist.Group) != null;

	}

	#region Callbacks


    /// <summary>
    /// A line of one rider, or loss of a pacelining leader, ends the state through the base failure
    /// path.
    /// </summary>
    protected override bool IsFailed() {
		return leadingCyclist == null || 
			leadingCyclist.State.GetActionType () != CyclistActionType.GROUP_MAKE_A_PACELINE ||
			!cyclist.EnoughEnergyForAction(action) ||
            exchangingTeammates.Count <= 1;
    }

    protected override bool IsCompleted() {
		return false;
	}

	#endregion

	/// <summary>
	/// Members are found by action type and then cast, so this depends on that action type coming
	/// only from this state. A rotation moves the last rider to the front. A rider missing from the
	/// list is appended with the last index. An empty line makes this rider its own leader.
	/// </summary>
	private void SetPaceliningTeammates(bool toExchange = false) {
		exchangingTeammates = cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == CyclistActionType.GROUP_MAKE_A_PACELINE);
		if (exchangingTeammates != null && exchangingTeammates.Count > 0) {
			exchangingTeammates = exchangingTeammates.OrderBy(c => (c.State as CyclistStateGroupMakeAPaceline).PositionInLine).ToList();
			if (toExchange) {
				Cyclist cyclist = exchangingTeammates[exchangingTeammates.Count - 1];
				exchangingTeammates.Remove(cyclist);
				exchangingTeammates.Insert(0, cyclist);
			}
		}
		leadingCyclist = exchangingTeammates != null && exchangingTeammates.Count > 0 ? exchangingTeammates[0] : null;

		if (!exchangingTeammates.Contains(cyclist)) {
			exchangingTeammates.Add(cyclist);
			PositionInLine = exchangingTeammates.Count - 1;
			exchangeTimer = GetExchangeTime();
			updateTimer = UPDATE_TIME;
		} 

		// Without a rotation, a rider at index 0 or below leads itself; with a rotation it only
		// does so when the list produced no leader.
		if (PositionInLine <= 0 && (!toExchange || leadingCyclist == null)) {
			leadingCyclist = cyclist;
		}
	}

	/// <summary>
	/// Gives each member its index and the shared list, which they read on their next
	/// `UpdateState`.
	/// </summary>
	private void UpdatePaceliningTeammates(bool reset = false, bool toExchange = false) {
		SetPaceliningTeammates(toExchange);
		for (int i = 0; i < exchangingTeammates.Count; i++) {
			CyclistStateGroupMakeAPaceline state = exchangingTeammates[i].State as CyclistStateGroupMakeAPaceline;
			state.UpdateGroupPosition(i);
			if (reset) {
				state.ResetExchangeTimer();
			}
			state.UpdatePaceliningTeammates(exchangingTeammates, leadingCyclist);
		}
	}

	private void UpdatePaceliningTeammates(List<Cyclist> _teammates, Cyclist _leadingCyclist) {
		exchangingTeammates = _teammates;
		leadingCyclist = _leadingCyclist;
	}

	public void UpdateGroupPosition(int _positionInLine) {
		PositionInLine = _positionInLine;
	}

	public void ResetExchangeTimer() {
		exchangeTimer = GetExchangeTime();
		updateTimer = UPDATE_TIME;
	}

	public float GetExchangeTime() {
		return DEFAULT_EXCHANGE_TIME;
	}

	/// <summary>
	/// True when no other member, apart from the ignored one, has a higher index; an empty list
	/// gives true.
	/// </summary>
	public bool IsLast(Cyclist ignoreCyclist) {
		for (int i = 0; i < exchangingTeammates.Count; i++) {
			if (exchangingTeammates[i] != cyclist && exchangingTeammates[i] != ignoreCyclist && exchangingTeammates[i].State is CyclistStateGroupMakeAPaceline && (exchangingTeammates[i].State as CyclistStateGroupMakeAPaceline).PositionInLine > PositionInLine) {
				return false;
			}
		}
		return true;
	}
}
