/*
 * Runs the main menu scene: it chooses the opening screen, starts the tutorial, routes screen
 * changes and the back key, and shows the modals raised by the online layer. Awake reads the
 * static redirect target set before the scene loads, picks the screen the menu opens on, and
 * either hands off to an in-game tutorial scene or starts menu music and the delayed offer checks.
 * Start wires the profile and PlayliveManager callbacks to the modal handlers that appear later in
 * this class. Those modals are looked up by name and cached on first use. Every screen change
 * passes through one routine that sets the widgets, hides the HUD and starts the fade.
 */
using UnityEngine;
using System;
using System.Collections;
using Selrolor.Playlive.Entities;
using TdF.Player;
using FenvaLin.UI;
using System.Collections.Generic;
using Selrolor.Playlive.Services;
using TdF.ResourcesManagement.Loading;
using TdF.Localization;
using Zenject;
using UnityEngine.SceneManagement;
using Playlive;
using Selrolor.Playlive;
using Selrolor.TdF;
using GameAnalyticsSDK;
using FenvaLin.ResourcesManagement.Loading;
using Selrolor.CrossPromo.CrossPromoInternal;
using Selrolor.FenvaLin;

//
// Class encapsulates the game's core flow, initialization and behaviour.
//
public class TDFScreenManager : ScreenManager
{
    /// <summary>
    /// Target screen for the next menu load. It is set before a scene reload and read in Awake;
    /// NONE leaves the screen chosen by the base class.
    /// </summary>
    public enum ScreenToRedirectType
    {
        STAGE,
        MAIN,
        WEEKLY_EVENT,
        DAILY_CHALLENGE,
        HEAD_TO_HEAD,
        PACK_EVENT,
        COMPETITION_EVENT,
        BIKE_PARTS_EVENT,
        CLAN_EVENT,
        NONE
    }

    /// <summary>
    /// Storage sizes from a no-free-space report, kept so the popup can be shown once the next menu
    /// instance exists.
    /// </summary>
    public struct NoSpaceAvailableInfo
    {
        public ulong SpaceAvailable;
        public ulong SpaceNeeded;
    }

    public MainHUD topUI;
    public PlayliveBundleSceneLoader loginSceneLoader;

    /// <summary>
    /// Pending no-space report. It is static so it survives the scene reload, and InitializePopups
    /// clears it after showing it so it appears only once.
    /// </summary>
    private static NoSpaceAvailableInfo? _NoSpaceAvailableState;

    /// <summary>
    /// Static, so a value set before loading the menu scene is still there when the new instance
    /// runs Awake. Awake reads it but does not reset it.
    /// </summary>
    public static ScreenToRedirectType SCREEN_TO_REDIRECT = ScreenToRedirectType.NONE;

    public static bool TUTORIAL_ACTIVE = true;

    /// <summary>
    /// Cache fields for the lazy modal properties below; each stays null until its property first
    /// finds the modal.
    /// </summary>
    private DownloadAssetsModalController _DownloadAssetsModal;
    private LevelUpModalController _LevelUpModal;
    private RateAppModalController _RateAppModal;
    private AbstractModalController _SyncProgressModal;
    private AbstractModalController _NoInternetModal;
    private AbstractModalController _ServerErrorModal;
    private NoSpaceAvailableModalController _NoSpaceAvailableModal;
    private LeagueRewardsModal _LeagueRewardsModal;
    private BuyJerseyModal _BuyJerseyModal;
    private DisappearingMessageModal _DisappearingMessageModal;
    private IAPGrantedClaimModal _IAPGrantedClaimModal;
    private CareerTweetModal _CareerTweetModal;
    private AbstractModalController _MaintenancePopup;

    public AbstractScreen StageScreen;
    public AbstractScreen MainScreen;
    public AbstractScreen CareerScreen;
    public AbstractScreen EventsScreen;
    public AbstractScreen SpecialEventsScreen;
    public AbstractScreen TeamManagment;
    public AbstractScreen WeeklyEventScreen;
    public AbstractScreen DailyChallengeScreen;
    public AbstractScreen LeaguesScreen;
    public AbstractScreen ShopScreen;
    public AbstractScreen CyclistDetailScreen;
    public AbstractScreen WheelOfFortuneScreen;
    public AbstractScreen DailyTasksScreen;
    public AbstractScreen SettingsScreen;
    public AbstractScreen ClanScreen;

    public TeamSelectionWidget TeamWidget;
    public BoosterSelectionWidget BoostersWidget;
    public Animator AnimatorFade;

    /// <summary>
    /// Read only in Awake; when true and popups are allowed, a stamina offer check is scheduled
    /// five seconds after a non-tutorial menu entry.
    /// </summary>
    public static bool SHOW_STAMINA_OFFER = false;

    public TutorialController TutorialController;
    public GameObject Tutorial;

    /// <summary>
    /// Records whether an interstitial ad was needed on this entry to the menu, so Awake does not
    /// also show the rate-app popup.
    /// </summary>
    public bool AdDisplayedWhenEnteringOutgame = false;
    /// <summary>
    /// Static, so it stays true across later menu scene loads within the same process.
    /// </summary>
    private static bool launched;

    /// <summary>
    /// Write-only entry point that queues a no-space report for the next InitializePopups call.
    /// </summary>
    public static TDFScreenManager.NoSpaceAvailableInfo NoSpaceAvailableState
    {
        set
        {
            _NoSpaceAvailableState = (NoSpaceAvailableInfo?)value;
        }
    }

