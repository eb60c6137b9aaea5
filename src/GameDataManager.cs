/*
 * Holds the game's configuration tables and exposes the player's saved state, and loads both in
 * two stages. Load waits until the downloaded spreadsheets are ready. It then reads the static
 * tables through SaveHelper and fills balance constants and time limits from key-value SimpleData
 * entries, each with a fallback. LoadDynamicData must come after that, because it builds career
 * state from the loaded career tables. It also has PlayerProfile and other managers load their
 * saved data, grants free jerseys and asynchronously fetches the clubs switch. Update and
 * OnApplicationPause keep a launch-time counter and the server clock in step across backgrounding.
 */
using Selrolor.TdF;
using System.Collections.Generic;
using Tutorial;
using UnityEngine;
using Selrolor.Playlive.Entities;
using System.Linq;
using TdF.Localization;
using TdF.Player;
using TdF.ResourcesManagement;
using Selrolor.Social.Clans;
using Selrolor.WheelOfFortune;
using Selrolor.Playlive;
using Selrolor.FenvaLin;

/// <summary>
/// Shared through the Singleton base, so one instance holds all tables and every caller reads the
/// same lists.
/// </summary>
public class GameDataManager : Singleton<GameDataManager>
{
    public List<string> AvailableEnvironments;

    public List<JerseyStaticData> JerseysStaticDataList;
    public List<TeamStaticData> TeamsStaticDataList;
    public List<CyclistStaticData> CyclistsStaticDataList;

    public List<SellingCyclistsRewardsStaticData> SellingCyclistsRewardsForCyclists;
    public List<SellingCyclistsRewardsMultipliersStaticData> SellingCyclistsRewardsMultipliers;
    public List<SellingCyclistsRewardsForBikeStaticData> SellingCyclistsRewardsForBikes;

    public BikeStaticData BikeStaticData;

    public Dictionary<int, EtapeGateTypeStaticData> EtapeGateTypeStaticDataDictionary;

    public List<CyclistAIObjectiveStaticData> AIObjectiveStaticDataList;

    public List<WeatherConfigStaticData> WeatherConfigStaticDataList;

    public CareerStaticData CareerStaticData;

    public List<float> CareerSeasonsDifficultiesList;
    public LevelStaticData LevelStaticData;
    public List<MultiEventStaticData> WeeklyEventStaticDataList;
    public List<CompetitionEventStaticData> CompetitionEventStaticDataList;
    public List<MultiEventStaticData> OneDayEventsStaticDataList;
    public List<MultiplayerPlayerStaticData> TournamentsFakePlayerList;
    public List<PackEventStaticData> PackEventsStaticDataList;
    public List<BikePartsEventStaticData> BikePartsEventsStaticDataList;
    public List<DailyChallengeStaticData> DailyChallengesStaticDataList;
    public List<MultiRewardsConfig> MultiRewardsConfigDataList;

    public HeadToHeadStaticData HeadToHeadStaticData;

    public List<CyclistGearscoreStaticData> CyclistGearscores;

    public List<MatchmakingSystemStaticData> MatchmakingSystemDataList;
    public List<WeatherLevelingStaticData> WeatherLevelingDataList;
    public List<StaffLevelingStaticData> StaffLevelingDataList;
    public List<ActionLevelingStaticData> ActionsLevelingDataList;
    public List<BoosterStaticData> BoostersDataList;

    public List<UpgradeRequirementsListData> RiderUpgradeRequirementsList;
    public List<UpgradeRequirementsListData> BikeUpgradeRequirementsList;
    public List<UpgradeSlotRequirementsStaticData> UpgradeSlotsRequirements;

    public TicketsStaticData TourTicketStaticData;

    public List<League> LeagueInfoList;
    public List<PlayliveLeagueStaticData> LeagueStaticDataList;

    public List<RateAppConditionStaticData> RateAppConditions;

    public List<string> FlagsStaticDataList;
    public List<TutorialStaticData> TutorialsStaticDataList;
    public List<CareerTweetData> TweetsStaticDataList;

    public List<ClanRewardStaticData> ClanRewardStaticDataList;
    public List<ClanEventStaticData> ClanEventsStaticDataList;
    public List<BikePartMarketData> BikePartsMarketDataList;
    public MarketTimeLimitations ClanMarketTimeLimitations;

