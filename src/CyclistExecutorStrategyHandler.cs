/*
 * Chooses a cyclist's next race action from a neural network held by its objective. Update counts
 * down a two-second timer scaled by fast-forward speed, and RevalidateAction refreshes the point
 * of interest and rival from AIManager before TakeAction runs. TakeAction fills the network inputs
 * from the GetInputValue readers, each mapping one race fact to a value in [0,1]. It then samples
 * an action from the non-negative outputs and passes it to CyclistState.MakeAction only in the
 * cases it allows. Several readers depend on Poi and Rival, so those must be refreshed before each
 * computation.
 */
using UnityEngine;

using System.Linq;

public class CyclistExecutorStrategyHandler : CyclistStrategyHandler{
    /// <summary>
    /// Period in seconds between timed revalidations; set to 2 in the constructor.
    /// </summary>
    protected float actionRevalidationTime;
    /// <summary>
    /// Time left before the next revalidation; counts down in Update and is reset each time
    /// RevalidateAction runs.
    /// </summary>
    protected float actionRevalidationTimer;

    public CyclistExecutorStrategyHandler(
        Cyclist cyclist, 
        CyclistAIObjectiveStaticData objective,
        Gate poi, Cyclist rival)
        : base(cyclist, objective, poi, rival) {
        actionRevalidationTime = 2f;
        actionRevalidationTimer = actionRevalidationTime;
        // Clears the stage-length cache shared by all instances, so the next stage-section input
        // reads the current map length again.
        stageLengthInSceneValues = -1f;
    }

    public override void Setup() {
        base.Setup();
        IsStrategyExecutor = true;
    }

    public override void Reset() {
        base.Reset();
        // Restarts the full countdown, so a reset handler waits a whole period before its next
        // timed revalidation.
        actionRevalidationTimer = actionRevalidationTime;
    }

    public override void Update() {
        base.Update();
        // Scaling by the fast-forward speed keeps the period in race time; at speed 4 the two
        // seconds pass in half a real second.
        actionRevalidationTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        if (actionRevalidationTimer <= 0f) {
            RevalidateAction();
        } else if (this.Poi != null) {
            float distance = this.Poi.GetPosition().x - this.cyclist.Position.x;
            if (cyclist.IsOffensive() && distance <= 0f) {
                this.Poi = null;
                actionRevalidationTimer = actionRevalidationTime;
                RevalidateAction();
            }
        }
    }

    /// <summary>
    /// For a finite action it revalidates with actionFinished set, which lets TakeAction apply the
    /// new choice, and returns true. During an infinite action it returns false and leaves the
    /// choice to the timer.
    /// </summary>
    public override bool ActionFinished(CyclistActionType action) {
        if (!cyclist.IsDoingInfiniteAction()) {
            RevalidateAction(true);
            return true;
        }
        return false;
    }

    public override void RevalidateAction(bool actionFinished = false) {
        // Resetting the timer first means an early revalidation, from a passed gate or a finished
        // action, also pushes back the next timed one.
        this.actionRevalidationTimer = actionRevalidationTime;
        base.RevalidateAction(actionFinished);
        // Poi and Rival are refreshed before TakeAction because several inputs read them.
        this.Poi = AIManager.GetPointOfInterest(this.Objective, cyclist);
        this.Rival = AIManager.GetRival(this.Objective, cyclist);
        TakeAction(actionFinished);
    }

    #region Execution