    /// <summary>
    /// Each modal property follows one pattern: fetch the modal from ModalManager by its name on
    /// first access, then cache it. If ModalManager.Instance is null the property returns null and
    /// tries again on the next access, so callers check for null.
    /// </summary>
    private DownloadAssetsModalController DownloadAssetsModal
    {
        get
        {
            if (_DownloadAssetsModal == null && ModalManager.Instance != null)
            {
                _DownloadAssetsModal = ModalManager.Instance.GetModal<DownloadAssetsModalController>("DownloadAssetsModal");
            }

            return _DownloadAssetsModal;
        }
    }
    private LevelUpModalController LevelUpModal
    {
        get
        {
            if (_LevelUpModal == null && ModalManager.Instance != null)
            {
                _LevelUpModal = ModalManager.Instance.GetModal<LevelUpModalController>("LevelUpModal");
            }

            return _LevelUpModal;
        }
    }
    public RateAppModalController RateAppModal
    {
        get
        {
            if (_RateAppModal == null && ModalManager.Instance != null)
            {
                _RateAppModal = ModalManager.Instance.GetModal<RateAppModalController>("RateAppModal");
            }

            return _RateAppModal;
        }
    }
    private AbstractModalController SyncProgressModal
    {
        get
        {
            if (_SyncProgressModal == null && ModalManager.Instance != null)
            {
                _SyncProgressModal = ModalManager.Instance.GetModal<AbstractModalController>("SyncProgressModal");
            }

            return _SyncProgressModal;
        }
    }
    private AbstractModalController NoInternetModal
    {
        get
        {
            if (_NoInternetModal == null && ModalManager.Instance != null)
            {
                _NoInternetModal = ModalManager.Instance.GetModal<AbstractModalController>("NoInternetModal");
            }

            return _NoInternetModal;
        }
    }
    private AbstractModalController ServerErrorModal
    {
        get
        {
            if (_ServerErrorModal == null && ModalManager.Instance != null)
            {
                _ServerErrorModal = ModalManager.Instance.GetModal<AbstractModalController>("ServerErrorModal");
            }

            return _ServerErrorModal;
        }
    }
    private NoSpaceAvailableModalController NoSpaceAvailableModal
    {
        get
        {
            if (_NoSpaceAvailableModal == null && ModalManager.Instance != null)
            {
                _NoSpaceAvailableModal = ModalManager.Instance.GetModal<NoSpaceAvailableModalController>("NoSpaceAvailableModal");
            }

            return _NoSpaceAvailableModal;
        }
    }
    public LeagueRewardsModal LeagueRewardsModal
    {
        get
        {
            if (_LeagueRewardsModal == null && ModalManager.Instance != null)
            {
                _LeagueRewardsModal = ModalManager.Instance.GetModal<LeagueRewardsModal>("LeagueRewardsModal");
            }

            return _LeagueRewardsModal;
        }
    }
    public BuyJerseyModal BuyJerseyModal
    {
        get
        {
            if (_BuyJerseyModal == null && ModalManager.Instance != null)
            {
                _BuyJerseyModal = ModalManager.Instance.GetModal<BuyJerseyModal>("BuyJerseyModal");
            }

            return _BuyJerseyModal;
        }
    }
    public DisappearingMessageModal DisappearingMessageModal
    {
        get
        {
            if (_DisappearingMessageModal == null && ModalManager.Instance != null)
            {
                _DisappearingMessageModal = ModalManager.Instance.GetModal<DisappearingMessageModal>("DisappearingMessageModal");
            }

            return _DisappearingMessageModal;
        }
    }
    public IAPGrantedClaimModal IAPGrantedClaimModal
    {
        get
        {
            if (_IAPGrantedClaimModal == null && ModalManager.Instance != null)
            {
                _IAPGrantedClaimModal = ModalManager.Instance.GetModal<IAPGrantedClaimModal>("IAPGrantedClaimModal");
            }

            return _IAPGrantedClaimModal;
        }
    }
    public CareerTweetModal CareerTweetModal
    {
        get
        {
            if (_CareerTweetModal == null && ModalManager.Instance != null)
            {
                _CareerTweetModal = ModalManager.Instance.GetModal<CareerTweetModal>("CareerTweetModal");
            }

            return _CareerTweetModal;
        }
    }
    private AbstractModalController MaintenancePopup
    {
        get
        {
            if (_MaintenancePopup == null && ModalManager.Instance != null)
            {
                _MaintenancePopup = ModalManager.Instance.GetModal<AbstractModalController>("MaintenancePopupModal");
            }

            return _MaintenancePopup;
        }
    }

    /// <summary>
    /// Activates every registered modal and screen object before any of them is used. It then
    /// resets the per-visit promo purchase counters and chooses the opening screen from
    /// SCREEN_TO_REDIRECT.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        for (int i = 0; i < ModalManager.Instance.modals.Count; i++)
        {
            ModalManager.Instance.modals[i].gameObject.SetActive(true);
        }
        for (int i = 0; i < screenList.Length; i++)
        {
            screenList[i].gameObject.SetActive(true);
        }
        AdDisplayedWhenEnteringOutgame = false;
        bool shouldCheckQuestPromo = false;
        GameDataManager.Instance.PlayerStateData.AmountOfPromosBoughtWithoutLeavingOutgame = 0;
        GameDataManager.Instance.PlayerStateData.AmountOfBikePromosBoughtWithoutLeavingOutgame = 0;

        // The step is read once and used both to gate the stage redirect and to decide which
        // tutorial part to start.
        int tutorialStep = PlayerProfile.Instance.GetTutorialStep();

