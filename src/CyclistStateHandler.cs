/*
 * Tracks one cyclist's current race state and sorts its action type into the categories other game
 * logic asks about. The State setter is the single way states change: it swaps invalid requests
 * for a fallback, runs the exit and enter hooks and then notifies the cyclist. Update is meant to
 * run once per frame after Setup has installed a state: it advances the state, forces the
 * sprint-train action while the allies booster targets this cyclist, and advances two timers that
 * several of the queries read. The static helpers map action types to a main action, localized
 * labels and card icons, and check whether an action can be upgraded.
 */
using System.Collections.Generic;
using Selrolor.TdF;
using TdF.Localization;
using TdF.ResourcesManagement.Loading;
using UnityEngine.UI;

public class CyclistStateHandler
{
    /// <summary>
    /// Owning cyclist; its Group, State, Finished flag and OnStateChanged callback are read or
    /// called throughout.
    /// </summary>
    private Cyclist cyclist;
    /// <summary>
    /// Backing field for State; stays null until Setup or Reset assigns the first state through the
    /// setter.
    /// </summary>
    private CyclistState _state;

    /// <summary>
    /// Set to 10 whenever the cyclist is outside the peloton or doing an action outside Update's
    /// peloton list, and lowered by scaled frame time otherwise. It has no lower bound, so it keeps
    /// going negative. IsInGroupAction(true) and ShouldBeCountedAsPelotonBegining only count the
    /// cyclist once it reaches zero or less.
    /// </summary>
    public float JustReturnedToPelotonTimer;

    /// <summary>
    /// Seconds of scaled time spent in one unchanged action while the group is below the
    /// small-group threshold; Update resets it to 0 on any action change or when the group grows to
    /// the threshold.
    /// </summary>
    public float BeingInSmallGroupTimerAfterActionChange;
    /// <summary>
    /// Static, so all handlers share it; every constructor call writes the same balance constant
    /// into it again.
    /// </summary>
    private static int harderToRideInHowSmallGroups;
    /// <summary>
    /// Action recorded at the last small-group timer reset; Update compares it with the current
    /// action to decide whether the timer keeps counting.
    /// </summary>
    public CyclistActionType beingAloneCurrentAction;
    /// <summary>
    /// Created empty with the handler, so callers can add to it without a null check.
    /// </summary>
    public List<Cyclist> RegroupingTeammates = new List<Cyclist>();

    public CyclistStateHandler(Cyclist _cyclist)
    {
        cyclist = _cyclist;
        
        harderToRideInHowSmallGroups = SimpleBalanceData.HARDER_TO_RIDE_GROUP_QUANTITY;
    }

    public CyclistState State
    {
        get
        {
            return _state;
        }
        set
        {
            // Works on a local copy so the fallback can replace the requested state without
            // changing the value the caller passed.
            CyclistState newState = value;

            // A null or impossible request is replaced by a default that depends on the group:
            // match pace inside the peloton, share effort (called with false) in any other group.
            if (newState == null || !newState.IsPossible())
            {
                if (cyclist.Group.Type == GroupType.PELOTON)
                {
                    newState = new CyclistStateGroupMatchPace(cyclist);
                }
                else
                {
                    newState = new CyclistStateGroupShareEffort(cyclist, false);
                }

                // If the group default is also impossible, the recovery state is used as the last
                // fallback, and it is assigned without its own IsPossible check.
                if (!newState.IsPossible())
                {
                    newState = new CyclistStateRecoveryTryToFinishTheStage(cyclist);
                }
            }

            // The old state gets its exit hook before the new one is installed; the first
            // assignment skips it because _state is still null.
            if (_state != null)
            {
                _state.OnExitState();
            }

            // Enter hook and cyclist notification run only when the state instance actually
            // changes, and in that order, so OnStateChanged sees a state that has already run
            // OnEnterState.
            if (_state != newState)
            {
                _state = newState;

                _state.OnEnterState();
                cyclist.OnStateChanged();
            }
        }
    }

    public void Setup()
    {
        // Goes through the setter, so if match pace is not possible here the usual fallback chain
        // picks share effort or recovery instead.
        State = new CyclistStateGroupMatchPace(cyclist);
    }

    public void Reset()
    {
        // Same as Setup: a fresh match-pace request, checked and possibly replaced by the setter,
        // with the exit hook run on whatever state was active.
        State = new CyclistStateGroupMatchPace(cyclist);
    }