    public List<CustomMessageData> CustomMessagesData;
    public List<DailyRewardData> DailyRewardsList;

    public List<WoFConfiguration> WheelOfFortuneConfigs;
    public List<RewardsConfigStaticData> RewardConfigStaticDataList;

    public List<DailyTasksStaticData> DailyTasksStaticDataList;

    public List<PromotionTriggerStaticData> PromotionsTriggersStaticDataList;

    public List<PromotionStaticData> PromotionsStaticDataList;

    public List<ClanIAPPromotionStaticData> ClanIAPPromotions;

    /// <summary>
    /// The red count starts at 0 and the blue count at 2, and this class never reassigns either.
    /// </summary>
    public int WoFRedSpinsGivenForAd;
    public int WoFBlueSpinsGivenForAd = 2;

    public List<string> LoadingHintsList;

    public List<SimpleDataStaticData> SimpleDataList;

    public CareerStateData CareerStateData;

    /// <summary>
    /// The static flag is set only after a full load, but the dynamic flag is set before its load
    /// starts, so a failed dynamic load is never retried.
    /// </summary>
    public bool isStaticDataLoaded;
    public bool isDynamicDataLoaded;

    //Clubs setting, read from backoffice
    public bool ClubsEnabled = true;

    /// <summary>
    /// Seconds of unscaled time counted by Update, so it ignores Time.timeScale changes such as
    /// slow motion or pause menus.
    /// </summary>
    private float gameLaunchedTime;
    /// <summary>
    /// Set on every pause or resume so that Update drops the next frame's delta, which can cover
    /// the whole time spent in the background.
    /// </summary>
    private bool toIgnoreNextDeltaTime;
    /// <summary>
    /// True while paused. If Update runs in that state, it skips one ServerTime.Update and clears
    /// the flag.
    /// </summary>
    private bool gameBackgrounded;

    /// <summary>
    /// Starts true and is false only while LoadStaticData is running, or after it threw partway,
    /// since the final assignment is then never reached. The dynamic flag below behaves the same
    /// way.
    /// </summary>
    public bool StaticDataLoadedCorrectly = true;

    public bool DynamicDataLoadedCorrectly = true;

    /// <summary>
    /// These properties forward to the PlayerProfile singleton on every read and cache nothing, so
    /// they always return whatever PlayerProfile currently holds.
    /// </summary>
    public PlayerStateData PlayerStateData
    {
        get
        {
            return Singleton<PlayerProfile>.Instance.PlayerStateData;
        }
    }

    public PlayerDailyTasks DailyTasksOfPlayer
    {
        get
        {
            return Singleton<PlayerProfile>.Instance.PlayerDailyTasks;
        }
    }

    public MultiplayerStateData MultiplayerStateData
    {
        get
        {
            return Singleton<PlayerProfile>.Instance.MultiplayerStateData;
        }
    }

    public TutorialStateData TutorialState
    {
        get
        {
            return Singleton<PlayerProfile>.Instance.TutorialState;
        }
    }

    public PromotionHistory PromotionHistory
    {
        get
        {
            return Singleton<PlayerProfile>.Instance.PromotionHistory;
        }
    }

    void Start()
    {
    }

    /// <summary>
    /// Does nothing until the spreadsheets are loaded, so callers can call it repeatedly, and the
    /// first call after they are ready does the load. After a successful load, later calls return
    /// at once.
    /// </summary>
    public void Load()
    {
        if (!isStaticDataLoaded && DownloadedSpreadsheetData.SpreadsheetsLoaded)
        {
            ServerTime.Update();

            Singleton<LocalizationManager>.Instance.LoadLanguages();

            LoadStaticData();

            isStaticDataLoaded = true;
        }
    }