    /// <summary>
    /// Returns without acting when there is no objective or no network.
    /// </summary>
    public void TakeAction(bool actionFinished) {
        if (this.Objective == null) {
            return;
        }

        BasicNetworkContainer networkContainer = this.Objective.GetNeuralNetwork();
        if (networkContainer == null) {
            return;
        }

        // The array is sized to the full list but filled densely: only used inputs are written, in
        // order, and the slots left over stay 0 at the end. For a list of true, false, true the
        // array becomes input 0, input 2, then 0.
        int inputCount = networkContainer.InputsList.Count;
        double[] inputs = new double[inputCount];
        int arrayIndex = 0;
        for (int i=0; i < networkContainer.InputsList.Count; i++) {
            bool isInputUsed = networkContainer.InputsList[i];
            if (isInputUsed) {
                inputs[arrayIndex] = this.GetInputValue(i);
                arrayIndex++;
            }
        }
        // Thirteen outputs, one for each index GetActionFromOutputIndex maps.
        double[] outputs = new double[13];

        networkContainer.BasicNetwork.Compute(inputs, outputs);

        // Clamping stops negative outputs from taking a share when the outputs are normalized
        // below.
        for (int i = 0; i < outputs.Length; i++) {
            outputs[i] = (outputs[i] < 0) ? 0 : outputs[i]; // remove negatives
        }

        // The index defaults to 0, so when the clamped outputs sum to 0.1 or less the action is
        // RECOVER_TRY_TO_FINISH_THE_STAGE.
        int outputIndex = 0;
        double outputsSum = outputs.Sum();
        if (outputsSum > 0.1) {
            for (int i = 0; i < outputs.Length; i++) {
                outputs[i] = outputs[i] / outputsSum;
            }
            // Roulette selection: each output's normalized share is its chance of being picked.
            // For normalized outputs 0.25, 0, 0.75 and a random value of 0.5, the running sum is
            // 0.25, then 0.25, then 1.0, so index 2, GROUP_MATCH_PACE, is chosen.
            double randomValue = Random.value;
            double outputSumForCalc = 0;
            for (int i = 0; i < outputs.Length; i++){
                outputSumForCalc += outputs[i];
                if (randomValue <= outputSumForCalc) {
                    outputIndex = i;
                    break;
                }
            }
        }

        CyclistActionType action = GetActionFromOutputIndex(outputIndex);
        // Counts player cyclists, not teams, whose group type is PELOTON or later in the enum
        // order.
        int teamsWithCyclistsInPeloton = 0;
        for (int i = 0; i < GameplayController.Instance.PlayerCyclists.Count; i++) {
            // This local hides the cyclist field only inside the loop; the checks below use the
            // handler's own cyclist again.
            Cyclist cyclist = GameplayController.Instance.PlayerCyclists[i];
            if (cyclist.Group.Type >= GroupType.PELOTON) {
                teamsWithCyclistsInPeloton += 1;
            }
        }
        // The sampled action is applied only after an action has finished, while the cyclist is on
        // an infinite action, or when it is OFFENSIVE_GIVE_ALL_YOU_HAVE. Otherwise it is dropped
        // and the current action goes on.
        if (actionFinished || cyclist.IsDoingInfiniteAction() ||
            action == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE) {
            // On stages that are not NORMAL_MOUNTAIN, a peloton cyclist on an infinite action is
            // switched to OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM when more than two player cyclists
            // were counted above. No switch happens while any peloton rider is already doing that
            // action.
            if (GameplayController.Instance.Map.EtapeData.StaticData.SubType != EtapeSubType.NORMAL_MOUNTAIN && 
                cyclist.IsDoingInfiniteAction() &&teamsWithCyclistsInPeloton > 2 && cyclist.Group.Type == GroupType.PELOTON) {
                Cyclist cyclistAskingForHelp = GameplayController.Instance.Peloton.Cyclists.Find(c => c.State.GetActionType() == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM);
                if (cyclistAskingForHelp == null) {
                    action = CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM;
                }
            }
            CyclistState.MakeAction(cyclist, action, false);
        }
    }

    #endregion Execution

    #region Cache

    /// <summary>
    /// Stage length shared by every instance and read lazily by the stage-section input; any value
    /// not above 0 means it has not been read yet.
    /// </summary>
    private static float stageLengthInSceneValues = -1f;

    #endregion Cache

    #region Inputs