    public void Update()
    {
        // Frame time scaled by the fast-forward factor, so both timers move in race time. For
        // example, a frame of 0.02 s at speed 3 counts as 0.06 s.
        var deltaTime = UnityEngine.Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

        // Guards the first frame before Setup; the later calls to cyclist.State in this method are
        // not guarded the same way.
        if (State != null)
        {
            State.UpdateState();
        }

        // Read after UpdateState so it reflects any change the state made this frame. It is read
        // before the booster block below, so the timer logic uses the action as it was before the
        // booster forced a new one.
        var action = cyclist.State.GetActionType();

        // While the allies booster is active and targets this cyclist, the cyclist is pushed into
        // creating a sprint train every frame it is doing something else. The true argument is
        // passed straight to MakeAction.
        if (GameplayController.Instance.Adaptee.IsBoosterTypeOngoing(BoosterType.BOOSTER_TYPE_9_ALLIES) &&
            cyclist == GameplayController.Instance.Adaptee.GetBoosterTargetCyclist(
                BoosterType.BOOSTER_TYPE_9_ALLIES))
        {
            if (action != CyclistActionType.SPRINTING_CREATE_TRAIN)
            {
                CyclistState.MakeAction(cyclist, CyclistActionType.SPRINTING_CREATE_TRAIN, true);
            }
        }

        // Any group other than the peloton, or any peloton action missing from this list, restarts
        // the grace period. Only the listed peloton actions let the timer run down.
        if (cyclist.Group.Type != GroupType.PELOTON ||
            (action != CyclistActionType.NONE &&
             action != CyclistActionType.GROUP_MATCH_PACE &&
             action != CyclistActionType.GROUP_REACH_FRONT &&
             action != CyclistActionType.GROUP_SLIPSTREAM &&
             action != CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM &&
             action != CyclistActionType.SPRINTING_CREATE_TRAIN &&
             action != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN &&
             action != CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON &&
             action != CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER))
        {
            // Set just before the decrement, so after a reset frame the value is already 10 minus
            // that frame's scaled time. It needs about 10 s of race time in a listed peloton
            // action to reach zero, for example 500 frames of 0.02 s at normal speed.
            JustReturnedToPelotonTimer = 10;
        }

        JustReturnedToPelotonTimer -= deltaTime;


        // Strict less-than: a group whose count equals the balance constant does not count as
        // small. The timer also restarts whenever the action differs from the one recorded at the
        // last reset.
        if (cyclist.Group.CyclistsCount < harderToRideInHowSmallGroups && beingAloneCurrentAction == action)
        {
            BeingInSmallGroupTimerAfterActionChange += deltaTime;
        }
        else
        {
            // Recording the action here means the first small-group frame after a change only
            // resets the timer, and counting starts on the next frame.
            BeingInSmallGroupTimerAfterActionChange = 0;
            beingAloneCurrentAction = action;
        }
    }