    /// <summary>
    /// Order matters where one table feeds another. The simple-data list must also be loaded before
    /// the GetSimpleData calls at the end, or every one of them falls back to its default.
    /// </summary>
    void LoadStaticData()
    {
        // Cleared first so that an exception anywhere below leaves it false for anyone checking
        // whether the tables are complete.
        StaticDataLoadedCorrectly = false;

        AvailableEnvironments = SaveHelper.LoadStaticAvailableEnvironmentsNames();

        WeatherConfigStaticDataList = SaveHelper.LoadWeatherConfigStaticData();

        JerseysStaticDataList = SaveHelper.LoadStaticJerseysData();
        CyclistsStaticDataList = SaveHelper.LoadStaticCyclistsData();
        // Teams are built from the cyclist and jersey lists, so those two must be loaded first.
        TeamsStaticDataList = SaveHelper.LoadStaticTeamsData(CyclistsStaticDataList, JerseysStaticDataList);

        SellingCyclistsRewardsForCyclists = SaveHelper.LoadSellingCyclistsRewards();
        SellingCyclistsRewardsMultipliers = SaveHelper.LoadSellingCyclistsRewardsMultipliers();
        SellingCyclistsRewardsForBikes = SaveHelper.LoadSellingCyclistsRewardsForBike();
        // Created with its constructor rather than read through SaveHelper like the other tables.
        BikeStaticData = new BikeStaticData();

        EtapeGateTypeStaticDataDictionary = SaveHelper.LoadStaticEtapeGateTypesData();

        AIObjectiveStaticDataList = SaveHelper.LoadCyclistAIObjectiveStaticDataList();
        CareerStaticData = SaveHelper.LoadStaticCareerData();
        CareerSeasonsDifficultiesList = SaveHelper.LoadCareerSeasonsDifficulties();

        TournamentsFakePlayerList = SaveHelper.LoadStaticTournamentsFakePlayersData();
        LevelStaticData = SaveHelper.LoadLevelStaticData();
        TourTicketStaticData = SaveHelper.LoadTicketsStaticData();
        MultiRewardsConfigDataList = SaveHelper.LoadMultiRewardsConfig();

        // Weekly and one-day events share one loader and one element type and differ only in the
        // table name passed in.
        WeeklyEventStaticDataList = SaveHelper.LoadEventsStaticData("tdf2016_static_weekly_events");
        CompetitionEventStaticDataList = SaveHelper.LoadCompetitionEventsStaticData();
        OneDayEventsStaticDataList = SaveHelper.LoadEventsStaticData("tdf2017_static_one_day_events");
        PackEventsStaticDataList = SaveHelper.LoadPackEventsStaticData();
        BikePartsEventsStaticDataList = SaveHelper.LoadBikePartsEventsStaticData();
        DailyChallengesStaticDataList = SaveHelper.LoadDailyChallengesStaticData();


        LeagueStaticDataList = SaveHelper.LoadLeagueStaticDataList();

        FlagsStaticDataList = SaveHelper.LoadFlagsStaticDataList();
        TutorialsStaticDataList = SaveHelper.LoadTutorialsStaticDataList();

        TweetsStaticDataList = SaveHelper.LoadTweetsStaticData();

        ClanRewardStaticDataList = SaveHelper.LoadClanRewardData();

        ClanEventsStaticDataList = SaveHelper.LoadClanEventsData();

        BikePartsMarketDataList = SaveHelper.LoadAmountOfMarketBikepartsPerRequest();//Load the amount of market request bikeparts per request

        CustomMessagesData = SaveHelper.LoadCustomMessages();
        DailyRewardsList = SaveHelper.LoadDailyRewardList();
        WheelOfFortuneConfigs = SaveHelper.LoadWheelOfFortuneConfigs();

        PromotionsTriggersStaticDataList = SaveHelper.LoadPromotionsTriggersData();

        PromotionsStaticDataList = SaveHelper.LoadPromotionsData();

        ClanIAPPromotions = SaveHelper.LoadClanIAPPromotionsData();

        StaffLevelingDataList = SaveHelper.LoadStaffLevelingStaticData();
        WeatherLevelingDataList = SaveHelper.LoadWeatherUpgradesStaticData();
        ActionsLevelingDataList = SaveHelper.LoadActionLevelingStaticData();
        BoostersDataList = SaveHelper.LoadBoostersStaticData();

        UpgradeSlotsRequirements = SaveHelper.LoadUpgradeSlotsRequirementsStaticData();

        // Both lists are created empty here and then filled in place by the single
        // LoadUpgradeRequirements call.
        RiderUpgradeRequirementsList = new List<UpgradeRequirementsListData>();
        BikeUpgradeRequirementsList = new List<UpgradeRequirementsListData>();
        SaveHelper.LoadUpgradeRequirements(RiderUpgradeRequirementsList, BikeUpgradeRequirementsList);

        LoadingHintsList = SaveHelper.LoadLoadingHints();

        CyclistGearscores = SaveHelper.LoadCyclistActionGearscore();

        MatchmakingSystemDataList = SaveHelper.LoadMatchmakingSystemsDataList();

        RewardConfigStaticDataList = SaveHelper.LoadRewardsConfigDataList();

        DailyTasksStaticDataList = SaveHelper.LoadDailyTasksDataList();

        RateAppConditions = SaveHelper.LoadRateAppConditions();

        SimpleDataList = SaveHelper.LoadSimpleDataList();

        // Each balance constant uses its table value if the key exists. Otherwise a warning is
        // logged and the literal is used, so a missing "max_cyclist_strength" gives 300.
        SimpleBalanceData.MAX_CYCLIST_SKILL_RATING = GetSimpleDataFloat("max_cyclist_strength", 300);
        SimpleBalanceData.ENERGY_CONSUMATION_MODIFIER = GetSimpleDataFloat("energy_modifier", 1.1f);
        SimpleBalanceData.ENERGY_REGENERATION_MODIFIER_FLAT = GetSimpleDataInt("energy_regaining_peloton_flat", 100);
        SimpleBalanceData.ENERGY_REGENERATION_MODIFIER_LIGHT_ASC = GetSimpleDataInt("energy_regaining_peloton_light_asc", 50);
        SimpleBalanceData.ENERGY_REGENERATION_MODIFIER_HARD_ASC = GetSimpleDataInt("energy_regaining_peloton_hard_asc", 0);
        SimpleBalanceData.ENERGY_REGENERATION_MODIFIER_LIGHT_DESC = GetSimpleDataInt("energy_regaining_peloton_light_desc", 110);
        SimpleBalanceData.ENERGY_REGENERATION_MODIFIER_HARD_DESC = GetSimpleDataInt("energy_regaining_peloton_hard_desc", 125);
        SimpleBalanceData.LEADER_CANT_BE_STRONGER_THAN_TEAMMATES_MORE_THAN = GetSimpleDataFloat("leader_not_stronger_than", 1.3f);
        SimpleBalanceData.CAMERA_ZOOM_PERCENT = GetSimpleDataFloat("camera_zoom_percent", 0.5f);
        SimpleBalanceData.CAMERA_ZOOM_IN_TIME = GetSimpleDataFloat("camera_zoom_in_time", 0.8f);
        SimpleBalanceData.CAMERA_ZOOM_OUT_TIME = GetSimpleDataFloat("camera_zoom_out_time", 0.9f);
        SimpleBalanceData.CAMERA_ZOOM_DELAY = GetSimpleDataFloat("camera_zoom_delay", 0.5f);

        // If these keys are missing, the defaults are a cost of 2, 6 rematches and an expiration
        // value of 48.
        HeadToHeadStaticData = new HeadToHeadStaticData();
        HeadToHeadStaticData.GameplayPlaypassCost = GetSimpleDataInt("one_on_one_stamina_cost", 2);
        HeadToHeadStaticData.RemachesCount = GetSimpleDataInt("one_on_one_rematches_count", 6);
        HeadToHeadStaticData.ExpirationTime = GetSimpleDataInt("one_on_one_expiration_time", 48);

        ClanMarketTimeLimitations = new MarketTimeLimitations();
        // All four limits are in minutes: 3*24*60 = 4320, 2*24*60 = 2880, and 3*24*60*7 = 30240,
        // which is 21 days.
        ClanMarketTimeLimitations.minutesAfterRequestsVanishes = GetSimpleDataInt("club_market_request_vanishes", 3 * 24 * 60);//3d
        ClanMarketTimeLimitations.minutesAfterRequestIsNotActive = GetSimpleDataInt("club_market_how_long_request_valid", 2 * 24 * 60);//2d
        ClanMarketTimeLimitations.minutesAfterNextRequestCanBeMadeAfterPrev = GetSimpleDataInt("club_market_next_requst_can_be_made", 2 * 24 * 60);//2d
        ClanMarketTimeLimitations.minutesAfterDonationsVanishes = GetSimpleDataInt("club_market_donations_vanishes", 3 * 24 * 60 * 7);//21d

        // Runs last so that each competition can resolve dependencies against tables loaded above.
        // It expects CareerStaticData and its Competitions list to be non-null.
        for (int i = 0; i < CareerStaticData.Competitions.Count; i++)
        {
            CareerStaticData.Competitions[i].InitializeDependencies();
        }

        StaticDataLoadedCorrectly = true;
    }

