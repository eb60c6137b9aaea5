/*
 * Holds the game's shared enums and a helper coroutine that waits on an Animator. Most enums
 * number implicitly from 0 in declaration order, but several set explicit values, some starting at
 * 1 or leaving gaps, so any code converting them to or from int must use those values and not
 * their positions. AnimatorHandler.endTransition is static. A caller starts it with its own
 * StartCoroutine and passes the Animator it has just told to Play. The coroutine then checks layer
 * 0 once a frame until the current clip name matches a label (or, with diff, stops matching it),
 * runs the given callbacks and ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public enum BikeParamType
{
    FLAT_EFFECT,
    MOUNTAIN_EFFECT,
    FINISHING_EFFECT,
    AERODYNAMICS_EFFECT,
}


public enum BikePartType
{
    PEDAL,
    WHEEL,
    HANDLEBAR,
    FRAME,
    SHIFTER,
}

public enum CallbackType
{
    ACTION_FINISHED,
    ACTION_FAILED
}

/// <summary>
/// Numbered from 1, so default(CareerObjectiveType), which is 0, matches no member.
/// </summary>
public enum CareerObjectiveType
{
    BE_TOP_1_STAGE_RANKING = 1,
    BE_TOP_X_STAGE_RANKING = 2,
    SPRINT_POINTS = 3,
    MOUNTAIN_POINTS = 4,
    BE_TOP_X_TIME_RANKING = 5,
    DEFEND_TIME_RANKING_JERSEY = 6,
    BE_TOP_X_SPRINT_RANKING = 7,
    DEFEND_SPRINT_RANKING_JERSEY = 8,
    BE_TOP_X_MOUNTAIN_RANKING = 9,
    DEFEND_MOUNTAIN_RANKING_JERSEY = 10,
    OBJECTIVE_TUTORIAL_1 = 11,
    OBJECTIVE_TUTORIAL_2 = 12,
    OBJECTIVE_TUTORIAL_3 = 13,
}

public enum ChallengeType
{
    UNKNOWN = 0,
    SILVER_RIDER_RECEIVED = 1,
    GOLD_RIDER_RECEIVED = 2,
    PLATINUM_RIDER_RECEIVED = 3,
    DIAMOND_RIDER_RECEIVED = 4,
    MASTER_RIDER_RECEIVED = 5,
    TDF_COMPETITION_REACHED = 6,
    TDF_COMPETITION_FINISHED = 7,
    TRAINED_TO_LEVEL_3 = 8,
    TRAINED_TO_LEVEL_5 = 9,
    TRAINED_TO_LEVEL_10 = 10,
    BIKE_UPGRADED_TO_LEVEL_3 = 11,
    BIKE_UPGRADED_TO_LEVEL_5 = 12,
    BIKE_UPGRADED_TO_LEVEL_10 = 13,
    BOOSTER_USED_1_TIME = 14,
    BOOSTER_USED_5_TIMES = 15,
    BOOSTER_USED_10_TIMES = 16,
    ACTION_UPGRADED_TO_LEVEL_2 = 17,
    ACTION_UPGRADED_TO_LEVEL_3 = 18,
    ACTION_UPGRADED_TO_LEVEL_5 = 19,
}

public enum CompetitionType
{
    TOUR_DE_FRANCE_RULES_COMPETITION,
    VUELTA_A_ESPANA_RULES_COMPETITION,
    ITALY_RULES_COMPETITION
}

public enum CyclistAIObjectiveType
{
    WIN_BY_FINAL_SPRINT,
    WIN_BY_ESCAPE,
    FOCUS_ON_POINTS,
    FOCUS_ON_MOUNTAIN_POINTS
}

/// <summary>
/// Values are implicit from 0, so NONE is 23 and START is 24; default(CyclistActionType) is
/// GROUP_MATCH_PACE, not NONE.
/// </summary>
public enum CyclistActionType
{
    GROUP_MATCH_PACE,
    GROUP_REACH_FRONT,
    GROUP_SHARE_EFFORT,
    GROUP_SLIPSTREAM,
    GROUP_MAKE_A_PACELINE,
    GROUP_TRY_TO_GO_TO_LEADER,
    SPRINTING_CREATE_TRAIN,
    SPRINTING_CREATE_TRAIN_HELPER,
    SPRINTING_ATTACK_WITH_TRAIN,
    SPRINTING_ATTACK_WITH_TRAIN_HELPER,
    SPRINTING_SPRINT_FOR_SOMEONE,
    SPRINTING_SPRINT_BEHIND_SOMEONE,
    OFFENSIVE_GIVE_ALL_YOU_HAVE,
    OFFENSIVE_SLOW_DOWN_GROUP_AHEAD,
    OFFENSIVE_TRY_ESCAPE,
    OFFENSIVE_FOLLOW_ESCAPE,
    OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM,
    OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER,
    OFFENSIVE_ESCAPE_FROM_PELOTON,
    OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER,
    RECOVER_AWAIT_NEXT_GROUP,
    RECOVER_TRY_TO_FINISH_THE_STAGE,
    RECOVER_BRING_SUPPLIES,
    NONE,
    START
}

public enum CyclistType
{
    UNKNOWN,
    SPRINTER,
    BAROUDEUR,
    ROULEUR,
    CLIMBER,
    PUNCHER,
    TIME_TRIALIST,
    DOMESTIQUE,
    THE_LEAD_OUT_MAN
}

/// <summary>
/// Numbered 1 to 13, so 0 names no task.
/// </summary>
public enum DailyTaskType
{
    PLAY_X_CAREER = 1,
    PLAY_X_DAILY_CHALLENGE = 2,
    PLAY_X_MULTI_EVENTS = 3,
    COLLECT_X_SOFT = 4,
    COLLECT_X_BIKE = 5,
    TRAIN_X_CYCLISTS = 6,
    USE_X_BOOSTERS = 7,
    SPENT_X_STAMINA = 8,
    FINISH_ALL_ABOVE = 9,
    WIN_X_CAREER_STAGES = 10,
    WIN_X_DAILY_CHALLENGE = 11,
    WIN_X_MULTI_EVENT = 12,
    WIN_X_ONE_ON_ONE_IN_A_ROW = 13
}

public enum DebugType
{
    GENERIC,
    UI,
    PLAYLIVE,
    DATA_LOADING,
    GAME_PROGRESSION,
    GAMEPLAY,
    GAMEPLAY_PHYSICS,
    GAMEPLAY_AI,
    IMPORTANT,
}

public enum EtapeFinishType
{
    ETAPE_FINISH_FLAT,
    ETAPE_FINISH_MEDIUM_MOUNTAIN,
    ETAPE_FINISH_HIGH_MOUNTAIN
}
/// <summary>
/// NONE takes 0 and the rest use explicit codes in two bands, 20–21 and 33–39; RESTOCK (21) is
/// listed before INTERMEDIATE_SPRINT (20), so sorting by value differs from declaration order.
/// </summary>
public enum EtapeGateType
{
    NONE,
    GATE_TYPE_RESTOCK = 21,
    GATE_TYPE_INTERMEDIATE_SPRINT = 20,
    GATE_TYPE_MOUNTAIN_HC = 33,
    GATE_TYPE_MOUNTAIN_1 = 34,
    GATE_TYPE_MOUNTAIN_2 = 35,
    GATE_TYPE_MOUNTAIN_3 = 36,
    GATE_TYPE_MOUNTAIN_4 = 37,
    GATE_TYPE_FINISH_LINE = 38,
    GATE_TYPE_START_LINE = 39
}

public enum EtapeSubType
{
    NORMAL = 0,
    NORMAL_FLAT = 1,
    NORMAL_BUMPY = 2,
    NORMAL_MOUNTAIN = 3,
    TIME_TRIAL = 4,
    TEAM_TIME_TRIAL = 5,
    CLOBBERSTONE = 6,
    VALLOIRE = 7,
}

public enum EtapeType
{
    ETAPE_TUTORIAL,
    ETAPE_NORMAL,
    ETAPE_TIME_TRIAL,
    ETAPE_TEAM_TIME_TRIAL
}

/// <summary>
/// Values run from 1 to 17, with END at 10 between the third and fourth in-game blocks, so a value
/// greater than END still names a step; from 14 on, OUTGAME_V comes before INGAME_V.
/// </summary>
public enum GlobalTutorialStep
{
    INGAME_I = 1,
    OUTGAME_I_RESULT_SCREEN = 2,
    OUTGAME_I = 3,

    INGAME_II = 4,
    OUTGAME_II_RESULT_SCREEN = 5,
    OUTGAME_II = 6,

    INGAME_III = 7,
    OUTGAME_III_RESULT_SCREEN = 8,
    OUTGAME_III = 9,

    END = 10,

    INGAME_IV = 11,
    OUTGAME_IV_RESULT_SCREEN = 12,
    OUTGAME_IV = 13,

    OUTGAME_V = 14,
    INGAME_V = 15,
    OUTGAME_VI_RESULT_SCREEN = 16,
    OUTGAME_VI = 17,
}

public enum GroupPositioning
{
    UNKNOWN,
    BEHIND,
    BACK,
    MIDDLE,
    FRONT,
    AHEAD
}

public enum GroupType
{
    UNKNOWN,
    LAGGERS,
    SLOW,
    PELOTON,
    FOLLOWERS,
    ATTACK,
    BREAK_2ND_CATEGORY,
    ECHAPE
}

public enum InfoSpeechesPriority
{
    INFO_MESSAGE,
    IMPORTANT_INFO_MESSAGE,
    AI_ACTIONS,
}

/// <summary>
/// Contiguous values 0 to 59 in one block per in-game tutorial, I1 to I5, each opened by a START
/// and closed by an END member, so a step belongs to a tutorial when its value lies between that
/// tutorial's START and END.
/// </summary>
public enum IngameTutorialStep
{
    I1_START = 0,
    I1_LEADER_RULE_EXPLANATION_1 = 1,
    I1_LEADER_RULE_EXPLANATION_2 = 2,
    I1_CYCLIST_BOX_EXPLANATION_1 = 3,
    I1_CYCLIST_BOX_EXPLANATION_2 = 4,
    I1_CYCLIST_BOX_EXPLANATION_3 = 5,
    I1_LEADER_EXPLANATION = 6,
    I1_SELECT_LEADER_EXPLANATION = 7,
    I1_CREATE_TRAIN_EXPLANATION = 8,
    I1_RIDE_WITH_TRAIN_A_WHILE = 9,
    I1_SELECT_LEADER_EXPLANATION_2 = 10,
    I1_ATTACK_WITH_TRAIN_EXPLANATION = 11,
    I1_ATTACK_WITH_TRAIN_A_WHILE = 12,
    I1_SELECT_LEADER_EXPLANATION_3 = 13,
    I1_SPRINT_WITH_TEAMMATE_EXPLANATION = 14,
    I1_SPRINT_WITH_TEAMMATE_A_WHILE = 15,
    I1_SELECT_LEADER_EXPLANATION_4 = 16,
    I1_GIVE_ALL_YOU_HAVE_EXPLANATION = 17,
    I1_GIVE_ALL_YOU_HAVE_A_WHILE = 18,
    I1_END = 19,

    I2_START = 20,
    I2_LEADER_BADGE_EXPLANATION = 21,
    I2_LEADER_BADGE_DRAG_AND_DROP = 22,
    I2_SELECT_LEADER_EXPLANATION = 23,
    I2_CREATE_TRAIN_EXPLANATION = 24,
    I2_RIDE_WITH_TRAIN_A_WHILE = 25,
    I2_SELECT_LEADER_EXPLANATION_2 = 26,
    I2_ATTACK_WITH_TRAIN_EXPLANATION = 27,
    I2_ATTACK_WITH_TRAIN_A_WHILE = 28,
    I2_SELECT_LEADER_EXPLANATION_3 = 29,
    I2_SPRINT_WITH_TEAMMATE_EXPLANATION = 30,
    I2_SPRINT_WITH_TEAMMATE_A_WHILE = 31,
    I2_SELECT_LEADER_EXPLANATION_4 = 32,
    I2_GIVE_ALL_YOU_HAVE_EXPLANATION = 33,
    I2_GIVE_ALL_YOU_HAVE_A_WHILE = 34,
    I2_END = 35,

    I3_START = 36,
    I3_PELETON_EXPLANATION = 37,
    I3_CYCLIST_BOX_BARS_EXPLANATION = 38,
    I3_POWER_BAR_WARNING = 39,
    I3_BRING_SUPPLIES = 40,
    I3_WAIT_FOR_GETTING_SUPPLIES = 41,
    I3_WAIT_FOR_RIDER_COMBACK = 42,
    I3_END_THE_RACE = 43,
    I3_WAITING_FOR_END = 44,
    I3_END = 45,

    I4_START = 46,
    I4_SHOW_LEADER_ACTION = 47,
    I4_SHOW_TEAMMATE_ACTIONS = 48,
    I4_SOMEONE_ESCAPING = 49,
    I4_ORDERING_TO_FOLLOW_ESCAPE = 50,
    I4_TEAMMATE_GOING_TO_ESCAPE = 51,
    I4_TEAMMATE_IN_ESCAPE = 52,
    I4_TEAMMATE_IN_ESCAPE_HOLD_GROUP_INSTRUCTIONS = 53,
    I4_WAIT_FOR_FINISH_LINE = 54,
    I4_FINISH_CLOSE = 55,
    I4_HOLD_MINIMAP_GROUP = 56,
    I4_END = 57,

    I5_START = 58,
    I5_END = 59
}

public enum JerseyType
{
    TEAM_JERSEY,
    MOUNTAIN_RANKING_JERSEY,
    TIME_RANKING_JERSEY,
    SPRINT_RANKING_JERSEY,
    ADDITIONAL_RANKING_JERSEY,
    UNKNOWN_JERSEY
}

public enum Language
{
    UNDEFINED,
    DANISH,
    ENGLISH,
    FRENCH,
    GERMAN,
    ITALIAN,
    NORWEGIAN,
    POLISH,
    PORTUGUESE,
    SPANISH,
    DUTCH,
    /// <summary>
    /// Its implicit value is 11, equal to the number of members declared before it.
    /// </summary>
    COUNT
}

public enum LeagueCategory
{
    ANY = 0,
    BRONZE = 1,
    SILVER = 2,
    GOLD = 3,
    PLATINUM = 4,
    DIAMOND = 5,
    MASTER = 6
}

public enum MapRoadType
{
    FLAT,
    LIGHT_ASC,
    LIGHT_DESC,
    HARD_ASC,
    HARD_DESC,
    SECOND_TYPE_OF_ROAD_BEGINING,
    SECOND_TYPE_OF_ROAD_ENDING,
    LIGHT_ASC_BEGIN,
    LIGHT_ASC_END,
    LIGHT_DESC_BEGIN,
    LIGHT_DESC_END,
    HARD_ASC_BEGIN,
    HARD_ASC_END,
    HARD_DESC_BEGIN,
    HARD_DESC_END
}

public enum PlayerTypeForPromotions
{
    NONE = 0,
    DROPPER_NON_PAYER = 1,
    DROPPER_PAYER = 2,
    NON_PAYER = 3,
    PAYER = 4
}

public enum PromotionWhenToStart
{
    SCREEN_EXIT,
    GAME_LAUNCH,
    AFTER_GAMEPLAY,
    ON_GAME_LAUNCH_OR_AFTER_GAMEPLAY,
    AFTER_PURCHASE,
    ON_TUTORIAL_END,
    /// <summary>
    /// ANY sits at 99, apart from the values 0 to 5 that the other members take implicitly.
    /// </summary>
    ANY = 99
}

public enum RateAppConditionType
{
    GAMEPLAY_WIN_SUM = 1,
    HARD_CURRENCY_RECEIVED = 2,
    GOLD_CYCLIST_RECEIVED = 3,
    COMPETITION_FINISHED = 4,
    GAMEPLAY_WIN_IN_ROW = 5
}

public enum RequirementType
{
    TRAINING_LEVEL = 0,
    BIKE_LEVEL = 1,
    ACTIONS_LEVEL = 2,
    BOOSTERS_LEVEL = 3,
    PERSONAL_TRAINING_LEVEL = 4,
    PERSONAL_BIKE_LEVEL = 5,
    BIKE_LEVEL_AND_QUANTITY = 6,
    SILVER_RIDER_LEVEL_AND_QUANTITY = 7,
    GOLD_RIDER_LEVEL_AND_QUANTITY = 8,
    PLAYER_XP_LEVEL = 9,
    STAFF_MANAGER_LEVEL = 10,
    STAFF_MECHANIC_LEVEL = 11,
    STAFF_DOCTOR_LEVEL = 12,
    STAFF_COACH_LEVEL = 13,
    SINGLE_ACTION_LEVEL = 14,
    WEATHERS_LEVEL = 15,
}

/// <summary>
/// Handler signature that takes the sender and the changed property's name as a string.
/// </summary>
public delegate void SROptionsPropertyChanged(object sender, string propertyName);

public enum ScenarioType
{
    NONE,
    DEFAULT_AI,
    FLAT_ESCAPE,
    FLAT_PELOTON_SPEED_UP,
    MOUNTAIN_ESCAPE,
    MOUNTAIN_BIG_ESCAPE
}

public enum SellingCyclistsBlockers
{
    NONE,
    USED_IN_CAREER,
    CURRENTLY_TRAINED,
    HIS_BIKE_CURRENTLY_UPGRADED,
    ASSIGNED_IN_TEAMSET,
    LAST_OF_5_RIDERS,
    ASSIGNED_TO_CLUB_EVENT
}

/// <summary>
/// Implicit values put MASTER at 1 and BRONZE at 6, the reverse of LeagueCategory's BRONZE 1 to
/// MASTER 6, so casting between the two through int maps to the wrong category.
/// </summary>
public enum ShopFilteringType
{
    ALL,
    MASTER,
    DIAMOND,
    PLATINUM,
    GOLD,
    SILVER,
    BRONZE,
    AVALIABLE,
    OWNED,
    NONE
}

public enum SkillSetSubType
{
    SPRINTING,
    FLAT,
    CLIMBING,
    RIDE_SPEED,
    MAX_SPEED
}

public enum SkillSetType
{
    PELOTON_SKILL,
    SHARING_EFFORT,
    PUTTING_EFFORT,
    SLIPSTREAMING,
    CREATE_TRAIN,
    ATTACK_WITH_TRAIN,
    SPRINTING_WITH_TEAMMATE,
    GIVING_ALL,
    ESCAPING,
    FOLLOWING_ESCAPE,
    AWAITING_AND_TRY_TO_FINISH
}

public enum SoundManagerState
{
    UNITIALIZED,
    IDLE,
    LOADING,
    UNLOADING,
    STOPING_ALL_MUSICS
}

public enum TestGroupType
{
    NONE,
    TEST_GROUP_A,
    TEST_GROUP_B
}

public enum TournamentType
{
    STANDARD,
    BRONZE_ONLY,
    SILVER_ONLY,
    GOLD_ONLY,
    ONE_DAY_EVENT
}

public enum TutorialType
{
    NONE = 0,
    ONE_ON_ONE = 1,
    STAFF = 2,
    CLAN_EVENT_WIN = 3,
    CLAN_EVENT_FAIL = 4,
    CAREER_RECOMMENDATIONS = 5
}

public enum WeatherType
{
    SUN,
    FOG,
    RAIN,
    SNOW
}

/// <summary>
/// Numbered 1 to 4, so default(WeightType), which is 0, names no member.
/// </summary>
public enum WeightType
{
    THIN = 1,
    REGULAR = 2,
    WELL_ROUNDED = 3,
    MASSIVE_MUSCULAR = 4,
}

/// <summary>
/// Holds no instance state and its Start and Update bodies are empty; endTransition is static, so
/// any MonoBehaviour can start it.
/// </summary>
public class AnimatorHandler : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}

    /// <summary>
    /// Once a frame, after rendering, checks whether the first clip playing on layer 0 is named
    /// label (diff false) or has any other name (diff true). When the check passes, it runs every
    /// non-null callback once in list order and exits on the next frame. callbacks must not be
    /// null. If animator is null or layer 0 reports no clip, the check stays false and polling goes
    /// on every frame. Example: after Play("transitionIn") with diff true, the callbacks run on the
    /// first checked frame whose clip is no longer named transitionIn.
    /// </summary>
    public static IEnumerator endTransition(Animator animator, List<Action> callbacks, string label, bool diff = false)
    {
        bool closedStateReached = false;
        // The first pass skips the check, so a clip still reported from before a Play call made
        // just before the coroutine started cannot end the wait at once; with diff true, that old
        // clip would differ from label and match immediately.
        bool firstFrame = true;

        while (!closedStateReached)
        {
            if(!firstFrame)
            {
                if(diff)
                {
                    // The chained && stops at the first missing piece (animator, clip info, clip),
                    // so the result is false there instead of an exception; with a clip present,
                    // it is true once the name differs from label.
                    closedStateReached = animator != null && animator.GetCurrentAnimatorClipInfo(0) != null && animator.GetCurrentAnimatorClipInfo(0).Length > 0 && animator.GetCurrentAnimatorClipInfo(0)[0].clip != null && animator.GetCurrentAnimatorClipInfo(0)[0].clip.name != label;
                }
                else
                {
                    // Default mode: the wait ends when the current clip's name equals label.
                    closedStateReached = animator != null && animator.GetCurrentAnimatorClipInfo(0) != null && animator.GetCurrentAnimatorClipInfo(0).Length > 0 && animator.GetCurrentAnimatorClipInfo(0)[0].clip != null && animator.GetCurrentAnimatorClipInfo(0)[0].clip.name == label;
                }
            }
            if (closedStateReached)
            {
                foreach(Action cb in callbacks)
                {
                    if(cb != null)
                    {
                        cb();
                    }
                }
                
            }
            firstFrame = false;
            // WaitForEndOfFrame resumes after the frame has rendered, so each check sees the state
            // the animator reached during that frame's update.
            yield return new WaitForEndOfFrame();
        }
    }
}
