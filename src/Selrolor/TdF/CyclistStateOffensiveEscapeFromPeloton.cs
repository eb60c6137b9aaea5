/*
 * Runs a breakaway as a train. The attacker is the leader, meaning it has no teamLeader, and on
 * entry it switches every eligible teammate in its group to the helper subclass, which shares this
 * code but points back at the leader. The helper at index 0 sets the pace, the others ride in
 * 1.45-tile-width slots behind it, and the leader rides last. Only the leader refreshes the helper
 * list, once per second, and helpers read it through the leader's state. On exit the leader tells
 * each helper to drop the link.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Selrolor.TdF
{
    public class CyclistStateOffensiveEscapeFromPeloton : CyclistState
    {
        private const float UPDATE_TIME = 1f;

        /// <summary>
        /// Static, so each construction overwrites these values for all instances.
        /// </summary>
        private static EtapeSubType etapeType;
        private static float scenarioMountainVelocityModifier;
        private static float scenarioFlatVelocityModifier;

        private float updateTimer;
        private float speedFromPelotonModifier;
        protected Cyclist teamLeader;
        protected CyclistStateOffensiveEscapeFromPeloton teamLeaderState;
        private float distanceFromPelotonModifier = 1f;
        public List<Cyclist> _helpingCyclists;
        public int PositionInTrain;

        protected float defaultForceFactor;
        private float mapTileWidthCache;

        private bool forScenario;

        public CyclistStateOffensiveEscapeFromPeloton(Cyclist cyclistReference, Cyclist _teamLeader = null, bool _forScenario = false) : base(cyclistReference)
        {
            action = CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON;
            defaultForceFactor = 0.5f;
            wantedVelocityNotDependantOnSlopes = false;
            forScenario = _forScenario;

            etapeType = GameplayController.Instance.Map.EtapeData.StaticData.SubType;
            scenarioFlatVelocityModifier = 1.15f;
            scenarioMountainVelocityModifier = 1.3499999f;

            teamLeader = _teamLeader;
            teamLeaderState = teamLeader != null ? teamLeader.State as CyclistStateOffensiveEscapeFromPeloton : null;

            mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;

            updateTimer = UPDATE_TIME;

            distanceFromPelotonModifier = 1f;
            speedFromPelotonModifier = 0f;
            if (cyclistReference.IsPlayerCyclist) {
                ActionLevelingData actionLevelingData = Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON);
                // For a player cyclist, leveling data scales the scenario pace-hold distance and
                // the speed margin over the peloton: a current effect of 2 out of 4 gives a
                // distance modifier of 1.5 and a speed modifier of 0.15.
                distanceFromPelotonModifier = actionLevelingData != null ? ((float)actionLevelingData.GetCurrentEffect((int)ActionEffectType.ATTRIBUTE_OFFENSIVE_ESCAPE_DISTANCE_FROM_GROUP) / actionLevelingData.GetTotalEffectValue((int)ActionEffectType.ATTRIBUTE_OFFENSIVE_ESCAPE_DISTANCE_FROM_GROUP)) + 1 : 1f;
                speedFromPelotonModifier = actionLevelingData != null ? ((float)actionLevelingData.GetCurrentEffect((int)ActionEffectType.ATTRIBUTE_OFFENSIVE_ESCAPE_SPEED_FROM_GROUP) / actionLevelingData.GetTotalEffectValue((int)ActionEffectType.ATTRIBUTE_OFFENSIVE_ESCAPE_SPEED_FROM_GROUP)) * .3f : 0f;
            }

            // Without eligible teammates the list is empty and IsPossible returns false.
            if(isLeader)
            {
                HelpingCyclists = FindPossibleHelpingCyclists();
            }
        }

        public List<Cyclist> HelpingCyclists
        {
            // Helpers keep no list of their own and read the leader's; a helper whose leader state
            // is null gets null.
            get => isLeader ? _helpingCyclists : teamLeaderState != null ? teamLeaderState.HelpingCyclists : null;
            set => _helpingCyclists = value;
        }

        private bool isLeader
        {
            get => teamLeader == null;
        }

        public override void OnEnterState()
        {
            if(teamLeader == null)
            {
                // Converts teammates to helpers, then gives the whole train one lane.
                HelpingCyclists = UpdateHelpingCyclists(true);

                cyclist.TargetLane = ChooseTargetRoadLane();
                for(int i = 0; i < HelpingCyclists.Count; i++)
                {
                    HelpingCyclists[i].TargetLane = cyclist.TargetLane;
                }
            }
        }

        public override void UpdateState()
        {
            var dt = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

            if(isLeader)
            {
                updateTimer -= dt;
                if(updateTimer <= 0)
                {
                    updateTimer = UPDATE_TIME;
                    HelpingCyclists = UpdateHelpingCyclists();
                }
            }

            if(HelpingCyclists != null && HelpingCyclists.Count > 0)
            {
                // Index 0 is the front of the train; the leader's list excludes the leader, so
                // this branch runs on the front helper.
                Cyclist nearestHelper = HelpingCyclists[0];
                if(nearestHelper == cyclist)
                {
                    if (forScenario)
                    {
                        // Pace holding requires a group type above BREAK_2ND_CATEGORY in enum
                        // order, the group's tail more than 9 tile widths (times the distance
                        // modifier) ahead of the peloton's front, and the tutorial flag off.
                        // Otherwise the front helper pushes at full force.
                        if (cyclist.Group.Type > GroupType.BREAK_2ND_CATEGORY && cyclist.Group.GroupEnding > GameplayController.Instance.Peloton.GroupBegining + mapTileWidthCache * 9f * distanceFromPelotonModifier && !TutorialController.OUTGAME_TUTORIAL_V)
                        {
                            // Scenario pace: 1.35 times peloton velocity on NORMAL_MOUNTAIN
                            // stages, 1.15 otherwise.
                            wantedVelocity = GameplayController.Instance.Peloton.Velocity * (etapeType == EtapeSubType.NORMAL_MOUNTAIN ? scenarioMountainVelocityModifier : scenarioFlatVelocityModifier);
                            forceFactor = 0f;
                        }
                        else
                        {
                            forceFactor = 1f;
                        }
                    }
                    else
                    {
                        if (cyclist.Group.Type > GroupType.BREAK_2ND_CATEGORY && cyclist.Group.GroupEnding > GameplayController.Instance.Peloton.GroupBegining + mapTileWidthCache * 9f && !TutorialController.OUTGAME_TUTORIAL_V)
                        {
                            // For example, a speed modifier of 0.15 holds 1.15 times peloton
                            // velocity.
                            wantedVelocity = GameplayController.Instance.Peloton.Velocity * (1f + speedFromPelotonModifier);
                            forceFactor = 0f;
                        }
                        else
                        {
                            forceFactor = 1f;
                        }
                    }

                    // With 3 helpers and width 1, the expected tail is 4.35 behind the front. A
                    // leader 6 behind is (1.65) / 1.45 ≈ 1.14 slots past it, so the front helper
                    // drops to peloton speed to wait.
                    float trainEnd = nearestHelper.Position.x - HelpingCyclists.Count * mapTileWidthCache * 1.45f;
                    float distanceToReduceHelpers = (trainEnd - teamLeader.Position.x) / (mapTileWidthCache * 1.45f);
                    if(distanceToReduceHelpers > 1f)
                    {
                        wantedVelocity = GameplayController.Instance.Peloton.Velocity;
                        forceFactor = 0f;
                    }
                }
                else
                {
                    forceFactor = 0f;

                    // The leader's PositionInTrain equals the helper count, placing it behind
                    // every helper.
                    float wantedPosition = nearestHelper.Position.x - PositionInTrain * mapTileWidthCache * 1.45f;
                    float offset = wantedPosition - cyclist.Position.x;
                    float velocityCompensationFactor = offset / mapTileWidthCache * 5f * dt + 1f;
                    // Same gap-to-speed rule as slipstreaming, clamped to 0.3..1.2.
                    velocityCompensationFactor = velocityCompensationFactor < 0.3f ? 0.3f : velocityCompensationFactor > 1.2f ? 1.2f : velocityCompensationFactor;
                    wantedVelocity = nearestHelper.ForwardVelocity * velocityCompensationFactor;
                    cyclist.TargetLane = nearestHelper.RoadLane;
                }
            }

            base.UpdateState();
        }

        public override bool IsPossible()
        {
            return HelpingCyclists != null && HelpingCyclists.Count > 0 && cyclist.EnoughEnergyForAction(action);
        }

        protected override bool IsFailed()
        {
            return HelpingCyclists == null || HelpingCyclists.Count <= 0 || !cyclist.EnoughEnergyForAction(action);
        }

        protected override bool IsCompleted()
        {
            // Never completes; the escape ends only through failure and then shares effort.
            return false;
        }

        protected override CyclistState GetFallbackState()
        {
            return new CyclistStateGroupShareEffort(cyclist);
        }

        public override void OnExitState()
        {
            if(isLeader)
            {
                // Refreshes first so the release reaches every same-team helper now in the group;
                // each holds a helper state, since the refresh selects by that action type.
                HelpingCyclists = UpdateHelpingCyclists();
                for(int i = 0; i < HelpingCyclists.Count; i++)
                {
                    ((CyclistStateOffensiveEscapeFromPelotonHelper) HelpingCyclists[i].State).End(this);
                }
            }

            cyclist.TargetLane = (int) CyclistLaneType.UNASSIGNED;
        }

        public Cyclist GetCyclist()
        {
            return cyclist;
        }

        private int ChooseTargetRoadLane()
        {
            GameplayController.Instance.RoadLaneChosingCounter++;
            // The counter in GameplayController spreads consecutive escapes over lanes 0 to 8. The
            // clamp maps a negative remainder, which C# returns for a negative counter, to 0.
            int chosen = GameplayController.Instance.RoadLaneChosingCounter % 9;
            return chosen < 0 ? 0 : chosen > 8 ? 8 : chosen;
        }

        private List<Cyclist> FindPossibleHelpingCyclists()
        {
            // Eligible helpers are in the same group and team, are not this cyclist, are not
            // already offensive, and have energy for the escape.
            return cyclist.Group.Cyclists.FindAll(c => c != cyclist && c.Team == cyclist.Team && !c.IsOffensive() && (c.EnoughEnergyForAction(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON)));
        }

        private List<Cyclist> UpdateHelpingCyclists(bool initialize = false)
        {
            if(initialize)
            {
                List<Cyclist> allAvailableHelpers = FindPossibleHelpingCyclists();
                for(int i = 0; i < allAvailableHelpers.Count; i++)
                {
                    ShowActionNotification(allAvailableHelpers[i], CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER, true);
                    // Each helper gets this cyclist as leader and inherits the scenario flag.
                    allAvailableHelpers[i].State = new CyclistStateOffensiveEscapeFromPelotonHelper(allAvailableHelpers[i], cyclist, forScenario);
                }
            }

            // Any same-team helper in the group counts. Sorting by the old PositionInTrain and
            // renumbering keeps the order but closes gaps: 0, 2, 5 become 0, 1, 2.
            List<Cyclist> helpingCyclists = cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER && c != cyclist && c.Team == cyclist.Team).OrderBy(c => ((CyclistStateOffensiveEscapeFromPelotonHelper) c.State).PositionInTrain).ToList();
            for(int i = 0; i < helpingCyclists.Count; i++)
            {
                ((CyclistStateOffensiveEscapeFromPelotonHelper) helpingCyclists[i].State).PositionInTrain = i;
            }

            if(isLeader)
            {
                PositionInTrain = helpingCyclists.Count;
            }

            return helpingCyclists;
        }
    }

    public class CyclistStateOffensiveEscapeFromPelotonHelper : CyclistStateOffensiveEscapeFromPeloton
    {
        /// <summary>
        /// A set teamLeader makes this a non-leader, so it skips collecting helpers; only the
        /// action type differs.
        /// </summary>
        public CyclistStateOffensiveEscapeFromPelotonHelper(Cyclist cyclistReference, Cyclist _teamLeader, bool forScenario = false) : base(cyclistReference, _teamLeader, forScenario)
        {
            action = CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER;
        }

        public override bool IsPossible()
        {
            return teamLeader != null && cyclist.EnoughEnergyForAction(action);
        }

        protected override bool IsFailed()
        {
            // Fails as soon as the leader stops escaping, changes group, or this rider lacks
            // energy.
            return teamLeader == null || teamLeader.State.GetActionType() != CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON || teamLeader.Group != cyclist.Group || !cyclist.EnoughEnergyForAction(action);
        }

        protected override bool IsCompleted()
        {
            return false;
        }

        public void End(CyclistStateOffensiveEscapeFromPeloton state)
        {
            // Only the leader this helper follows can unlink it; the lane is released either way.
            if(state.GetCyclist() == teamLeader)
            {
                teamLeader = null;
                teamLeaderState = null;
            }
            cyclist.TargetLane = (int) CyclistLaneType.UNASSIGNED;
        }
    }
}
