/*
 * Drives the top HUD bar: currency and stamina, level and XP, player name and avatar, the
 * claimable-upgrades badge, the shop badge, the burger button and the side menu. It also turns
 * menu and button taps into screen changes through the shared TDFScreenManager. Start hooks the
 * currency event and screen-enter notifications. Update polls the burger icon every frame,
 * recounts claimable upgrades about once a second, and updates the side menu only after a short
 * delay following each screen change. Clan entry first runs an asynchronous membership lookup,
 * then loads clan history, then reports (inClan, toMarket) to a callback that picks the clan view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using Selrolor.Social.Clans;
using Selrolor.TdF;
using TdF;
using TdF.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.CrossPromo.CrossPromoInternal;

public class MainHUD : MonoBehaviour
{
	[SerializeField]
	private RectTransform topPanelContainer;

	[SerializeField]
	private GameObject defaultBurgerIcon;

	[SerializeField]
	private GameObject backButtonBurgerIcon;

	[SerializeField]
	private LevelXpController levelXpController;

	[SerializeField]
	private TextMeshProUGUI playerName;

	[SerializeField]
	private GameObject facebookButton;

	[SerializeField]
	private Image facebookConnectedPlayerAvatar;

	[SerializeField]
	private StaminaController staminaController;

	[SerializeField]
	private CurrencyController currencyController;

	[SerializeField]
	private GameObject shopButtonNotification;

	[SerializeField]
	private List<GameObject> itemsToHideForTutorial;

	[SerializeField]
	private GameObject tutorialGlow;

	[SerializeField]
	private GameObject tutorialGlowBurger;

	[SerializeField]
	private GameObject tutorialGlowDailyTasks;

	[SerializeField]
	private GameObject tutorialGlowTeamWidgetButton;

	[SerializeField]
	private GameObject sideMenuParent;

	[SerializeField]
	private GameObject trainingsToClaimRedExclamation;

	[SerializeField]
	private TextMeshProUGUI trainingsAwaitingCountLabel;

	/// <summary>
	/// Set by Build, so updateHUD hooks the profile level callback only on its first call.
	/// </summary>
	private bool isBuilt;

	/// <summary>
	/// Reused buffer that GetClanInfo clears and fills with member profiles before its callback
	/// reads them. Clan history is loaded only when this list holds at least one member.
	/// </summary>
	private List<Profile> temporaryClanMembersList = new List<Profile>();

	private float tutorialUpdateTimer = 0.5f;

	/// <summary>
	/// Each time this reaches zero in Update, it resets to 1 second and the upgrades badge is
	/// recounted, so the count is polled roughly once per second.
	/// </summary>
	private float pinUpdateTimer = 1f;

	/// <summary>
	/// Delay before the side menu is shown or hidden. It starts at 0.5, so the first check runs
	/// shortly after startup, and ScreenChangeDetected sets it again to 0.6 or 0.1 seconds.
	/// </summary>
	private float sideMenuChangeTimer = 0.5f;

	private void Start()
	{
		// Keeps the currency and stamina labels current whenever the currency event fires.
		// OnDisable removes this handler.
		UpdateCurrencyUI.RemoveCurrencyOnClanCreation += RefreshCurrency;
		// Passing false makes the badge reflect the current promotion and cyclist-pack state.
		ShowShopNotificationIfNeeded(wentToStore: false);
		playerName.text = Singleton<PlayerProfile>.Instance.UniqueTeamName;
		// If logged in with a picture, the avatar replaces the button. If there is no usable
		// picture or no login, the button is shown instead.
		if (Singleton<FacebookManager>.Instance != null && Singleton<FacebookManager>.Instance.IsLoggedIn)
		{
			facebookButton.gameObject.SetActive(value: false);
			facebookConnectedPlayerAvatar.gameObject.SetActive(value: true);
			// The as cast yields null when the picture is not a Texture2D, and the next check
			// handles that the same as having no picture.
			Texture2D texture2D = Singleton<FacebookManager>.Instance.GetProfilePicture() as Texture2D;
			if (!(texture2D != null))
			{
				facebookButton.gameObject.SetActive(value: true);
				facebookConnectedPlayerAvatar.gameObject.SetActive(value: false);
			}
			else
			{
				// The sprite rect spans the whole texture, so a 128x128 picture gives a 128x128
				// rect.
				facebookConnectedPlayerAvatar.sprite = Sprite.Create(texture2D, new Rect(0f, 0f, texture2D.width, texture2D.height), new Vector2(texture2D.width, texture2D.height));
				facebookConnectedPlayerAvatar.preserveAspect = false;
			}
		}
		else
		{
			facebookButton.gameObject.SetActive(value: true);
			facebookConnectedPlayerAvatar.gameObject.SetActive(value: false);
		}
		// Every screen enter sets sideMenuChangeTimer again through ScreenChangeDetected.
		ScreenManager.Instance.SubscribeToScreenEnter(ScreenChangeDetected);
	}

	private void OnDisable()
	{
		UpdateCurrencyUI.RemoveCurrencyOnClanCreation -= RefreshCurrency;
	}

	private void Update()
	{
		TDFScreenManager tDFScreenManager = ScreenManager.Instance as TDFScreenManager;
		// The timer only counts while it is positive, so ScreenChangeHandle runs once per arming.
		// For example, when armed at 0.6 it fires after about 0.6 s of unscaled time, then stays
		// at or below zero until the next screen enter. Unscaled time keeps it counting when
		// Time.timeScale is 0.
		if (sideMenuChangeTimer > 0f)
		{
			sideMenuChangeTimer -= Time.unscaledDeltaTime;
			if (sideMenuChangeTimer <= 0f)
			{
				ScreenChangeHandle(tDFScreenManager.currentScreen);
			}
		}
		// The back-arrow icon shows whenever either widget is open or the current screen is not
		// the main screen. The default icon shows otherwise.
		if (tDFScreenManager.BoostersWidget.IsOpened || tDFScreenManager.TeamWidget.IsOpened || tDFScreenManager.currentScreen != tDFScreenManager.MainScreen)
		{
			defaultBurgerIcon.gameObject.SetActive(value: false);
			backButtonBurgerIcon.gameObject.SetActive(value: true);
		}
		else
		{
			defaultBurgerIcon.gameObject.SetActive(value: true);
			backButtonBurgerIcon.gameObject.SetActive(value: false);
		}
		tutorialUpdateTimer -= Time.deltaTime;
		if (tutorialUpdateTimer <= 0f && !TutorialController.IsMandatoryTutorialInProgress())
		{
			tutorialUpdateTimer = 0.5f;
		}
		pinUpdateTimer -= Time.deltaTime;
		if (pinUpdateTimer <= 0f)
		{
			pinUpdateTimer = 1f;
			UpdateUpgradesNotification();
		}
	}

	private void Build()
	{
		// Replaces any callback already on the player state, so level changes reported there
		// refresh the XP display.
		Singleton<PlayerProfile>.Instance.PlayerStateData.updateProfileLevelCallback = UpdateProfileLevelInfo;
		isBuilt = true;
	}

	/// <summary>
	/// Builds on the first call, then refreshes every counter and activates the top panel. Show
	/// refreshes currency a second time.
	/// </summary>
	public void updateHUD(AbstractScreen currentScreen)
	{
		if (!isBuilt)
		{
			Build();
		}
		refresh();
		Show();
	}

	public void hideHUD()
	{
		Hide();
	}

	/// <summary>
	/// Pulls current values for currency, stamina, level and XP, and the claim badge in one pass.
	/// </summary>
	public void refresh()
	{
		RefreshCurrency();
		UpdateProfileLevelInfo();
		UpdateUpgradesNotification();
	}

	public void ShowTutorialGlow(bool upgrades, bool burger)
	{
		if (tutorialGlowBurger != null)
		{
			tutorialGlowBurger.SetActive(burger);
		}
	}

	private void UpdateUpgradesNotification()
	{
		// Sums claimable items from five sources: weather, staff, action leveling, finished bike
		// upgrades and finished trainings. For example, 2+0+1+0+3 = 6 shows the exclamation with
		// "6". A sum of 0 hides the exclamation, but the label is still set to "0".
		int upgradesToClaimCount = Singleton<ServiceLocator>.Instance.Weather.HowManyUpgradesToClaim() + Singleton<ServiceLocator>.Instance.Staff.HowManyUpgradesToClaim() + Singleton<ActionsLevelingManager>.Instance.HowManyUpgradesToClaim() + Singleton<BikeManager>.Instance.HowManyPlayerRidersBikesUpgradesFinishedAwaitingClaim() + Singleton<TrainingManager>.Instance.HowManyRidersFinishedTrainingAndAwaitingClaim();
		trainingsToClaimRedExclamation.SetActive(upgradesToClaimCount > 0);
		trainingsAwaitingCountLabel.text = upgradesToClaimCount.ToString();
	}

	private void UpdateProfileLevelInfo()
	{
		levelXpController.Refresh();
	}

	public void RefreshCurrency()
	{
		// Stamina is updated here too, so one call refreshes both top-bar values.
		currencyController.RefreshCurrency();
		staminaController.UpdateStaminaCounter();
	}

	public void Show()
	{
		topPanelContainer.gameObject.SetActive(value: true);
		RefreshCurrency();
	}

	public void Hide()
	{
	}

	public void BurgerTapped()
	{
		TDFScreenManager tDFScreenManager = ScreenManager.Instance as TDFScreenManager;
		// Checks run in priority order. An open boosters widget is closed first, then an open team
		// widget. Otherwise a non-main screen goes back, and the main screen opens settings.
		if (tDFScreenManager.BoostersWidget.IsOpened)
		{
			tDFScreenManager.BoostersWidget.HandleBackButton();
		}
		else if (tDFScreenManager.TeamWidget.IsOpened)
		{
			tDFScreenManager.TeamWidget.HandleBackButton();
		}
		else if (tDFScreenManager.BoostersWidget.IsOpened || tDFScreenManager.TeamWidget.IsOpened || ScreenManager.Instance.currentScreen != tDFScreenManager.MainScreen)
		{
			tDFScreenManager.CustomPrevScreen();
		}
		else
		{
			ScreenManager.Instance.Change(tDFScreenManager.SettingsScreen);
		}
	}

	public void BurgerMenuItemTapped(int index)
	{
		// Passing no clan callback makes index 8 fall back to ContinueOnOpeningClansView.
		BurgerMenuItemTapped(index, null);
	}

	public void BurgerMenuItemTapped(int index, Action<bool, bool> clubCallback)
	{
		TDFScreenManager tDFScreenManager = ScreenManager.Instance as TDFScreenManager;
		// Open widgets are closed before any navigation, whichever index was tapped.
		if (tDFScreenManager.TeamWidget.IsOpened)
		{
			tDFScreenManager.TeamWidget.CloseClicked();
		}
		if (tDFScreenManager.BoostersWidget.IsOpened)
		{
			tDFScreenManager.BoostersWidget.CloseClicked();
		}
		MainScreen mainScreen = tDFScreenManager.MainScreen as MainScreen;
		// Only the shop case sets this. When true, ShowShopNotificationIfNeeded leaves the badge
		// hidden instead of recomputing it.
		bool returnAsap = false;
		switch (index)
		{
		case 0:
			ScreenManager.Instance.Change(mainScreen);
			break;
		case 1:
			mainScreen.GoToCurrentCareerStep();
			break;
		case 2:
			ScreenManager.Instance.Change(tDFScreenManager.EventsScreen);
			break;
		case 3:
			// When this check fails the tap does nothing beyond the badge update.
			if (PlayerInventory.IsOneOneOneAvailable())
			{
				(tDFScreenManager.LeaguesScreen as HeadToHeadLeaguesScreen).Refresh();
				ScreenManager.Instance.Change(tDFScreenManager.LeaguesScreen);
			}
			break;
		case 4:
			ScreenManager.Instance.Change(tDFScreenManager.EventsScreen);
			break;
		case 5:
			// Indexes 5, 6, 10 and 11 set CURRENT_PAGE to 1, 2, 3 and 0. If the team screen is
			// already current, GoToCorrectTab applies the page in place; otherwise the screen is
			// changed to it.
			TeamManagmentScreen.CURRENT_PAGE = 1;
			if (ScreenManager.Instance.currentScreen == tDFScreenManager.TeamManagment)
			{
				(tDFScreenManager.TeamManagment as TeamManagmentScreen).GoToCorrectTab();
			}
			else
			{
				ScreenManager.Instance.Change(tDFScreenManager.TeamManagment);
			}
			break;
		case 6:
			TeamManagmentScreen.CURRENT_PAGE = 2;
			if (ScreenManager.Instance.currentScreen == tDFScreenManager.TeamManagment)
			{
				(tDFScreenManager.TeamManagment as TeamManagmentScreen).GoToCorrectTab();
			}
			else
			{
				ScreenManager.Instance.Change(tDFScreenManager.TeamManagment);
			}
			break;
		case 10:
			TeamManagmentScreen.CURRENT_PAGE = 3;
			if (ScreenManager.Instance.currentScreen == tDFScreenManager.TeamManagment)
			{
				(tDFScreenManager.TeamManagment as TeamManagmentScreen).GoToCorrectTab();
			}
			else
			{
				ScreenManager.Instance.Change(tDFScreenManager.TeamManagment);
			}
			break;
		case 11:
			TeamManagmentScreen.CURRENT_PAGE = 0;
			if (ScreenManager.Instance.currentScreen == tDFScreenManager.TeamManagment)
			{
				(tDFScreenManager.TeamManagment as TeamManagmentScreen).GoToCorrectTab();
			}
			else
			{
				ScreenManager.Instance.Change(tDFScreenManager.TeamManagment);
			}
			break;
		case 7:
			(tDFScreenManager.ShopScreen as ShopScreen).directEnter = true;
			// OverrideStarterContentId is set only after the screen change, and only when the shop
			// badge condition holds. An unseen promotion takes precedence (3) over an unseen
			// cyclist pack (1). Callers that set it again after this method returns overwrite the
			// value.
			ScreenManager.Instance.Change(tDFScreenManager.ShopScreen);
			if (IsShopNotificationNeededAtAll())
			{
				if (AnyPromotionOngoingButNotSeen())
				{
					(tDFScreenManager.ShopScreen as ShopScreen).OverrideStarterContentId = 3;
				}
				else if (Singleton<ServiceLocator>.Instance.Info.AnyCyclistPackUnseen())
				{
					(tDFScreenManager.ShopScreen as ShopScreen).OverrideStarterContentId = 1;
				}
			}
			if (shopButtonNotification != null)
			{
				shopButtonNotification.SetActive(value: false);
			}
			returnAsap = true;
			break;
		case 8:
			// Clans open only when the feature flag is on and no mandatory tutorial runs.
			// Otherwise the tap changes nothing.
			if (Singleton<GameDataManager>.Instance.ClubsEnabled && !TutorialController.IsMandatoryTutorialInProgress())
			{
				// Matches an event whose start is strictly before server now and whose end is at
				// or after it. If one is found, the clan screen focuses the event view on entry.
				ClanEventStaticData clanEventStaticData = Singleton<GameDataManager>.Instance.ClanEventsStaticDataList.Find((ClanEventStaticData e) => e.StartTime < ServerTime.Now && e.EndTime >= ServerTime.Now);
				if (clanEventStaticData != null)
				{
					(tDFScreenManager.ClanScreen as ClanScreenController).ClanViewToFocusOnEnter = ClanView.Event;
				}
				// The screen change happens only when the asynchronous lookup finishes. A supplied
				// clubCallback replaces the default view selection.
				CheckClanMembership(delegate(bool inClan, bool toMarket)
				{
					ScreenManager.Instance.Change(tDFScreenManager.ClanScreen);
					if (clubCallback != null)
					{
						clubCallback(inClan, toMarket);
					}
					else
					{
						ContinueOnOpeningClansView(inClan, toMarket);
					}
				});
			}
			break;
		}
		ShowShopNotificationIfNeeded(returnAsap);
	}

	public void RefreshClan()
	{
		// Does nothing when clubs are disabled. Otherwise it checks membership (which reloads
		// history) when no goal sprint ends after now, or when no joined event ends after now.
		if (!Singleton<GameDataManager>.Instance.ClubsEnabled)
		{
			return;
		}
		if (Singleton<PlayerProfile>.Instance.ClanGoalHistory.History.Find((ClanGoalData g) => g.CurrentSprintEndTime > ServerTime.Now) == null || Singleton<PlayerProfile>.Instance.ClanEventHistory.History.Find((Selrolor.TdF.ClanEventData g) => g.StaticDataReference.EndTime > ServerTime.Now) == null)
		{
			CheckClanMembership(null);
		}
	}

	public void CheckClanMembership(Action<bool, bool> onFinished)
	{
		// onFinished may be null, in which case the lookup only refreshes clan data.
		Coroutiner.StartCoroutine(FindMyClan(onFinished));
	}

	private IEnumerator FindMyClan(Action<bool, bool> onClanFound)
	{
		string clanID = null;
		string profileID = Singleton<PlayerProfile>.Instance.GetProfile().Id;
		IRequest<IList<Selrolor.Playlive.Entities.Clan>> getClanID = Registry.ClanRequestFactory.PrepareGetProfileClansRequest(profileID);
		// Only the first clan returned is used. A failed request and an empty result both report
		// (false, false). toMarket is never true from this path.
		yield return getClanID.Send();
		if (getClanID.IsSuccessful)
		{
			if (getClanID.Result.Count > 0)
			{
				clanID = getClanID.Result[0].Id;
				// This starts another coroutine, so onClanFound runs before that clan data has
				// arrived.
				RefreshClanInternal(clanID);
				if (onClanFound != null)
				{
					onClanFound(arg1: true, arg2: false);
				}
			}
			else if (onClanFound != null)
			{
				onClanFound(arg1: false, arg2: false);
			}
		}
		else if (onClanFound != null)
		{
			onClanFound(arg1: false, arg2: false);
		}
	}

	private void RefreshClanInternal(string clanId)
	{
		if (clanId != null)
		{
			// Fetches clan info with member profiles carrying the four listed keys. On success
			// with members, it makes sure both history objects exist and loads them from the
			// members without saving, then refreshes club purchase info.
			Coroutiner.StartCoroutine(MonobehaviourSingleton<PlayliveCoroutineHandler>.Instance.GetClanInfo(clanId, delegate(ClanInfo clanInfo, bool isSuccessful)
			{
				if (isSuccessful && temporaryClanMembersList != null && temporaryClanMembersList.Count > 0)
				{
					if (Singleton<PlayerProfile>.Instance.ClanGoalHistory == null)
					{
						Singleton<PlayerProfile>.Instance.ClanGoalHistory = new ClanGoalHistory();
					}
					Singleton<PlayerProfile>.Instance.LoadClanGoalHistory(saveIfNeeded: false, temporaryClanMembersList);
					// The current goal is fetched only when no goal has a reward waiting to be
					// claimed. The event block below follows the same rule and also ends the
					// previous event if needed.
					if (Singleton<PlayerProfile>.Instance.ClanGoalHistory.GetClanGoalWhereThereIsSomethingToClaim() == null)
					{
						Singleton<PlayerProfile>.Instance.ClanGoalHistory.GetCurrentClanGoal(temporaryClanMembersList);
					}
					if (Singleton<PlayerProfile>.Instance.ClanEventHistory == null)
					{
						Singleton<PlayerProfile>.Instance.ClanEventHistory = new ClanEventHistoryData();
					}
					Singleton<PlayerProfile>.Instance.LoadClanEventHistory(saveIfNeeded: false, temporaryClanMembersList);
					if (Singleton<PlayerProfile>.Instance.ClanEventHistory.GetClanEventWhereThereIsSomethingToClaim() == null)
					{
						Singleton<PlayerProfile>.Instance.ClanEventHistory.GetCurrentClanEvent(endPreviousIfNeeded: true);
					}
					Singleton<ServiceLocator>.Instance.ClubIAPInfo.Refresh(null);
				}
			}, temporaryClanMembersList, new List<string>
			{
				"LeagueLevel",
				"LeagueInternalName",
				"ClanData",
				"ClanEventData"
			}, PlayliveManager.ResourcesInitializer, clearMembersListBeforeFillingWithData: true));
		}
	}

	public void ContinueOnOpeningClansView(bool inClan, bool toMarket)
	{
		TDFScreenManager tDFScreenManager = ScreenManager.Instance as TDFScreenManager;
		// The team widget is disabled and the boosters widget closed before the clan view loads.
		tDFScreenManager.TeamWidget.DisableWidget(value: true);
		if (tDFScreenManager.BoostersWidget.IsOpened)
		{
			tDFScreenManager.BoostersWidget.CloseClicked();
		}
		ClanView clanViewToFocusOnEnter = (tDFScreenManager.ClanScreen as ClanScreenController).ClanViewToFocusOnEnter;
		// Not in a clan loads the list view. In a clan with toMarket loads the market view.
		// Otherwise it loads whatever view the clan screen holds, which index 8 sets to Event
		// while an event is running.
		if (inClan)
		{
			if (toMarket)
			{
				ClanSystem.LoadView(ClanView.Market);
			}
			else
			{
				ClanSystem.LoadView(clanViewToFocusOnEnter);
			}
		}
		else
		{
			ClanSystem.LoadView(ClanView.List);
		}
	}

	public void FacebookButtonTapped()
	{
		// During a mandatory tutorial this tap is ignored. Otherwise it opens the settings screen.
		if (!TutorialController.IsMandatoryTutorialInProgress())
		{
			ScreenManager.Instance.Change((ScreenManager.Instance as TDFScreenManager).SettingsScreen);
		}
	}

	public void TeamButtonTapped()
	{
		// This handler and the three below map to menu indexes 5, 6, 10 and 11 of
		// BurgerMenuItemTapped.
		BurgerMenuItemTapped(5);
	}

	public void BikeButtonTapped()
	{
		BurgerMenuItemTapped(6);
	}

	public void ActionsButtonTapped()
	{
		BurgerMenuItemTapped(10);
	}

	public void BoostersButtonTapped()
	{
		BurgerMenuItemTapped(11);
	}

	public void StoreButtonTapped()
	{
		if (!TutorialController.IsMandatoryTutorialInProgress())
		{
			BurgerMenuItemTapped(7);
		}
	}

	public void StoreButtonTappedGoToSoftCurrency()
	{
		if (!TutorialController.IsMandatoryTutorialInProgress())
		{
			BurgerMenuItemTapped(7);
			((ScreenManager.Instance as TDFScreenManager).ShopScreen as ShopScreen).OverrideStarterContentId = 1;
		}
	}

	public void LevelXpTapped()
	{
		if (!TutorialController.IsMandatoryTutorialInProgress())
		{
			// The profile modal opens only outside a mandatory tutorial.
			ScreenManager.Instance.PlayerProfileModal.Setup();
		}
	}

	public void StaminaTapped()
	{
		if (!TutorialController.IsMandatoryTutorialInProgress())
		{
			BurgerMenuItemTapped(7);
			((ScreenManager.Instance as TDFScreenManager).ShopScreen as ShopScreen).OverrideStarterContentId = 4;
		}
	}

	public void ShowShopNotificationIfNeeded(bool wentToStore)
	{
		// True leaves the badge unchanged. A missing badge object is tolerated.
		if (!wentToStore && shopButtonNotification != null)
		{
			shopButtonNotification.SetActive(IsShopNotificationNeededAtAll());
		}
	}

	public bool AnyPromotionOngoingButNotSeen()
	{
		// True only when the promotion list exists, some promotion ends after server now, and the
		// player state reports an unseen generic promotion. A null list gives false.
		bool flag = Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions != null && Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions.Find((PromotionData p) => p.PromotionEndTime > ServerTime.Now) != null;
		return flag && Singleton<GameDataManager>.Instance.PlayerStateData.WasAnyGenericPromotionNotSeen();
	}

	private bool IsShopNotificationNeededAtAll()
	{
		return AnyPromotionOngoingButNotSeen() || Singleton<ServiceLocator>.Instance.Info.AnyCyclistPackUnseen();
	}

	public void AnimateSoftCurrencyBy(int amount, float time, float delay)
	{
		currencyController.AnimateBy(amount, time, delay);
	}

	private void ScreenChangeDetected(AbstractScreen screen)
	{
		ScreenChangeDetected(screen, fast: false);
	}

	private void ScreenChangeDetected(AbstractScreen screen, bool fast)
	{
		// Arms the side menu timer at 0.6 when the new screen should show the menu and fast is
		// false, otherwise at 0.1. Hiding therefore happens quickly, while showing is delayed.
		sideMenuChangeTimer = ((!fast && ShouldSideMenuBeVisible(screen)) ? 0.6f : 0.1f);
	}

	private bool ShouldSideMenuBeVisible(AbstractScreen screen)
	{
		TDFScreenManager tDFScreenManager = ScreenManager.Instance as TDFScreenManager;
		// Screens in the first list hide the menu and screens in the second show it. Any other
		// screen also returns false.
		if (screen == tDFScreenManager.TeamManagment || screen == tDFScreenManager.ShopScreen || screen == tDFScreenManager.CyclistDetailScreen || screen == tDFScreenManager.WheelOfFortuneScreen || screen == tDFScreenManager.ClanScreen || screen == tDFScreenManager.DailyTasksScreen || screen == tDFScreenManager.SettingsScreen)
		{
			return false;
		}
		if (screen == tDFScreenManager.MainScreen || screen == tDFScreenManager.LeaguesScreen || screen == tDFScreenManager.CareerScreen || screen == tDFScreenManager.StageScreen || screen == tDFScreenManager.EventsScreen || screen == tDFScreenManager.SpecialEventsScreen || screen == tDFScreenManager.DailyChallengeScreen || screen == tDFScreenManager.WeeklyEventScreen)
		{
			return true;
		}
		return false;
	}

	private void ScreenChangeHandle(AbstractScreen screen)
	{
		// Unity's bool conversion treats a destroyed screen as null. The menu is toggled only when
		// its active state differs from the wanted one.
		if ((bool)screen)
		{
			if (!sideMenuParent.activeSelf)
			{
				if (ShouldSideMenuBeVisible(screen))
				{
					sideMenuParent.SetActive(value: true);
				}
			}
			else if (!ShouldSideMenuBeVisible(screen))
			{
				sideMenuParent.SetActive(value: false);
			}
		}
	}

	public void ShowDailyTaskMenuGlow(bool show = true)
	{
		// The glow is optional and is skipped when unassigned.
		if (tutorialGlowDailyTasks != null)
		{
			tutorialGlowDailyTasks.SetActive(show);
		}
	}

	public void ShowTeamWidgetButtonGlow(bool show = true)
	{
		if (tutorialGlowTeamWidgetButton != null)
		{
			tutorialGlowTeamWidgetButton.SetActive(show);
		}
	}
}