        if (SCREEN_TO_REDIRECT != ScreenToRedirectType.NONE)
        {
            switch (SCREEN_TO_REDIRECT)
            {
                case ScreenToRedirectType.STAGE:
                    // The stage results path runs only when the tutorial is off or at step 10 or
                    // later. Steps 1 to 9 leave the opening screen to the tutorial logic further
                    // down.
                    if(!TutorialController.EnabledTutorial || tutorialStep >= 10)
                    {
                        // Every redirect case except MAIN asks the ads manager whether an
                        // interstitial is due for this target and stores the answer, which later
                        // blocks the rate-app prompt.
                        AdDisplayedWhenEnteringOutgame = AdsManager.Instance.CheckIfInterstitialIsNeeded(SCREEN_TO_REDIRECT);
                        (StageScreen as StagesScreen).ShowResultsIfNeeded();
                        currentScreen = StageScreen;
                        // Passing true makes the promotion check wait 7 seconds instead of 4 and
                        // marks it as coming after career play.
                        Coroutiner.StartCoroutine(CheckForPromotionsDelayed(true));
                        TeamWidget.DisableWidget(true);
                        shouldCheckQuestPromo = true;
                    }
                    break;

                case ScreenToRedirectType.MAIN:
                    currentScreen = MainScreen;
                    break;

                case ScreenToRedirectType.WEEKLY_EVENT:
                    AdDisplayedWhenEnteringOutgame = AdsManager.Instance.CheckIfInterstitialIsNeeded(SCREEN_TO_REDIRECT);
                    // Screen setup needs the selected event data, so it is skipped when the
                    // multiplayer state or the selection is missing; the weekly screen is still
                    // made current.
                    if (GameDataManager.Instance.MultiplayerStateData != null && GameDataManager.Instance.MultiplayerStateData.SelectedMultiEventData  != null)
                    {
                        (WeeklyEventScreen as WeeklyScreen).Setup(GameDataManager.Instance.MultiplayerStateData.SelectedMultiEventData.TournamentType);
                    }
                    currentScreen = WeeklyEventScreen;
                    Coroutiner.StartCoroutine(CheckForPromotionsDelayed());
                    shouldCheckQuestPromo = true;
                    break;

                case ScreenToRedirectType.DAILY_CHALLENGE:
                    AdDisplayedWhenEnteringOutgame = AdsManager.Instance.CheckIfInterstitialIsNeeded(SCREEN_TO_REDIRECT);
                    if (GameDataManager.Instance.MultiplayerStateData != null && GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData != null)
                    {
                        (DailyChallengeScreen as DailyChallengeScreen).Setup();
                    }
                    currentScreen = DailyChallengeScreen;
                    Coroutiner.StartCoroutine(CheckForPromotionsDelayed());
                    shouldCheckQuestPromo = true;
                    break;

                case ScreenToRedirectType.HEAD_TO_HEAD:
                    AdDisplayedWhenEnteringOutgame = AdsManager.Instance.CheckIfInterstitialIsNeeded(SCREEN_TO_REDIRECT);
                    currentScreen = LeaguesScreen;
                    Coroutiner.StartCoroutine(CheckForPromotionsDelayed());
                    shouldCheckQuestPromo = true;
                    break;

                case ScreenToRedirectType.PACK_EVENT:
                    AdDisplayedWhenEnteringOutgame = AdsManager.Instance.CheckIfInterstitialIsNeeded(SCREEN_TO_REDIRECT);
                    (EventsScreen as EventsScreen).ScrollToPackEventWindow = true;
                    currentScreen = EventsScreen;
                    Coroutiner.StartCoroutine(CheckForPromotionsDelayed());
                    shouldCheckQuestPromo = true;
                    break;

                case ScreenToRedirectType.CLAN_EVENT:
                    AdDisplayedWhenEnteringOutgame = AdsManager.Instance.CheckIfInterstitialIsNeeded(SCREEN_TO_REDIRECT);
                    (ClanScreen as ClanScreenController).ClanViewToFocusOnEnter = Selrolor.Social.Clans.ClanView.Event;
                    currentScreen = ClanScreen;
                    Coroutiner.StartCoroutine(CheckForPromotionsDelayed());
                    shouldCheckQuestPromo = true;

                    {
                        (ScreenManager.Instance as TDFScreenManager).topUI.BurgerMenuItemTapped(8);
                        // Shows the clan event results popup 0.1 seconds later, after the burger
                        // menu item has been tapped.
                        Coroutiner.CallMethodWithDelay(ScreenManager.Instance.ClanEventResultsPopup.Setup,0.1f);
                    }
                    break;

                case ScreenToRedirectType.BIKE_PARTS_EVENT:
                    AdDisplayedWhenEnteringOutgame = AdsManager.Instance.CheckIfInterstitialIsNeeded(SCREEN_TO_REDIRECT);
                    (EventsScreen as EventsScreen).ScrollToBikePartsEventWindow = true;
                    currentScreen = EventsScreen;
                    Coroutiner.StartCoroutine(CheckForPromotionsDelayed());
                    shouldCheckQuestPromo = true;
                    break;

                case ScreenToRedirectType.COMPETITION_EVENT:
                    AdDisplayedWhenEnteringOutgame = AdsManager.Instance.CheckIfInterstitialIsNeeded(SCREEN_TO_REDIRECT);
                    currentScreen = SpecialEventsScreen;
                    Coroutiner.StartCoroutine(CheckForPromotionsDelayed());
                    shouldCheckQuestPromo = true;
                    break;
            }
        }

        // Tutorial flags are cleared before evaluation, so only the part chosen for this step is
        // active.
        bool startTutorial = false;
        TutorialController.DisableAll();
        if (TutorialController.EnabledTutorial && ShouldStartOnTutorial(tutorialStep))
        {
            // RunProperTutorial returns true only when it leaves for the in-game tutorial scene,
            // and in that case the menu music and stamina offer are skipped.
            startTutorial = RunProperTutorial(tutorialStep);
        }

        if (!startTutorial)
        {
            SoundManager.Instance.LoadSounds("MainMenu");
            SoundManager.Instance.PlayMusic("OUTGAME_MUSIC");

            if (TDFScreenManager.SHOW_STAMINA_OFFER && ArePopupsAllowed())
            {
                Coroutiner.StartCoroutine(CheckForStaminaOfferDelayed());
            }
        }

        // Maintenance state is checked on every menu entry, whether or not a tutorial started.
        CheckPlayliveMaintenance();

