/*
 * Holds build settings, service keys, PlayerPrefs and profile key strings, and tuning numbers for
 * race physics, energy, AI, screens and scenes, all as members of one static class that the rest
 * of the game reads directly. Most members are const, so the compiler copies their values into
 * every caller, and changing one takes effect only after every assembly that reads it is rebuilt.
 * The few static fields, such as the group gaps, the topology height, the screen top and the
 * download-check flag, are single mutable values shared by all readers at runtime. Nothing here
 * runs code, so no call order is needed, but a field without an initializer keeps its default
 * value until something assigns it.
 */
using Facebook.Unity;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Selrolor.Playlive;
using Selrolor.Playlive.Configuration;
using TdF.Player;


#pragma warning disable 0660, 0661


/// <summary>
/// Game globals.
/// </summary>
public static class Globals
{
	//Build info
    public const string GAME_VERSION = "1.3.6";
    /// <summary>
    /// An integer, unlike the dotted GAME_VERSION string, so it can be compared numerically with
    /// another asset version.
    /// </summary>
    public const int ASSET_VERSION = 129;
    public const string PLAYLIVE_APP_ID_PRODUCTION = "YOUR_PLAYLIVE_APP_ID";
    public const string PLAYLIVE_ADDRESS_PRODUCTION = "https://game-backend.example";

    public const string FACEBOOK_APPLICATION_ID = "YOUR_FACEBOOK_APP_ID";
    public const string ADINCUBE_ANDROID_APP_KEY = "YOUR_ADINCUBE_ANDROID_APP_KEY";
    public const string ADINCUBE_IOS_APP_KEY = "YOUR_ADINCUBE_IOS_APP_KEY";
    public const string IAP_GOOGLE_PLAY_LICENSE_KEY = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
    public const string SELROLOR_CONTACT_MAIL = "support@game.example";
    public const string RATE_APP_MAIL_TITLE = "My improvement feedbacks";

    /// <summary>
    /// Declared static rather than const, unlike the keys around it, so it is a writable field that
    /// code can change at runtime, and callers read its current value instead of a copy made at
    /// compile time.
    /// </summary>
    public static string APPLOVIN_SDK_KEY = "YOUR_APPLOVIN_SDK_KEY";

    public static string RATE_APP_LINK
    {
        get
        {
            return ANDROID_GOOGLE_RATE_APP_LINK;
        }
    }
    private const string IOS_APPLE_RATE_APP_LINK = "https://itunes.apple.com/us/app/id0000000000";
    private const string ANDROID_GOOGLE_RATE_APP_LINK = "https://play.google.com/store/apps/details?id=com.example.game";

    //Information which is already known at the project generation
    //This data is used to generate PL player account
    //Flag indicating if app was purchased via app store
    public const bool IS_APP_PAID = false;
    //Deprecated
    public const string PREDEFINED_PLAYER_TYPE = "";

    //PlayerPrefs keys
    public const string NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_KEY = "NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_KEY";
    /// <summary>
    /// Has no initializer, so it stays null until some code assigns it.
    /// </summary>
    public static string NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_DOWNLOADED_VALUE;
    public const string NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_ASSET_VERSION_KEY = "NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_ASSET_VERSION_KEY";

    /// <summary>
    /// A mutable flag that starts true. Every reader shares this one value for the life of the
    /// process, and nothing in this class saves it to PlayerPrefs, although the key names above sit
    /// beside it.
    /// </summary>
    public static bool NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA = true;
    
    //Maximum amount of entities that can be requested in one GetByPlayLiveIds request
    public const int MAX_ENTITIES_IN_ONE_REQUEST = 100;

    public const string NEW_SERVER_ACCOUNT_CREATED_FLAG = "NEW_SERVER_ACCOUNT_CREATED_FLAG";

    public const string FACEBOOK_LIKE_LINK = "https://www.facebook.com/YOUR_PAGE_ID";

    public const int MAX_RECORD_IN_IAP_HISTORY = 10;

    //Change this to true to turn on IAPs
    public const bool IAPS_ENABLED = true;

    /// <summary>
    /// Competition ids follow one numbering: 1001 is also FIRST_COMPETITION_ID,
    /// TUTORIAL_COMPETITION_ID and COMPETITION_ID_1_SPECIAL_SCENARIOS_LOCKED, while 1002 and 1003
    /// name the two stage races. They are separate constants, so changing one value does not update
    /// the others.
    /// </summary>
    public const int TOUR_DE_FRANCE_COMPEITITION_ID = 1002;
    public const int LA_VUELTA_COMPEITITION_ID = 1003;