    /// <summary>
    /// Expects Load to have finished, because it reads CareerStaticData and JerseysStaticDataList.
    /// It runs at most once per instance.
    /// </summary>
    public void LoadDynamicData()
    {
        if (!isDynamicDataLoaded)
        {
            DynamicDataLoadedCorrectly = false;
            isDynamicDataLoaded = true;

            // Career state is built from the static career tables before the profile loads. Init
            // and SetAsSaved run further down, after the other managers have loaded.
            CareerStateData = new CareerStateData(CareerStaticData);
            Singleton<PlayerProfile>.Instance.LoadPlayerStateData(false);

            Singleton<PlayliveManager>.Instance.LoadCyclistStatisticsData();
            Singleton<PlayliveManager>.Instance.ResetLeagues();
            ClanSystem.Reset();
            Singleton<BikeManager>.Instance.LoadData(null);
            Singleton<PlayerProfile>.Instance.LoadMultiplayerStateData(false);
            Singleton<PlayerProfile>.Instance.LoadTutorialStateData(false);
            Singleton<ServiceLocator>.Instance.ClubIAPInfo.Clear(false);

            Singleton<PlayerProfile>.Instance.LoadClanGoalHistory(false, null);
            Singleton<PlayerProfile>.Instance.LoadClanEventHistory(false, null);


            // SetAsSaved comes right after Init, so the state set up here is marked as matching
            // what is stored.
            CareerStateData.Init();
            CareerStateData.SetAsSaved();

            Singleton<PlayerProfile>.Instance.LoadPlayerDailyTasksStateData(false);
            Singleton<PlayerProfile>.Instance.LoadRateAppData();


            Singleton<PlayerProfile>.Instance.LoadDailyRewardData();
            Singleton<PlayerProfile>.Instance.LoadPlayerBehaviourData();


            Singleton<PlayerProfile>.Instance.LoadPromotionHistoryData();
            Singleton<PlayerProfile>.Instance.LoadPurchaseHistoryData();
            Singleton<PlayerProfile>.Instance.LoadPrePurchaseHistoryData();

            //validate Against Super fake exploiters, ensure that all free jersey nothing can be taken away(e.g. original pink jersey)
            bool needsUpdateBoughtJerseysIds = false;
            List<int> jerseysCyclistAlreadyBought = Singleton<PlayerProfile>.Instance.GetBoughtJerseysIds();
            // Any jersey whose cost is zero or negative counts as free and must always be owned.
            List<JerseyStaticData> freeJerseys = JerseysStaticDataList.FindAll((JerseyStaticData j) => j.Cost <= 0).ToList();
            // Adds only the missing free jerseys. For example, if the free ids are {1, 5} and the
            // owned ids are {5, 9}, the list becomes {5, 9, 1}.
            for (int i = 0; i < freeJerseys.Count; i++)
            {
                if (!jerseysCyclistAlreadyBought.Contains(freeJerseys[i].JerseyDataId))
                {
                    jerseysCyclistAlreadyBought.Add(freeJerseys[i].JerseyDataId);
                    needsUpdateBoughtJerseysIds = true;
                }
            }
            // The profile is written back only when something was added, so a profile that already
            // owns all free jerseys is left untouched.
            if(needsUpdateBoughtJerseysIds)
            {
                Singleton<PlayerProfile>.Instance.SetBoughtJerseysIds(jerseysCyclistAlreadyBought, false);
            }

            // Marked complete before the club settings request, so the outcome of that
            // asynchronous call never affects this flag.
            DynamicDataLoadedCorrectly = true;

            //get Clubs enabled

            Singleton<PlayliveManager>.Instance.GetClubSettings((IList<Setting> settings) => {
                // Each response resets clubs to enabled. Only a setting with this exact label
                // whose data converts to 0 turns them off, so "0" disables clubs while "1",
                // missing data or a missing setting keeps them on.
                ClubsEnabled = true;
                if (settings != null)
                {
                    foreach (Setting setting in settings)
                    {
                        if (setting.Label.Equals("CLUB_SETTING_TDF_CLUBS_ENABLED"))
                        {
                            if (setting.Content != null && setting.Content.Data != null && System.Convert.ToInt32(setting.Content.Data) == 0)
                            {
                                Debug.LogWarning("Clubs disabled!");
                                ClubsEnabled = false;
                                break;
                            }
                        }
                    }
                }
            }, (System.Exception error) => {
                // A failed request leaves clubs enabled.
                ClubsEnabled = true;
            });

            Singleton<PlayerProfile>.Instance.UpdateProfile(null, null);//force save has to be done OUTSIDE this method
        }
    }