        // The rate-app prompt needs a redirect that set shouldCheckQuestPromo, no interstitial on
        // this entry, no mandatory tutorial running, and popups allowed. It is shown 2 seconds
        // later and only for the listed win conditions.
        if (shouldCheckQuestPromo && AdDisplayedWhenEnteringOutgame == false && !TutorialController.IsMandatoryTutorialInProgress())
        {
            if (ArePopupsAllowed())
            {
                Coroutiner.CallMethodWithDelay(delegate
                {
                    RateAppHelper.Instance.ShowRateAppPopupIfNeeded(RateAppConditionType.GAMEPLAY_WIN_SUM, RateAppConditionType.GAMEPLAY_WIN_IN_ROW);
                }, 2f);
            }
        }
    }

    /// <summary>
    /// Popups are allowed only outside the mandatory tutorial, once the player profile exists and
    /// reports the delayed pack as received.
    /// </summary>
    public static bool ArePopupsAllowed()
    {
        return !TutorialController.IsMandatoryTutorialInProgress() &&
               PlayerProfile.Instance != null && PlayerProfile.Instance.WasDelayedPackReceived();
    }

    /// <summary>
    /// Waits five real-time seconds, so time scale does not matter, then decides on the stamina
    /// offer. It applies a lower ticket threshold, or a higher one combined with the ads condition,
    /// and then a cooldown. Example: with MaxTickets 10 and a second factor of 0.3, a player
    /// holding 3 tickets or fewer qualifies.
    /// </summary>
    IEnumerator CheckForStaminaOfferDelayed()
    {
        yield return new WaitForSecondsRealtime(5f);
        bool toShowOffer = false;

        if (GameDataManager.Instance.PlayerStateData.TourTickets <= GameDataManager.Instance.TourTicketStaticData.MaxTickets * GameDataManager.Instance.TourTicketStaticData.AppearStaminaOffer2)
        {
            toShowOffer = true;
        }
        else if (GameDataManager.Instance.PlayerStateData.TourTickets <= GameDataManager.Instance.TourTicketStaticData.MaxTickets * GameDataManager.Instance.TourTicketStaticData.AppearStaminaOffer1 && PlayerProfile.Instance.ShouldShowStaminaOfferForAds())
        {
            toShowOffer = true;
        }
        // Delay is a minute count (the TimeSpan takes hours, minutes, seconds). Example: with
        // Delay 30 and the last offer 10 minutes ago, the last offer time is later than now minus
        // 30 minutes, so the offer is suppressed.
        if (PlayerProfile.Instance.GetLastStaminaOfferTime() > ServerTime.Now - new TimeSpan(0, GameDataManager.Instance.TourTicketStaticData.Delay, 0))
        {
            toShowOffer = false;
        }
            
        if (toShowOffer)
        {
            StaminaOfferModal.Setup();
        }

    }

    /// <summary>
    /// Waits in real time (7 seconds after career play, otherwise 4) and then asks the player state
    /// to run its after-gameplay promotions.
    /// </summary>
    IEnumerator CheckForPromotionsDelayed(bool playedCareer = false)
    {
        if(playedCareer)
        {
            yield return new WaitForSecondsRealtime(7f);
        }
        else
        {
            yield return new WaitForSecondsRealtime(4f);
        }
        GameDataManager.Instance.PlayerStateData.CheckForPromotions(null, PromotionWhenToStart.AFTER_GAMEPLAY, playedCareer);
    }

    public void ToMainHub()
    {
        Change(MainScreen);
    }

    /// <summary>
    /// The tab index is stored in a static on the team screen before the change, so the screen can
    /// read it when it opens.
    /// </summary>
    public void ToTeam(int tabId)
    {
        TeamManagmentScreen.CURRENT_PAGE = tabId;
        Change(TeamManagment);
    }

    public void ToBike()
    {

    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void ToStage()
    {
        Change(StageScreen);
    }

    /// <summary>
    /// Sets the static redirect to MAIN before reloading the menu scene, so the new instance's
    /// Awake opens the main hub.
    /// </summary>
    public void ReloadMain()
    {
        SCREEN_TO_REDIRECT = TDFScreenManager.ScreenToRedirectType.MAIN;
        SceneRedirector.LoadScene("MainMenu", "menu-scene");
    }

    /// <summary>
    /// Initializes the wheel screen and wires all popup callbacks. The cross-promo entry runs 2
    /// seconds later, and launched is evaluated when that delegate runs, not when it is scheduled.
    /// </summary>
    public override void Start()
    {
        base.Start();

        (WheelOfFortuneScreen as WheelOfFortuneScreen).Init();

        InitializePopups();

        Coroutiner.CallMethodWithDelay(
            delegate
            {
                HandleCrossPromo(!launched, true);
            }, 2.0f);
        launched = true;
    }

    /// <summary>
    /// Leaving the menu scene reports the start of gameplay to cross-promo before base cleanup.
    /// </summary>
    public override void OnDestroy()
    {
        HandleCrossPromo(false, false);
        base.OnDestroy();
    }

    /// <summary>
    /// Sends cross-promo notices only when popups are allowed, no mandatory tutorial is running and
    /// the cross-promo instance exists. Entering with isLaunch true ends the safety blockage and
    /// reports a launch; entering otherwise reports finished gameplay; leaving reports started
    /// gameplay.
    /// </summary>
    void HandleCrossPromo(bool isLaunch, bool entering)
    {
        if (entering)
        {
            if (!isLaunch)
            {
                if (ArePopupsAllowed() && 
                    !TutorialController.IsMandatoryTutorialInProgress() && 
                    Selrolor.CrossPromo.SelrolorCrossPromo.Instance != null)
                {
                    Selrolor.CrossPromo.SelrolorCrossPromo.Instance.GameplayFinished();
                }
            }
            else
            {
                if (ArePopupsAllowed() &&
                    !TutorialController.IsMandatoryTutorialInProgress() &&
                    Selrolor.CrossPromo.SelrolorCrossPromo.Instance != null)
                {
                    Selrolor.CrossPromo.SelrolorCrossPromo.Instance.SetSafetyBlockageEnd();
                    Selrolor.CrossPromo.SelrolorCrossPromo.Instance.GameLaunched();
                }
            }
        }
        else
        {
            if (ArePopupsAllowed() &&
                !TutorialController.IsMandatoryTutorialInProgress() &&
                Selrolor.CrossPromo.SelrolorCrossPromo.Instance != null)
            {
                Selrolor.CrossPromo.SelrolorCrossPromo.Instance.GameplayStarted();
            }
        }
    }

    /// <summary>
    /// The model-based overload plays the select sound and calls the base change directly, so it
    /// skips the widget and booster handling in ChangeWithoutSound.
    /// </summary>
    public override void Change(AbstractScreen _screen, ScreenModel _params)
    {
        SoundManager.Instance.PlaySound("MENU_SELECT");

        base.Change(_screen, _params);
        hideUI();
        AnimatorFade.SetTrigger("TransitionIn");
    }

    /// <summary>
    /// The single-argument change goes through the callback overload with an empty list, so it gets
    /// both the sound and the widget handling.
    /// </summary>
    public override void Change(AbstractScreen _screen)
    {
        Change(_screen, new List<Action>());
    }

    public override void Change(AbstractScreen _screen, List<Action> callbacks)
    {
        SoundManager.Instance.PlaySound("MENU_SELECT");

        ChangeWithoutSound(_screen, callbacks);
    }

    /// <summary>
    /// Shared change path. It passes the team widget whether the target is one of six screens
    /// (stage, shop, wheel, clan, daily tasks, settings), closes an open boosters widget, and then
    /// changes screen. It hides the HUD and fires the fade-in trigger; startTransitionIn later
    /// updates the HUD and fades out.
    /// </summary>
    public void ChangeWithoutSound(AbstractScreen _screen, List<Action> callbacks = null)
    {
        TeamWidget.DisableWidget(_screen == StageScreen || 
                                 _screen == ShopScreen ||
                                 _screen == WheelOfFortuneScreen ||
                                 _screen == ClanScreen ||
                                 _screen == DailyTasksScreen ||
                                 _screen == SettingsScreen);

        if (BoostersWidget.IsOpened)
        {
            BoostersWidget.CloseClicked();
        }

        base.Change(_screen, callbacks);
        hideUI();
        AnimatorFade.SetTrigger("TransitionIn");
    }

    /// <summary>
    /// Base hook at the midpoint of a transition: refreshes the HUD for the screen that is now
    /// current, then fades back out.
    /// </summary>
    public override void startTransitionIn()
    {
        topUI.updateHUD(currentScreen);

        AnimatorFade.SetTrigger("TransitionOut");
    }

    public void refreshUI()
    {
        topUI.refresh();
    }
    public void hideUI()
    {
        topUI.hideHUD();
    }
    public void updateUI()
    {
        topUI.updateHUD(currentScreen);
    }

    /// <summary>
    /// Escape, which Unity also reports for the Android back button, is handled in priority order.
    /// On the clan screen, the clan screen gets the key first and the menu returns to main only if
    /// it does not consume it. On other screens nothing happens while the mandatory tutorial or an
    /// interactive element is active. Otherwise an open boosters widget and then an open team
    /// widget each take the key before the previous screen is shown.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (currentScreen == ClanScreen)
            {
                if (!ElementEnabled && !(ClanScreen as ClanScreenController).HandleBackButton())
                    Change(MainScreen);
            }
            else
            {
                if (TutorialController.IsMandatoryTutorialInProgress() || ElementEnabled)
                {
                    return;
                }

                if (BoostersWidget.IsOpened)
                {
                    BoostersWidget.HandleBackButton();
                    return;
                }

                if (TeamWidget.IsOpened)
                {
                    TeamWidget.HandleBackButton();
                    return;
                }

                CustomPrevScreen();
            }
        }

    }

    /// <summary>
    /// Maps the saved step to one tutorial flag: 1 in-game I, 2–3 out-game I, 4 in-game II, 5–6
    /// out-game II, 7 in-game III, 8–9 out-game III. Any other step, such as 0 or 10, disables the
    /// tutorial on the controller and returns false.
    /// </summary>
    private bool ShouldStartOnTutorial(int tutorialStep)
    {
        bool shouldStartOnTutorial = true;
        if(tutorialStep == 1)
        {
            TutorialController.INGAME_TUTORIAL_I = true;
        }
        else if(tutorialStep == 3 || tutorialStep == 2)
        {
            TutorialController.OUTGAME_TUTORIAL_I = true;
        }
        else if(tutorialStep == 4)
        {
            TutorialController.INGAME_TUTORIAL_II = true;
        }
        else if(tutorialStep == 5 || tutorialStep == 6)
        {
            TutorialController.OUTGAME_TUTORIAL_II = true;
        }
        else if(tutorialStep == 7)
        {
            TutorialController.INGAME_TUTORIAL_III = true;
        }
        else if(tutorialStep == 8 || tutorialStep == 9)
        {
            TutorialController.OUTGAME_TUTORIAL_III = true;
        }
        else
        {
            shouldStartOnTutorial = false;
            this.TutorialController.EnabledTutorial = false;
        }

        return shouldStartOnTutorial;
    }

    /// <summary>
    /// Finishes every pending training and upgrade before the tutorial runs. For an in-game part it
    /// loads the tutorial race and returns true; for an out-game part it shows the overlay on the
    /// main screen and returns false.
    /// </summary>
    private bool RunProperTutorial(int tutorialStep)
    {
        Singleton<TrainingManager>.Instance.SpeedUpAllExistingTrainings();
        Singleton<BikeManager>.Instance.SpeedUpAllExistingUpgrades();
        Singleton<ActionsLevelingManager>.Instance.SpeedUpAllExistingUpgrades();

        if (TutorialController.INGAME_TUTORIAL_I)
        {
            FacebookManager.Instance.LogFacebookEvent("TutorialStarted");
            GameAnalytics.NewDesignEvent("Tutorial:Started");
            GameAnalytics.NewDesignEvent("Tuto:app_start");
        }

        FacebookManager.Instance.LogFacebookEvent("TutorialBigStepStarted", null, tutorialStep);

        if (TutorialController.INGAME_TUTORIAL_I || TutorialController.INGAME_TUTORIAL_II || TutorialController.INGAME_TUTORIAL_III || TutorialController.INGAME_TUTORIAL_IV || TutorialController.INGAME_TUTORIAL_V)
        {
            if (TutorialController.INGAME_TUTORIAL_III)
            {
                // Uses the first team. If no silver cyclist is found there, one is built from the
                // first bought cyclist with silver league level and placed with ReplaceCyclist(0,
                // 2, …) only when its static data was found.
                CyclistData cyclistData = GameDataManager.Instance.PlayerStateData.TeamDataList[0].Cyclists.Find(c => c.StaticData.LeagueLevel == LeagueCategory.SILVER);
                if(cyclistData == null)
                {
                    //No Silver Cyclist in my Team -> Replace Position with available Silver cyclist or dummy one
                    var cyclistIds = PlayerInventory.Instance.BoughtCyclistsIds;
                    cyclistData = new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(cyclist => cyclistIds.Contains(cyclist.CyclistId) && cyclist.LeagueLevel == LeagueCategory.SILVER), null);
                    if (cyclistData != null && cyclistData.StaticData != null)
                    {
                        GameDataManager.Instance.PlayerStateData.ReplaceCyclist(0,2, cyclistData);
                    }
                }

                // For this tutorial part, every sprinter in the first team becomes a selected
                // leader and every other cyclist is cleared.
                for (int i = 0; i < GameDataManager.Instance.PlayerStateData.TeamDataList[0].Cyclists.Count; i++)
                {
                    GameDataManager.Instance.PlayerStateData.TeamDataList[0].Cyclists[i].IsPlayerSelectedLeader = GameDataManager.Instance.PlayerStateData.TeamDataList[0].Cyclists[i].StaticData.Type == CyclistType.SPRINTER;
                }
            }

            // Hides the tutorial overlay and the menu object before loading, so the menu does not
            // stay interactive while the competition data loads.
            Tutorial.SetActive(false);
            gameObject.SetActive(false);
            GameDataManager.Instance.CareerStateData.InitInside();
            GameDataManager.Instance.CareerStateData.SetSelectedCompetition(Globals.TUTORIAL_COMPETITION_ID);
            // The gameplay scene loads only inside the data-loaded callback. The tutorial
            // competition is started with a fresh team only if it is not already in progress, and
            // its current stage is then selected.
            GameDataManager.Instance.CareerStateData.GetSelectedCompetition()
                .LoadDynamicData(() =>
                {
                    var selectedCompetition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
                    if (!selectedCompetition.IsInProgress)
                    {
                        selectedCompetition.InitializeWithTeam(new TeamData(null, true));
                    }

                    selectedCompetition.SelectedEtapeId = selectedCompetition.CurrentEtapeId;
                    SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
                });

            var tutorialID = TutorialController.INGAME_TUTORIAL_I ? 1 :
                             TutorialController.INGAME_TUTORIAL_II ? 2 :
                             TutorialController.INGAME_TUTORIAL_III ? 3 :
                             TutorialController.INGAME_TUTORIAL_IV ? 4 : 5;

            GameAnalytics.NewDesignEvent("Tutorial:BeforeIngame_" + tutorialID);
            return true;
        }

        // Out-game parts set currentScreen directly instead of calling Change, so no sound or fade
        // plays during Awake.
        if (TutorialController.OUTGAME_TUTORIAL_I)
        {
            Tutorial.SetActive(true);
            currentScreen = MainScreen;
            TutorialController.UpdateTutorial(GlobalTutorialStep.OUTGAME_I);
            TutorialController.ShowResultScreenIfNeeded(tutorialStep);
        }
        else if (TutorialController.OUTGAME_TUTORIAL_II)
        {
            Tutorial.SetActive(true);
            currentScreen = MainScreen;
            TutorialController.UpdateTutorial(GlobalTutorialStep.OUTGAME_II);
            TutorialController.ShowResultScreenIfNeeded(tutorialStep);
        }
        else if (TutorialController.OUTGAME_TUTORIAL_III)
        {
            Tutorial.SetActive(true);
            currentScreen = MainScreen;
            TutorialController.UpdateTutorial(GlobalTutorialStep.OUTGAME_III);
            TutorialController.ShowResultScreenIfNeeded(tutorialStep);
        }

        return false;
    }

    /// <summary>
    /// Hooks this instance into profile, progress and PlayliveManager.Instance events. Each
    /// assignment replaces any earlier handler, so the latest menu instance receives them. Any
    /// no-space report queued before the scene loaded is then shown.
    /// </summary>
    void InitializePopups()
    {
        PlayerProfile.Instance.LevelUpCallback = delegate (int levelReached, ItemsCollection rewards, Action callback, int stamina)
        {
            print("LEVEL UP");
            LevelUpModal.PrepareToShow(levelReached, rewards, callback, stamina);
            OpenInteractiveElement(LevelUpModal);
        };

        // The sync modal opens 0.5 seconds after sync starts and is closed 2 seconds after sync
        // completes, so short syncs still show it briefly.
        PlayerProgress.OnSynchronizingCallback = delegate ()
        {
            Coroutiner.CallMethodWithDelay(delegate ()
            {
                OpenInteractiveElement(SyncProgressModal);
            }, 0.5f);
        };

        PlayerProgress.SynchronizationCompleteCallback = delegate ()
        {
            Coroutiner.CallMethodWithDelay(delegate ()
            {
                // Both branches close the modal; when the component is disabled its object is also
                // deactivated.
                if(SyncProgressModal.enabled == true)
                {
                    SyncProgressModal.Close();
                }
                else
                {
                    SyncProgressModal.Close();
                    SyncProgressModal.gameObject.SetActive(false);
                }
            }, 2f);
        };

        PlayliveManager.Instance.OnSessionExpiredException = () =>
        {
            OnSessionExpired();
        };

        PlayliveManager.Instance.OnInternetConnectionLost = () =>
        {
            OnInternetConnectionLost();
        };

        PlayliveManager.Instance.OnInternetConnectionRestored = () =>
        {
            OnInternetConnectionRestored();
        };

        PlayliveManager.Instance.OnServerErrorException = (string param) =>
        {
            OnServerError(param);
        };

        PlayliveManager.Instance.OnServerBusyErrorException = () =>
        {
            OnServerBusyError();
        };

        PlayliveManager.Instance.OnDownloadStarted = (IPlayliveDownloader downloader) =>
        {
            OnDownloadStarted(downloader);
        };

        PlayliveManager.Instance.OnNoFreeSpaceOnDevice = (ulong spaceNeeded, ulong spaceAvailable) =>
        {
            ShowNoSpaceAvailablePopup(spaceNeeded, spaceAvailable);
        };

        if (_NoSpaceAvailableState != null && _NoSpaceAvailableState.HasValue == true)
        {
            NoSpaceAvailableInfo state = _NoSpaceAvailableState.Value;
            _NoSpaceAvailableState = null;

            ShowNoSpaceAvailablePopup(state.SpaceNeeded, state.SpaceAvailable);
        }
    }

    /// <summary>
    /// Does nothing if the download modal cannot be found; otherwise it gives the modal the
    /// downloader before opening it, so the modal can report progress and retry.
    /// </summary>
    private void OnDownloadStarted(IPlayliveDownloader downloader)
    {
        if (DownloadAssetsModal != null)
        {
            DownloadAssetsModal.SetDownloader(downloader);
            OpenInteractiveElement(DownloadAssetsModal);
        }
    }

    /// <summary>
    /// Only an empty or null team name sends the player to the naming flow.
    /// </summary>
    internal void SelectTeamName()
    {
        if (string.IsNullOrEmpty(PlayerProfile.Instance.UniqueTeamName))
        {
            GoToTeamNameChangeScreen();
        }
    }

    /// <summary>
    /// Shows the waiting popup before the login scene loader starts, covering the load.
    /// </summary>
    public void GoToTeamNameChangeScreen()
    {
        Helpers.ShowWaitingPopup(true);
        loginSceneLoader.StartLoading();
    }

    /// <summary>
    /// Uses activeInHierarchy, so the modal counts as hidden when any parent is inactive.
    /// </summary>
    public bool ErrorPopupVisible()
    {
        return ServerErrorModal != null && ServerErrorModal.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// A null parameter leaves the extra error label empty.
    /// </summary>
    public void ShowServerErrorPopup()
    {
        OnServerError(null);
    }

    private void ShowNoSpaceAvailablePopup(ulong spaceNeeded, ulong spaceAvailable)
    {
        if (NoSpaceAvailableModal != null)
        {
            NoSpaceAvailableModal.Init(spaceNeeded, spaceAvailable);

            OpenInteractiveElement(NoSpaceAvailableModal);
        }
    }

    private void OnServerBusyError()
    {
        OnServerError("Server busy");
    }

    /// <summary>
    /// Content is filled only when the modal is a GenericInformationPopup; other modal types open
    /// as they are. Example: a busy server passes "Server busy" and the extra label reads "error:
    /// Server busy". The body ends with the player's team name inside a rich-text color tag.
    /// </summary>
    private void OnServerError(string param)
    {
        if (ServerErrorModal)
        {
            if(ServerErrorModal is GenericInformationPopup)
            {
                (ServerErrorModal as GenericInformationPopup).SetAdditionalTextLabel(param != null ? "error: " + param : string.Empty);
                (ServerErrorModal as GenericInformationPopup).Setup(
                    LocalizationManager.Instance.GetLocalizedString("ID_SERVER_ERROR_POPUP_HEADER"),
                    LocalizationManager.Instance.GetLocalizedString("ID_SERVER_ERROR_POPUP_DESCRIPTION") + "\n" +
                    LocalizationManager.Instance.GetLocalizedString("ID_YOUR_ID") + " <color=#FF9900FF>" +
                    PlayerProfile.Instance.UniqueTeamName + "</color>",
                    LocalizationManager.Instance.GetLocalizedString("ID_LOGIN_OK_BTN"));
            }

            OpenInteractiveElement(ServerErrorModal);
        }
    }

    /// <summary>
    /// An expired session returns to the start scene through SceneRedirector.
    /// </summary>
    private void OnSessionExpired()
    {
        SceneRedirector.LoadScene("StartScene", null);
    }

    private void OnInternetConnectionLost()
    {
        if (NoInternetModal != null)
        {
            OpenInteractiveElement(NoInternetModal);
        }
    }

    /// <summary>
    /// Closes the no-internet modal and, if a download modal is showing, restarts the download that
    /// the lost connection interrupted.
    /// </summary>
    private void OnInternetConnectionRestored()
    {
        if (NoInternetModal != null)
        {
            NoInternetModal.Close();
        }
        if (DownloadAssetsModal != null && DownloadAssetsModal.isActiveAndEnabled)
        {
            DownloadAssetsModal.RetryDownload();
        }
    }

    /// <summary>
    /// Refreshes and opens the leagues screen only when one-on-one play is available and both
    /// league and head-to-head data are initialized; otherwise the call does nothing.
    /// </summary>
    public void GoToLeagues()
    {
        if (PlayerInventory.IsOneOneOneAvailable() && PlayliveManager.Instance.AllLeaguesDataInitialized() && PlayliveManager.Instance.AllHeadToHeadDataInitialized())
        {
            (LeaguesScreen as HeadToHeadLeaguesScreen).Refresh();
            Change(LeaguesScreen);
        }
    }

    /// <summary>
    /// Runs two checks: a coroutine for service maintenance that ends in ShowMaintenancePopup, and
    /// a game maintenance query that ends in ShowReloadGameNeededPopup.
    /// </summary>
    public void CheckPlayliveMaintenance()
    {
        Coroutiner.StartCoroutine(PlayliveManager.Instance.GetPlayliveMaintenanceInfo(ShowMaintenancePopup));
        PlayliveManager.Instance.GetGameMaintenanceInfo(ShowReloadGameNeededPopup, false);
    }

    /// <summary>
    /// Only one popup is shown, in priority order: forced update, then game maintenance, then
    /// reload. Both buttons of each confirm modal take the same action, so the player can only
    /// proceed.
    /// </summary>
    private void ShowReloadGameNeededPopup(bool gameMaintenanceOngoing, bool forceUpdateNeeded, bool reloadNeeded)
    {
        if (forceUpdateNeeded)
        {
            string header = LocalizationManager.Instance.GetLocalizedString("ID_UPDATE_REQUIRED_TITLE");
            string body = LocalizationManager.Instance.GetLocalizedString("ID_UPDATE_REQUIRED_BODY");
            string button = LocalizationManager.Instance.GetLocalizedString("ID_UPDATE_REQUIRED_BUTTON");

            ConfirmModal.Setup(
                header,
                body,
                button,
                button,
                (quit) =>
                {
                    Application.OpenURL(Globals.RATE_APP_LINK);
                    Application.Quit();
                });
        }
        else if (gameMaintenanceOngoing)
        {
            bool shortMaintenance = PlayliveControllerAttacher.IsMaintenanceShort(PlayliveManager.Instance.GameMaintenanceStartDate, PlayliveManager.Instance.GameMaintenanceEndDate);
            string body = string.Empty;
            if (shortMaintenance)
            {
                // Minutes round down after adding one. Example: 4.5 minutes left gives (int)5.5 =
                // 5.
                int minutes = (int)(1 + (PlayliveManager.Instance.GameMaintenanceEndDate - ServerTime.UtcNow).TotalMinutes);
                body = string.Format(LocalizationManager.Instance.GetLocalizedString("ID_SHORT_MAINTENANCE_BODY"), minutes.ToString());
            }
            else
            {
                // Uses the hours component of the remaining time plus one. Example: 3 hours 20
                // minutes left shows 4.
                int hours = 1 + (PlayliveManager.Instance.GameMaintenanceEndDate - ServerTime.UtcNow).Hours;
                body = string.Format(LocalizationManager.Instance.GetLocalizedString("ID_MAINTENANCE_BREAK_BODY"), hours.ToString());
            }

            string header = LocalizationManager.Instance.GetLocalizedString("ID_MAINTENANCE_BREAK_TITLE");
            string button = LocalizationManager.Instance.GetLocalizedString("ID_MAINTENANCE_BREAK_BUTTON");

            ConfirmModal.Setup(
                header,
                body,
                button,
                button,
                (quit) =>
                {
                    Application.OpenURL("https://community.example/game-news");
                    Application.Quit();
                });
        }
        else if (reloadNeeded)
        {
            string header = LocalizationManager.Instance.GetLocalizedString("ID_GAME_RELOAD_NEEDED_TITLE");
            string body = LocalizationManager.Instance.GetLocalizedString("ID_GAME_RELOAD_NEEDED_DESCRIPTION");
            string button = LocalizationManager.Instance.GetLocalizedString("ID_GAME_RELOAD");

            ConfirmModal.Setup(
                header,
                body,
                button,
                button,
                (reload) =>
                {
                    // Clears the loaded flags and the resources initializer, and saves the flag
                    // that asks for a static-data download check. The start scene then reloads
                    // everything before returning to the main hub through the MAIN redirect.
                    GameDataManager.Instance.isStaticDataLoaded = false;
                    GameDataManager.Instance.isDynamicDataLoaded = false;
                   
                    TDFScreenManager.SCREEN_TO_REDIRECT = TDFScreenManager.ScreenToRedirectType.MAIN;

                    PlayliveManager.ResourcesInitializer = null;
                    Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA = true;
                    PlayerPrefs.SetString("NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_ASSET_VERSION_KEY", "1");
                    PlayerPrefs.Save();
                    SceneManager.LoadScene("StartScene");
                });
        }
    }

    /// <summary>
    /// With no end time in the registry, the end defaults to 15 minutes after server UTC now.
    /// Remaining time is measured against the device UTC clock, and the text uses the same minutes
    /// or hours rule as the game maintenance popup. Confirming opens the news page and quits.
    /// </summary>
    private void ShowMaintenancePopup(bool maintenanceOngoing)
    {
        if (maintenanceOngoing && MaintenancePopup != null)
        {
            var endTime = ServerTime.UtcNow + new System.TimeSpan(0, 15, 0);
            if (Registry.ServerMaintenance != null && Registry.ServerMaintenance.Info != null)
            {
                endTime = Registry.ServerMaintenance.Info.EndTime;
            }
            bool shortMaintenance = PlayliveControllerAttacher.IsMaintenanceShort(System.DateTime.UtcNow, endTime);
            string body = string.Empty;
            if (shortMaintenance)
            {
                int minutes = (int)(1 + (endTime - System.DateTime.UtcNow).TotalMinutes);
                body = string.Format(LocalizationManager.Instance.GetLocalizedString("ID_SHORT_MAINTENANCE_BODY"), minutes.ToString());
            }
            else
            {
                int hours = 1 + (endTime - System.DateTime.UtcNow).Hours;
                body = string.Format(LocalizationManager.Instance.GetLocalizedString("ID_MAINTENANCE_BREAK_BODY"), hours.ToString());
            }
            MaintenancePopup.SetBodyText(body);
            MaintenancePopup.confirmCallback = () =>
            {
                Application.OpenURL("https://community.example/game-news");
                Application.Quit();
            };
            MaintenancePopup.Open();
        }
    }
}