    public const int FIRST_COMPETITION_ID = 1001;

    /// <summary>
    /// As const bools, these flags are fixed when the code is compiled, so any branch guarded by
    /// them is settled in the build and cannot be switched at runtime.
    /// </summary>
    public const bool TUTORIAL_ENABLED = true;
    public const int TUTORIAL_COMPETITION_ID = 1001;
    /// <summary>
    /// 100101 equals 1001 × 100 + 1, that is, the tutorial competition id followed by 01.
    /// </summary>
    public const int TUTORIAL_ETAPE_ID = 100101;

    //Bikes max level
    public const int BIKE_PART_LEVELS_AMOUNT = 10;
    /// <summary>
    /// Half of BIKE_PART_LEVELS_AMOUNT (10).
    /// </summary>
    public const int DEFAULT_BIKE_LEVEL = 5;

    /// <summary>
    /// In raw energy units: 3500 divided by CYCLIST_ENERGY_FOR_ONE_ENERGY_POINT (1000) is 3.5
    /// energy points, and CYCLIST_MAX_ENERGY (10000) is 10 points.
    /// </summary>
    public const float CYCLIST_SUPPLIES_ENERGY_REFILL = 3500f;

    /// <summary>
    /// The divisor between raw energy and energy points. For example, the 12 points of
    /// OVERNIGHT_RECOVERY_ENERGY_POINTS_FOR_WHOLE_TEAM are 12000 raw units, which is more than one
    /// cyclist's 10000 maximum.
    /// </summary>
    public const float CYCLIST_ENERGY_FOR_ONE_ENERGY_POINT = 1000f;

    public const int NUMBER_OF_COMPETITION_OBJECTIVES_PERFORMANCE_LEVELS = 5;

    //Default Team Jersey ID
    public const int PLAYER_DEFAULT_JERSEY_ID = 23;

    //Maximum count of upgrade slots
    public const int MAX_UPGRADES_SLOTS_COUNT = 5;

    public const int NUMBER_OF_CYCLISTS_IN_A_TEAM = 5;

    public const int NUMBER_OF_CYCLISTS_IN_A_TEAM_FOR_OPTIMIZED_PERFORMANCE = 3;

	//Limit for Best Young Rider ranking (TDF White Jersey)
	public const int RANKING_TDF_WHITE_JERSEY_MAX_AGE = 25;

    public const int OVERNIGHT_RECOVERY_ENERGY_POINTS_FOR_WHOLE_TEAM = 12;

    //Maximum training slots for cyclists
    public const int MAX_CYCLISTS_TRAINING_SLOTS = 5;

    public const int PLAYER_TEAMS_SLOTS_MAX = 5;

    public const int MAX_DAILY_TASKS_LIMIT = 50;

    public const int SCORES_TO_SHOW = 50;

    public const int SCORES_TO_SHOW_CLOSE_TO_PLAYER = 10;

	//---------------------------------------------------------------------------------------------

    //Gameplay

    //Gravity in unreal-scene
    public const float GRAVITY = 9.81f;

    //Wind force model

    //Air resistance bubble for tactics (in force percentage units)
    public const int AIR_RESISTANCE_BUBBLE = 50;
    
    //Absolute Cx part
    /// Defines second part of Cx (it is the absolute resistance, not depending on Cx)
    public const int AIR_RESISTANCE_BUBBLE_MAX = 100;

    //Number of road lanes
    public const int ROAD_LANES_NUMBER = 9;

    //Road breadth in unreal-scene values
    public const float ROAD_BREADTH_IN_SCENE_VALUES = 2.3f;

    //Single road lane breadth in unreal-scene values
    public const float SINGLE_ROAD_LANE_BREADTH_IN_SCENE_VALUES = 3.9130435f;

    //Number of lanes blocked by unit value of y axis position of tile
    public const float NUMBER_OF_LANES_PER_ONE_SCENE_VALUE_UNIT = 0.25555554f;

	/// <summary>
	/// The default of 60 lies inside the 24 to 180 band set by MINIMUM_CYCLIST_VELOCITY and
	/// MAXIMUM_CYCLIST_VELOCITY, while MAXIMUM_CYCLIST_VELOCITY_BACKUP, at 1000, sits far above
	/// that band.
	/// </summary>
	public const float DEFAULT_VELOCITY = 60f;