    /// <summary>
    /// Linear search that returns the first entry whose key matches exactly and case-sensitively.
    /// It returns null when the list has not been loaded or no entry matches.
    /// </summary>
    public SimpleDataStaticData GetSimpleData(string key)
    {
        return SimpleDataList != null ? SimpleDataList.Find(d => d.Key.Equals(key)) : null;
    }

    /// <summary>
    /// Returns the stored string when the key exists, even if that string is empty. Only a missing
    /// key logs a warning and returns the default.
    /// </summary>
    public string GetSimpleDataString(string key, string defaultValue = null)
    {
        SimpleDataStaticData simpleData = GetSimpleData(key);
        if (simpleData != null)
        {
            return simpleData.ValueString;
        }
        Debug.LogWarning("GameDataManager::GetSimpleDataString - not found data for key: " + key);
        return defaultValue;
    }

    /// <summary>
    /// Returns the entry's ValueFloat as stored. The default is used only when the key is missing
    /// or the list is not loaded yet, and a warning is logged.
    /// </summary>
    public float GetSimpleDataFloat(string key, float defaultValue = 0)
    {
        SimpleDataStaticData simpleData = GetSimpleData(key);
        if (simpleData != null)
        {
            return simpleData.ValueFloat;
        }
        Debug.LogWarning("GameDataManager::GetSimpleDataFloat - not found data for key: " + key);
        return defaultValue;
    }

