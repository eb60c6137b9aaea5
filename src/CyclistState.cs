/*
 * Defines the shared base for a cyclist's riding behaviours and the static entry points that pick
 * and install them. A subclass sets `action`, `wantedVelocity` and `forceFactor` in its
 * constructor and each frame, then calls `base.UpdateState`. That call checks completion and
 * failure, which either reports the finished action to the cyclist or replaces `cyclist.State`
 * with a fallback. `NeededForce` turns the wanted velocity into a force scaled by the rider's
 * weight. `MakeAction` rewrites a requested action for the game mode and tutorial, installs the
 * matching state and can repeat the request for visible teammates; the static `IsPossible` answers
 * by building a temporary state of the requested type.
 */
using Selrolor.TdF;
using System;
using System.Collections.Generic;
using System.Linq;
using Tutorial;
using UnityEngine;

/// <summary>
/// Concrete states are built with the cyclist they drive and assigned to `cyclist.State`; the base
/// relies on that reference until `OnExitState` clears it.
/// </summary>
public abstract class CyclistState
{

    /// <summary>
    /// Reported through `GetActionType`; `MakeAction` compares it with the requested action to
    /// decide whether the current state is kept or replaced.
    /// </summary>
    protected CyclistActionType action;
    protected Cyclist cyclist;
    /// <summary>
    /// Target speed read by `NeededForce`; negative values are clamped to zero there and written
    /// back.
    /// </summary>
    protected float wantedVelocity;
    /// <summary>
    /// When false, `NeededForce` adjusts the target by the rider's tilt around z; when true, the
    /// target is used as is.
    /// </summary>
    protected bool wantedVelocityNotDependantOnSlopes;

    public bool TryToRideOnLeftSideOfTheRoad { get; protected set; }

    private float _forceFactor;
    /// <summary>
    /// Clamped to 0..1 on every write, e.g. 1.3 is stored as 1 and -0.2 as 0; read by callers
    /// through `PredefinedForceFactor`.
    /// </summary>
    protected float forceFactor
    {
        get
        {
            return _forceFactor;
        }
        set
        {
            if (value < 0f) _forceFactor = 0f;
            else if (value > 1f) _forceFactor = 1f;
            else _forceFactor = value;
        }
	}

    /// <summary>
    /// The target starts at the cyclist's current forward speed, so on a level road `NeededForce`
    /// first asks for no change; subclasses overwrite `action` and the other fields afterwards.
    /// </summary>
    public CyclistState(Cyclist cyclistReference)
    {
        this.cyclist = cyclistReference;
        this.action = CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE;
        this.wantedVelocity = cyclist.ForwardVelocity;
        this.wantedVelocityNotDependantOnSlopes = false;
        forceFactor = 0f;
    }

    public virtual void OnEnterState() { }

    /// <summary>
    /// Completion is tested before failure, so if both hold, the success path runs; subclasses call
    /// this after computing their targets for the frame.
    /// </summary>
    public virtual void UpdateState()
    {
        if (IsCompleted())
        {
            Callback(CallbackType.ACTION_FINISHED);
        }
        else if (IsFailed())
        {
            Callback(CallbackType.ACTION_FAILED);
        }
        
    }