    /// <summary>
    /// True when the cyclist has finished, or when its action is one that lets it move through the
    /// peloton easily. It is false when there is no state yet, for NONE, and for every unlisted
    /// action.
    /// </summary>
    public bool ShouldEasilyRepositionInPeloton()
    {
        // A finished cyclist counts as true before the state is checked, so this holds even when
        // no state exists.
        if (cyclist != null && cyclist.Finished)
        {
            return true;
        }

        if (State == null)
            return false;

        switch (State.GetActionType())
        {
            case CyclistActionType.NONE:
                return false;
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Classifies the current action as offensive. Finished cyclists always count, NONE and missing
    /// states never do, and the follow-escape-with-team pair depends on which group the cyclist is
    /// in.
    /// </summary>
    public bool IsOffensive()
    {
        // Finished cyclists return true before the state is inspected, matching
        // ShouldEasilyRepositionInPeloton.
        if (cyclist != null && cyclist.Finished)
        {
            return true;
        }

        if (State == null)
            return false;

        switch (State.GetActionType())
        {
            case CyclistActionType.NONE:
                return false;
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:

            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
                return true;
            // Following an escape together with the team is offensive only once the cyclist has
            // left the peloton; inside it the action counts as not offensive.
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
                if (cyclist.Group.Type == GroupType.PELOTON)
                {
                    return false;
                }

                return true;
            // These are listed only for clarity; they share the default branch and fall through to
            // the false return below.
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_SLIPSTREAM:
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// Needs a non-null State, since there is no guard here. Returns true only for the four
    /// group-riding actions; sprint, paceline, offensive, recovery and unlisted actions all return
    /// false.
    /// </summary>
    public bool IsInGroupAction(bool forPeloton)
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.NONE:

            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:

            case CyclistActionType.GROUP_MAKE_A_PACELINE:
                return false;
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_SLIPSTREAM:
                // For peloton checks, a cyclist who has just come back does not count until
                // JustReturnedToPelotonTimer reaches zero or less. For example, with 3 s left it
                // returns false; after another 3 s of scaled time it returns true.
                if (forPeloton)
                {
                    return JustReturnedToPelotonTimer <= 0;
                }

                return true;
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// True only for the team-coordinated actions in the second case list (sprint trains, escapes
    /// from the peloton and following an escape with the team, plus their helpers). All other and
    /// unlisted actions return false. Needs a non-null State.
    /// </summary>
    public bool IsInTeamAction()
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.NONE:
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_SLIPSTREAM:
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                return false;

            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
                return true;
            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// True for actions that build or feed a breakaway, including sharing effort and slipstreaming
    /// as well as the train and escape actions. Unlisted action types fall to default and return
    /// false. Needs a non-null State.
    /// </summary>
    public bool IsInEscapeCreatingAction()
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.NONE:
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                return false;

            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_SLIPSTREAM:
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
                return true;
            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// True only for the four actions in the second list, which are ones done away from the main
    /// group; everything else returns false. Needs a non-null State.
    /// </summary>
    public bool IsInOutsideMainGroupAction()
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.NONE:
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_SLIPSTREAM:
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                return false;

            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                return true;
            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// True for the six actions in the second list, which are riding behind someone or running a
    /// train or paceline. All others, including the helper variants of those train actions, return
    /// false.
    /// </summary>
    public bool IsLeaderChangingAction()
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.NONE:
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                return false;

            case CyclistActionType.GROUP_SLIPSTREAM:
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// True for the eight actions in the second list, which the code treats as ones the whole team
    /// should share. NONE, the sprint-train actions, most offensive actions and bringing supplies
    /// return false, as does any unlisted type.
    /// </summary>
    public bool IsActionThatWholeTeamShouldDo()
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.NONE:

            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:

            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                return false;

            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_SLIPSTREAM:
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Reads cyclist.State rather than this handler's State. True when the cyclist is doing the
    /// given action exactly, or its paired support action. Since &amp;&amp; binds tighter than ||,
    /// each pair below is one clause.
    /// </summary>
    public bool IsDoingCorrelatedAction(CyclistActionType action)
    {
        var thisCyclistActionType = cyclist.State.GetActionType();

        // Pairing is one-way, from the lead action to the supporting one. For example, given
        // SPRINTING_SPRINT_BEHIND_SOMEONE, a cyclist doing SPRINTING_SPRINT_FOR_SOMEONE or
        // OFFENSIVE_GIVE_ALL_YOU_HAVE matches. Given SPRINTING_SPRINT_FOR_SOMEONE, a cyclist
        // sprinting behind someone does not.
        if (thisCyclistActionType == action ||
            action == CyclistActionType.SPRINTING_CREATE_TRAIN &&
            thisCyclistActionType == CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER ||
            action == CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN &&
            thisCyclistActionType == CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER ||
            action == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE &&
            thisCyclistActionType == CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE ||
            action == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE &&
            thisCyclistActionType == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE ||
            action == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM &&
            thisCyclistActionType == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER ||
            action == CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON &&
            thisCyclistActionType == CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Collapses any action to one representative of its family, for example
    /// OFFENSIVE_FOLLOW_ESCAPE to OFFENSIVE_SLOW_DOWN_GROUP_AHEAD, or SPRINTING_CREATE_TRAIN_HELPER
    /// to SPRINTING_ATTACK_WITH_TRAIN. NONE and unlisted types fall to default and map to
    /// GROUP_MATCH_PACE.
    /// </summary>
    public static CyclistActionType GetMainActionType(CyclistActionType action)
    {
        switch (action)
        {
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                return CyclistActionType.RECOVER_BRING_SUPPLIES;
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                return CyclistActionType.RECOVER_AWAIT_NEXT_GROUP;
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
                return CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON;
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
                return CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD;
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                return CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE;
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
                return CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN;
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
                return CyclistActionType.GROUP_MAKE_A_PACELINE;
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_SLIPSTREAM:
            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
                return CyclistActionType.GROUP_SLIPSTREAM;
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            default:
                return CyclistActionType.GROUP_MATCH_PACE;
        }
    }

    /// <summary>
    /// Uses a different mapping from the static overload: it starts from cyclist.State and returns
    /// unlisted actions unchanged. For example, GROUP_MATCH_PACE gives GROUP_SLIPSTREAM here but
    /// GROUP_MATCH_PACE from the static version, and OFFENSIVE_FOLLOW_ESCAPE gives
    /// OFFENSIVE_ESCAPE_FROM_PELOTON here.
    /// </summary>
    public CyclistActionType GetMainActionType()
    {
        var thisCyclistActionType = cyclist.State.GetActionType();

        switch (thisCyclistActionType)
        {
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                return CyclistActionType.GROUP_SLIPSTREAM;
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
                return CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN;
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                return CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE;
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
                return CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON;
            default:
                return thisCyclistActionType;
        }
    }

    /// <summary>
    /// Decides whether the cyclist counts as part of the front of the peloton. The default label
    /// sits with match pace and reach front, so NONE, SPRINTING_CREATE_TRAIN and its helper also
    /// take the timer check. For example, a cyclist matching pace with the timer at 4 returns
    /// false, and returns true once it reaches zero or less.
    /// </summary>
    public bool ShouldBeCountedAsPelotonBegining()
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            default:
                return JustReturnedToPelotonTimer <= 0;
            // Following an escape together with the team always counts, whatever the return timer
            // holds.
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
                return true;
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_SLIPSTREAM:
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                return false;
        }
    }

    /// <summary>
    /// True for the thirteen listed actions and false for every other type, including NONE. Needs a
    /// non-null State.
    /// </summary>
    public bool IsDoingInfiniteAction()
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_SLIPSTREAM:
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns a longer localized label for the ten action types listed here. Any other action
    /// falls back to GetActionName, which is the only place aloneInGroup has an effect, through the
    /// share-effort case. Some keys are shared across actions: slipstream uses the SUCK_WHEEL key,
    /// and slowing the group ahead uses the FOLLOW_ESCAPE key.
    /// </summary>
    public static string GetActionNameLonger(CyclistActionType action, bool aloneInGroup)
    {
        string locID = null;

        switch (action)
        {
            case CyclistActionType.GROUP_SLIPSTREAM:
                locID = "ID_ACTION_NAME_SPRINTING_SUCK_WHEEL_ANYONE_LONGER";
                break;
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
                locID = "ID_ACTION_NAME_GROUP_MAKE_A_PACELINE_LONGER";
                break;
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                locID = "ID_ACTION_NAME_OFFENSIVE_GIVE_ALL_YOU_HAVE_LONGER";
                break;
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
                locID = "ID_ACTION_NAME_OFFENSIVE_FOLLOW_ESCAPE_LONGER";
                break;
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                locID = "ID_ACTION_NAME_RECOVER_AWAIT_NEXT_GROUP_LONGER";
                break;
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                locID = "ID_ACTION_NAME_RECOVER_BRING_SUPPLIES_LONGER";
                break;
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
                locID = "ID_ACTION_NAME_SPRINTING_ATTACK_WITH_TRAIN_LONGER";
                break;
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                locID = "ID_ACTION_NAME_SPRINTING_SPRINT_BEHIND_SOMEONE_LONGER";
                break;
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
                locID = "ID_ACTION_NAME_OFFENSIVE_ESCAPE_FROM_PELOTON_LONGER";
                break;
        }

        // A null key means no longer form is defined, so the short name is used instead of passing
        // null to the localization lookup.
        return locID != null
            ? LocalizationManager.Instance.GetLocalizedString(locID)
            : GetActionName(action, aloneInGroup);
    }

    /// <summary>
    /// True only for the three sprint-support and all-out actions; every other type, including
    /// NONE, returns false.
    /// </summary>
    public static bool IsIndividualyRegardedAction(CyclistActionType action)
    {
        switch (action)
        {
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Picks a localization key for the action and translates it. Helper variants share their lead
    /// action's key, and aloneInGroup changes only the share-effort key. NONE and
    /// SPRINTING_SPRINT_FOR_SOMEONE have no case, so the empty starting key is passed to the
    /// localization manager unchanged.
    /// </summary>
    public static string GetActionName(CyclistActionType action, bool aloneInGroup)
    {
        string returnString = string.Empty;

        switch (action)
        {
            case CyclistActionType.GROUP_MATCH_PACE:
                returnString = "ID_ACTION_NAME_GROUP_MATCH_PACE";
                break;
            case CyclistActionType.GROUP_REACH_FRONT:
                returnString = "ID_ACTION_NAME_GROUP_REACH_FRONT";
                break;
            case CyclistActionType.GROUP_SLIPSTREAM:
                returnString = "ID_ACTION_NAME_SPRINTING_SUCK_WHEEL_ANYONE";
                break;
            case CyclistActionType.GROUP_SHARE_EFFORT:
                if (aloneInGroup) {
                    returnString = "ID_ACTION_NAME_ALONE_GROUP_SHARE_EFFORT";
                } else {
                    returnString = "ID_ACTION_NAME_GROUP_SHARE_EFFORT";
                }
                break;
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
                returnString = "ID_ACTION_NAME_GROUP_MAKE_A_PACELINE";
                break;
            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
                returnString = "ID_ACTION_NAME_GROUP_TRY_TO_GO_TO_LEADER";
                break;
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                returnString = "ID_ACTION_NAME_OFFENSIVE_GIVE_ALL_YOU_HAVE";
                break;
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                returnString = "ID_ACTION_NAME_RECOVER_TRY_TO_FINISH_THE_STAGE";
                break;
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
                // Uses the same key as OFFENSIVE_FOLLOW_ESCAPE below, so both actions show the
                // same label.
                returnString = "ID_ACTION_NAME_OFFENSIVE_FOLLOW_ESCAPE";
                break;
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                returnString = "ID_ACTION_NAME_OFFENSIVE_TRY_ESCAPE";
                break;
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                returnString = "ID_ACTION_NAME_OFFENSIVE_FOLLOW_ESCAPE";
                break;
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
                returnString = "ID_ACTION_NAME_OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM";
                break;
            // Uses the same key as the lead action, so the helper is labelled the same way.
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
                returnString = "ID_ACTION_NAME_OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM";
                break;
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                returnString = "ID_ACTION_NAME_RECOVER_AWAIT_NEXT_GROUP";
                break;
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                returnString = "ID_ACTION_NAME_RECOVER_BRING_SUPPLIES";
                break;
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
                returnString = "ID_ACTION_NAME_SPRINTING_CREATE_TRAIN";
                break;
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
                returnString = "ID_ACTION_NAME_SPRINTING_ATTACK_WITH_TRAIN";
                break;
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                returnString = "ID_ACTION_NAME_SPRINTING_SPRINT_BEHIND_SOMEONE";
                break;
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
                returnString = "ID_ACTION_NAME_OFFENSIVE_ESCAPE_FROM_PELOTON";
                break;
        }

        return LocalizationManager.Instance.GetLocalizedString(returnString);
    }

    /// <summary>
    /// Chooses a card icon for the action and loads it into the given UI image. Every branch
    /// assigns imageName, so the starting value is always replaced. NONE, GROUP_TRY_TO_GO_TO_LEADER
    /// and all unlisted actions, including every helper variant, get icon 02.
    /// </summary>
    public static void LoadCorrectIcon(Image image, CyclistActionType action)
    {
        var imageName = "action_card_icon_01";

        switch (action)
        {
            case CyclistActionType.NONE:
            default:
                imageName = "action_card_icon_02";
                break;
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                imageName = "action_card_icon_05";
                break;
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
                imageName = "action_card_icon_04";
                break;
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                imageName = "action_card_icon_03";
                break;
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
                imageName = "action_card_icon_01";
                break;
            case CyclistActionType.GROUP_SLIPSTREAM:
                imageName = "action_card_icon_06";
                break;
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                imageName = "action_card_icon_08";
                break;
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                imageName = "action_card_icon_07";
                break;
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                imageName = "action_card_icon_09";
                break;
            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
                imageName = "action_card_icon_02";
                break;
        }

        // Loads the sprite from the generic action-card asset group into the image; the two flags
        // are passed through to SpriteLoader unchanged.
        SpriteLoader.LoadSprite(image, "generic-action-card-assets", imageName, false, true);
    }

    /// <summary>
    /// Linear search through the leveling data list. It returns true if at least one entry has this
    /// action type, and false when none does, because List.Find then returns null.
    /// </summary>
    public static bool IsActionAvailableForUpgrade(CyclistActionType action)
    {
        return GameDataManager.Instance.ActionsLevelingDataList.Find(a => a.ActionType == action) != null;
    }
}