    // Revalidation rate will be 2s
    public float GetInputValue(int inputType) {
        // Each case index matches a position in the network's InputsList; unknown indices give 0.
        switch (inputType) {
            case 0: return GetStageSectionInputValue();
            case 1: return GetEnergyInputValue();
            case 2: return GetCyclistPositionRegardingGroupsInputValue();
            case 3: return GetEveryoneDoingMakeNoEffortInputValue();
            case 4: return GetDistanceToFirstGroupInputValue();
            case 5: return GetDistanceToBackGroupInputValue();
            case 6: return GetDistanceToPelotonInputValue();
            case 7: return GetTeammatesCanHelpInputValue();
            case 8: return GetGateOrFinishIsInAttackRangeInputValue();
            case 9: return GetGateIsFinishInputValue();
            case 10: return GetGateOrFinishDistanceInputValue();
            case 11: return GetGateOrFinishInterestLevelInputValue();
            case 12: return GetImmediateRivalIsAtackingInputValue();
            case 13: return GetRivalDistanceInputValue();
            case 14: return GetRivalCurrentActionInputValue();
            case 15: return GetRivalCurrentTradeoffInputValue();
            default:
                return 0f;
        }
    }

    #region Debug

    /// <summary>
    /// Debug labels for the same indices as GetInputValue.
    /// </summary>
    private string GetInputValueName(int inputType) {
        switch (inputType) {
            case 0: return "StageSection";
            case 1: return "Energy";
            case 2: return "CyclistPositionRegardingGroups";
            case 3: return "EveryoneDoingSlipstreaming";
            case 4: return "DistanceToGroup - First";
            case 5: return "DistanceToGroup - Back";
            case 6: return "DistanceToGroup - Peloton";
            case 7: return "TeammatesCanHelp";
            case 8: return "GateOrFinish - IsInAttackRange";
            case 9: return "GateOrFinish - IsFinish";
            case 10: return "GateOrFinish - Distance";
            case 11: return "GateOrFinish - InterestLevel";
            case 12: return "Rival - IsAttacking";
            case 13: return "Rival - Distance";
            case 14: return "Rival - CurrentAction";
            case 15: return "Rival - CurrentTradeoff";
            default: return "ERROR";
        }
    }

    /// <summary>
    /// Extra rich-text details for debug display; only inputs 0, 1, 11 and 15 add text, and the
    /// rest return an empty string.
    /// </summary>
    private string GetAdditionalInputValueData(int inputType) {
        string additionalData = string.Empty;
        switch (inputType) {
            // Stage progress as a percentage; for example, position 500 on a 2000-long map shows
            // 25.0%.
            case 0: additionalData += "<color=#ffff00>(" + (cyclist.Position.x / GameplayController.Instance.Map.LengthInSceneValue * 100f).ToString("0.0") + "%)</color>"; break;
            case 1: additionalData += "<color=#ffff00>(" + (cyclist.VirtualEnergy / Globals.CYCLIST_MAX_ENERGY * 100f).ToString("0.0") + "%)</color>"; break;
            case 2: break;
            case 3: break;
            case 4: break;
            case 5: break;
            case 6: break;
            case 7: break;
            case 8: break;
            case 9: break;
            case 10: break;
            // Names the point of interest, either the finish line or its gate type, and its
            // distance ahead in km, or shows --- when there is none.
            case 11: additionalData += "\n\t<color=#ffff00>(POI: " + (this.Poi != null ? (this.Poi.IsFinishingLine() ? "Finish Line" : this.Poi.Data.StaticData.Type.ToString().ToLower()) + " - " + ((this.Poi.Position.x - cyclist.Position.x) / GameplayController.Instance.Map.OneKmOfStageInSceneValues).ToString("0.0") + " km" : "---") + ")</color>"; break;
            case 12: break;
            case 13: break;
            case 14: break;
            // Describes the rival with a team tag (P for player or multiplayer teams), type,
            // player or NPC flag, 1-based main ranking and 1-based index in the cyclist list.
            case 15: additionalData += "\n\t<color=#ffff00>(" + (this.Rival != null ? this.Rival.Data.Name + " T#" + (this.Rival.Team.Data.IsPlayerTeam || this.Rival.Team.Data.IsMultiplayer ? "P" : this.Rival.Team.Data.StaticData.TeamId.ToString()) + " - " + this.Rival.Data.StaticData.Type.ToString().ToLower() + " " + (this.Rival.IsPlayerCyclist ? "(P)" : "(NPC)") + " T#" + (Singleton<StatisticsHelper>.Instance.GetMainRankingIndex(this.Rival) + 1).ToString() + " - I#" + (GameplayController.Instance.Cyclists.IndexOf(this.Rival) + 1).ToString() : "---") + ")</color>"; break;
        }
        return additionalData;
    }