    /// <summary>
    /// Works like the float getter, so a missing key such as "one_on_one_rematches_count" logs a
    /// warning and gives the caller's default, for example 6.
    /// </summary>
    public int GetSimpleDataInt(string key, int defaultValue = 0)
    {
        SimpleDataStaticData simpleData = GetSimpleData(key);
        if (simpleData != null)
        {
            return simpleData.ValueInt;
        }
        Debug.LogWarning("GameDataManager::GetSimpleDataInt - not found data for key: " + key);
        return defaultValue;
    }

    /// <summary>
    /// Runs once per frame. It adds the frame's unscaled delta to the launch timer and refreshes
    /// the server clock, but skips each action once after a pause event.
    /// </summary>
    private void Update()
    {
        if (toIgnoreNextDeltaTime)
        {
            toIgnoreNextDeltaTime = false;
        }
        else
        {
            // For example, 30 frames at about 0.033 s add roughly 1 s. The long delta on the first
            // frame after resuming is discarded instead.
            gameLaunchedTime += Time.unscaledDeltaTime;

        }

        // The server clock refresh is skipped once while backgrounded and resumes on the next
        // frame.
        if (!(gameBackgrounded))
        {
            ServerTime.Update();
        }
        else
        {
            gameBackgrounded = false;
        }

    }

    /// <summary>
    /// Runs on both pause (true) and resume (false). Each call invalidates the cached server time
    /// so that it must be refreshed, and passes the state on to FacebookManager.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        gameBackgrounded = pauseStatus;
        // Set for both directions, so the first Update after either event adds no time to the
        // launch timer.
        toIgnoreNextDeltaTime = true;
        ServerTime.InvalidateServerTime();
        Singleton<FacebookManager>.Instance.OnApplicationPause(pauseStatus);
        // The maintenance check runs only on resume, and only when a screen manager exists and no
        // GameplayController instance is active.
        if (!pauseStatus && ScreenManager.Instance != null && GameplayController.Instance == null)
        {
            (ScreenManager.Instance as TDFScreenManager).CheckPlayliveMaintenance();
        }
    }

    /// <summary>
    /// Returns accumulated unscaled seconds since this component began updating, minus the frames
    /// dropped after pause events.
    /// </summary>
    public float GetGameLaunchTime()
    {
        return gameLaunchedTime;
    }
}