    public const float MINIMUM_CYCLIST_VELOCITY = 24f;

    public const float MAXIMUM_CYCLIST_VELOCITY = 180f;

    public const float MAXIMUM_CYCLIST_VELOCITY_BACKUP = 1000f;

    //Acceleration for lane change acceleration cases (Loss of concentration blocks, lane change acceleration block)
    public const float ROAD_LANE_CHANGE_DEFAULT_ACCELERATION = .25f;

    //We use half grid size (16 virtual pixels) in logical calculations
    public const int LOGICAL_TILES_TO_REAL_TILES_MULTIPLIER = 2;

    //Constant defining how often intermediate times should be checked
    public const int INTERMEDIATE_TIMES_CHECK_FREQUENCY = 5;

    public const float BRAKES_STRENGTH = 16f;

	//Bike weight bounds in kg.
	public const float MIN_BIKE_WEIGHT = 6.75f;
	/// <summary>
	/// Together with MIN_BIKE_WEIGHT this gives a 3.75 kg span, from 6.75 to 10.5.
	/// </summary>
	public const float MAX_BIKE_WEIGHT = 10.5f;

	//Max energy of RACE-Cyclist.
	public const float CYCLIST_MAX_ENERGY = 10000;

    //Energy level to perform various actions normalized. Stop actions below this level.
    public const float CYCLIST_MIN_ENERGY_TO_MAKE_ACTIONS_NORMALIZED = .01f;

	/// <summary>
	/// Like CYCLIST_MAX_ENERGY above, this is written as an integer literal, which converts
	/// implicitly to the float type.
	/// </summary>
	public const float CYCLIST_MAX_FORCE = 800;

    public const float VIRTUAL_RANKING_UPDATE_TIME = 5f;

	/// <summary>
	/// Maximum distance to gate or finish line in tiles
	/// </summary>
    public const int MAXIMUM_DISTANCE_TO_GATE_OR_FINISH_LINE_IN_TILES = 200;

	/// <summary>
	/// Scaling of distances in gameplay.
	/// </summary>
	public const int GAMEPLAY_SCALING = 1;

	//---------------------------------------------------------------------------------------------

	//Cycle Career Mode

	//useful for editor position calculations;
	public const int TILE_EDITOR_POSITION_DIVISOR = 32;

	/// <summary>
	/// Same value as FIRST_COMPETITION_ID. The second locked id, 1011, lies outside the 1001 to
	/// 1003 ids defined above.
	/// </summary>
	public const int COMPETITION_ID_1_SPECIAL_SCENARIOS_LOCKED = 1001;
	public const int COMPETITION_ID_2_SPECIAL_SCENARIOS_LOCKED = 1011;

	/// <summary>
	/// One smoothing factor and two slope differences for map generation; the big slope difference
	/// (2) is double the small one (1).
	/// </summary>
	public const int MAP_GENERATION_SMOOTHING_FACTOR = 7;
	public const int MAP_GENERATION_TOOL_SMALL_SLOPE_DIFF = 1;
	public const int MAP_GENERATION_TOOL_BIG_SLOPE_DIFF = 2;


	/*
		Global constants (without user category ones).
	*/

	public const string START_SCENE_NAME = "StartScene";
	/// <summary>
	/// Scene names must match exactly when scenes are loaded by name through SceneManager. The
	/// _BUNDLE_NAME constants pair the gameplay, menu and login scenes with lowercase hyphenated
	/// names, while the start and loading scenes have no bundle entry.
	/// </summary>
	public const string LOADING_SCENE_NAME = "Load";
	public const string GAMEPLAY_SCENE_NAME = "Gameplay";
	public const string GAMEPLAY_SCENE_BUNDLE_NAME = "gameplay-scene";
	public const string OUTGAME_SCENE_NAME = "MainMenu";
	public const string OUTGAME_SCENE_BUNDLE_NAME = "menu-scene";
	public const string LOGIN_SCENE_NAME = "Login";
	public const string LOGIN_SCENE_BUNDLE_NAME = "login-scene";

	//Import and currency names
	public const string HARD_KEY = "C_HARD";
	/// <summary>
	/// Both currency keys share the C_ prefix and differ only in their suffix.
	/// </summary>
	public const string SOFT_KEY = "C_SOFT";
	
