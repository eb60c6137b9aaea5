/*
 * Runs the in-game tutorial races on top of the normal gameplay handler. It builds a field of up
 * to eight static AI teams plus the player's first team, sets up a custom start grid for tutorials
 * II and III, and then drives a numbered step machine. SetNextTutorialStep advances TutorialStep
 * and applies one-time setup for the new step: UI prompts, forced cyclist actions and simulation
 * speed. Update runs every frame; it enforces the current step's conditions by nudging positions,
 * energy and actions, and calls TutorialActionDone when the step's goal is met. Static
 * TutorialController flags pick the branch, and selectedTeam and successShown are shared between
 * the setup and per-frame methods.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The overrides replace team creation, the start grid and the stage-finish flow, while base.Update
/// still runs the race each frame before the tutorial logic layered on it.
/// </summary>
public class GameplayControllerHandlerTutorial : GameplayControllerHandlerNormal
{
    /// <summary>
    /// Current step number. It starts at 0, so the first SetNextTutorialStep call made from
    /// StartGame moves it to 1, and it only ever grows by one per advance. Per-frame branches
    /// compare against it, and steps without a branch simply let the base race run.
    /// </summary>
    public int TutorialStep;

    private Cyclist initialLeader;
    private Cyclist recoveryCyclist;
    private CyclistActionType neededAction;
    private IngameTutorialStepUI tutorialStepUI;
    private float holdingGroupTimer;
    private string currentText;
    private Cyclist selectedOpponent;
    /// <summary>
    /// Opponent team picked at certain setup steps as the team of the first non-player cyclist in
    /// adapter.Cyclists order. Later per-frame steps pull it toward or away from the player's
    /// riders, so it must have been assigned by an earlier setup step before those steps run.
    /// </summary>
    private Team selectedTeam;
    private bool playerEscaping;
    /// <summary>
    /// Sum of the player cyclists' positive mountain points, rebuilt from zero each frame in
    /// tutorial II steps 10 and 11 and compared against 2.
    /// </summary>
    private int mountainPointsSum;
    /// <summary>
    /// Cleared on every step advance, so each step's guarded ShowSuccessNotification call fires at
    /// most once per step even though the check runs every frame.
    /// </summary>
    private bool successShown;

    /// <summary>
    /// Only forwards the controller to the base handler; the inherited adapter field is what every
    /// method here reads teams, cyclists, map and peloton from.
    /// </summary>
    public GameplayControllerHandlerTutorial(GameplayController _adapter) : base(_adapter)
    {
    }

    /// <summary>
    /// Builds the tutorial field instead of the career field: the first up to eight static teams as
    /// non-player TeamData, followed by the player's first saved team. Each team's cyclists are
    /// created in order and given consecutive ids through cyclistIndex, and every team is
    /// initialised and added to adapter.Teams in the same order as the list.
    /// </summary>
    protected override void InstantiateCyclistsAndTeams()
    {
        List<TeamData> teams = new List<TeamData>();
        // Stops at whichever is smaller, the static team count or eight, so a data list shorter
        // than eight still works and yields fewer opponents.
        for (int i = 0; i < Singleton<GameDataManager>.Instance.TeamsStaticDataList.Count && i < 8; i++)
        {
            teams.Add(new TeamData(Singleton<GameDataManager>.Instance.TeamsStaticDataList[i], false, false, null, -1, -1f));
        }
        // The player team is appended last, so its riders receive the highest cyclist ids and it
        // sits last in adapter.Teams.
        teams.Add(Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[0]);

        // The list cannot be null here, and since the player team is always added, passing the
        // count check needs at least one static team.
        Helpers.AssertError(teams != null && teams.Count > 1, "GameplayControllerHandlerTutorial::InstantiateCyclistsAndTeams - teams list is empty or less than 2 teams!");

        GameObject cyclistsParent = new GameObject("Cyclists");
        // Both arrays get five slots per team, matching cyclistIndex, which advances once per
        // rider whether that rider is created active or inactive. With eight static teams plus the
        // player there are 9 teams and 45 slots, and the last rider created gets index 44.
        cyclistsOrderedById = new Cyclist[teams.Count * 5];
        cyclistsOrderedByIdInactives = new Cyclist[teams.Count * 5];

        int cyclistIndex = 0;
        foreach (TeamData teamData in teams)
        {
            Team team = new Team(teamData);
            // In performance mode only the best riders of AI teams are simulated; the rest become
            // inactive cyclists held on the team but not added through AddCyclist.
            if (GameplayController.Instance.ShouldOptimizePerformance)
            {
                // Sort key adds 10000 for the leader, so the leader comes first even ahead of
                // stronger teammates as long as overall values stay below 10000. For example, a
                // leader rated 70 gets 10070 and a teammate rated 85 gets 85, so the leader sorts
                // first and the 85 rider second.
                List<CyclistData> orderedCyclists = teamData.Cyclists
                    .OrderByDescending(c => (c.IsLeader() ? 10000 : 0) + c.GetOverallValue())
                    .ToList();
                Helpers.AssertError(orderedCyclists.Count == 5, "GameplayControllerHandlerTutorial::InstantiateCyclistsAndTeams - wrong number of cyclists in a team!");

                // The player's team keeps all five riders active and AI teams keep three, so in a
                // nine-team field 5 + 8 × 3 = 29 riders race and 16 are inactive.
                int activeCount = teamData.IsPlayerTeam ? 5 : 3;
                for (int j = 0; j < orderedCyclists.Count; j++)
                {
                    if (j < activeCount)
                    {
                        Cyclist cyclist = CreateCyclistObject(orderedCyclists[j], cyclistsParent, cyclistIndex++, teamData.IsPlayerTeam);
                        team.AddCyclist(cyclist);
                    }
                    else
                    {
                        // Inactive riders still consume an id, so ids stay contiguous across
                        // active and inactive riders and match the array sizes above.
                        Cyclist inactiveCyclist = CreateInactiveCyclistObject(orderedCyclists[j], cyclistIndex++, teamData.IsPlayerTeam);
                        team.InactiveCyclists.Add(inactiveCyclist);
                    }
                }
            }
            else
            {
                // Without performance mode only the leader is moved to the front;
                // OrderByDescending is a stable sort, so the other riders keep their data order.
                List<CyclistData> orderedCyclists = teamData.Cyclists
                    .OrderByDescending(c => c.IsLeader())
                    .ToList();
                foreach (CyclistData cyclistData in orderedCyclists)
                {
                    Cyclist cyclist = CreateCyclistObject(cyclistData, cyclistsParent, cyclistIndex++, teamData.IsPlayerTeam);
                    team.AddCyclist(cyclist);
                }
            }
            // Init runs only after all of the team's cyclists are attached, so it sees the
            // complete roster.
            team.Init(-1);
            adapter.Teams.Add(team);
        }

        // Places the shared parent object at a far offset of 10000 on every axis.
        cyclistsParent.transform.localPosition = new Vector3(10000f, 10000f, 10000f);
    }

    /// <summary>
    /// Tutorials II and III replace the base grid with one that pushes player riders, and one rider
    /// type in particular, toward the front; every other tutorial uses the base placement.
    /// </summary>
    protected override void SetStartPositionOfCyclists()
    {
        if (TutorialController.INGAME_TUTORIAL_II)
        {
            List<Team> teams = GameplayController.Instance.Teams;
            for (int i = 0; i < teams.Count; i++)
            {
                // Team value is truncated to an int and stored on the team so the sort below can
                // subtract it; stronger teams therefore start further forward.
                teams[i].PositioningFactor = (int)teams[i].Data.GetValue();
            }
            // Lower keys start further forward. The key is the ranking index minus bonuses: 2000
            // for player riders, another 4000 for player climbers, and the team factor. Example: a
            // player climber ranked 20 on a team valued 300 scores 20 − 6300 = −6280, while an AI
            // rider ranked 3 on a team valued 250 scores −247, so the climber starts ahead.
            List<Cyclist> orderedCyclists = adapter.Cyclists
                .OrderBy(c => Singleton<StatisticsHelper>.Instance.GetMainRankingIndex(c) - ((c.IsPlayerCyclist ? 2000 : 0) + (c.IsPlayerCyclist && c.Data.StaticData.Type == CyclistType.CLIMBER ? 4000 : 0) + c.Team.PositioningFactor))
                .ToList();
            for (int i = 0; i < orderedCyclists.Count; i++)
            {
                // Index 0 stands at x = 17 and each later rider is a fifth of a road element
                // further back. With a road width of 2, index 0 is at 17, index 5 at 15 and index
                // 10 at 13.
                orderedCyclists[i].Position = new Vector2(17f - adapter.Map.RoadElementWidthInSceneValues * i / 5f, 0f);
                // The integer Random.Range excludes its upper bound, so lanes 0 to 8 are drawn.
                orderedCyclists[i].SetRoadLane(Random.Range(0, 9));
            }
        }
        else if (TutorialController.INGAME_TUTORIAL_III)
        {
            List<Team> teams = GameplayController.Instance.Teams;
            for (int i = 0; i < teams.Count; i++)
            {
                teams[i].PositioningFactor = (int)teams[i].Data.GetValue();
            }
            // Same ordering as the tutorial II grid, except the extra 4000 bonus goes to player
            // sprinters instead of climbers.
            List<Cyclist> orderedCyclists = adapter.Cyclists
                .OrderBy(c => Singleton<StatisticsHelper>.Instance.GetMainRankingIndex(c) - ((c.IsPlayerCyclist ? 2000 : 0) + (c.IsPlayerCyclist && c.Data.StaticData.Type == CyclistType.SPRINTER ? 4000 : 0) + c.Team.PositioningFactor))
                .ToList();
            for (int i = 0; i < orderedCyclists.Count; i++)
            {
                orderedCyclists[i].Position = new Vector2(17f - adapter.Map.RoadElementWidthInSceneValues * i / 5f, 0f);
                orderedCyclists[i].SetRoadLane(Random.Range(0, 9));
            }
        }
        else
        {
            base.SetStartPositionOfCyclists();
        }
    }

    /// <summary>
    /// The base start runs first, then step 1 is entered immediately, so its setup (pause, prompt,
    /// placement) applies from the first frame.
    /// </summary>
    public override void StartGame()
    {
        base.StartGame();
        SetNextTutorialStep();
    }

    /// <summary>
    /// The base race update runs before the tutorial branch, so per-step position and action
    /// overrides are applied after the regular simulation in the same frame. The weather update
    /// comes last so it sees any speed the step just changed.
    /// </summary>
    public override void Update()
    {
        base.Update();
        if (TutorialController.INGAME_TUTORIAL_I)
        {
            UpdateIngameTutorial1();
        }
        else if (TutorialController.INGAME_TUTORIAL_II)
        {
            UpdateIngameTutorial2();
        }
        else if (TutorialController.INGAME_TUTORIAL_III)
        {
            UpdateIngameTutorial3();
        }
        UpdateWeatherSimulationSpeed();
    }

    /// <summary>
    /// Advances to the next step, reports it to analytics, and asks the tutorial UI to show it. A
    /// false return from SetUIForStep ends the tutorial; otherwise the active tutorial's setup
    /// method runs for the new step. Any caller that invokes this twice in one frame skips a step,
    /// which is why the per-frame checks break after advancing.
    /// </summary>
    public void SetNextTutorialStep()
    {
        TutorialStep = GetNextTutorialStep(TutorialStep);
        successShown = false;

        // The first true flag wins, and 6 is used when none of the five flags is set. For example,
        // with only INGAME_TUTORIAL_II set and TutorialStep 5, the design event is
        // "Tutorial:IngameTutorial_2:5".
        int tutorialIndex = TutorialController.INGAME_TUTORIAL_I ? 1
            : TutorialController.INGAME_TUTORIAL_II ? 2
            : TutorialController.INGAME_TUTORIAL_III ? 3
            : TutorialController.INGAME_TUTORIAL_IV ? 4
            : TutorialController.INGAME_TUTORIAL_V ? 5
            : 6;
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Tutorial:IngameTutorial_" + tutorialIndex.ToString() + ":" + TutorialStep.ToString());
        TutorialController.SendTutorialAnalytics(false, tutorialIndex, TutorialStep);

        // When the UI has no content for the step, the tutorial is treated as finished. Speed is
        // restored, the saved tutorial step is raised by exactly one, the selected competition is
        // reset and replaced by the competition with the lowest Order, the tutorial competition is
        // reset if it exists, and the game quits. No step setup runs on this path.
        if (!TutorialUI.Instance.SetUIForStep(TutorialStep))
        {
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
            Singleton<TdF.Player.PlayerProfile>.Instance.SetTutorialStep(Singleton<TdF.Player.PlayerProfile>.Instance.GetTutorialStep() + 1, false);
            Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().Reset(false, false, false);
            Singleton<GameDataManager>.Instance.CareerStateData.SetSelectedCompetition(
                Singleton<GameDataManager>.Instance.CareerStaticData.Competitions.OrderBy(c => c.Order).First().CompetitionId);
            // The tutorial competition lookup is repeated after the null check; the reset only
            // happens when the competition exists.
            if (Singleton<GameDataManager>.Instance.CareerStateData.GetCompetition(Globals.TUTORIAL_COMPETITION_ID) != null)
            {
                Singleton<GameDataManager>.Instance.CareerStateData.GetCompetition(Globals.TUTORIAL_COMPETITION_ID).Reset(false, false, false);
            }
            adapter.Quit();
        }
        else if (TutorialController.INGAME_TUTORIAL_I)
        {
            SetNextTutorialStepForIngame1();
        }
        else if (TutorialController.INGAME_TUTORIAL_II)
        {
            SetNextTutorialStepForIngame2();
        }
        else if (TutorialController.INGAME_TUTORIAL_III)
        {
            SetNextTutorialStepForIngame3();
        }
        // Runs after the step setup so a step that pauses the race updates the weather particle
        // setting right away rather than on the next frame.
        UpdateWeatherSimulationSpeed();
    }

    /// <summary>
    /// Completing a tutorial action always means moving to the next step; this is the path used
    /// both by the per-frame checks here and by any other caller of the override.
    /// </summary>
    public override void TutorialActionDone()
    {
        SetNextTutorialStep();
    }

    /// <summary>
    /// Steps are strictly sequential; there is no branching or skipping in the step numbering.
    /// </summary>
    private int GetNextTutorialStep(int current)
    {
        return current + 1;
    }

    /// <summary>
    /// Overrides the base with no action, so finishing the stage queues no follow-up scene from
    /// this handler.
    /// </summary>
    protected override void SetSceneToLoadAfterStageFinished()
    {
    }

    /// <summary>
    /// Finishing the stage quits straight away; the single yield only satisfies the coroutine
    /// signature.
    /// </summary>
    protected override IEnumerator StageFinished()
    {
        Quit();
        yield return null;
    }

    /// <summary>
    /// One-time setup for tutorial I, run once when TutorialStep becomes the given number. The
    /// matching per-frame behaviour lives in UpdateIngameTutorial1.
    /// </summary>
    private void SetNextTutorialStepForIngame1()
    {
        if (TutorialStep == 1)
        {
            // Step 1 hides the gameplay UI and rebuilds the field. Player riders start at x = 5 in
            // lane 4, behind everyone, while other riders are spread backwards from x = 30 with
            // random jitter of up to two road widths. With a width of 2 and i = 10, an AI rider
            // lands between 22 and 26.
            GameplayUI.Instance.gameObject.SetActive(false);
            for (int i = 0; i < adapter.Cyclists.Count; i++)
            {
                if (adapter.Cyclists[i].IsPlayerCyclist)
                {
                    adapter.Cyclists[i].Position = new Vector2(5f, 0f);
                    adapter.Cyclists[i].SetRoadLane(4);
                }
                else
                {
                    adapter.Cyclists[i].Position = new Vector2(30f - adapter.Map.RoadElementWidthInSceneValues * i / 5f - Random.Range(0f, adapter.Map.RoadElementWidthInSceneValues * 2f), 0f);
                    adapter.Cyclists[i].SetRoadLane(Random.Range(0, 9));
                }
            }
            // The player leader is forced into an attack with a train at once.
            CyclistState.MakeAction(adapter.PlayerLeader, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN, true, false, true, false);
        }
        else if (TutorialStep == 2)
        {
            GameplayUI.Instance.gameObject.SetActive(false);
            // Step 2 re-issues the player leader's train attack with the fifth argument false,
            // where step 1 passed true.
            CyclistState.MakeAction(adapter.PlayerLeader, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN, true, false, false, false);
        }
        else if (TutorialStep == 3)
        {
            GameplayUI.Instance.gameObject.SetActive(false);
        }
        else if (TutorialStep == 4)
        {
            GameplayUI.Instance.gameObject.SetActive(false);
            // Step 4 sends every player rider to the front of the group. It then picks the first
            // non-player rider's team as selectedTeam and starts that team's train attack, which
            // the per-frame branches of steps 4, 6, 7 and 9 rely on.
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                CyclistState.MakeAction(adapter.PlayerCyclists[i], CyclistActionType.GROUP_REACH_FRONT, true, false, false, false);
            }
            for (int i = 0; i < adapter.Cyclists.Count; i++)
            {
                if (!adapter.Cyclists[i].IsPlayerCyclist)
                {
                    selectedTeam = adapter.Cyclists[i].Team;
                    CyclistState.MakeAction(selectedTeam.Leader, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN, true, false, true, false);
                    break;
                }
            }
        }
        else if (TutorialStep == 5)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            // Step 5 shows only the escape action; the per-frame branch sets fast-forward to 0, so
            // the race holds still while the prompt is up.
            GameplayUI.Instance.TutorialOnly_ShowActionSelection(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON, 1);
        }
        else if (TutorialStep == 6)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelection(CyclistActionType.GROUP_REACH_FRONT, 1);
            // Shown immediately with zero delay, as a success for the previous step.
            GameplayUI.Instance.ActionSelection.ShowSuccessNotification(0f);
            // Step 6 restarts the player leader's train attack; the per-frame branch then keeps
            // the opponents just ahead of it.
            CyclistState.MakeAction(adapter.PlayerLeader, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN, true, false, false, false);
        }
        else if (TutorialStep == 7)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelection(CyclistActionType.GROUP_REACH_FRONT, 1);
        }
        else if (TutorialStep == 8)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            // Step 8 shows the sprint-behind action, and the per-frame branch pauses the race
            // while the player chooses.
            GameplayUI.Instance.TutorialOnly_ShowActionSelection(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, 2);
        }
        else if (TutorialStep == 9)
        {
            // Step 9 restores normal speed, then forces both the player leader and the
            // selectedTeam leader into sprint-behind for the final duel.
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelection(CyclistActionType.GROUP_REACH_FRONT, 2);
            GameplayUI.Instance.ActionSelection.ShowSuccessNotification(0f);
            CyclistState.MakeAction(adapter.PlayerLeader, CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, true, false, true, false);
            CyclistState.MakeAction(selectedTeam.Leader, CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, true, false, false, false);
        }
        else if (TutorialStep == 10)
        {
            // Step 10 only hides the UI, and no per-frame branch handles it, so the race runs on
            // without tutorial overrides.
            GameplayUI.Instance.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Per-frame rules for tutorial I: unlimited energy, a camera locked on the player leader, and
    /// per-step speed control, position nudging and completion checks.
    /// </summary>
    private void UpdateIngameTutorial1()
    {
        // Nudges scale with fast-forward, so when a step sets speed 0 the position corrections
        // also stop.
        float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        if (adapter != null && adapter.Cyclists != null)
        {
            for (int i = 0; i < adapter.Cyclists.Count; i++)
            {
                // Energy is pinned to the maximum every frame for every rider, so nobody tires
                // during tutorial I.
                adapter.Cyclists[i].VirtualEnergy = Globals.CYCLIST_MAX_ENERGY;
            }
        }
        GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial = adapter.PlayerLeader;

        // Step 0 is included so the UI stays hidden before StartGame has advanced to step 1.
        if (TutorialStep <= 1)
        {
            GameplayUI.Instance.gameObject.SetActive(false);
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 2)
        {
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 3)
        {
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
            // Step 3 ends as soon as any player rider passes the peloton's GroupCenter.
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                if (adapter.PlayerCyclists[i].Position.x > adapter.Peloton.GroupCenter)
                {
                    TutorialActionDone();
                    break;
                }
            }
        }
        else if (TutorialStep == 4)
        {
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
            // If the opponent leader's state has changed, for example because the race logic
            // switched it, the train attack is issued again every frame so step 4 keeps showing
            // it.
            if (selectedTeam.Leader.State.GetActionType() != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN)
            {
                CyclistState.MakeAction(selectedTeam.Leader, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN, true, false, false, false);
            }
        }
        else if (TutorialStep == 5)
        {
            // Fast-forward 0 pauses the race while Time.timeScale stays at 1, so the UI keeps
            // animating and accepting input.
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 6)
        {
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
            // Step 6 pulls the opponents toward a point 2 units ahead of the player's front rider,
            // covering half the gap per scaled second. For example, with the player front at 150,
            // the opponent front at 140 and dt = 0.02, the gap is 12 and each opponent moves 0.12
            // this frame. The step ends once the player front passes 200.
            float playerFront = adapter.PlayerCyclists.OrderByDescending(c => c.Position.x).First().Position.x;
            float gap = playerFront + 2f - selectedTeam.Cyclists.OrderByDescending(c => c.Position.x).First().Position.x;
            for (int i = 0; i < selectedTeam.Cyclists.Count; i++)
            {
                selectedTeam.Cyclists[i].Position += new Vector2(gap * deltaTime * 0.5f, 0f);
            }
            if (playerFront > 200f)
            {
                TutorialActionDone();
            }
        }
        else if (TutorialStep == 7)
        {
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
            // Step 7 reverses the pull: the player riders close on a point 4 units ahead of the
            // opponents' front rider, and the step ends past 205.
            float playerFront = adapter.PlayerCyclists.OrderByDescending(c => c.Position.x).First().Position.x;
            float gap = selectedTeam.Cyclists.OrderByDescending(c => c.Position.x).First().Position.x + 4f - playerFront;
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                adapter.PlayerCyclists[i].Position += new Vector2(gap * deltaTime * 0.5f, 0f);
            }
            if (playerFront > 205f)
            {
                TutorialActionDone();
            }
        }
        else if (TutorialStep == 8)
        {
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 9)
        {
            // Step 9 keeps both leaders in sprint-behind by re-issuing the action whenever their
            // state has drifted.
            if (adapter.PlayerLeader.State.GetActionType() != CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE)
            {
                CyclistState.MakeAction(adapter.PlayerLeader, CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, true, false, false, false);
            }
            if (selectedTeam.Leader.State.GetActionType() != CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE)
            {
                CyclistState.MakeAction(selectedTeam.Leader, CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, true, false, false, false);
            }
            // Measured once from positions before this frame's moves: from the player's front
            // rider to 4 units past the opponents' front rider.
            float gap = selectedTeam.Cyclists.OrderByDescending(c => c.Position.x).First().Position.x + 4f
                - adapter.PlayerCyclists.OrderByDescending(c => c.Position.x).First().Position.x;
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                CyclistActionType actionType = adapter.PlayerCyclists[i].State.GetActionType();
                if (actionType == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE || actionType == CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE)
                {
                    // Only player riders still in a sprint state are pulled, at the full gap rate,
                    // so a rider that has dropped out of the sprint falls back naturally.
                    adapter.PlayerCyclists[i].Position += new Vector2(gap * deltaTime * 1f, 0f);
                }
                // The first finished rider ends the step; the loop stops there so the step
                // advances only once per frame.
                if (adapter.PlayerCyclists[i].Finished)
                {
                    TutorialActionDone();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// One-time setup for tutorial II. Steps 1 to 3 pause the race for explanation, and later steps
    /// issue the prompts and forced actions that UpdateIngameTutorial2 then supports each frame.
    /// </summary>
    private void SetNextTutorialStepForIngame2()
    {
        if (TutorialStep == 1)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            // Step 1 uses the goal variant of the prompt and pauses the race with fast-forward 0
            // while keeping timeScale at 1.
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithGoal(CyclistActionType.GROUP_REACH_FRONT, 1);
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 2)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            // Steps 2 and 3 pause like step 1 and differ from the later prompts only in which of
            // the first two minimap flags is set; from step 4 on, all four flags are false.
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, true, false, false, false);
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 3)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, true, false, false);
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 4)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
        }
        else if (TutorialStep == 5)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
            // Step 5 chooses selectedTeam as the team of the first non-player rider and starts its
            // train attack; the per-frame branch then pushes that team ahead until it breaks away.
            for (int i = 0; i < adapter.Cyclists.Count; i++)
            {
                if (!adapter.Cyclists[i].IsPlayerCyclist)
                {
                    selectedTeam = adapter.Cyclists[i].Team;
                    CyclistState.MakeAction(selectedTeam.Leader, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN, true, false, true, false);
                    break;
                }
            }
        }
        else if (TutorialStep == 6)
        {
            // Step 6 resumes normal speed and offers the action for slowing the group ahead.
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD, 1, false, false, false, false);
        }
        else if (TutorialStep == 7)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
            // Step 7 applies the slow-down through the team's ActionChosenByPlayer for the player
            // leader, rather than through CyclistState.MakeAction as elsewhere.
            adapter.PlayerLeader.Team.ActionChosenByPlayer(CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD, adapter.PlayerLeader, false, true, false, false);
        }
        else if (TutorialStep == 8)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
        }
        else if (TutorialStep == 9)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON, 1, false, false, false, false);
        }
        else if (TutorialStep == 10)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
            // Step 10 forces the player leader into a train attack; the per-frame branch ends it
            // on mountain points, distance or a finish.
            CyclistState.MakeAction(adapter.PlayerLeader, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN, true, false, true, false);
        }
        else if (TutorialStep == 11)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
        }
        else if (TutorialStep == 12)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.RECOVER_AWAIT_NEXT_GROUP, 1, false, false, false, false);
        }
        else if (TutorialStep == 13)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
            // Step 13 forces the player leader to wait for the next group.
            CyclistState.MakeAction(adapter.PlayerLeader, CyclistActionType.RECOVER_AWAIT_NEXT_GROUP, true, false, true, false);
        }
        else if (TutorialStep == 14)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, 1, false, false, false, false);
        }
        else if (TutorialStep == 15)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
            // Step 15 puts the player leader into sprint-behind, with the first argument false
            // where other calls here pass true.
            CyclistState.MakeAction(adapter.PlayerLeader, CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, false, false, true, false);
        }
        else if (TutorialStep == 16)
        {
            // Step 16 hides the UI; the per-frame branch runs the end in slow motion.
            GameplayUI.Instance.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Per-frame rules for tutorial II: a slow energy drain, a camera locked on the player leader,
    /// and per-step pushes, forced actions and completion checks.
    /// </summary>
    private void UpdateIngameTutorial2()
    {
        float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        if (adapter != null && adapter.Cyclists != null)
        {
            // Player riders not matching pace lose 250 energy per scaled second, floored at 2500.
            // For example, 3000 energy with a scaled dt of 0.1 becomes 2975, and the value never
            // drops below 2500.
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                if (adapter.PlayerCyclists[i].State.GetActionType() != CyclistActionType.GROUP_MATCH_PACE)
                {
                    adapter.PlayerCyclists[i].VirtualEnergy = Mathf.Max(2500f, adapter.PlayerCyclists[i].VirtualEnergy - deltaTime * 250f);
                }
            }
        }
        GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial = adapter.PlayerLeader;

        // Steps 0 and 1 re-show the goal prompt every frame. Steps 2, 3, 6, 12 and 14 have no
        // per-frame branch, so their setup alone holds.
        if (TutorialStep <= 1)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithGoal(CyclistActionType.GROUP_REACH_FRONT, 1);
        }
        else if (TutorialStep == 4)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 5)
        {
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
            // selectedTeam is null-checked here because it is only assigned by the step 5 setup.
            if (selectedTeam != null && selectedTeam.Leader.State.GetActionType() != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN)
            {
                CyclistState.MakeAction(selectedTeam.Leader, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN, true, false, false, false);
            }
            if (selectedTeam != null)
            {
                // Step 5 pushes each opponent forward 2 units per scaled second. The step ends as
                // soon as any of them sits in a group other than the peloton, that is, once a
                // breakaway has formed.
                for (int i = 0; i < selectedTeam.Cyclists.Count; i++)
                {
                    selectedTeam.Cyclists[i].Position += new Vector2(deltaTime * 2f, 0f);
                    if (selectedTeam.Cyclists[i].Group.Type != GroupType.PELOTON)
                    {
                        TutorialActionDone();
                        break;
                    }
                }
            }
        }
        else if (TutorialStep == 7)
        {
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
            // Step 7 speeds player riders that are slowing the group ahead by 4 units per scaled
            // second, and ends once any player rider leaves the screen.
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                if (adapter.PlayerCyclists[i].State.GetActionType() == CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD)
                {
                    adapter.PlayerCyclists[i].Position += new Vector2(deltaTime * 4f, 0f);
                }
            }
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                if (!adapter.PlayerCyclists[i].IsOnScreen())
                {
                    TutorialActionDone();
                    break;
                }
            }
        }
        else if (TutorialStep == 8)
        {
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
            // Step 8 takes player riders ahead of the peloton front, pulls them toward the
            // opponents' front rider (or toward the peloton front when there is no selectedTeam),
            // and switches them to waiting for the next group.
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                if (adapter.PlayerCyclists[i].Position.x > adapter.Peloton.GroupBegining)
                {
                    float target = selectedTeam != null
                        ? selectedTeam.Cyclists.OrderByDescending(c => c.Position.x).First().Position.x
                        : adapter.Peloton.GroupBegining;
                    float gap = target - adapter.PlayerCyclists[i].Position.x;
                    adapter.PlayerCyclists[i].Position += new Vector2(gap * deltaTime * 1f, 0f);
                    if (adapter.PlayerCyclists[i].State.GetActionType() != CyclistActionType.RECOVER_AWAIT_NEXT_GROUP)
                    {
                        CyclistState.MakeAction(adapter.PlayerCyclists[i], CyclistActionType.RECOVER_AWAIT_NEXT_GROUP, false, false, false, false);
                    }
                }
            }
            if (selectedTeam != null)
            {
                // Keeps the breakaway team forming a train, and shows the success message once,
                // the first frame any of its riders is on screen.
                if (selectedTeam.Leader.State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN)
                {
                    CyclistState.MakeAction(selectedTeam.Leader, CyclistActionType.SPRINTING_CREATE_TRAIN, true, false, false, false);
                }
                if (!successShown)
                {
                    for (int i = 0; i < selectedTeam.Cyclists.Count; i++)
                    {
                        if (selectedTeam.Cyclists[i].IsOnScreen())
                        {
                            successShown = true;
                            GameplayUI.Instance.ActionSelection.ShowSuccessNotification(0f);
                            break;
                        }
                    }
                }
                // The step counts as caught up when no opponent is ahead of the peloton front.
                // This is measured before the squeeze below moves anyone.
                bool allCaughtUp = true;
                for (int i = 0; i < selectedTeam.Cyclists.Count; i++)
                {
                    if (selectedTeam.Cyclists[i].Position.x > adapter.Peloton.GroupBegining)
                    {
                        allCaughtUp = false;
                    }
                }
                // Every rider ahead of the peloton front drops back 3 units per scaled second, and
                // everyone else moves forward at the same rate, compressing the field around the
                // front.
                for (int i = 0; i < adapter.Cyclists.Count; i++)
                {
                    if (adapter.Cyclists[i].Position.x > adapter.Peloton.GroupBegining)
                    {
                        adapter.Cyclists[i].Position -= new Vector2(deltaTime * 3f, 0f);
                    }
                    else
                    {
                        adapter.Cyclists[i].Position += new Vector2(deltaTime * 3f, 0f);
                    }
                }
                if (allCaughtUp)
                {
                    TutorialActionDone();
                }
            }
        }
        else if (TutorialStep == 9)
        {
            // Step 9 keeps opponents matching pace and eases any that are ahead of the peloton
            // front back at 3 units per second. This branch never calls TutorialActionDone.
            for (int i = 0; i < selectedTeam.Cyclists.Count; i++)
            {
                if (selectedTeam.Cyclists[i].State.GetActionType() != CyclistActionType.GROUP_MATCH_PACE)
                {
                    CyclistState.MakeAction(selectedTeam.Cyclists[i], CyclistActionType.GROUP_MATCH_PACE, true, false, false, false);
                }
                if (selectedTeam.Cyclists[i].Position.x > adapter.Peloton.GroupBegining)
                {
                    selectedTeam.Cyclists[i].Position -= new Vector2(deltaTime * 3f, 0f);
                }
            }
        }
        else if (TutorialStep == 10)
        {
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
            // Step 10 keeps the player leader attacking with a train. The success notification
            // uses a one-second delay and is shown once per step.
            if (adapter.PlayerLeader.State.GetActionType() != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN)
            {
                CyclistState.MakeAction(adapter.PlayerLeader, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN, true, false, false, false);
            }
            if (!successShown)
            {
                successShown = true;
                GameplayUI.Instance.ActionSelection.ShowSuccessNotification(1f);
            }
            // The sum is rebuilt each frame. Crossing 2 points ends the step and returns early,
            // skipping the distance and finish checks. Example: riders holding 2 and 1 points give
            // 3, which is above 2, so the step advances.
            mountainPointsSum = 0;
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                if (adapter.PlayerCyclists[i].VirtualMountainPoints > 0)
                {
                    mountainPointsSum += adapter.PlayerCyclists[i].VirtualMountainPoints;
                }
            }
            if (mountainPointsSum > 2)
            {
                TutorialActionDone();
                return;
            }
            float playerFront = adapter.PlayerCyclists.OrderByDescending(c => c.Position.x).First().Position.x;
            // Otherwise the step ends once the player front passes x = 185, or when any player
            // rider has finished.
            if (playerFront > 185f)
            {
                if (!successShown)
                {
                    successShown = true;
                    GameplayUI.Instance.ActionSelection.ShowSuccessNotification(0f);
                }
                TutorialActionDone();
            }
            else
            {
                for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
                {
                    if (adapter.PlayerCyclists[i].Finished)
                    {
                        TutorialActionDone();
                        break;
                    }
                }
            }
        }
        else if (TutorialStep == 11)
        {
            // Step 11 applies the same mountain-point and finish checks as step 10, without the
            // distance check or any forced action.
            mountainPointsSum = 0;
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                if (adapter.PlayerCyclists[i].VirtualMountainPoints > 0)
                {
                    mountainPointsSum += adapter.PlayerCyclists[i].VirtualMountainPoints;
                }
            }
            if (mountainPointsSum > 2)
            {
                TutorialActionDone();
                return;
            }
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                if (adapter.PlayerCyclists[i].Finished)
                {
                    TutorialActionDone();
                    break;
                }
            }
        }
        else if (TutorialStep == 13)
        {
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
            // Uses the second mountain gate's tile, or 99999 when fewer than two gates exist so
            // the proximity check practically never triggers. Example: with the gate at tile 400,
            // a player rider on tile 351 satisfies 351 > 350 and ends the step.
            int gateTile = adapter.Map.MountainGates != null && adapter.Map.MountainGates.Count > 1
                ? adapter.Map.MountainGates[1].Data.StaticData.TilePosition
                : 99999;
            bool nearGate = false;
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                if (adapter.PlayerCyclists[i].GetCurrentTile() > gateTile - 50)
                {
                    nearGate = true;
                }
            }
            if (nearGate)
            {
                TutorialActionDone();
            }
            else if (adapter.PlayerLeader.Finished)
            {
                TutorialActionDone();
            }
            // Peloton riders at or behind its front are pushed forward 2 units per scaled second,
            // or 3.5 when matching pace, so the group keeps up with the player's riders.
            for (int i = 0; i < adapter.Peloton.Cyclists.Count; i++)
            {
                if (adapter.Peloton.Cyclists[i].Position.x <= adapter.Peloton.GroupBegining)
                {
                    if (adapter.Peloton.Cyclists[i].State.GetActionType() != CyclistActionType.GROUP_MATCH_PACE)
                    {
                        adapter.Peloton.Cyclists[i].Position += new Vector2(deltaTime * 2f, 0f);
                    }
                    else
                    {
                        adapter.Peloton.Cyclists[i].Position += new Vector2(deltaTime * 3.5f, 0f);
                    }
                }
            }
        }
        else if (TutorialStep == 15)
        {
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
            // Step 15 keeps the player leader in sprint-behind, shows success once after a
            // one-second delay, and ends when any player rider finishes.
            if (adapter.PlayerLeader.State.GetActionType() != CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE)
            {
                CyclistState.MakeAction(adapter.PlayerLeader, CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, false, false, false, false);
            }
            if (!successShown)
            {
                successShown = true;
                GameplayUI.Instance.ActionSelection.ShowSuccessNotification(1f);
            }
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                if (adapter.PlayerCyclists[i].Finished)
                {
                    TutorialActionDone();
                    break;
                }
            }
        }
        else if (TutorialStep == 16)
        {
            // Slow motion for the end: fast-forward 0.5 and Time.timeScale 0.2. Both stay at or
            // above 0.1, so the weather check does not treat this as paused.
            GameplayController.Instance.SetFastForwardingSpeed(0.5f);
            Time.timeScale = 0.2f;
        }
    }

    /// <summary>
    /// One-time setup for tutorial III. It covers sprint gates, recovery and supplies, autoplay and
    /// fast-forward, and a final sprint, with UpdateIngameTutorial3 driving each step's live
    /// behaviour.
    /// </summary>
    private void SetNextTutorialStepForIngame3()
    {
        if (TutorialStep == 1)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithGoal(CyclistActionType.GROUP_REACH_FRONT, 1);
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 2)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, true, false, false, false);
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 3)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, true, false, false);
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 4)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            // Step 4 pauses on the sprint-behind prompt; the per-frame branch ends the step once
            // any player rider picks a sprint or give-all action.
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, 1, false, false, false, false);
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 5)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 6)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 7)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            // Step 7 pauses on the wait-for-next-group prompt; step 8 resumes, and its per-frame
            // branch then drops the player riders back.
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.RECOVER_AWAIT_NEXT_GROUP, 1, false, false, false, false);
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 8)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 9)
        {
            // Step 9 forces the player leader to match pace while the per-frame branch moves the
            // whole field forward.
            CyclistState.MakeAction(adapter.PlayerLeader, CyclistActionType.GROUP_MATCH_PACE, true, false, false, false);
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 10)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON, 1, false, false, false, false);
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 11)
        {
            // Step 11 starts the player leader's train attack and makes the first non-player
            // rider's team the selectedTeam with its own attack. The per-frame branch then holds
            // that team two road widths behind.
            CyclistState.MakeAction(adapter.PlayerLeader, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN, false, false, true, false);
            for (int i = 0; i < adapter.Cyclists.Count; i++)
            {
                if (!adapter.Cyclists[i].IsPlayerCyclist)
                {
                    selectedTeam = adapter.Cyclists[i].Team;
                    CyclistState.MakeAction(selectedTeam.Leader, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN, true, false, false, false);
                    break;
                }
            }
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 12)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 13)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            // Step 13 offers the supplies action while the per-frame branch keeps the field
            // compact.
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.RECOVER_BRING_SUPPLIES, 1, false, false, false, false);
        }
        else if (TutorialStep == 14)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
            // Step 14 sends the first player rider that is neither the leader nor of SILVER league
            // level to fetch supplies. The SILVER rider is the one step 24 later uses as the
            // sprinter.
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                if (adapter.PlayerCyclists[i] != adapter.PlayerLeader && adapter.PlayerCyclists[i].Data.StaticData.LeagueLevel != LeagueCategory.SILVER)
                {
                    CyclistState.MakeAction(adapter.PlayerCyclists[i], CyclistActionType.RECOVER_BRING_SUPPLIES, false, false, true, false);
                    break;
                }
            }
        }
        else if (TutorialStep == 15)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
        }
        else if (TutorialStep == 16)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
        }
        else if (TutorialStep == 17)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
        }
        else if (TutorialStep == 18)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
        }
        else if (TutorialStep == 19)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
        }
        else if (TutorialStep == 20)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
            // Step 20 confirms the supplies run with an immediate success message and restores
            // normal speed.
            GameplayUI.Instance.ActionSelection.ShowSuccessNotification(0f);
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 21)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 22)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
            // Step 22 shows the autoplay control and makes sure autoplay is off. Toggling only
            // when the state differs means repeating the step would not flip it back.
            GameplayUI.Instance.TutorialOnly_ShowAlsoAutoplay();
            if (GameplayController.Instance.AutoplayOn)
            {
                GameplayUI.Instance.ActionSelection.ToogleAutoplay();
            }
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 23)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, true);
            GameplayUI.Instance.TutorialOnly_ShowAlsoAutoplay();
            // Step 23 makes sure autoplay is on, again toggling only when needed, and refreshes
            // the fast-forward display while the race stays paused.
            if (!GameplayController.Instance.AutoplayOn)
            {
                GameplayUI.Instance.ActionSelection.ToogleAutoplay();
            }
            GameplayUI.Instance.OverlayUI.RefreshFastForward();
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 24)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, true);
            GameplayUI.Instance.TutorialOnly_ShowAlsoAutoplay();
            // Step 24 raises fast-forward to 2 only when it is below 1.5, so a faster speed the
            // player already chose is kept.
            if (GameplayController.Instance.GetFastForwardingSpeed() < 1.5f)
            {
                GameplayController.Instance.SetFastForwardingSpeed(2f);
            }
            GameplayUI.Instance.OverlayUI.RefreshFastForward();
            Time.timeScale = 1f;
            // Every player rider goes all out; then the leader's sprint-behind is chosen through
            // the team, so it follows the player-choice path.
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                CyclistState.MakeAction(adapter.PlayerCyclists[i], CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE, false, false, false, false);
            }
            adapter.PlayerLeader.Team.ActionChosenByPlayer(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, adapter.PlayerLeader, false, true, false, false);
            // AI teams at even positions in adapter.Teams, in the order
            // InstantiateCyclistsAndTeams added them, also sprint. With nine teams, those at
            // indexes 0, 2, 4 and 6 sprint; index 8 is the player team and is excluded by
            // IsPlayerTeam.
            for (int i = 0; i < adapter.Teams.Count; i++)
            {
                if (!adapter.Teams[i].Data.IsPlayerTeam && i % 2 == 0)
                {
                    CyclistState.MakeAction(adapter.Teams[i].Leader, CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, true, false, false, false);
                }
            }
        }
        else if (TutorialStep == 25)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, true);
            GameplayUI.Instance.TutorialOnly_ShowAlsoAutoplay();
            GameplayUI.Instance.OverlayUI.RefreshFastForward();
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 26)
        {
            // Step 26 only hides the UI; step 25's per-frame branch already set slow motion.
            GameplayUI.Instance.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Per-frame rules for tutorial III: an energy floor for player riders, a camera on the player
    /// leader, field-wide pushes toward the sprint gates, recovery choreography, and the final
    /// sprint.
    /// </summary>
    private void UpdateIngameTutorial3()
    {
        float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        // Player riders never drop below 1500 energy; the value is clamped up, never reduced.
        for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
        {
            if (adapter.PlayerCyclists[i].VirtualEnergy < 1500f)
            {
                adapter.PlayerCyclists[i].VirtualEnergy = 1500f;
            }
        }
        GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial = adapter.PlayerLeader;

        if (TutorialStep <= 1)
        {
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithGoal(CyclistActionType.GROUP_REACH_FRONT, 1);
        }
        else if (TutorialStep == 4)
        {
            // Step 4 ends when any player rider is sprinting behind, sprinting for someone, or
            // giving all they have.
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                CyclistActionType actionType = adapter.PlayerCyclists[i].State.GetActionType();
                if (actionType == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE || actionType == CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE || actionType == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)
                {
                    TutorialActionDone();
                    break;
                }
            }
        }
        else if (TutorialStep == 5)
        {
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                if (adapter.PlayerCyclists[i].State.GetActionType() == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE)
                {
                    // Step 5 re-shows the standard prompt while a player rider sprints behind, and
                    // shows the success message once.
                    GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.GROUP_REACH_FRONT, 1, false, false, false, false);
                    if (!successShown)
                    {
                        successShown = true;
                        GameplayUI.Instance.ActionSelection.ShowSuccessNotification(0f);
                    }
                }
            }
            for (int i = 0; i < adapter.Cyclists.Count; i++)
            {
                // The whole field moves forward 5 units per scaled second. The step ends once the
                // player leader's tile is past the first sprint gate, and never ends if the map
                // has no sprint gates.
                adapter.Cyclists[i].Position += new Vector2(deltaTime * 5f, 0f);
            }
            if (adapter.Map.SprintGates != null && adapter.Map.SprintGates.Count > 0 && adapter.Map.SprintGates[0].Data.StaticData.TilePosition < adapter.PlayerLeader.GetCurrentTile())
            {
                TutorialActionDone();
            }
        }
        else if (TutorialStep == 8)
        {
            // Step 8 ends when no player rider is ahead of the peloton front. The flag reflects
            // positions before this frame's moves, and riders still ahead are switched to waiting
            // for the next group.
            bool allBehind = true;
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                if (adapter.PlayerCyclists[i].Position.x > adapter.Peloton.GroupBegining)
                {
                    allBehind = false;
                    if (adapter.PlayerCyclists[i].State.GetActionType() != CyclistActionType.RECOVER_AWAIT_NEXT_GROUP)
                    {
                        CyclistState.MakeAction(adapter.PlayerCyclists[i], CyclistActionType.RECOVER_AWAIT_NEXT_GROUP, false, false, true, false);
                    }
                }
            }
            // Peloton riders at or behind its front move forward 5 units per scaled second so the
            // group catches the waiting player riders.
            for (int i = 0; i < adapter.Peloton.Cyclists.Count; i++)
            {
                if (adapter.Peloton.Cyclists[i].Position.x <= adapter.Peloton.GroupBegining)
                {
                    adapter.Peloton.Cyclists[i].Position += new Vector2(deltaTime * 5f, 0f);
                }
            }
            if (allBehind)
            {
                TutorialActionDone();
            }
        }
        else if (TutorialStep == 9)
        {
            // Step 9 moves the whole field forward with no completion check here.
            for (int i = 0; i < adapter.Cyclists.Count; i++)
            {
                adapter.Cyclists[i].Position += new Vector2(deltaTime * 5f, 0f);
            }
        }
        else if (TutorialStep == 11)
        {
            for (int i = 0; i < adapter.Cyclists.Count; i++)
            {
                adapter.Cyclists[i].Position += new Vector2(deltaTime * 5f, 0f);
            }
            if (selectedTeam != null)
            {
                float playerFront = adapter.PlayerCyclists.OrderByDescending(c => c.Position.x).First().Position.x;
                // Opponents are pulled toward a point two road widths behind the player's front
                // rider. Example: with a width of 2, player front 100 and opponent front 90, the
                // gap is 100 − 4 − 90 = 6. The step ends past the second sprint gate.
                float gap = playerFront - adapter.Map.RoadElementWidthInSceneValues * 2f
                    - selectedTeam.Cyclists.OrderByDescending(c => c.Position.x).First().Position.x;
                for (int i = 0; i < selectedTeam.Cyclists.Count; i++)
                {
                    selectedTeam.Cyclists[i].Position += new Vector2(gap * deltaTime * 1f, 0f);
                }
            }
            if (adapter.Map.SprintGates != null && adapter.Map.SprintGates.Count > 1 && adapter.Map.SprintGates[1].Data.StaticData.TilePosition < adapter.PlayerLeader.GetCurrentTile())
            {
                TutorialActionDone();
            }
        }
        else if (TutorialStep == 12)
        {
            // Step 12 holds the field around the peloton front. Riders ahead that are not
            // recovering wait and drop back 3 units per second; riders at or behind switch to
            // matching pace and drop back 2. Riders bringing supplies are left alone in both
            // cases.
            for (int i = 0; i < adapter.Cyclists.Count; i++)
            {
                CyclistActionType actionType = adapter.Cyclists[i].State.GetActionType();
                if (adapter.Cyclists[i].Position.x > adapter.Peloton.GroupBegining)
                {
                    if (actionType != CyclistActionType.RECOVER_AWAIT_NEXT_GROUP && actionType != CyclistActionType.RECOVER_BRING_SUPPLIES)
                    {
                        CyclistState.MakeAction(adapter.Cyclists[i], CyclistActionType.RECOVER_AWAIT_NEXT_GROUP, false, false, false, false);
                        adapter.Cyclists[i].Position -= new Vector2(deltaTime * 3f, 0f);
                    }
                }
                else if (actionType != CyclistActionType.GROUP_MATCH_PACE && actionType != CyclistActionType.RECOVER_BRING_SUPPLIES)
                {
                    CyclistState.MakeAction(adapter.Cyclists[i], CyclistActionType.GROUP_MATCH_PACE, false, false, false, false);
                    adapter.Cyclists[i].Position -= new Vector2(deltaTime * 2f, 0f);
                }
            }
        }
        else if (TutorialStep == 13)
        {
            // Steps 13 and 14 use the shared helper so the field stays compact while the supplies
            // run is shown.
            KeepCyclistsAroundPelotonFront(deltaTime);
            GameplayUI.Instance.gameObject.SetActive(true);
            GameplayUI.Instance.TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType.RECOVER_BRING_SUPPLIES, 1, false, false, false, false);
        }
        else if (TutorialStep == 14)
        {
            KeepCyclistsAroundPelotonFront(deltaTime);
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
            // Step 14 watches the rider bringing supplies. It ends once the supplies are fetched
            // and returns the camera to the leader; until then the rider is pushed back 3 units
            // per second. Nothing happens on a frame where no player rider is in that action.
            Cyclist suppliesCyclist = adapter.PlayerCyclists.Find(c => c.State.GetActionType() == CyclistActionType.RECOVER_BRING_SUPPLIES);
            if (suppliesCyclist != null)
            {
                if ((suppliesCyclist.State as CyclistStateRecoveryBringSupplies).SuppliesFetched)
                {
                    TutorialActionDone();
                    GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial = adapter.PlayerLeader;
                }
                else
                {
                    suppliesCyclist.Position -= new Vector2(deltaTime * 3f, 0f);
                }
            }
        }
        else if (TutorialStep == 15)
        {
            // Steps 15 and 16 pause the race for explanation.
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 16)
        {
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
        }
        else if (TutorialStep == 17)
        {
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
            // Steps 17 and 18 also pause, with the camera on the rider bringing supplies; if none
            // is found, the camera target becomes null.
            Cyclist suppliesCyclist = adapter.PlayerCyclists.Find(c => c.State.GetActionType() == CyclistActionType.RECOVER_BRING_SUPPLIES);
            GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial = suppliesCyclist;
        }
        else if (TutorialStep == 18)
        {
            GameplayController.Instance.SetFastForwardingSpeed(0f);
            Time.timeScale = 1f;
            Cyclist suppliesCyclist = adapter.PlayerCyclists.Find(c => c.State.GetActionType() == CyclistActionType.RECOVER_BRING_SUPPLIES);
            GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial = suppliesCyclist;
        }
        else if (TutorialStep == 19)
        {
            GameplayController.Instance.SetFastForwardingSpeed(1f);
            Time.timeScale = 1f;
            // Step 19 moves the supplies rider forward 4 units per second once the supplies are
            // fetched, and back 2 before that. The step ends once no player rider is in the
            // supplies action any more.
            Cyclist suppliesCyclist = adapter.PlayerCyclists.Find(c => c.State.GetActionType() == CyclistActionType.RECOVER_BRING_SUPPLIES);
            if (suppliesCyclist != null)
            {
                if ((suppliesCyclist.State as CyclistStateRecoveryBringSupplies).SuppliesFetched)
                {
                    suppliesCyclist.Position += new Vector2(deltaTime * 4f, 0f);
                }
                else
                {
                    suppliesCyclist.Position -= new Vector2(deltaTime * 2f, 0f);
                }
            }
            else
            {
                TutorialActionDone();
            }
        }
        else if (TutorialStep == 20)
        {
            // Step 20 forces every player rider to reach the front, and eases non-leaders back 2
            // units per second while they are ahead of the leader, so the leader stays foremost.
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                if (adapter.PlayerCyclists[i].State.GetActionType() != CyclistActionType.GROUP_REACH_FRONT)
                {
                    CyclistState.MakeAction(adapter.PlayerCyclists[i], CyclistActionType.GROUP_REACH_FRONT, false, false, false, false);
                }
                if (adapter.PlayerCyclists[i] != adapter.PlayerLeader)
                {
                    if (adapter.PlayerCyclists[i].Position.x > adapter.PlayerLeader.Position.x)
                    {
                        adapter.PlayerCyclists[i].Position -= new Vector2(deltaTime * 2f, 0f);
                    }
                }
            }
        }
        else if (TutorialStep == 24)
        {
            // Subtracting 10000 from player riders ranks them below any opponent, so First()
            // returns the foremost opponent when at least one exists. Example: a player at 300
            // scores −9700 and an opponent at 280 scores 280, so the opponent's 280 is used.
            float opponentsFront = adapter.Cyclists.OrderByDescending(c => c.Position.x + (c.IsPlayerCyclist ? -10000 : 0)).First().Position.x;
            // The sprinter is the SILVER-level player rider, or the leader when there is none.
            Cyclist sprinter = adapter.PlayerCyclists.Find(c => c.Data.StaticData.LeagueLevel == LeagueCategory.SILVER);
            sprinter = sprinter ?? adapter.PlayerLeader;
            // The sprinter closes on a point three road widths past the foremost opponent at twice
            // the gap per scaled second.
            float gap = opponentsFront - sprinter.Position.x + adapter.Map.RoadElementWidthInSceneValues * 3f;
            sprinter.Position += new Vector2(gap * deltaTime * 2f, 0f);
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                if (adapter.PlayerCyclists[i] != sprinter)
                {
                    // Teammates closer than one road width behind the sprinter, or ahead of it,
                    // drop back 2 units per second so the sprinter leads clear.
                    if (adapter.PlayerCyclists[i].Position.x > sprinter.Position.x - adapter.Map.RoadElementWidthInSceneValues)
                    {
                        adapter.PlayerCyclists[i].Position -= new Vector2(deltaTime * 2f, 0f);
                    }
                }
            }
            // The step ends when any player rider finishes.
            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                if (adapter.PlayerCyclists[i].Finished)
                {
                    TutorialActionDone();
                    break;
                }
            }
        }
        else if (TutorialStep == 25)
        {
            GameplayController.Instance.SetFastForwardingSpeed(0.5f);
            Time.timeScale = 0.2f;
        }
    }

    /// <summary>
    /// Keeps the field near the peloton front. Riders ahead that are not recovering are told to
    /// wait and drop back 3 units per second. Riders at or behind the front that are not matching
    /// pace, reaching the front or bringing supplies are sent to reach the front and eased back 2.
    /// Unlike tutorial III step 12, riders already reaching the front are left untouched.
    /// </summary>
    private void KeepCyclistsAroundPelotonFront(float deltaTime)
    {
        for (int i = 0; i < adapter.Cyclists.Count; i++)
        {
            CyclistActionType actionType = adapter.Cyclists[i].State.GetActionType();
            if (adapter.Cyclists[i].Position.x > adapter.Peloton.GroupBegining)
            {
                if (actionType != CyclistActionType.RECOVER_AWAIT_NEXT_GROUP && actionType != CyclistActionType.RECOVER_BRING_SUPPLIES)
                {
                    CyclistState.MakeAction(adapter.Cyclists[i], CyclistActionType.RECOVER_AWAIT_NEXT_GROUP, false, false, false, false);
                    adapter.Cyclists[i].Position -= new Vector2(deltaTime * 3f, 0f);
                }
            }
            else if (actionType != CyclistActionType.GROUP_MATCH_PACE && actionType != CyclistActionType.GROUP_REACH_FRONT && actionType != CyclistActionType.RECOVER_BRING_SUPPLIES)
            {
                CyclistState.MakeAction(adapter.Cyclists[i], CyclistActionType.GROUP_REACH_FRONT, false, false, false, false);
                adapter.Cyclists[i].Position -= new Vector2(deltaTime * 2f, 0f);
            }
        }
    }

    private void UpdateWeatherSimulationSpeed()
    {
        // The flag is true exactly when Time.timeScale or fast-forward is below 0.1. Paused steps
        // at fast-forward 0 give true, and the 0.5 and 0.2 slow-motion ending gives false.
        GameplayController.Instance.GameCamera.SetWeatherParticlesSimulationSpeed(Time.timeScale < 0.1f || GameplayController.Instance.GetFastForwardingSpeed() < 0.1f);
    }
}