    #endregion Debug

    // [0,1]
    private float GetStageSectionInputValue() {
        // Lazily fills the shared cache on first use after the constructor clears it.
        if (stageLengthInSceneValues <= 0f) {
            stageLengthInSceneValues = GameplayController.Instance.Map.LengthInSceneValue;
        }
        // Fraction of the stage covered; for example, 750 on a 3000-long stage gives 0.25.
        return cyclist.Position.x / stageLengthInSceneValues;
    }

    // [0,1]
    private float GetEnergyInputValue() {
        // Energy as a fraction of the maximum; for example, half of CYCLIST_MAX_ENERGY gives 0.5.
        return cyclist.VirtualEnergy / Globals.CYCLIST_MAX_ENERGY;
    }

    // [0,1]
    private float GetCyclistPositionRegardingGroupsInputValue() {
        // Checks run top to bottom and the first match wins; a lone rider in an ECHAPE group gives
        // 1 and a larger escape gives 0.8.
        if (cyclist.Group.Type == GroupType.ECHAPE && cyclist.Group.Cyclists.Count == 1) { // solo en escape
            return 1.0f;
        } 
        if (cyclist.Group.Type == GroupType.ECHAPE) { // en escape pero no solo
            return 0.8f;
        } 
        if (cyclist.Group.Type >= GroupType.PELOTON) { // grupo
            return 0.6f;
        }
        if (cyclist.Group.Type == GroupType.PELOTON) {
            if (cyclist.Position.x > cyclist.Group.GroupEnding 
                    + (cyclist.Group.GroupBegining - cyclist.Group.GroupEnding) / 2f) { // parte frontal del grupo
                return 0.4f;
            }
        }
        if (cyclist.Group.Type == GroupType.PELOTON) { // parte posterior del grupo
            return 0.2f;
        }
        return 0f;
    }

    // [0,1]
    private float GetEveryoneDoingMakeNoEffortInputValue() {
        // Gives 1 only when every other member of the cyclist's group is on GROUP_SLIPSTREAM, so a
        // group of one also gives 1. A single non-slipstreamer, or a group type before PELOTON,
        // gives 0.
        if (cyclist.Group.Type >= GroupType.PELOTON) {
            for (int i = 0; i < cyclist.Group.Cyclists.Count; i++) {
                Cyclist member = cyclist.Group.Cyclists[i];
                if (member != cyclist && member.State.GetActionType() != CyclistActionType.GROUP_SLIPSTREAM) {
                    return 0f;
                }
            }
            return 1f;
        }
        return 0f;
    }

    // [0,1]
    private float GetDistanceToFirstGroupInputValue() {
        // Groups[0] is treated as the leading group, so a cyclist inside it gives 0.
        Group firstGroup = GameplayController.Instance.Groups[0];

        if (cyclist.Group == firstGroup) {
            return 0f; // ya estoy en primer grupo
        }
        // Both groups' intermediate times are read at the same tile index, the one the cyclist's
        // group is timing, so the difference is the time gap at one point of the road.
        int intermediateTimeIndex = cyclist.Group.CurrentTileCalculatingIntermediateTimes;
        float firstGroupIntermediateTime = firstGroup.GetIntermediateTime(intermediateTimeIndex);
        float cyclistIntermediateTime = cyclist.Group.GetIntermediateTime(intermediateTimeIndex);
        float cyclistTimeDistanceToFirstGroup = cyclistIntermediateTime - firstGroupIntermediateTime;
        // The gap is scaled by 0.2 before the thresholds. A raw gap of 400 becomes 80, which falls
        // between 60 and 120 and gives 0.75.
        cyclistTimeDistanceToFirstGroup *= 0.2f;
        if (cyclistTimeDistanceToFirstGroup > 120f) { // falta mucho tiempo
            return 1f;
        }
        if (cyclistTimeDistanceToFirstGroup > 60f) { // falta un poco de tiempo
            return 0.75f;
        }
        if (cyclistTimeDistanceToFirstGroup > 30f) { // falta poco tiempo
            return 0.5f;
        }
        return 0.25f; // poco tiempo 
    }