	//Ticket key name
	public const string SPIN_TOKEN = "SPIN_TOKEN";
	public const string SPIN_TOKEN_BLUE = "SPIN_TOKEN_BLUE";
	
	//XP key name
	public const string XP_KEY = "XP";

	//Chances keys
	public const string CHANCE_LA_VUELTA_TIME_RANKING = "CHANCE_LV_T";
	/// <summary>
	/// The three chance keys share the CHANCE_LV_ prefix and differ only in their last letter, T, S
	/// or M, which matches the time, sprint and mountain rankings in their names.
	/// </summary>
	public const string CHANCE_LA_VUELTA_SPRINT_RANKING = "CHANCE_LV_S";
	public const string CHANCE_LA_VUELTA_MOUNTAIN_RANKING = "CHANCE_LV_M";

	/// <summary>
	/// Static, not const, so both values can be changed at runtime. At their defaults, splitting at
	/// 9 and merging at 6 leave a band of 3 between them.
	/// </summary>
	public static float GROUPS_SPLITTING_GAP = 9f;
	public static float GROUPS_MERGING_GAP = 6f;
	/// <summary>
	/// Also a mutable static. The literal 200 converts implicitly to float.
	/// </summary>
	public static float MAX_TOPOLOGY_HEIGHT = 200;

    //Profile API consts

    public const string TEAM_NAME_PROFILE_PROPERTY_NAME = "UniqueTeamName";
    /// <summary>
    /// Profile property names are used as lookup keys, so renaming one means values already saved
    /// under the old string are no longer found through it.
    /// </summary>
    public const string FACEBOOK_ID_PROFILE_PROPERTY_NAME = "FacebookId";
    public const string BIKE_LEVEL_PROFILE_PROPERTY_NAME = "BikeLevel";
    public const string TEAM_RATING_PROFILE_PROPERTY_NAME = "TeamRating";
    public const string NATIONALITY_PROFILE_PROPERTY_NAME = "Nationality";
    public const string JERSEY_PROFILE_PROPERTY_NAME = "Jersey";
    public const string TOURNAMENTS_TEAM_PROFILE_PROPERTY_NAME = "MultiTeam";
    public const string LEAGUE_INTERNAL_NAME_PROFILE_PROPERTY_NAME = "LeagueInternalName";
    /// <summary>
    /// The constant is named for a score but holds the string LeagueLevel, so the constant name and
    /// the stored key differ; search for both when tracing it.
    /// </summary>
    public const string LEAGUE_SCORE_PROFILE_PROPERTY_NAME = "LeagueLevel";
    public const string HEAD_TO_HEAD_CURRENT_MATCHES_PROFILE_PROPERTY_NAME = "Matches";

    //Schedule API consts
    public const string LEAGUES_MAIN_SCHEDULED_LEADERBOARD_NAME = "LEAGUES";
    public const string LEAGUES_BEST_PLAYERS_GLOBAL_LEADERBOARD_NAME = "BestPlayersLeagues";
    public const string DEFAULT_LEAGUE_INTERNAL_NAME = "Trainee";
    public const string CYCLIST_TRAINING_DATA_PREFIX = "C_TrainConfig";

    //Cyclist training PL relation type name
    public const string CYCLIST_TRAINING_PLAYLIVE_RELATION_TYPE_NAME = "CyclistsTraining";
    /// <summary>
    /// Relation type names are exact strings. The three cyclist relations share the Cyclists
    /// prefix.
    /// </summary>
    public const string CYCLIST_BIKES_PLAYLIVE_RELATION_TYPE_NAME = "CyclistsBikes";
    public const string CYCLIST_STATISTICS_PLAYLIVE_RELATION_TYPE_NAME = "CyclistsStatistics";
    //Name which all upgrade slot static data (in unity + PL) will have at the beginning
    public const string UPGRADE_SLOT_STATIC_DATA_PREFIX = "UpgradeSlot_";
    /// <summary>
    /// Prefixes mark the start of static data names, per the comment on
    /// UPGRADE_SLOT_STATIC_DATA_PREFIX. SHOPPACK_STATIC_DATA_PREFIX has no trailing underscore,
    /// unlike the other two.
    /// </summary>
    public const string BOOSTER_STATIC_DATA_PREFIX = "Booster_";
    public const string SHOPPACK_STATIC_DATA_PREFIX = "I_ShopPack";
    //Name of player profile property indicating if player bought paid app version 
    public const string BOUGHT_PAID_APP_PROPERTY_NAME = "BoughtPaidApp";
    //Name of player profile property which has been deprecated
    public const string PREDEFINED_TYPE_PROPERTY_NAME = "PredefinedType";
    /// <summary>
    /// An abbreviated key string, used as it stands.
    /// </summary>
    public const string PROFILE_CREATED_ON_APP_VERSION_PROPERT_NAME = "PrflCretedOnAppVer";

