/*
 * Runs one race scene from asset loading to quit. Awake picks the stage environment, starts
 * downloading its asset bundle and reads the stage map text. ScenePrepared waits until the map
 * text, the environment prefab database and, in multiplayer, opponent data are all present, and
 * then it runs once. It sets the competition rules and scenario, creates the mode-specific handler
 * held in Adaptee, starts it, builds the in-game camera and works out the team-cohesion boosts.
 * After that, Update and LateUpdate pass frame work to Adaptee, and most public methods delegate
 * to it, while GetCorrectEtapeData, the static map generator and SendAnalytics branch on the
 * current game mode.
 */
using GameAnalyticsSDK;
using Selrolor;
using Selrolor.Playlive.Common;
using Selrolor.Playlive.Logging;
using Selrolor.Playlive.Protocol.JSON;
using Selrolor.Resources;
using Selrolor.TdF;
using TdF.Player;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using TdF;
using TdF.ResourcesManagement.Loading;
using Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using UnityEngine.UI;
using FenvaLin.ResourcesManagement.Loading;
using Selrolor.CrossPromo.CrossPromoInternal;

public class GameplayController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; the loader callbacks and IngameResultsNeeded read it,
    /// and the callbacks return early when it is null.
    /// </summary>
    public static GameplayController Instance;

    /// <summary>
    /// Mode-specific handler that does the actual race work; ScenePrepared creates it if it is
    /// still null, and many methods below call it with no null check.
    /// </summary>
    public GameplayControllerHandlerGeneric Adaptee;

    /// <summary>
    /// Asset bundle name built in Awake; it is used both for the download and as the bundle the
    /// prefab database is loaded from.
    /// </summary>
    string envBundleBeingLoaded;

    /// <summary>
    /// Raw map XML text, from a Resources text asset or from the generator; together with
    /// environmentAssetsLoaded it is one of the two readiness conditions, and whichever arrives
    /// second triggers ScenePrepared.
    /// </summary>
    string loadedEtapeDefinitionFileText;
    bool environmentAssetsLoaded;

    /// <summary>
    /// Becomes true once at the start of ScenePrepared and is never reset here; Update, LateUpdate
    /// and the focus and pause handlers do nothing until it is set.
    /// </summary>
    public bool ScenePreparationStarted { get; private set; }

    /// <summary>
    /// Filled lazily by GetCorrectEtapeData in multiplayer and tutorial modes and never cleared in
    /// this class, so the first stage built stays in use for this controller's lifetime.
    /// </summary>
    EtapeData multiplayerEtapeDataCache;

    #region Variables public

    public GameObject CyclistPrefab;

    public GameObject TrackGateFinishPrefab;
    public GameObject TrackGateIntermediateSprintPrefab;
    public GameObject TrackGateMountainPrefab;
    public GameObject TrackGateHardAscFinishPrefab;
    public GameObject TrackGateHardAscIntermediateSprintPrefab;
    public GameObject TrackGateHardAscMountainPrefab;
    public GameObject TrackGateLightAscFinishPrefab;
    public GameObject TrackGateLightAscIntermediateSprintPrefab;
    public GameObject TrackGateLightAscMountainPrefab;

    public GameObject RestockZonePrefab;

    public GameObject GameplayUIPrefab;

    [SerializeField]
    private GameObject winParticlesAnimation;

    public Camera MainCamera;
    public Camera CyclistCamera;
    public Camera ForegroundsCamera;

    [SerializeField]
    private GameObject weatherFogEffectParent;
    [SerializeField]
    private ParticleSystem weatherParticleRainEffect;
    [SerializeField]
    private ParticleSystem weatherParticleSnowEffect;

    /// <summary>
    /// Checks fog, then rain, then snow, so fog wins if several effect objects are active; with
    /// none active it reports SUN.
    /// </summary>
    public WeatherType CurrentWeatherEffect
    {
        get
        {
            if(weatherFogEffectParent.gameObject.activeSelf)
            {
                return WeatherType.FOG;
            }
            else if(weatherParticleRainEffect.gameObject.activeSelf)
            {
                return WeatherType.RAIN;
            }
            else if (weatherParticleSnowEffect.gameObject.activeSelf)
            {
                return WeatherType.SNOW;
            }
            else
            {
                return WeatherType.SUN;
            }

        }
    }

    public PlayliveBundleSceneLoader SceneLoader;

    public CompetitionType CompetitionType { get; private set; }
    public int CompetitionRawType { get; private set; }
    /// <summary>
    /// Both time-trial properties return a constant false, so wherever they are combined with other
    /// terms, as in ScenePrepared and ShouldOptimizePerformance, the other terms decide the result.
    /// </summary>
    public bool IsTimeTrial { get { return false; } }
    public bool IsTeamTimeTrial { get { return false; } }
    /// <summary>
    /// True while any one of the five in-game tutorial flags is set.
    /// </summary>
    public bool IsTutorial { get { return TutorialController.INGAME_TUTORIAL_I || TutorialController.INGAME_TUTORIAL_II || TutorialController.INGAME_TUTORIAL_III || TutorialController.INGAME_TUTORIAL_IV || TutorialController.INGAME_TUTORIAL_V; } }
    /// <summary>
    /// ELO and special-event flags have private setters and are only ever set to false in Awake, so
    /// here this equals IsMultiplayerWeeklyEvent.
    /// </summary>
    public bool IsMultiplayer { get { return IsMultiplayerELO || IsMultiplayerWeeklyEvent || IsMultiplayerSpecialEvent; } }
    public bool IsMultiplayerWeeklyEvent { get; private set; }
    public bool IsMultiplayerELO { get; private set; }
    public bool IsMultiplayerSpecialEvent { get; private set; }

    /// <summary>
    /// Head-to-head and daily challenge count as short modes only in multiplayer;
    /// SelectProperScenarioType keeps the default AI scenario for them.
    /// </summary>
    public bool IsPlayingShortGameplayMode { get { return IsMultiplayer && (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode || Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode); } }
    /// <summary>
    /// Reads through the static Instance, so it needs Awake to have run; pack, clan, bike-parts and
    /// head-to-head multiplayer games are excluded.
    /// </summary>
    public bool IngameResultsNeeded { get { return Instance.IsMultiplayer && !Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode && !Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingPackEvent && !Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingClanEvent && !Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingBikePartsEvent; } }
    public bool AutoplayOn { get { return Adaptee.AutoplayOn; } }
    /// <summary>
    /// Multiplayer and tutorial follow the global flag as is; career needs the flag and a selected
    /// competition with at least 20 stages, so a 21-stage competition with the flag on gives true
    /// and a 10-stage one gives false.
    /// </summary>
    public bool ShouldOptimizePerformance { get { return IsMultiplayer || IsTutorial || IsTimeTrial || IsTeamTimeTrial ? Singleton<Controller>.Instance.ShouldOptimizePerformance : Singleton<Controller>.Instance.ShouldOptimizePerformance && Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().EtapesDataList.Count >= 20; } }

    public ScenarioType ScenarioType;
    #endregion
    public Map Map;
    public WeatherConfigStaticData SelectedWeather;
    public InGameCamera GameCamera;

    /// <summary>
    /// Started is set by StartGame and Dropped by Quit; Update and LateUpdate forward to Adaptee
    /// only while Started is true and Dropped is false.
    /// </summary>
    public bool Started;
    public bool Finished;
    public bool Dropped;

    public float StartTime;
    public float TimeOfFirstRiderFinished;
    public float EndTime;
    /// <summary>
    /// Accumulates frame time only while started, not dropped and not paused; SendAnalytics reports
    /// it as PlayTime.
    /// </summary>
    float playingTimeCounter;

    #region Variables private
    public Group Peloton;

    public Cyclist PlayerLeader; //leader of player's team that we control
    public bool PlayerUsedBringSupplies;
    public Cyclist PlayerCyclistDoingSlowDownGroupAhead;

    public int RoadLaneChosingCounter;
    public bool LeaderIsBeingSelected;

    /// <summary>
    /// Generated stage data paired with the generated map text in loadedEtapeDefinitionFileText;
    /// both come from the same GenerateRandomEtapeStaticDataHelper call.
    /// </summary>
    EtapeStaticData dailyChallengeGeneratedEtapeStaticData;

    public List<Cyclist> Cyclists = new List<Cyclist>();
    public List<Team> Teams = new List<Team>();
    public List<Group> Groups = new List<Group>();
    /// <summary>
    /// Starts true, or false in multiplayer; in that case Update polls until at least one opponent
    /// is known and then calls ScenePrepared.
    /// </summary>
    bool teamsDataReady;
    /// <summary>
    /// Fast-forward speed saved by PlayWinAnimation and restored by EndWinAnimation.
    /// </summary>
    float fastForwardingBeforeWinAnimation = 1f;
    #endregion

    /// <summary>
    /// Countdown in fast-forward-scaled seconds; when it runs out,
    /// CyclistsAnimationsOptimizationFlag is raised for exactly one LateUpdate.
    /// </summary>
    float cyclistsAnimationsOptimizationTimer;
    public bool CyclistsAnimationsOptimizationFlag;

    #region Variables public
    /// <summary>
    /// Speed multipliers from upgrade levels, computed in Awake as 1 plus up to 0.25 in proportion
    /// to the current effect over the total.
    /// </summary>
    public float ActionUpgrade_Escape_Speed;
    public float ActionUpgrade_CreateTrain_Speed;
    public float ActionUpgrade_Paceline_Speed;
    public float ActionUpgrade_Supplies_Speed;
    public float ActionUpgrade_GiveAll_Speed;
    public float ActionUpgrade_Wait_Speed;
    public float ActionUpgrade_SprintWithTeammate_Speed;

    /// <summary>
    /// Energy multipliers use the same formula and the same 0.25 cap as the speed ones, each
    /// reading its own effect index.
    /// </summary>
    public float ActionUpgrade_Escape_Energy;
    public float ActionUpgrade_CreateTrain_Energy;
    public float ActionUpgrade_Paceline_Energy;
    public float ActionUpgrade_Catch_Energy;
    public float ActionUpgrade_Slipstream_Energy;
    public float ActionUpgrade_GiveAll_Energy;
    public float ActionUpgrade_Wait_Energy;
    public float ActionUpgrade_SprintWithTeammate_Energy;

    public List<Cyclist> PlayerCyclists = new List<Cyclist>();
    public bool MoraleUsageBlocked = true;

    public bool ActionUpgrade_CatchEscapePossibleUphill;
    /// <summary>
    /// Fraction after which bring-supplies becomes available; Awake replaces the default with the
    /// current effect divided by 100.
    /// </summary>
    public float ActionUpgrade_BringSuppliesAvailableAfter = 0.5f;
    public bool ActionUpgrade_SlipstreamPossibleUphill;
    public bool ActionUpgrade_SlipstreamPossibleDownhill;

    /// <summary>
    /// Team-compatibility multipliers stay at 1 unless ScenePrepared finds stage thresholds and
    /// boost tables for a career stage.
    /// </summary>
    public float PlayerTeamCompatibilitySpeedBoost = 1f;
    public float PlayerTeamCompatibilityEnergyBoost = 1f;
    #endregion

    /// <summary>
    /// Starts the environment download and map load and computes the upgrade multipliers; scene
    /// setup itself waits for ScenePrepared.
    /// </summary>
    void Awake()
    {
        // Assigned first so the loader callbacks, which check Instance, and GetCorrectEtapeData,
        // which runs below, see a live controller.
        Instance = this;

        PhysicsHelpers.LoadTrigonometryCaches();

        TDFScreenManager.SHOW_STAMINA_OFFER = true;

        Singleton<GameDataManager>.Instance.CareerStateData.InitInside();

        // The weekly flag mirrors MultiplayerGameStarted, which makes IsMultiplayer true for any
        // started multiplayer game.
        IsMultiplayerWeeklyEvent = Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiplayerGameStarted;
        IsMultiplayerELO = false;
        IsMultiplayerSpecialEvent = false;

        teamsDataReady = true;
        // Multiplayer setup must wait for opponent data, which Update polls for.
        if (IsMultiplayer)
            teamsDataReady = false;

        // Looks up the career stage by SelectedEtapeId; if none matches, the environment falls
        // back to a fixed name.
        CompetitionStateData competitionStateData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
        long etapeIdToLoadMap = competitionStateData.SelectedEtapeId;
        EtapeData etapeDataSelected = competitionStateData.EtapesDataList.Find((e) => e.StaticData.EtapeId == etapeIdToLoadMap);
        string environmentTypeNameToLoadMap = etapeDataSelected != null ? etapeDataSelected.StaticData.EnvironmentTypeName : "CountrysideUnitedKingdom";

        // For multiplayer and the first three tutorials, GetCorrectEtapeData builds and caches the
        // stage and sets SelectedWeather, and for generated stages it also fills
        // loadedEtapeDefinitionFileText as a side effect.
        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiplayerGameStarted || TutorialController.INGAME_TUTORIAL_I || TutorialController.INGAME_TUTORIAL_II || TutorialController.INGAME_TUTORIAL_III)
            environmentTypeNameToLoadMap = GetCorrectEtapeData().StaticData.EnvironmentTypeName;

        // For example, an environment type "MountainAlps" gives the bundle name
        // "environment-mountainalps".
        envBundleBeingLoaded = "environment-" + environmentTypeNameToLoadMap.ToLower();

        // Registers the handler the playlive manager calls when the device lacks space for the
        // download.
        Singleton<PlayliveManager>.Instance.OnNoFreeSpaceOnDevice = EnvironmentNoSpaceAvailable;

        List<string> environmentsNeedingDownload = new List<string>();
        environmentsNeedingDownload.Add(envBundleBeingLoaded);

        // The downloader sits on its own throwaway GameObject and destroys itself; the result
        // comes back through EnvironmentAssetsDownloaded or EnvironmentDownloadFailed.
        GameObject bundleDownloaderGo = new GameObject("EnvironmentDownloader");
        PlayliveBundleDownloader bundleDownloader = bundleDownloaderGo.AddComponent<PlayliveBundleDownloader>();
        bundleDownloader.SetAutoDestroy();
        bundleDownloader.SetFilesToDownload(environmentsNeedingDownload);
        bundleDownloader.RunDownloadingProcess(EnvironmentAssetsDownloaded, EnvironmentDownloadFailed);

        // Tutorials skip this load, so their map text can only come from the generator. When the
        // resource is missing, MapAssetFileLoaded receives null and keeps any text already stored,
        // such as a generated map.
        if (!IsTutorial)
        {
            // Multiplayer takes the map file name from the cached multiplayer stage, and career
            // takes it from the stage found above.
            string etapeFilename = Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiplayerGameStarted ? GetCorrectEtapeData().StaticData.MapFileName : etapeDataSelected.StaticData.MapFileName;
            MapAssetFileLoaded(UnityEngine.Resources.Load("Data/Maps/" + etapeFilename) as TextAsset);
        }

        // Resets a static finish time shared across races so the previous race's value does not
        // carry over.
        GroupManager.CyclistsGroupFinishTime = 0;

        Singleton<BikeManager>.Instance.numberOfGameplaysBeforeClaim++;

        // Shared cap for every upgrade multiplier below: for example, a current effect of 2 out of
        // a total of 4 gives 2 / 4 * 0.25 + 1 = 1.125, and a missing action gives 1.
        float maxSpeedBoost = 0.25f;
        ActionLevelingData actionLevelData_escapeFromPelton = Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON);
        ActionLevelingData actionLevelData_createTrain = Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN);
        ActionLevelingData actionLevelData_pacelineChief = Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.GROUP_MAKE_A_PACELINE);
        ActionLevelingData actionLevelData_groupAhead = Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD);
        ActionLevelingData actionLevelData_bringSupplies = Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.RECOVER_BRING_SUPPLIES);
        ActionLevelingData actionLevelData_groupSlipstream = Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.GROUP_SLIPSTREAM);
        ActionLevelingData actionLevelData_giveall = Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE);
        ActionLevelingData actionLevelData_wait = Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.RECOVER_AWAIT_NEXT_GROUP);
        ActionLevelingData actionLevelData_sprintNearTeammate = Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE);

        // Each action stores its values under its own effect indices, so the index passed differs
        // between actions and between speed and energy.
        ActionUpgrade_Escape_Speed = actionLevelData_escapeFromPelton != null ? (((float)actionLevelData_escapeFromPelton.GetCurrentEffect(1)) / actionLevelData_escapeFromPelton.GetTotalEffectValue(1)) * maxSpeedBoost + 1f : 1f;
        ActionUpgrade_CreateTrain_Speed = actionLevelData_createTrain != null ? (((float)actionLevelData_createTrain.GetCurrentEffect(1)) / actionLevelData_createTrain.GetTotalEffectValue(1)) * maxSpeedBoost + 1f : 1f;
        ActionUpgrade_Paceline_Speed = actionLevelData_pacelineChief != null ? actionLevelData_pacelineChief.GetCurrentEffect(1) / ((float)actionLevelData_pacelineChief.GetTotalEffectValue(1)) * maxSpeedBoost + 1f : 1f;
        ActionUpgrade_Supplies_Speed = actionLevelData_bringSupplies != null ? actionLevelData_bringSupplies.GetCurrentEffect(1) / ((float)actionLevelData_bringSupplies.GetTotalEffectValue(1)) * maxSpeedBoost + 1f : 1f;
        ActionUpgrade_GiveAll_Speed = actionLevelData_giveall != null ? (((float)actionLevelData_giveall.GetCurrentEffect(1)) / actionLevelData_giveall.GetTotalEffectValue(1)) * maxSpeedBoost + 1f : 1f;
        ActionUpgrade_Wait_Speed = actionLevelData_wait != null ? (((float)actionLevelData_wait.GetCurrentEffect(0)) / actionLevelData_wait.GetTotalEffectValue(0)) * maxSpeedBoost + 1f : 1f;
        ActionUpgrade_SprintWithTeammate_Speed = actionLevelData_sprintNearTeammate != null ? (((float)actionLevelData_sprintNearTeammate.GetCurrentEffect(1)) / actionLevelData_sprintNearTeammate.GetTotalEffectValue(1)) * maxSpeedBoost + 1f : 1f;

        ActionUpgrade_Escape_Energy = actionLevelData_escapeFromPelton != null ? (((float)actionLevelData_escapeFromPelton.GetCurrentEffect(3)) / actionLevelData_escapeFromPelton.GetTotalEffectValue(3)) * maxSpeedBoost + 1f : 1f;
        ActionUpgrade_CreateTrain_Energy = actionLevelData_createTrain != null ? (((float)actionLevelData_createTrain.GetCurrentEffect(2)) / actionLevelData_createTrain.GetTotalEffectValue(2)) * maxSpeedBoost + 1f : 1f;
        ActionUpgrade_Paceline_Energy = actionLevelData_pacelineChief != null ? (((float)actionLevelData_pacelineChief.GetCurrentEffect(2)) / actionLevelData_pacelineChief.GetTotalEffectValue(2)) * maxSpeedBoost + 1f : 1f;
        ActionUpgrade_Catch_Energy = actionLevelData_groupAhead != null ? (((float)actionLevelData_groupAhead.GetCurrentEffect(2)) / actionLevelData_groupAhead.GetTotalEffectValue(2)) * maxSpeedBoost + 1f : 1f;
        ActionUpgrade_Slipstream_Energy = actionLevelData_groupSlipstream != null ? (((float)actionLevelData_groupSlipstream.GetCurrentEffect(4)) / actionLevelData_groupSlipstream.GetTotalEffectValue(4)) * maxSpeedBoost + 1f : 1f;
        ActionUpgrade_GiveAll_Energy = actionLevelData_giveall != null ? (((float)actionLevelData_giveall.GetCurrentEffect(2)) / actionLevelData_giveall.GetTotalEffectValue(2)) * maxSpeedBoost + 1f : 1f;
        ActionUpgrade_Wait_Energy = actionLevelData_wait != null ? (((float)actionLevelData_wait.GetCurrentEffect(1)) / actionLevelData_wait.GetTotalEffectValue(1)) * maxSpeedBoost + 1f : 1f;
        ActionUpgrade_SprintWithTeammate_Energy = actionLevelData_sprintNearTeammate != null ? (((float)actionLevelData_sprintNearTeammate.GetCurrentEffect(2)) / actionLevelData_sprintNearTeammate.GetTotalEffectValue(2)) * maxSpeedBoost + 1f : 1f;

        // For example, an effect of 30 gives 0.3; without bring-supplies data the 0.5 default is
        // kept.
        ActionUpgrade_BringSuppliesAvailableAfter = actionLevelData_bringSupplies!=null? actionLevelData_bringSupplies.GetCurrentEffect(2) / 100f : 0.5f;

        // Each flag is true only when the action exists and its current effect at that index has
        // reached the total value.
        ActionUpgrade_CatchEscapePossibleUphill = actionLevelData_groupAhead != null && !(actionLevelData_groupAhead.GetCurrentEffect(0) < actionLevelData_groupAhead.GetTotalEffectValue(0));
        ActionUpgrade_SlipstreamPossibleUphill = actionLevelData_groupSlipstream != null && !(actionLevelData_groupSlipstream.GetCurrentEffect(2) < actionLevelData_groupSlipstream.GetTotalEffectValue(2));
        ActionUpgrade_SlipstreamPossibleDownhill = actionLevelData_groupSlipstream != null && !(actionLevelData_groupSlipstream.GetCurrentEffect(3) < actionLevelData_groupSlipstream.GetTotalEffectValue(3));

        // Outside the mandatory tutorial, tutorial highlighting is switched off for the race.
        if (!TutorialController.IsMandatoryTutorialInProgress())
            Singleton<PlayerProfile>.Instance.DisableTutorialGlowing();
    }

    /// <summary>
    /// Second loading stage: once the bundle is on the device, loads its "PrefabDatabase" asset and
    /// calls EnvironmentLoaded when done.
    /// </summary>
    void EnvironmentAssetsDownloaded()
    {
        // A destroyed controller has cleared Instance in OnDestroy, so a late callback returns
        // here without creating a loader.
        if (Instance == null) //game was destroyed (player quit?), ignore
            return;

        GameObject bundleAssetLoaderGo = new GameObject("EnvironmentLoader");
        PlayliveBundleAssetLoader bundleAssetLoader = bundleAssetLoaderGo.AddComponent<PlayliveBundleAssetLoader>();
        bundleAssetLoader.autoDestroy = true;
        bundleAssetLoader.AssetBundleName = envBundleBeingLoaded;
        bundleAssetLoader.AssetName = "PrefabDatabase";
        bundleAssetLoader.StartLoading(EnvironmentLoaded);
    }

    /// <summary>
    /// Reports the exception text, or a placeholder when it is null, and leaves the race for the
    /// main menu scene.
    /// </summary>
    void EnvironmentDownloadFailed(Exception ex)
    {
        Helpers.AssertError(false, "MapBuilder::EnvironmentDownloadFailed: " + (ex != null ? ex.ToString() : "Exception is NULL"));
        SceneRedirector.LoadScene("MainMenu", "menu-scene");
    }

    /// <summary>
    /// Stores the needed and available byte counts in a static that the menu side reads, then
    /// leaves for the main menu scene.
    /// </summary>
    void EnvironmentNoSpaceAvailable(ulong spaceNeeded, ulong spaceAvailable)
    {
        TDFScreenManager.NoSpaceAvailableState = new TDFScreenManager.NoSpaceAvailableInfo()
        {
            SpaceNeeded = spaceNeeded,
            SpaceAvailable = spaceAvailable
        };
        SceneRedirector.LoadScene("MainMenu", "menu-scene");
    }

    /// <summary>
    /// Marks the environment ready, and if the map text has already arrived, continues to
    /// ScenePrepared; otherwise MapAssetFileLoaded does it later.
    /// </summary>
    void EnvironmentLoaded()
    {
        if (Instance == null) //game was destroyed (player quit?), ignore
            return;

        environmentAssetsLoaded = true;
        if (loadedEtapeDefinitionFileText != null)
            ScenePrepared();
    }

    /// <summary>
    /// A null asset leaves loadedEtapeDefinitionFileText untouched; scene preparation still needs
    /// non-null text before it proceeds.
    /// </summary>
    void MapAssetFileLoaded(TextAsset xmlFile)
    {
        if (xmlFile != null)
            loadedEtapeDefinitionFileText = xmlFile.text;

        if (environmentAssetsLoaded)
            ScenePrepared();
    }

    /// <summary>
    /// Reached from EnvironmentLoaded, MapAssetFileLoaded and Update, in whichever order the map
    /// text, the environment assets and the opponent data arrive; the guards below let only the
    /// first call with everything ready go through.
    /// </summary>
    void ScenePrepared()
    {
        if (ScenePreparationStarted)
            return;

        if (loadedEtapeDefinitionFileText == null || !environmentAssetsLoaded)
            return;

        if (!teamsDataReady)
            return;

        // Set before any setup work, so calls that come in again during setup return at the first
        // guard.
        ScenePreparationStarted = true;

        // The global controller check and the game-data load happen here, after assets are ready,
        // not in Awake.
        Singleton<Controller>.Instance.InitCheck();
        Singleton<GameDataManager>.Instance.Load();

        CompetitionStateData competitionStateData = null;
        if (!IsMultiplayer && !IsTutorial)
            competitionStateData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();

        // Without a career competition, the rules default to the Tour de France type with raw type
        // 0.
        CompetitionType = competitionStateData != null ? competitionStateData.StaticData.Type : CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;
        CompetitionRawType = competitionStateData != null ? competitionStateData.StaticData.TypeRawValue : 0;

        if (IsMultiplayer)
        {
            CompetitionType = Singleton<GameDataManager>.Instance.MultiplayerStateData.GetCurrentMultiplayerModeCompetitionType();
            // Raw value mapping: Italy rules give 2, Vuelta rules give 1, and any other type gives
            // 0.
            CompetitionRawType = (CompetitionType == CompetitionType.ITALY_RULES_COMPETITION ? 2 : (CompetitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? 1 : 0));
        }

        // Passes -1 when there is no career competition; -1 is neither of the two ids
        // SelectProperScenarioType tests, so it counts as a premium scenario there.
        SelectProperScenarioType(competitionStateData != null ? competitionStateData.StaticData.CompetitionId : -1);

        // The first matching mode decides the handler, with tutorial checked before any
        // multiplayer type; the time-trial, ELO and special-event branches create nothing here.
        if (Adaptee == null)
        {
            if (IsTimeTrial || IsTeamTimeTrial)
            {
                // ignore
            }
            else if (IsTutorial)
                Adaptee = new GameplayControllerHandlerTutorial(this);
            else if (IsMultiplayerELO)
            {
                // ignore
            }
            else if (IsMultiplayerWeeklyEvent)
                Adaptee = new GameplayControllerHandlerMultiplayerWeekly(this);
            else if (IsMultiplayerSpecialEvent)
            {
                // ignore
            }
            else
                Adaptee = new GameplayControllerHandlerNormal(this);
        }

        // The camera below reads Map and PlayerCyclists[0], and nothing in this class fills
        // either, so both must be populated before this point.
        Adaptee.Start();

        // Passes the road-height method as a function together with the weather effect objects;
        // with no SelectedWeather the camera gets SUN.
        GameCamera = new InGameCamera(MainCamera, CyclistCamera, ForegroundsCamera,  MainCamera.transform, Map.TrackBeginPosition, Map.TrackEndPosition, Map.GetRoadHeight, weatherFogEffectParent, weatherParticleRainEffect, weatherParticleSnowEffect, SelectedWeather != null ? SelectedWeather.WeatherType : WeatherType.SUN);
        // Follows the first player cyclist by default, then switches to the first one marked as
        // the player-selected leader, if any.
        GameCamera.SetCameraFollowedCyclist(PlayerCyclists[0], true, false);
        for (int i = 0; i < PlayerCyclists.Count; i++)
        {
            if (PlayerCyclists[i].Data.IsPlayerSelectedLeader)
            {
                GameCamera.SetCameraFollowedCyclist(PlayerCyclists[i], true, false);
                break;
            }
        }

        // Cohesion boosts apply only to non-multiplayer stages that carry static data; other games
        // keep both multipliers at 1.
        bool useEtapeTeamCohesionBoost = !IsMultiplayer && Map.EtapeData != null && Map.EtapeData.StaticData != null;
        int teamCompatibilityScore = PlayerLeader != null && PlayerLeader.Team != null && PlayerLeader.Team.Data != null
                ? CareerTeamController.SetupCompatibilityBar(null, PlayerLeader.Team.Data.Cyclists)
                : 0;

        // The compatibility score is divided by 10 before it is compared with the thresholds: with
        // thresholds of 60 and 80, a score of 700 gives 70 and level 1.
        float teamCompatibilityScorePercent = (useEtapeTeamCohesionBoost ? (teamCompatibilityScore / 10f) : 0);

        int cohesionBoostLevel = (useEtapeTeamCohesionBoost
                ? (teamCompatibilityScorePercent >= Map.EtapeData.StaticData.RecommendedCompatibilityBoostThreshold2
                ? 2
                : (teamCompatibilityScorePercent >= Map.EtapeData.StaticData.RecommendedCompatibilityBoostThreshold1
                ? 1
                : 0))
                : 0);

        // Indexes the stage's boost tables by level 0 to 2, so each table needs an entry for every
        // level reached; with no table the multiplier stays 1.
        PlayerTeamCompatibilitySpeedBoost = (useEtapeTeamCohesionBoost && Map.EtapeData != null && Map.EtapeData.StaticData != null && Map.EtapeData.StaticData.RecommendedCompatibilitySpeedBoosts != null
                ? Map.EtapeData.StaticData.RecommendedCompatibilitySpeedBoosts[cohesionBoostLevel]
                : 1f);
        PlayerTeamCompatibilityEnergyBoost = (useEtapeTeamCohesionBoost && Map.EtapeData != null && Map.EtapeData.StaticData != null && Map.EtapeData.StaticData.RecommendedCompatibilityEnergyBoosts != null
                ? Map.EtapeData.StaticData.RecommendedCompatibilityEnergyBoosts[cohesionBoostLevel]
                : 1f);
    }
    /// <summary>
    /// Before preparation, only polls for multiplayer opponents; afterwards, drives the handler and
    /// the playing-time counter.
    /// </summary>
    void Update()
    {
        if (!ScenePreparationStarted)
        {
            if (!teamsDataReady)
            {
                if (IsMultiplayer)
                {
                    // One opponent is enough; ScenePrepared still checks the map text and the
                    // environment flag itself.
                    teamsDataReady = (Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentMultiplayerOpponents.Count >= 1);
                    if (teamsDataReady)
                        ScenePrepared();
                }
                else
                    teamsDataReady = true;
            }

            return;
        }

        if (Started && !Dropped)
        {
            Adaptee.Update();
            // Time.deltaTime follows Time.timeScale, so during the win animation the counter grows
            // at a fifth of the real rate.
            if (!IsPaused())
                playingTimeCounter += Time.deltaTime;
        }
    }
    /// <summary>
    /// Raises CyclistsAnimationsOptimizationFlag at an interval measured in fast-forward time after
    /// the handler's LateUpdate.
    /// </summary>
    void LateUpdate()
    {
        if (!ScenePreparationStarted)
            return;

        if (Started && !Dropped)
        {
            Adaptee.LateUpdate();

            // For example, a fast-forward of 2 with 0.05 s frames drains 0.1 per frame, so the 0.5
            // reset raises the flag every fifth frame.
            cyclistsAnimationsOptimizationTimer -= Time.deltaTime * GetFastForwardingSpeed();
            if (cyclistsAnimationsOptimizationTimer <= 0)
            {
                // While StartTime is 2 or less the reset is 0, so the flag is raised on every
                // frame.
                cyclistsAnimationsOptimizationTimer = StartTime > 2 ? 0.5f : 0.0f;
                CyclistsAnimationsOptimizationFlag = true;
            }
            else
            {
                CyclistsAnimationsOptimizationFlag = false;
            }
        }
    }
    /// <summary>
    /// Losing focus is treated the same as an application pause.
    /// </summary>
    void OnApplicationFocus(bool focused)
    {
        if (!ScenePreparationStarted)
            return;

        OnApplicationPause(!focused);
    }
    /// <summary>
    /// Auto-pauses a running race when the app is suspended and sets the screen sleep policy;
    /// regaining focus never unpauses the race here, because the pause branch also needs isPausing.
    /// </summary>
    void OnApplicationPause(bool isPausing)
    {
        if (!ScenePreparationStarted)
            return;

        // True only when head-to-head is being played and a tutorial data object is active at the
        // same time.
        bool playingHeadToHead = Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode && IsMultiplayer && Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData != null;
        // Skips auto-pause after the finish, during a faster finish, in tutorials, during the win
        // animation or when the gameplay UI is hidden.
        if (Started && !Finished && !Adaptee.EtapeFasterFinishTriggered && !IsTutorial && !playingHeadToHead && GameplayUI.Instance.gameObject.activeSelf && !GameplayUI.Instance.IsWinAnimationPlaying() && !TutorialController.IsMandatoryTutorialInProgress() && isPausing)
        {
            Pause(true);
            GameplayUI.Instance.OverlayUI.HandlePauseUI(isPausing);
        }

        // Pausing returns sleep to the system setting; resuming keeps the screen awake, even
        // before StartGame.
        if (isPausing)
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        else
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    /// <summary>
    /// Lets the handler clean up, then clears Instance so that late loader callbacks return without
    /// doing anything.
    /// </summary>
    void OnDestroy()
    {
        if (Adaptee != null)
            Adaptee.OnDestroy();

        Instance = null;
    }

    /// <summary>
    /// Returns 0 until a handler exists.
    /// </summary>
    public float GetCurrentRaceTime()
    {
        if (Adaptee != null)
            return Adaptee.GetCurrentRaceTime();
        return 0;
    }

    /// <summary>
    /// The delegating members below call Adaptee directly; among them only PauseWithoutUI checks it
    /// for null.
    /// </summary>
    public Cyclist GetCyclistById(int id, bool tryInactiveCyclists = false)
    { return Adaptee.GetCyclistById(id, tryInactiveCyclists); }

    public Cyclist GetCyclistByData(CyclistData data)
    { return Adaptee.GetCyclistByData(data); }

    public bool IsPaused()
    { return Adaptee.IsPaused(); }

    public void Pause(bool pause)
    { Adaptee.Pause(pause); }

    public void PauseWithoutUI(bool pause)
    { if (Adaptee != null) Adaptee.PauseWithoutUI(pause); }

    public float GetFastForwardingSpeed()
    { return Adaptee.GetFastForwardingSpeed(); }

    /// <summary>
    /// Besides changing the speed, resets the optimization timer so the flag is raised now and
    /// again on the next LateUpdate.
    /// </summary>
    public void SetFastForwardingSpeed(float value)
    {
        Adaptee.SetFastForwardingSpeed(value);
        cyclistsAnimationsOptimizationTimer = 0;
        CyclistsAnimationsOptimizationFlag = true;
    }

    public void ToggleAutoplay()
    { Adaptee.ToggleAutoplay(); }

    /// <summary>
    /// Returns a fixed fallback value before a handler exists.
    /// </summary>
    public float GetStartingProgress()
    { return Adaptee != null ? Adaptee.StartingProgress : 0.08f; }

    public bool IsEverythingLoaded()
    { return Adaptee != null ? Adaptee.EverythingLoaded : false; }

    /// <summary>
    /// Generates a stage only when the stage data or the map text is missing; the generator's out
    /// parameter writes straight into loadedEtapeDefinitionFileText.
    /// </summary>
    public void GenerateRandomEtapeStaticData()
    {
        if (dailyChallengeGeneratedEtapeStaticData == null || loadedEtapeDefinitionFileText == null)
        {
            dailyChallengeGeneratedEtapeStaticData = GenerateRandomEtapeStaticDataHelper(IsTutorial, out loadedEtapeDefinitionFileText);
        }
    }

    /// <summary>
    /// Builds in-memory stage data and a matching tile-map XML text for generated stages; the
    /// length set by the steps below becomes the map width in tiles.
    /// </summary>
    public static EtapeStaticData GenerateRandomEtapeStaticDataHelper(bool isTutorial, out string mapTextContent)
    {
        EtapeStaticData staticData = new EtapeStaticData();

        // The integer overload excludes the upper bound, so lengths run from 160 to 499.
        int etapeLength = UnityEngine.Random.Range(160, 500);

        // Each later rule overrides the earlier ones: the daily-challenge tutorial or mandatory
        // tutorial gives 160, then the specific tutorial flags, then the head-to-head match data.
        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode && DailyChallengeTutorialScenario.TutorialStarted)
            etapeLength = 160;

        if (TutorialController.IsMandatoryTutorialInProgress())
            etapeLength = 160;

        if (isTutorial)
        {
            if (TutorialController.INGAME_TUTORIAL_I)
                etapeLength = 202;
        }
        if (isTutorial)
        {
            if (TutorialController.INGAME_TUTORIAL_II || TutorialController.OUTGAME_TUTORIAL_I)
                etapeLength = 315;
        }
        if (isTutorial)
        {
            if (TutorialController.INGAME_TUTORIAL_III || TutorialController.OUTGAME_TUTORIAL_II)
                etapeLength = 350;
        }

        bool isMountain = false;
        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
        {
            HeadToHeadRivalData currentRivalData = Singleton<PlayliveManager>.Instance.GetCurrentHeadToHeadRival();
            if (currentRivalData != null)
            {
                // With rival data, head-to-head takes both length and terrain from the match
                // setup; isMountain is used only by the last map branch.
                etapeLength = currentRivalData.MatchData.GameplaySetupStageLength;
                isMountain = currentRivalData.MatchData.GameplaySetupIsMountain;
            }
        }

        staticData.CompetitionId = 101;
        staticData.EtapeId = 10101;
        staticData.EtapeNumber = 1;
        staticData.NameLocalizationId = string.Empty;
        staticData.DayOfTheWeek = 1;
        staticData.DayOfTheMonth = 1;
        staticData.Month = 1;
        staticData.Year = 2018;
        staticData.StartCity = "Reims";
        staticData.EndCity = "Nancy";
        // Three map tiles per kilometre here: a length of 315 gives 105.
        staticData.DistanceKM = etapeLength / 3f;
        staticData.DifficultyMultiplier = 1;
        staticData.Type = EtapeType.ETAPE_NORMAL;
        staticData.BestTimeTrialTime = 0;
        staticData.WorstTimeTrialTime = 0;
        staticData.MapFileName = string.Empty;

        if (isTutorial)
        {
            staticData.EnvironmentTypeName = Singleton<GameDataManager>.Instance.AvailableEnvironments[TutorialController.INGAME_TUTORIAL_I ? 1 : (TutorialController.INGAME_TUTORIAL_II ? 4 : 8)];
        }
        else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
        {
            staticData.EnvironmentTypeName = Singleton<PlayliveManager>.Instance.GetCurrentHeadToHeadRival().MatchData.GameplaySetupEnvironmentUsed;
        }
        else
        {
            // The integer Range excludes the count, so every index picked is valid for a non-empty
            // list.
            staticData.EnvironmentTypeName = Singleton<GameDataManager>.Instance.AvailableEnvironments[Random.Range(0, Singleton<GameDataManager>.Instance.AvailableEnvironments.Count)];
        }
        // Generated stages always use the first weather configuration.
        staticData.WeatherConfigReference = Singleton<GameDataManager>.Instance.WeatherConfigStaticDataList[0];
        staticData.FinishType = EtapeFinishType.ETAPE_FINISH_FLAT;
        staticData.TimeFakingMultiplicator = 1;
        staticData.SubType = (TutorialController.OUTGAME_TUTORIAL_I || TutorialController.INGAME_TUTORIAL_II) ? EtapeSubType.VALLOIRE : EtapeSubType.NORMAL;
        staticData.Country = "FRANCE";
        staticData.ObjectivesStaticData = new EtapeObjectivesStaticData();
        staticData.ObjectivesStaticData.SprintPointsToGather = 140;

        // The map has one CSV layer of five rows, each etapeLength values wide, with the last
        // value of each row ending in a newline instead of a comma.
        StringBuilder sb = new StringBuilder(1000);

        sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
        sb.Append("<map version=\"1.0\" orientation=\"orthogonal\" renderorder=\"right-down\" width=\"");
        sb.Append(etapeLength);
        sb.Append("\" height=\"5\" tilewidth=\"32\" tileheight=\"32\" nextobjectid=\"4\">");
        sb.Append("<tileset firstgid=\"1\" name=\"blocs_2014\" tilewidth=\"32\" tileheight=\"32\">");
        sb.Append("<image source=\"blocs_2014.bmp\" width=\"256\" height=\"256\"/>");
        sb.Append("</tileset>");
        sb.Append("<layer name=\"Tile Layer 1\" width=\"");
        sb.Append(etapeLength);
        sb.Append("\" height=\"5\">");
        sb.Append("<data encoding=\"csv\">\n");

        // The first row is a base value with a different value on columns 125 to 171 and 264 to
        // 310 before the two gates, plus another value on columns 177 to 223 after the first gate
        // only; the second row marks columns 174 and 313 with a gate value.
        if (TutorialController.OUTGAME_TUTORIAL_I || TutorialController.INGAME_TUTORIAL_II)
        {
            int mountainEtapeGate1 = 174;
            int mountainEtapeGate2 = 313;
            int hillSize = 50;
            for (int x = 0; x < etapeLength; x++)
            {
                bool gateStart = (x > mountainEtapeGate1 - hillSize && x < mountainEtapeGate1 - 2) || (x > mountainEtapeGate2 - hillSize && x < mountainEtapeGate2 - 2);
                bool gateEnd = x > mountainEtapeGate1 + 2 && x < mountainEtapeGate1 + hillSize;

                sb.Append(x < etapeLength - 1 ? (gateStart ? "4," : (gateEnd ? "12," : "2,")) : (gateStart ? "4\n" : (gateEnd ? "12\n" : "2\n")));
            }

            // The final column always writes "0\n", so a gate column equal to etapeLength - 1
            // would not be marked; at length 315, column 313 still fits.
            for (int x = 0; x < etapeLength; x++)
            { sb.Append(x < etapeLength - 1 ? ((x == mountainEtapeGate1 || x == mountainEtapeGate2) ? "35," : "0,") : "0\n"); }

            // The remaining three rows are all zeros in every branch.
            for (int x = 0; x < etapeLength; x++)
            { sb.Append(x < etapeLength - 1 ? "0," : "0\n"); }

            for (int x = 0; x < etapeLength; x++)
            { sb.Append(x < etapeLength - 1 ? "0," : "0\n"); }

            for (int x = 0; x < etapeLength; x++)
            { sb.Append(x < etapeLength - 1 ? "0," : "0\n"); }
            // Adds an extra newline after the last row, before the data element closes.
            sb.Append("\n");

            sb.Append("</data>");
            sb.Append("</layer>");

            // Three objects follow; the third carries a RealKilometersLength property whose value
            // differs between the three branches.
            sb.Append("<objectgroup name=\"Object Layer 1\">");
            sb.Append("<object id=\"1\" name=\"Lusail Circuit\" x=\"-16\" y=\"64\" width=\"32\" height=\"32\">");
            sb.Append("<properties>");
            sb.Append("<property name=\"name\" value=\"Lusail Circuit\"/>");
            sb.Append("</properties>");
            sb.Append("</object>");
            sb.Append("<object id=\"2\" name=\"Lusail Circuit\" x=\"3486\" y=\"58\" width=\"32\" height=\"32\">");
            sb.Append("<properties>");
            sb.Append("<property name=\"name\" value=\"Lusail Circuit\"/>");
            sb.Append("</properties>");
            sb.Append("</object>");
            sb.Append("<object id=\"3\" name=\"MAPINFO\" x=\"0\" y=\"96\" width=\"32\" height=\"32\">");
            sb.Append("<properties>");
            sb.Append("<property name=\"RealKilometersLength\" value=\"145\"/> ");
            sb.Append("</properties>");
            sb.Append("</object>");
            sb.Append("</objectgroup>");
            sb.Append("</map>");
        }
        else if (TutorialController.OUTGAME_TUTORIAL_II || TutorialController.INGAME_TUTORIAL_III)
        {
            int flatEtapeGate1 = 90;
            int flatEtapeGate2 = 205;

            for (int x = 0; x < etapeLength; x++)
            { sb.Append(x < etapeLength - 1 ? "2," : "2\n"); }

            for (int x = 0; x < etapeLength; x++)
            { sb.Append(x < etapeLength - 1 ? ((x == flatEtapeGate1 || x == flatEtapeGate2) ? "20," : "0,") : "0\n"); }

            for (int x = 0; x < etapeLength; x++)
            { sb.Append(x < etapeLength - 1 ? "0," : "0\n"); }

            for (int x = 0; x < etapeLength; x++)
            { sb.Append(x < etapeLength - 1 ? "0," : "0\n"); }

            for (int x = 0; x < etapeLength; x++)
            { sb.Append(x < etapeLength - 1 ? "0," : "0\n"); }
            sb.Append("\n");

            sb.Append("</data>");
            sb.Append("</layer>");

            sb.Append("<objectgroup name=\"Object Layer 1\">");
            sb.Append("<object id=\"1\" name=\"Lusail Circuit\" x=\"-16\" y=\"64\" width=\"32\" height=\"32\">");
            sb.Append("<properties>");
            sb.Append("<property name=\"name\" value=\"Lusail Circuit\"/>");
            sb.Append("</properties>");
            sb.Append("</object>");
            sb.Append("<object id=\"2\" name=\"Lusail Circuit\" x=\"3486\" y=\"58\" width=\"32\" height=\"32\">");
            sb.Append("<properties>");
            sb.Append("<property name=\"name\" value=\"Lusail Circuit\"/>");
            sb.Append("</properties>");
            sb.Append("</object>");
            sb.Append("<object id=\"3\" name=\"MAPINFO\" x=\"0\" y=\"96\" width=\"32\" height=\"32\">");
            sb.Append("<properties>");
            sb.Append("<property name=\"RealKilometersLength\" value=\"183\"/> ");
            sb.Append("</properties>");
            sb.Append("</object>");
            sb.Append("</objectgroup>");
            sb.Append("</map>");
        }
        else
        {
            for (int x = 0; x < etapeLength; x++)
            { sb.Append(x < etapeLength - 1 ? (isMountain ? "6," : "2,") : (isMountain ? "6\n" : "2\n")); }

            for (int x = 0; x < etapeLength; x++)
            { sb.Append(x < etapeLength - 1 ? "0," : "0\n"); }

            for (int x = 0; x < etapeLength; x++)
            { sb.Append(x < etapeLength - 1 ? "0," : "0\n"); }

            for (int x = 0; x < etapeLength; x++)
            { sb.Append(x < etapeLength - 1 ? "0," : "0\n"); }

            for (int x = 0; x < etapeLength; x++)
            { sb.Append(x < etapeLength - 1 ? "0," : "0\n"); }
            sb.Append("\n");

            sb.Append("</data>");
            sb.Append("</layer>");

            sb.Append("<objectgroup name=\"Object Layer 1\">");
            sb.Append("<object id=\"1\" name=\"Lusail Circuit\" x=\"-16\" y=\"64\" width=\"32\" height=\"32\">");
            sb.Append("<properties>");
            sb.Append("<property name=\"name\" value=\"Lusail Circuit\"/>");
            sb.Append("</properties>");
            sb.Append("</object>");
            sb.Append("<object id=\"2\" name=\"Lusail Circuit\" x=\"3486\" y=\"58\" width=\"32\" height=\"32\">");
            sb.Append("<properties>");
            sb.Append("<property name=\"name\" value=\"Lusail Circuit\"/>");
            sb.Append("</properties>");
            sb.Append("</object>");
            sb.Append("<object id=\"3\" name=\"MAPINFO\" x=\"0\" y=\"96\" width=\"32\" height=\"32\">");
            sb.Append("<properties>");
            sb.Append("<property name=\"RealKilometersLength\" value=\"11\"/> ");
            sb.Append("</properties>");
            sb.Append("</object>");
            sb.Append("</objectgroup>");
            sb.Append("</map>");
        }
        // Hands the finished text to SaveHelper with the static data, so the returned data and the
        // out text come from the same string.
        string mapTextRef = sb.ToString();

        SaveHelper.LoadStaticEtapeGatesAndMessages(staticData, mapTextRef);
        mapTextContent = mapTextRef;
        return staticData;
    }

    /// <summary>
    /// Both branches return the stored text; only head-to-head, daily challenge and tutorial games
    /// generate it on demand when it is missing. The &amp;&amp; binds tighter than ||, so
    /// IsTutorial alone is enough.
    /// </summary>
    public string GetEtapeMapFileText()
    {
        if (IsMultiplayer && (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode || Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode) || IsTutorial)
        {
            if (loadedEtapeDefinitionFileText == null)
                GenerateRandomEtapeStaticData();

            return loadedEtapeDefinitionFileText;
        }
        else
        {
            return loadedEtapeDefinitionFileText;
        }
    }

    public GameplayControllerHandlerGeneric GetAdaptee()
    { return Adaptee; }

    /// <summary>
    /// Career reads the selected stage on every call; multiplayer and tutorial build the stage
    /// once, cache it, and set SelectedWeather only when it is built.
    /// </summary>
    public EtapeData GetCorrectEtapeData()
    {
        if (IsMultiplayer || IsTutorial)
        {
            if (multiplayerEtapeDataCache != null)
                return multiplayerEtapeDataCache;
            else
            {
                if (multiplayerEtapeDataCache == null)
                {
                    // Mode checks run in a fixed order: generated stages first, then pack, clan,
                    // bike-parts and competition events, and finally the selected multi-event by
                    // tournament type.
                    if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode || Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode || IsTutorial)
                    {
                        GenerateRandomEtapeStaticData();
                        multiplayerEtapeDataCache = new EtapeData(dailyChallengeGeneratedEtapeStaticData);
                        SelectedWeather = multiplayerEtapeDataCache.StaticData.WeatherConfigReference;
                    }
                    else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingPackEvent)
                    {
                        multiplayerEtapeDataCache = new EtapeData(Singleton<GameDataManager>.Instance.MultiplayerStateData.FindPackEventEtapeData());
                        SelectedWeather = Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentPackEventData.StaticData.WeatherConfigReference;
                    }
                    else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingClanEvent)
                    {
                        multiplayerEtapeDataCache = new EtapeData(Singleton<GameDataManager>.Instance.MultiplayerStateData.FindClanEventEtapeData());
                        SelectedWeather = Singleton<GameDataManager>.Instance.MultiplayerStateData.FindClanEventWeatherConfigData();
                    }
                    else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingBikePartsEvent)
                    {
                        multiplayerEtapeDataCache = new EtapeData(Singleton<GameDataManager>.Instance.MultiplayerStateData.FindBikePartsEventEtapeData());
                        SelectedWeather = Singleton<GameDataManager>.Instance.MultiplayerStateData.FindBikePartsEventWeatherConfigData();
                    }
                    else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingCompetitionEvent)
                    {
                        multiplayerEtapeDataCache = new EtapeData(Singleton<GameDataManager>.Instance.MultiplayerStateData.FindCompetitionEventEtapeData());
                        SelectedWeather = Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentCompetitionEventData.StaticData.WeatherConfigReference;
                    }
                    else
                    {
                        multiplayerEtapeDataCache = new EtapeData(Singleton<GameDataManager>.Instance.MultiplayerStateData.FindMultiplayerEtapeData(Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData.TournamentType));
                        SelectedWeather = Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData.StaticData.WeatherConfigReference;
                    }
                }

                return multiplayerEtapeDataCache;
            }
        }
        else
        {
            // Also sets SelectedWeather on every career call, which is how the camera gets the
            // stage weather.
            EtapeData etapeData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().GetSelectedEtapeData();
            SelectedWeather = etapeData.StaticData.WeatherConfigReference;
            return etapeData;
        }
    }

    /// <summary>
    /// Needs ScenePrepared to have built GameCamera; does nothing before a handler exists.
    /// </summary>
    public void StartGame()
    {
        if (Adaptee != null)
        {
            Started = true;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            Adaptee.StartGame();
            GameCamera.SetDefaultCameraZoom();

            SendAnalytics("Start");
        }
    }

    /// <summary>
    /// Setting Dropped stops Update and LateUpdate from forwarding to the handler; a profile step
    /// named after the current mode is recorded even when there is no handler.
    /// </summary>
    public void Quit()
    {
        TDFScreenManager.SCREEN_TO_REDIRECT = TDFScreenManager.ScreenToRedirectType.NONE;

        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        Dropped = true;

        if (Adaptee != null)
        {
            Adaptee.Quit();

            SendAnalytics("Quit", true);
            GameplayUI.Instance.OverlayUI.SendFastForwardAnalytics();
        }

        PlayerProfile playerProfileRef = Singleton<PlayerProfile>.Instance;
        if (IsMultiplayer)
        {
            if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
                playerProfileRef.SetStepDone("OneOnOneQuit");
            else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
                playerProfileRef.SetStepDone("DailyQuit");
            else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingPackEvent)
                playerProfileRef.SetStepDone("NewMEQuit");
            else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingClanEvent)
                playerProfileRef.SetStepDone("ClanEventQuit");
            else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingBikePartsEvent)
                playerProfileRef.SetStepDone("PartsEventQuit");
            else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingCompetitionEvent)
                playerProfileRef.SetStepDone("CompMEQuit");
            else
                playerProfileRef.SetStepDone("OldMEQuit");
        }
        else
            playerProfileRef.SetStepDone("CareerStageQuit");
    }

    /// <summary>
    /// Sends design and social-platform events for the current mode, checking modes in the same
    /// order as GetCorrectEtapeData, and can advance daily tasks; nothing is sent during the
    /// mandatory tutorial.
    /// </summary>
    public void SendAnalytics(string eventName, bool sendTimeSpent = false, bool progressInCareer = false, bool handleWinLoseSpecifically = false, bool won = false)
    {
        if (TutorialController.IsMandatoryTutorialInProgress())
            return;

        if (IsMultiplayer)
        {
            if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
            {
                GameAnalytics.NewDesignEvent(eventName + ":HeadToHead");
                GameAnalytics.NewDesignEvent("GameplayCount:" + eventName + ":HeadToHead");
                Singleton<FacebookManager>.Instance.LogFacebookEvent("OneOnOne_" + eventName);

                // When handleWinLoseSpecifically is set, a win adds 1 to the in-a-row task and a
                // loss passes -1.
                if (handleWinLoseSpecifically)
                    Singleton<GameDataManager>.Instance.DailyTasksOfPlayer.HandleTask(DailyTaskType.WIN_X_ONE_ON_ONE_IN_A_ROW, won ? 1 : -1);
            }
            else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
            {
                DailyChallengeData dcData = Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentDailyChallengeData;

                if (dcData != null)
                {
                    GameAnalytics.NewDesignEvent(eventName + ":DailyChallengeId_" + dcData.StaticData.ChallengeID);

                    GameAnalytics.NewDesignEvent("GameplayCount:" + eventName + ":DailyChallenge");
                    Singleton<FacebookManager>.Instance.LogFacebookEvent("FinalSprint_" + eventName);

                    if (won)
                        Singleton<GameDataManager>.Instance.DailyTasksOfPlayer.HandleTask(DailyTaskType.WIN_X_DAILY_CHALLENGE, 1);
                }
            }
            else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingPackEvent)
            {
                PackEventData hsData = Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentPackEventData;
                if (hsData != null)
                {
                    GameAnalytics.NewDesignEvent("PackEvent:" + eventName);
                    if (sendTimeSpent)
                        GameAnalytics.NewDesignEvent("PackEvent:PlayTime", playingTimeCounter);

                    if (Singleton<GameDataManager>.Instance.PlayerStateData.BoughtStaminaRefill)
                        GameAnalytics.NewDesignEvent("PackEvent:RefillBoughtToPlay");

                    GameAnalytics.NewDesignEvent(eventName + ":PackEventId_" + hsData.StaticData.EventID);
                    
                    GameAnalytics.NewDesignEvent("GameplayCount:" + eventName + ":PackEvent");
                    Singleton<FacebookManager>.Instance.LogFacebookEvent("PackEvent_" + eventName);

                    if (won)
                        Singleton<GameDataManager>.Instance.DailyTasksOfPlayer.HandleTask(DailyTaskType.WIN_X_MULTI_EVENT, 1);
                }
            }
            else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingClanEvent)
            {
                ClanEventData hsData = Singleton<GameDataManager>.Instance.MultiplayerStateData.GetCurrentClanEvent(false);
                if (hsData != null)
                {
                    GameAnalytics.NewDesignEvent("ClanEvent:" + eventName);
                    if (sendTimeSpent)
                        GameAnalytics.NewDesignEvent("ClanEvent:PlayTime", playingTimeCounter);

                    if (Singleton<GameDataManager>.Instance.PlayerStateData.BoughtStaminaRefill)
                        GameAnalytics.NewDesignEvent("ClanEvent:RefillBoughtToPlay");

                    GameAnalytics.NewDesignEvent(eventName + ":ClanEventId_" + hsData.StaticDataReference.EventID);

                    GameAnalytics.NewDesignEvent("GameplayCount:" + eventName + ":ClanEvent");
                    Singleton<FacebookManager>.Instance.LogFacebookEvent("ClanEvent_" + eventName);
                }
            }
            else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingBikePartsEvent)
            {
                BikePartsEventData hsData = Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentBikePartsEventData;
                if (hsData != null)
                {
                    GameAnalytics.NewDesignEvent("BikePartsEvent:" + eventName);
                    if (sendTimeSpent)
                        GameAnalytics.NewDesignEvent("BikePartsEvent:PlayTime", playingTimeCounter);

                    if (Singleton<GameDataManager>.Instance.PlayerStateData.BoughtStaminaRefill)
                        GameAnalytics.NewDesignEvent("BikePartsEvent:RefillBoughtToPlay");

                    GameAnalytics.NewDesignEvent(eventName + ":BikePartsEventId_" + hsData.StaticData.EventID);

                    GameAnalytics.NewDesignEvent("GameplayCount:" + eventName + ":BikePartsEvent");
                    Singleton<FacebookManager>.Instance.LogFacebookEvent("BikePartsEvent_" + eventName);

                    if(won)
                        Singleton<GameDataManager>.Instance.DailyTasksOfPlayer.HandleTask(DailyTaskType.WIN_X_MULTI_EVENT, 1);
                }
            }
            else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingCompetitionEvent)
            {
                CompetitionEventData hsData = Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentCompetitionEventData;
                if (hsData != null)
                {
                    GameAnalytics.NewDesignEvent("CompEvent:" + eventName);
                    if (handleWinLoseSpecifically)
                        GameAnalytics.NewDesignEvent("CompEvent:Gameplay:" + (won ? "Won" : "Lost"));
                    if (sendTimeSpent)
                        GameAnalytics.NewDesignEvent("CompEvent:PlayTime", playingTimeCounter);

                    if (Singleton<GameDataManager>.Instance.PlayerStateData.BoughtStaminaRefill)
                        GameAnalytics.NewDesignEvent("CompEvent:RefillBoughtToPlay");

                    GameAnalytics.NewDesignEvent(eventName + ":CompEventId_" + hsData.StaticData.EventID + ":EtapeId_" + Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedEtapeId);

                    GameAnalytics.NewDesignEvent("GameplayCount:" + eventName + ":CompEvent");
                    Singleton<FacebookManager>.Instance.LogFacebookEvent("CompEvent_" + eventName);

                    if (won)
                        Singleton<GameDataManager>.Instance.DailyTasksOfPlayer.HandleTask(DailyTaskType.WIN_X_MULTI_EVENT, 1);
                }
            }
            else
            {
                MultiEventData hsData = Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData;
                if (hsData != null)
                {
                    GameAnalytics.NewDesignEvent("MultiEvent:" + eventName);
                    if (sendTimeSpent)
                        GameAnalytics.NewDesignEvent("MultiEvent:PlayTime", playingTimeCounter);

                    if (Singleton<GameDataManager>.Instance.PlayerStateData.BoughtStaminaRefill)
                        GameAnalytics.NewDesignEvent("MultiEvent:RefillBoughtToPlay");

                    GameAnalytics.NewDesignEvent(eventName + ":MultiEventId_" + hsData.StaticData.EventID + ":EtapeId_" + Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedEtapeId);
                    
                    GameAnalytics.NewDesignEvent("GameplayCount:" + eventName + ":MultiEvent");
                    Singleton<FacebookManager>.Instance.LogFacebookEvent("MultiEvent_" + eventName);

                    if (won)
                        Singleton<GameDataManager>.Instance.DailyTasksOfPlayer.HandleTask(DailyTaskType.WIN_X_MULTI_EVENT, 1);
                }
            }
        }
        else
        {
            CompetitionStateData data = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();

            if (data != null)
            {
                // A player with at least one in-app purchase is reported as a payer.
                bool isPayer = Singleton<GameDataManager>.Instance.PlayerStateData.InAppPurchasesMade > 0;
                int seasonIdx = Singleton<PlayerProfile>.Instance.GetSeasonNumber();
                string stepInfo = ":CompetitionId_" + data.StaticData.CompetitionId + ":EtapeId_" + data.GetSelectedEtapeData().StaticData.EtapeId;

                    float estimatedTeamPower = PlayerLeader != null && PlayerLeader.Team != null && PlayerLeader.Team.Data != null ? PlayerLeader.Team.Data.GetValue() : 0f;
                    // Seasons below 10 are padded to two digits and higher ones are grouped, so
                    // season 3 gives "CareerSeason_03" and season 12 gives "CareerSeason_10+".
                    GameAnalytics.NewDesignEvent((isPayer ? "Payer" : "NonPayer") + ":CareerSeason_" + (seasonIdx < 10 ? seasonIdx.ToString("00") : "10+") + ":" + eventName + stepInfo, estimatedTeamPower);
                    GameAnalytics.NewDesignEvent("TeamPower:CareerSeason_" + (seasonIdx < 10 ? seasonIdx.ToString("00") : "10+") + ":" + eventName + stepInfo);

                GameAnalytics.NewDesignEvent(eventName + stepInfo);

                GameAnalytics.NewDesignEvent("GameplayCount:" + eventName + ":Career");
                Singleton<FacebookManager>.Instance.LogFacebookEvent("CareerStage_" + eventName, null, data.GetSelectedEtapeData().StaticData.EtapeNumber, progressInCareer);

                if (won)
                    Singleton<GameDataManager>.Instance.DailyTasksOfPlayer.HandleTask(DailyTaskType.WIN_X_CAREER_STAGES, 1);
            }
        }

        // Cleared after every call that passes the tutorial check, so one stamina refill is
        // reported with one event only.
        Singleton<GameDataManager>.Instance.PlayerStateData.BoughtStaminaRefill = false;
    }

    public void TutorialActionDone()
    {
        Adaptee.TutorialActionDone();
    }

    /// <summary>
    /// Slows the race for the win celebration and schedules its end; skipped when head-to-head is
    /// played while a tutorial data object is active.
    /// </summary>
    public void PlayWinAnimation(Cyclist cyclist)
    {
        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode && IsMultiplayer && Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData != null)
            return;

        // Saved before the 0.5 override so EndWinAnimation can restore the player's own speed.
        fastForwardingBeforeWinAnimation = GetFastForwardingSpeed();
        GameplayUI.Instance.PlayWinAnimation();
        GameCamera.SetCameraFollowedCyclist(cyclist, false, true);
        GameCamera.PlayerWinZoomAnimation();
        SetFastForwardingSpeed(0.5f);
        // The delays below are unscaled, so the particles appear after 1 real second and the
        // animation ends after 5 real seconds, despite the 0.2 time scale.
        Time.timeScale = 0.2f;

        Coroutiner.CallMethodWithDelayUnscaled(() =>
        {
            if (winParticlesAnimation != null)
                winParticlesAnimation.SetActive(true);
        }, 1f);

        Coroutiner.CallMethodWithDelayUnscaled(() =>
        {
            EndWinAnimation(cyclist);
        }, 5f);
    }

    /// <summary>
    /// Undoes PlayWinAnimation: hides the particles, shows the win notification and restores time
    /// scale 1 and the saved fast-forward speed.
    /// </summary>
    void EndWinAnimation(Cyclist cyclist)
    {
        if (winParticlesAnimation != null)
            winParticlesAnimation.SetActive(false);

        // GameplayUI is checked because this runs from a delayed call that can fire after the UI
        // is gone.
        if (GameplayUI.Instance != null)
        {
            GameplayUI.Instance.ActionSelection.InGameWinNotificationController.ShowNotification(cyclist);
            GameplayUI.Instance.EndWinAnimation();
        }

        GameCamera.SetDefaultCameraZoom();
        Time.timeScale = 1f;
        SetFastForwardingSpeed(fastForwardingBeforeWinAnimation);
    }

    public List<Cyclist> FindVisibleCyclists(Cyclist teammatesOf = null, bool includeCyclist = true)
    {
        return Adaptee.FindVisibleCyclists(teammatesOf, includeCyclist);
    }

    public List<Cyclist> FindPlayerVisibleCyclists()
    {
        return Adaptee.FindPlayerVisibleCyclists();
    }

    /// <summary>
    /// Outside short modes, picks a mountain or flat scenario; the larger variant needs both a coin
    /// flip and a premium condition.
    /// </summary>
    void SelectProperScenarioType(int competitionId)
    {
        ScenarioType = ScenarioType.DEFAULT_AI;

        if (!IsPlayingShortGameplayMode)
        {
            // Roughly half of the draws from 0 to 1 fall below 0.5.
            bool big = UnityEngine.Random.Range(0f, 1f) < 0.5f;
            // Premium is true after the first season, or for any competition id other than the two
            // listed; in season 1 with one of those ids the result is always MOUNTAIN_ESCAPE or
            // FLAT_ESCAPE.
            bool premiumScenario = Singleton<PlayerProfile>.Instance.GetSeasonNumber() > 1 || (competitionId != 1001 && competitionId != 1011);

            bool mountainEtape = GetCorrectEtapeData().StaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN;
            if (mountainEtape)
            {
                if (big && premiumScenario)
                    ScenarioType = ScenarioType.MOUNTAIN_BIG_ESCAPE;
                else
                    ScenarioType = ScenarioType.MOUNTAIN_ESCAPE;
            }
            else
            {
                if (big && premiumScenario)
                    ScenarioType = ScenarioType.FLAT_PELOTON_SPEED_UP;
                else
                    ScenarioType = ScenarioType.FLAT_ESCAPE;
            }
        }

        // Tutorials always end with FLAT_ESCAPE, whatever was chosen above.
        if (IsTutorial)
        {
            ScenarioType = ScenarioType.FLAT_ESCAPE;
        }

        Debug.Log("Selected: " + ScenarioType.ToString());
    }
}