    // [0,1]
    private float GetDistanceToBackGroupInputValue() {
        // Looks through the groups after the cyclist's own for the first one of type PELOTON or
        // later.
        int indexOfMyGroup = GameplayController.Instance.Groups.IndexOf(cyclist.Group);
        Group back = null;
        if (indexOfMyGroup >= 0) {
            for (int i = indexOfMyGroup + 1; i < GameplayController.Instance.Groups.Count; i++) {
                Group currentGroup = GameplayController.Instance.Groups[i];
                if (currentGroup.Type >= GroupType.PELOTON) {
                    back = currentGroup;
                    break;
                }
            }
        }
        if (back != null) {
            int intermediateTimeIndex = back.CurrentTileCalculatingIntermediateTimes;
            float backGroupIntermediateTime = back.GetIntermediateTime(intermediateTimeIndex);
            float cyclistIntermediateTime = cyclist.Group.GetIntermediateTime(intermediateTimeIndex);
            // The back group's time minus our own, taken at the back group's current tile, so a
            // bigger lead is a bigger positive gap.
            float cyclistTimeDistanceToBackGroup = backGroupIntermediateTime - cyclistIntermediateTime;
            // For example, a raw gap of 200 scales to 40 and gives 0.25. Gaps over 120 after
            // scaling give 0.75, and 1 is kept for having no such group behind.
            cyclistTimeDistanceToBackGroup *= 0.2f;
            if (cyclistTimeDistanceToBackGroup > 120f) { // falta mucho tiempo
                return 0.75f;
            }
            if (cyclistTimeDistanceToBackGroup > 60f) { // falta un poco de tiempo
                return 0.5f;
            }
            if (cyclistTimeDistanceToBackGroup > 30f) { // falta poco tiempo
                return 0.25f;
            }
            return 0f; // poco tiempo 
        }
        return 1f;  // no hay grupos detrás nuestro (solo estoy en peloton)
    }

    // [0,1]
    private float GetDistanceToPelotonInputValue() {
        Group peloton = GameplayController.Instance.Peloton;

        // Being in the peloton gives 0.25, and a group that begins behind it gives 0.
        if (cyclist.Group == peloton) {
            return 0.25f;
        }

        if (cyclist.Group.GroupBegining < peloton.GroupBegining) { // mi grupo está detrás del peloton
            return 0f;
        }

        // Groups beginning behind the peloton have already returned, so at this point the
        // comparison picks the peloton's current tile.
        int intermediateTimeIndex = peloton.GroupBegining > cyclist.Group.GroupBegining ? cyclist.Group.CurrentTileCalculatingIntermediateTimes : peloton.CurrentTileCalculatingIntermediateTimes;
        float pelotonIntermediateTime = peloton.GetIntermediateTime(intermediateTimeIndex);
        float cyclistIntermediateTime = cyclist.Group.GetIntermediateTime(intermediateTimeIndex);
        // A group ahead of the peloton reached the tile earlier, so its gap is negative. A raw gap
        // of -200 scales to -40 and gives 0.75, and anything from -30 up gives 0.5.
        float cyclistTimeDistanceToPeloton = cyclistIntermediateTime - pelotonIntermediateTime;
        cyclistTimeDistanceToPeloton *= 0.2f;
        if (cyclistTimeDistanceToPeloton < -60f) { // mucho tiempo
            return 1f;
        } else if (cyclistTimeDistanceToPeloton < -30) { // un poco de tiempo
            return 0.75f;
        }
        return 0.5f; // poco tiempo 
    }

    // [0,1]
    private float GetTeammatesCanHelpInputValue() {
        // Gives 1 when any other teammate rides in the same group with at least a quarter of this
        // cyclist's virtual energy; with 80 energy, a teammate needs 20.
        for (int i = 0; i < cyclist.Team.Cyclists.Count; i++) {
            Cyclist cyclistToCheck = cyclist.Team.Cyclists[i];
            if (cyclistToCheck != cyclist 
                    && cyclistToCheck.Group == cyclist.Group 
                    && cyclistToCheck.VirtualEnergy >= cyclist.VirtualEnergy * 0.25f) {
                return 1f;
            }
        }
        return 0f;
    }