    public const string CLANS_MARKET_BIKE_PART_REQUEST = "BikePartRequest";
    /// <summary>
    /// The unnumbered BikePartDonation key sits beside five numbered keys, 1 to 5. All are distinct
    /// strings, so each one is looked up on its own.
    /// </summary>
    public const string CLANS_MARKET_BIKE_PART_DONATION_OLD = "BikePartDonation";
    public const string CLANS_MARKET_BIKE_PART_DONATION1 = "BikePartDonation1";
    public const string CLANS_MARKET_BIKE_PART_DONATION2 = "BikePartDonation2";
    public const string CLANS_MARKET_BIKE_PART_DONATION3 = "BikePartDonation3";
    public const string CLANS_MARKET_BIKE_PART_DONATION4 = "BikePartDonation4";
    public const string CLANS_MARKET_BIKE_PART_DONATION5 = "BikePartDonation5";

    public const string TUTORIAL_FINISH_TICKS = "TutorialFinishTicks";

    public const string DELAYED_PACK_START_TIME_PROPERTY_NAME = "delayedPackStartTime";
    public const string IS_DELAYED_PACK_TAKEN = "IsDelayedPackTaken";
    /// <summary>
    /// An id number, not a key string like its neighbours.
    /// </summary>
    public const int STARTER_PACK_PROMO_ID = 205;

    public const int MAX_CAREER_RECOMMENDED_COMPATIBILITY = 10;

    /// /////////////////////////////////////////////////////////
    /// DELIVERY SETTINGS
    /// /////////////////////////////////////////////////////////
    /// 

    public static float SCREEN_TOP_POS = 7.68f;
    /// <summary>
    /// VIRTUAL_HEIGHT (1536) divided by SCREEN_HEIGHT (15.36) gives 100 virtual units per scene
    /// unit. SCREEN_HEIGHT is twice SCENE_ORTHOGRAPHIC_SIZE (7.68) because a Unity orthographic
    /// size is half the view height, and SCREEN_TOP_POS starts at that same 7.68.
    /// </summary>
    public const float VIRTUAL_HEIGHT = 1536f;
    public const float SCENE_ORTHOGRAPHIC_SIZE = 7.68f;
    public const float SCREEN_HEIGHT = 15.36f;
    public const float AI_GAP_TO_FIRST = 60f; //seconds

    /// /////////////////////////////////////////////////////////
    /// MULTI-PLAYER TOURNAMENTS AND LEAGUES SYSTEM RELATED
    /// /////////////////////////////////////////////////////////
    /// 
    public const int MULTIPLAYER_WEEKLY_EVENT_OPPONENTS_COUNT = 20;
    public const int MAX_HEAD_TO_HEAD_RIVALS = 100;
    public const int MIN_FANS = 200;
    public const int MAX_FAKE_PLAYER_PROFILE_ID_LENGTH = 15;
    /// <summary>
    /// 15 minutes is 900 seconds.
    /// </summary>
    public const int MULTI_REWARDS_GIVING_WAIT_TIME_IN_MINUTES = 15;

    /// 
    /// AI VARIABLES FOR PACE REQUESTS                                 
    /// 
    public const float AI_MIN_GAP_TO_MAIN_TIME_RANKING_JERSEY_OWNER = 60f; /// seconds
    /// <summary>
    /// Matches AI_GAP_TO_FIRST at 60, so the AI gap values in this class currently agree.
    /// </summary>
    public const float AI_MIN_GAP_TO_ADDITIONAL_RANKING_JERSEY_OWNER = 60f; /// seconds

    /// AI VARIABLES FOR BEHAVIOR DIFFICULTY SCALING
    
    public const float AI_CYCLIST_REACTIVENESS_TIME = 2f;

    /// /////////////////////////////////////////////////////
    /// NN TRAINING
    /// /////////////////////////////////////////////////////
    /// 
    public const int AI_NN_OUTPUT_COUNT = 13;
}