    /// <summary>
    /// On success the cyclist is asked to handle the finished action, and only if `ActionFinished`
    /// returns false is the success fallback installed. On failure the failure fallback is always
    /// installed. With the base getters that fallback is null, and it is assigned as is.
    /// </summary>
    public virtual void Callback(CallbackType type)
    {
        switch (type)
        {
            case CallbackType.ACTION_FINISHED:
                if (!cyclist.ActionFinished(action))
                {
                    cyclist.State = GetFallbackStateInCaseOfSuccess();
                }
                break;
            case CallbackType.ACTION_FAILED:
                cyclist.State = GetFallbackStateInCaseOfFailure();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Shared default for both outcomes; a subclass can override this once, or override the success
    /// or failure getter separately (the group states override only the failure one).
    /// </summary>
    protected virtual CyclistState GetFallbackState()
    {
        return null;
    }

    protected virtual CyclistState GetFallbackStateInCaseOfSuccess()
    {
        return GetFallbackState();
    }

    protected virtual CyclistState GetFallbackStateInCaseOfFailure()
    {
        return GetFallbackState();
    }

    /// <summary>
    /// Instance check used by the static `IsPossible` on a freshly built state; the base allows
    /// every action.
    /// </summary>
    public virtual bool IsPossible()
    {
        return true;
    }

    protected virtual bool IsFailed()
    {
        return false;
    }

    protected virtual bool IsCompleted()
    {
        return false;
    }

    /// <summary>
    /// After this the state no longer has a cyclist, so `NeededForce` and the subclass update code
    /// would throw; overrides do their own cleanup first and call this last.
    /// </summary>
    public virtual void OnExitState()
    {
        cyclist = null;
    }

    //<summary>
    //<para>Returns the approximate force needed to acheive certain velocity.</para>
    //</summary>
    public float NeededForce(float wantedVelocityOverride = -1f)
    {
        // The clamp is stored back into the field, so a negative target stays zero for later calls
        // too.
        wantedVelocity = wantedVelocity > 0f ? wantedVelocity : 0f;
        // The default of -1 means no override; only a positive override replaces the stored
        // target.
        float wantedVelocityCorrected = wantedVelocityOverride > 0f ? wantedVelocityOverride : wantedVelocity;


		float currentVelocity = cyclist.ForwardVelocity;
        float velocityDifference = 0f;

        // A positive override also skips the slope adjustment, just like the flag does.
        if (wantedVelocityNotDependantOnSlopes || wantedVelocityOverride > 0f)
        {
            velocityDifference = wantedVelocityCorrected - currentVelocity;
        }
        else
        {
            // The angle is truncated to a whole degree, and adding 360 before the modulo maps any
            // negative value into 0..359 so it can index the sine table.
            int localEulerAnglesZ = (int)cyclist.TransformCache.localEulerAngles.z;
            localEulerAnglesZ = (localEulerAnglesZ + 360) % 360;

            float sine = PhysicsHelpers.TrigonometrySineCache[localEulerAnglesZ];
            // The target moves by 30% of the sine: wanted 10 with sine 0.1 gives 10 - 10*0.1*0.3 =
            // 9.7, and a negative sine raises it instead.
            float wantedVelocityOnCurrentSlope = wantedVelocityCorrected - wantedVelocityCorrected * sine * 0.3f;

            velocityDifference = wantedVelocityOnCurrentSlope - currentVelocity;
        }


        // The divisor acts like the time allowed to close the gap, so an override (1.5) asks for a
        // force about 2.7 times stronger than the normal case (4) for the same difference.
        float deltaTimeCorrection = wantedVelocityOverride > 0f ? 1.5f : 4f;
        
        // Weight times speed difference over the divisor, e.g. weight 70, difference 2, divisor 4
        // gives 35; a rider faster than the target gets a negative value.
        float neededForce = cyclist.Data.StaticData.Weight * velocityDifference / deltaTimeCorrection;

        return neededForce;
    }


    public float PredefinedForceFactor()
    {
        return forceFactor;
    }

    public CyclistActionType GetActionType()
    {
        return action;
    }

    /// <summary>
    /// Returns false when no map is loaded, since state constructors such as the paceline one read
    /// map values. Otherwise it builds a new state only to ask it; that state is never entered, but
    /// its constructor still runs, so any work done there happens. Sprint and team states get null
    /// partners here, and action types not listed return false.
    /// </summary>
    public static bool IsPossible(Cyclist cyclist, CyclistActionType action)
    {
        if(GameplayController.Instance.Map != null)
        {
            switch (action)
            {
                case CyclistActionType.GROUP_MATCH_PACE:
                    return new CyclistStateGroupMatchPace(cyclist).IsPossible();
                case CyclistActionType.GROUP_REACH_FRONT:
                    return new CyclistStateGroupReachFrontOfTheGroup(cyclist).IsPossible();
                case CyclistActionType.GROUP_SHARE_EFFORT:
                    return new CyclistStateGroupShareEffort(cyclist).IsPossible();
                case CyclistActionType.GROUP_SLIPSTREAM:
                    return new CyclistStateGroupSlipstream(cyclist).IsPossible();
                case CyclistActionType.GROUP_MAKE_A_PACELINE:
                    return new CyclistStateGroupMakeAPaceline(cyclist).IsPossible();
                case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
                    return new CyclistStateGroupTryToGoToLeader(cyclist).IsPossible();
                case CyclistActionType.SPRINTING_CREATE_TRAIN:
                    return new CyclistStateSprintingCreateTrain(cyclist, null).IsPossible();
                case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                    return new CyclistStateSprintingAttackWithTrain(cyclist, null).IsPossible();
                case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                    return new CyclistStateSprintingSprintWithSomeone(cyclist, null).IsPossible();
                case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                    return new CyclistStateOffensiveGiveAllYouHave(cyclist).IsPossible();
                case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
                    return new CyclistStateOffensiveSlowDownGroupAhead(cyclist).IsPossible();
                case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                    return new CyclistStateOffensiveTryToEscape(cyclist).IsPossible();
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                    return new CyclistStateOffensiveFollowEscape(cyclist).IsPossible();
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
                    return new CyclistStateOffensiveFollowEscapeWithTeam(cyclist, null, null).IsPossible();
                case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
                    return new CyclistStateOffensiveEscapeFromPeloton(cyclist, null, false).IsPossible();
                case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                    return new CyclistStateRecoveryAwaitNextGroup(cyclist).IsPossible();
                case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                    return new CyclistStateRecoveryTryToFinishTheStage(cyclist).IsPossible();
                case CyclistActionType.RECOVER_BRING_SUPPLIES:
                    return new CyclistStateRecoveryBringSupplies(cyclist).IsPossible();
                default:
                    return false;
            }
        }
        return false;

    }

    /// <summary>
    /// Only the player's cyclist gets UI feedback, and only when the main action type changes;
    /// switching between actions that share a main type shows nothing. This reads `cyclist.State`,
    /// so the cyclist must already have a state.
    /// </summary>
    public static void ShowActionNotification(Cyclist cyclist, CyclistActionType action, bool showNotifications)
    {
        CyclistActionType mainAction = CyclistStateHandler.GetMainActionType(action);
        if (cyclist.IsPlayerCyclist == true && CyclistStateHandler.GetMainActionType(cyclist.State.GetActionType()) != mainAction && showNotifications == true)
        {
            // True only in multiplayer head-to-head mode while a tutorial of type `ONE_ON_ONE` is
            // current; together with the in-game tutorial flag it suppresses the autoplay
            // notification below, but not the selected-action display.
            bool IsPlayingHeadToHead = GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode && GameplayController.Instance.IsMultiplayer && Tutorial.TutorialController.Instance.CurrentTutorialData != null && Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE;
            GameplayUI.Instance.ActionSelection.ActionSelectedController.Show(mainAction, cyclist, GameplayController.Instance.AutoplayOn);
            if (!IsPlayingHeadToHead && !TutorialController.INGAME_TUTORIAL_I)
            {
                // The second argument is true when the cyclist is alone in its group (count 1 or
                // less).
                GameplayUI.Instance.ActionSelection.ActionAutoPlauNotification.ShowNotification(mainAction, cyclist.Group.CyclistsCount <= 1, GameplayController.Instance.AutoplayOn);
            }

            GameplayUI.Instance.ActionSelection.RecalculateCyclistBubblesPositions();
        }
    }


    /// <summary>
    /// Steps run in a fixed order. The short-mode early exit comes first, then the notification,
    /// which uses the action as requested before any rewrite. Next come the mode, tutorial and
    /// single-cyclist rewrites, then state installation, and last the optional spread to teammates.
    /// </summary>
    public static void MakeAction(Cyclist cyclist, CyclistActionType action, bool checkIfWholeTeamShouldDo = false, bool forScenario = false, bool showNotifications = true, bool isForSingleCyclistOnly = false)
    {
        // In short gameplay mode this action is dropped entirely, with no notification and no
        // state change.
        if (action == CyclistActionType.RECOVER_AWAIT_NEXT_GROUP && GameplayController.Instance.IsPlayingShortGameplayMode)
        {
            return;
        }

        bool IsPlayingHeadToHead = GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode && GameplayController.Instance.IsMultiplayer && Tutorial.TutorialController.Instance.CurrentTutorialData != null && Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE;
        bool IsPlayingClanEvent = GameDataManager.Instance.MultiplayerStateData.IsPlayingClanEvent && GameplayController.Instance.IsMultiplayer && Tutorial.TutorialController.Instance.CurrentTutorialData != null && Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType == TutorialType.CLAN_EVENT_WIN;

        ShowActionNotification(cyclist, action, showNotifications);

        // In head-to-head and clan-event tutorial play, non-player cyclists always match pace
        // whatever was requested.
        if (cyclist.IsPlayerCyclist == false)
        {
            if (IsPlayingHeadToHead || IsPlayingClanEvent)
            {
                action = CyclistActionType.GROUP_MATCH_PACE;
            }
        }


        // Runs after the rewrite above, so during this tutorial every non-player cyclist waits for
        // the next group regardless of mode, and the player's slipstream becomes reach front.
        if (DailyChallengeTutorialScenario.TutorialStarted == true)
        {
            if (cyclist.IsPlayerCyclist == false)
            {
                action = CyclistActionType.RECOVER_AWAIT_NEXT_GROUP;
            }
            else
            {
                if (action == CyclistActionType.GROUP_SLIPSTREAM)
                {
                    action = CyclistActionType.GROUP_REACH_FRONT;
                }
            }
        }

        // A sprint behind someone is turned into giving everything when the request is for one
        // cyclist alone.
        if (isForSingleCyclistOnly == true && action == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE)
        {
            action = CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE;
        }

        // Most cases keep the existing state, with its timers, when the same action is already
        // active. Try escape, follow escape, follow escape with team, await next group and bring
        // supplies always build a fresh state. Unknown actions change nothing.
        switch (action)
        {
            case CyclistActionType.GROUP_MATCH_PACE:
                if (cyclist.State.GetActionType() != CyclistActionType.GROUP_MATCH_PACE)
                {
                    cyclist.State = new CyclistStateGroupMatchPace(cyclist);
                }
                break;
            case CyclistActionType.GROUP_REACH_FRONT:
                if (cyclist.State.GetActionType() != CyclistActionType.GROUP_REACH_FRONT)
                {
                    cyclist.State = new CyclistStateGroupReachFrontOfTheGroup(cyclist);
                }
                break;
            case CyclistActionType.GROUP_SLIPSTREAM:
                if (cyclist.State.GetActionType() != CyclistActionType.GROUP_SLIPSTREAM)
                {
                    cyclist.State = new CyclistStateGroupSlipstream(cyclist);
                }
                break;
            case CyclistActionType.GROUP_SHARE_EFFORT:
                if (cyclist.State.GetActionType() != CyclistActionType.GROUP_SHARE_EFFORT)
                {
                    cyclist.State = new CyclistStateGroupShareEffort(cyclist, forScenario);
                }
                break;
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
                if (cyclist.State.GetActionType() != CyclistActionType.GROUP_MAKE_A_PACELINE)
                {
                    cyclist.State = new CyclistStateGroupMakeAPaceline(cyclist);
                }
                break;
            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
                if (cyclist.State.GetActionType() != CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER)
                {
                    cyclist.State = new CyclistStateGroupTryToGoToLeader(cyclist);
                }
                break;
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
                if (cyclist.State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN)
                {
                    cyclist.State = new CyclistStateSprintingCreateTrain(cyclist, null);
                }
                break;
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                if (cyclist.State.GetActionType() != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN)
                {
                    cyclist.State = new CyclistStateSprintingAttackWithTrain(cyclist, null);
                }
                break;
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                if (cyclist.State.GetActionType() != CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE)
                {
                    cyclist.State = new CyclistStateSprintingSprintWithSomeone(cyclist, null);
                }
                break;
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                if (cyclist.State.GetActionType() != CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)
                {
                    cyclist.State = new CyclistStateOffensiveGiveAllYouHave(cyclist);
                }
                break;
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
                if (cyclist.State.GetActionType() != CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD)
                {
                    cyclist.State = new CyclistStateOffensiveSlowDownGroupAhead(cyclist);
                }
                break;
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                cyclist.State = new CyclistStateOffensiveTryToEscape(cyclist);
                break;
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                cyclist.State = new CyclistStateOffensiveFollowEscape(cyclist);
                break;
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
                cyclist.State = new CyclistStateOffensiveFollowEscapeWithTeam(cyclist, null, null);
                break;
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
                if (cyclist.State.GetActionType() != CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON)
                {
                    cyclist.State = new CyclistStateOffensiveEscapeFromPeloton(cyclist, null, forScenario);
                }
                break;
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                cyclist.State = new CyclistStateRecoveryAwaitNextGroup(cyclist);
                break;
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                if (cyclist.State.GetActionType() != CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE)
                {
                    cyclist.State = new CyclistStateRecoveryTryToFinishTheStage(cyclist);
                }
                break;
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                cyclist.State = new CyclistStateRecoveryBringSupplies(cyclist);
                break;
            default:
                break;
        }

        // Teammate calls pass false here, so the spread goes one level deep and cannot recurse
        // further.
        if (checkIfWholeTeamShouldDo == true)
        {
            if (cyclist.IsActionThatWholeTeamShouldDo())
            {

                List<Cyclist> visibleCyclists = GameplayController.Instance.FindVisibleCyclists(cyclist, true);

                // The visible list must contain the originating cyclist; it is iterated too, and
                // for the guarded cases its already-installed state is left alone.
                if (visibleCyclists != null && visibleCyclists.Contains(cyclist) == true)
                {
                    //Action is made for rest of the cyclists
                    for (int i = 0; i < visibleCyclists.Count; i++)
                    {
                        CyclistActionType currentActionType = visibleCyclists[i].State.GetActionType();
                        // Teammates bringing supplies or slowing the group ahead keep their
                        // current job.
                        if ((currentActionType != CyclistActionType.RECOVER_BRING_SUPPLIES) && (currentActionType != CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD))
                        {
                            // For a sprint behind someone, teammates give everything instead. This
                            // is skipped during the in-game tutorial and for riders already
                            // sprinting behind or for someone.
                            if(action == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE)
                            {
                                if(TutorialController.INGAME_TUTORIAL_I == false && currentActionType != CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE && currentActionType != CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE)
                                {
                                    MakeAction(visibleCyclists[i], CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE, false, forScenario, true, false);
                                }
                            }
                            else
                            {
                                MakeAction(visibleCyclists[i], action, false, forScenario, true, false);
                            }
                        }
                    }
                }
            }
        }
    }
}