    // [0,1]
    private float GetGateOrFinishIsInAttackRangeInputValue() {
        // Gives 1 when the point of interest is less than 200 tiles' distance ahead. A point
        // already passed also counts, because its difference is negative.
        if (this.Poi != null && this.Poi.GetPosition().x - cyclist.Position.x < GameplayController.Instance.Map.GetTileDistance(200)) {
            return 1f;
        }
        return 0f;
    }
    
    // [0,1]
    private float GetGateIsFinishInputValue() {
        if (this.Poi != null && this.Poi != null && this.Poi.Data.StaticData.IsFinishLine) {
            return 1f;
        }
        return 0f;
    }

    // [0,1]
    private float GetGateOrFinishDistanceInputValue() {
        if (this.Poi != null) {
            // A point of interest behind the cyclist gives 0.
            float distanceAsFloat = this.Poi.Position.x - cyclist.Position.x;
            if (distanceAsFloat < 0) {
                return 0f;
            }
            int roadTileDist = GameplayController.Instance.Map.GetRoadTile(distanceAsFloat);
            // The distance is converted to road tiles, divided by 300 and clamped to [0,1]: 150
            // tiles give 0.5 and 600 give 1.
            float tileDistance = roadTileDist / 300f; // Por cada 150 km el valor pasa a ser 0.5
            return Mathf.Min(1f, Mathf.Max(0, tileDistance));
        }
        return 1f; // no hay gate
    }

    // [0,1]
    private float GetGateOrFinishInterestLevelInputValue() {
        // Reads the objective through cyclist.ExecutorStrategy rather than this handler's own
        // fields. Win-by-sprint and win-by-escape objectives give 1, and points objectives rate
        // the gate for the mountain or sprint ranking. Any other objective, or a missing point of
        // interest, gives 0.
        if (this.Poi != null && cyclist != null && 
            cyclist.ExecutorStrategy != null && cyclist.ExecutorStrategy.Objective != null) {
            switch (cyclist.ExecutorStrategy.Objective.Type) {
                case CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT:
                case CyclistAIObjectiveType.WIN_BY_ESCAPE:
                    return 1f;
                case CyclistAIObjectiveType.FOCUS_ON_POINTS:
                case CyclistAIObjectiveType.FOCUS_ON_MOUNTAIN_POINTS:
                    if (ShouldBeInterestedByMountainGates()) {
                        return GetInterestLevelForGate(cyclist, JerseyType.MOUNTAIN_RANKING_JERSEY);
                    } else {
                        return GetInterestLevelForGate(cyclist, JerseyType.SPRINT_RANKING_JERSEY);
                    }
                default: break;
            }
        }
        return 0f;
    }

    /// <summary>
    /// Rates the gate held by the given cyclist's executor strategy by the points StatisticsHelper
    /// awards for the stage, the gate, the number already ranked there and the competition type.
    /// The result is capped at 1, so a gate worth one point or more gives 1. An invalid or missing
    /// gate gives 0.
    /// </summary>
    private static float GetInterestLevelForGate(Cyclist cyclistToCheck, JerseyType rankingType) {
        Gate gate = cyclistToCheck.ExecutorStrategy != null ? cyclistToCheck.ExecutorStrategy.Poi : null;
        if (gate != null && gate.Data.IsValid()) {
            CompetitionStateData competitionData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
            int numberOfCyclists = competitionData.TourCyclists.Count;
            int recommenedPosition = 0;
            if (rankingType == JerseyType.SPRINT_RANKING_JERSEY) {
                recommenedPosition = StatisticsHelper.SprintPointForGate(GameplayController.Instance.Map.EtapeData.StaticData, gate.Data.StaticData, gate.Data.Ranking.Count, GameplayController.Instance.CompetitionRawType);
            } else if (rankingType == JerseyType.MOUNTAIN_RANKING_JERSEY) {
                recommenedPosition = StatisticsHelper.MountainPointForGate(GameplayController.Instance.Map.EtapeData.StaticData, gate.Data.StaticData, gate.Data.Ranking.Count, GameplayController.Instance.CompetitionRawType);
            }
            return Mathf.Min(recommenedPosition, 1f);
        }
        return 0f;
    }

    // [0,1]
    private float GetImmediateRivalIsAtackingInputValue() {
        // Gives 1 when the rival is on an offensive action and either shares the cyclist's group
        // or is further along the road.
        if (this.Rival != null && this.Rival.IsOffensive()) {
            if (this.Rival.Group == cyclist.Group || this.Rival.Position.x > cyclist.Position.x) {
                return 1f;
            }
        }
        return 0f;
    }
    
    // [0,1]
    private float GetRivalDistanceInputValue() {
        if (this.Rival != null) {
            int cyclistGroupIndex = GameplayController.Instance.Groups.IndexOf(cyclist.Group);
            int rivalGroupIndex = GameplayController.Instance.Groups.IndexOf(this.Rival.Group);
            // A negative difference means the rival's group comes earlier in the Groups list; for
            // example, a rival at index 1 and a cyclist at index 3 give -2 and the value 1.
            int difference = rivalGroupIndex - cyclistGroupIndex;
            if (difference <= -2) {
                return 1f; // Rival is ahead probably in solo-escape
            }
            if (difference == -1) {
                return 0.75f; // Rival is in the group ahead
            }
            if (difference == 0) {
                return 0.5f; // Rival is in our same group
            }
            if (difference == 1) {
                return 0.25f; // Rival is in the group behind
            }
            return 0f; // Rival is probably behind in the peloton;
        }
        return 0f;
    }

    // [0,1]
    private float GetRivalCurrentActionInputValue() {
        if (this.Rival != null) {
            // Values drop as the rival's action gets more aggressive: recovery gives 1, following
            // the group 0.75, group work and trains 0.5, attacks and escapes 0.25, and all-out
            // efforts 0. No rival, or an action not listed, gives 1.
            switch (this.Rival.State.GetActionType()) {
                case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP: 
                case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE: 
                case CyclistActionType.RECOVER_BRING_SUPPLIES: 
                    return 1f;
                
                case CyclistActionType.GROUP_MATCH_PACE: 
                case CyclistActionType.GROUP_SLIPSTREAM: 
                    return 0.75f;
                
                case CyclistActionType.GROUP_REACH_FRONT: 
                case CyclistActionType.GROUP_SHARE_EFFORT: 
                case CyclistActionType.GROUP_MAKE_A_PACELINE: 
                case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER: 
                case CyclistActionType.SPRINTING_CREATE_TRAIN: 
                case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM: 
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER: 
                    return 0.5f;
                
                case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN: 
                case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER: 
                case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE: 
                case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD: 
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE: 
                case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
                case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
                    return 0.25f;
                
                case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE: 
                case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                case CyclistActionType.OFFENSIVE_TRY_ESCAPE: 
                    return 0f;
            }
        }
        return 1f;
    }

    // [0,1]
    private float GetRivalCurrentTradeoffInputValue() {
        return 1f;
    }

    /// <summary>
    /// Maps the sampled output index to an action. Indices 0 to 12 match the thirteen network
    /// outputs, and any other index falls back to RECOVER_TRY_TO_FINISH_THE_STAGE.
    /// </summary>
    private CyclistActionType GetActionFromOutputIndex(int outputIndex) {
        switch (outputIndex) {
            case 0: return CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE; 
            case 1: return CyclistActionType.RECOVER_AWAIT_NEXT_GROUP; 
            
            case 2: return CyclistActionType.GROUP_MATCH_PACE; 
            case 3: return CyclistActionType.GROUP_REACH_FRONT; 
            case 4: return CyclistActionType.GROUP_SHARE_EFFORT;
            case 5: return CyclistActionType.GROUP_SLIPSTREAM; 
            
            case 6: return CyclistActionType.SPRINTING_CREATE_TRAIN;
            case 7: return CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN; 
            case 8: return CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE; 
            
            case 9: return CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE; 
            case 10: return CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM; 
            case 11: return CyclistActionType.OFFENSIVE_TRY_ESCAPE; 
            case 12: return CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE;
            default: return CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE;
        }
    }

    #endregion Inputs
}
