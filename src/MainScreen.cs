/*
 * Runs the main hub screen: one-time launch work, locked-feature badges, button glows and a check
 * for a server message that grants a rider. Awake does league setup and launch analytics behind
 * static flags, so they run once per app run even when the screen is created again, then starts
 * the reward-message coroutine. OnEnable refreshes the season label and badges and picks the idle
 * delay for the career glow. Update advances that idle timer, and LateUpdate holds it at zero for
 * five frames after each enable. The first LateUpdate of the run does the sign-in, promotion,
 * pending-purchase and daily-reward checks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using TdF.Localization;
using UnityEngine.Events;
using Selrolor.TdF;
using TMPro;
using Zenject;
using TdF.Shop;
using Selrolor.Social.Clans;
using Selrolor.Playlive.Services;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive;
using TdF.ResourcesManagement;
using TdF.Player;
using Selrolor.CrossPromo.CrossPromoInternal;
using Selrolor.FenvaLin;

public class MainScreen : AbstractScreen
{
	/// <summary>
	/// Counts down in unscaled seconds, so the badge refresh keeps running while Time.timeScale is
	/// zero. Update sets it back to 1 after each refresh.
	/// </summary>
	private float lockedItemsUpdateTimer = 1.0f;

	//Main Body
	[SerializeField]
	private RectTransform careerButtonRectTrans;

	[SerializeField]
	private MainHubLeaguesButton leaguesButton;

	[SerializeField]
	private TextMeshProUGUI SeasonNumber;

	[SerializeField]
	private DailyRewardsContainer dailyRewardsContainerInPopup;


	// Locked main hub items
	[SerializeField]
	private TextMeshProUGUI lockedMainHubItem_Upgrades;

	[SerializeField]
	private TextMeshProUGUI lockedMainHubItem_Team;

	[SerializeField]
	private TextMeshProUGUI lockedMainHubItem_Clubs;

	[SerializeField]
	private TextMeshProUGUI lockedMainHubItem_WheelOfFortune;

	[SerializeField]
	private TextMeshProUGUI lockedMainHubItem_DailyTasks;

	[SerializeField]
	private TextMeshProUGUI lockedMainHubItem_Promotions;

	[SerializeField]
	private TextMeshProUGUI lockedMainHubItem_OneOnOne;

	[SerializeField]
	private TextMeshProUGUI lockedMainHubItem_Events;

	[SerializeField]
	private TextMeshProUGUI lockedMainHubItem_Career;


	/// <summary>
	/// Deactivated by SetupStateForTutorial; null entries are skipped.
	/// </summary>
	[SerializeField]
	private List <GameObject> objectsToHideInTutorial;


	// Button glows
	[SerializeField]
	private GameObject careerButtonGlow;

	[SerializeField]
	private GameObject eventsButtonGlow;

	[SerializeField]
	private GameObject upgradesButtonGlow;

	[SerializeField]
	private DailyChallengeTutorialScenario dailyChallengeTutorialScenario;


	/// <summary>
	/// Static flags shared by every MainScreen instance: each guarded block runs once per app run,
	/// not once per screen creation.
	/// </summary>
	private static bool thingsCheckedOnLaunching = false;
	private static bool leaguesInitialized = false;
	private static bool firstLaunchDone = false;


	private void Awake() 
	{
		// Leagues and head-to-head are set up before the leagues button is wired, and only on the
		// first Awake of the run.
		if (!leaguesInitialized)
		{
			Singleton<PlayliveManager>.Instance.SetupLeagues();
			Singleton<PlayliveManager>.Instance.SetupHeadToHead();
			leaguesInitialized = true;
		}

		leaguesButton.Setup(() =>
		{
			(TDFScreenManager.Instance as TDFScreenManager).GoToLeagues();
		});

		// The launch analytics and ads init run once per app run. The IAP block below reports the
		// purchase sum gathered since its last report, at most once per profile day.
		if (!firstLaunchDone)
		{
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("TdF:GameLaunched");

			Singleton<GameDataManager>.Instance.MultiplayerStateData.SendAnalyticsEventsIfNeeded();

			float sumOfPurchases = Singleton<GameDataManager>.Instance.PlayerStateData.IAPAnalyticsSumOfPurchases;
			// Sends only when something was spent and the stored day differs from today's profile
			// day. For example, with profile age 10, last sent on day 9 and a sum of 3.5, it sends
			// and then stores 10.
			if ((sumOfPurchases > 0) && (Singleton<GameDataManager>.Instance.PlayerStateData.IAPAnalyticsSentForDay != Singleton<PlayerProfile>.Instance.GetNumberOfDaysFromProfileCreation()))
			{
				string paySegment = "PayerType_Unknown";
				float totalSpent = Singleton<GameDataManager>.Instance.PlayerStateData.totalMoneySpentOnIAPs;
				// Buckets by lifetime spend with strict comparisons: 25 is Whale, exactly 20 is
				// Heavy, 5 is Middle, and 1 or less is Light. The event value is still the unsent
				// sum, not this total.
				if (totalSpent > 20f)
				{
					paySegment = "PayerType_Whale";
				}
				else if (totalSpent > 5f)
				{
					paySegment = "PayerType_Heavy";
				}
				else if (totalSpent > 1f)
				{
					paySegment = "PayerType_Middle";
				}
				else
				{
					paySegment = "PayerType_Light";
				}


				string daysSegment = "Days_Unknown";
				int daysAfterInstall = Singleton<PlayerProfile>.Instance.GetNumberOfDaysFromProfileCreation();
				// Profile-age buckets with an inclusive upper bound: 8 gives Days_8_15 and 31
				// gives Days_31_90. A negative age matches no branch and stays Days_Unknown.
				if (daysAfterInstall > 90)
				{
					daysSegment = "Days_90_Above";
				}
				else if (daysAfterInstall > 30)
				{
					daysSegment = "Days_31_90";
				}
				else if (daysAfterInstall > 15)
				{
					daysSegment = "Days_16_30";
				}
				else if (daysAfterInstall > 7)
				{
					daysSegment = "Days_8_15";
				}
				else if (daysAfterInstall > 3)
				{
					daysSegment = "Days_4_7";
				}
				else if (daysAfterInstall == 3)
				{
					daysSegment = "Days_3";
				}
				else if (daysAfterInstall == 2)
				{
					daysSegment = "Days_2";
				}
				else if (daysAfterInstall == 1)
				{
					daysSegment = "Days_1";
				}
				else if (daysAfterInstall == 0)
				{
					daysSegment = "Days_0";
				}

				// The same sum goes out four times: once for each single segment and once for the
				// combined pair in both orders.
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent("IAP:SumSpentPerDay:" + paySegment, sumOfPurchases);
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent("IAP:SumSpentPerDay:" + daysSegment, sumOfPurchases);

				GameAnalyticsSDK.GameAnalytics.NewDesignEvent("IAP_SumSpentPerDay:" + paySegment + ":" + daysSegment, sumOfPurchases);
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent("IAP_SumSpentPerDay:" + daysSegment + ":" + paySegment, sumOfPurchases);

				// Clearing the sum and recording the day before saving stops a later launch on the
				// same day from reporting it again.
				Singleton<GameDataManager>.Instance.PlayerStateData.IAPAnalyticsSumOfPurchases = 0f;
				Singleton<GameDataManager>.Instance.PlayerStateData.IAPAnalyticsSentForDay = Singleton<PlayerProfile>.Instance.GetNumberOfDaysFromProfileCreation();
				Singleton<GameDataManager>.Instance.PlayerStateData.ShouldBeSaved = true;
				Singleton<PlayerProfile>.Instance.SavePlayerStateData();
			}

			if (Singleton<PlayerProfile>.Instance.ShouldSendOnceADayAnalytics())
			{
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Gameplay:Boosters:UsedTotalLastDay", Singleton<PlayerProfile>.Instance.GetBoostersUsedCount(true));

				GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Ads:DailyWatchedMandatory:PlayerLevel_" + Singleton<GameDataManager>.Instance.PlayerStateData.Level.ToString(), Singleton<PlayerProfile>.Instance.GetAmountOfMandatoryAdsWatched(true));
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Ads:DailyWatchedRewarded:PlayerLevel_" + Singleton<GameDataManager>.Instance.PlayerStateData.Level.ToString(), Singleton<PlayerProfile>.Instance.GetAmountOfAdsWatched(true));

				GameAnalyticsSDK.GameAnalytics.NewDesignEvent("DailyTasks:FinishedInADayCount", Singleton<PlayerProfile>.Instance.GetDailyTasksFinishedCount(true));

				Singleton<GameDataManager>.Instance.CareerStateData.SendWinRatioAnalytics(true);
			}

			// Stores the profile id under this key through ES2.
			ES2.Save(Singleton<PlayerProfile>.Instance.GetProfile().Id, "SelrolorPlayliveOtherSourcePlayerProfile");

			// Reports the previous session's play time only for sessions 2 to 19, labeled with the
			// previous index: session 5 sends Session_4.
			if ((Singleton<GameDataManager>.Instance.PlayerStateData.SessionNumber > 1) && (Singleton<GameDataManager>.Instance.PlayerStateData.SessionNumber < 20))
			{
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent("TdF:PlayTime:Session_" + (Singleton<GameDataManager>.Instance.PlayerStateData.SessionNumber - 1).ToString(), Singleton<PlayerProfile>.Instance.GetPreviousSessionPlayTime(true));
			}

			Singleton<ServiceLocator>.Instance.PlayerBehaviour.GameLaunched();

			Singleton<AdsManager>.Instance.Init();

			firstLaunchDone = true;
		}

		// Set on every Awake, outside the launch guard, so the device sleep timeout follows the
		// system setting whenever the screen is created.
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		// Started on every Awake, so each new screen instance checks for reward messages again.
		Coroutiner.StartCoroutine(CheckForCustomRewardMessages());
	}

	void OnEnable()
	{
		SeasonNumber.text = Singleton<PlayerProfile>.Instance.GetSeasonNumber().ToString();
		RefreshLockedMainHubItems();

		((ScreenManager.Instance as TDFScreenManager).ShopScreen as ShopScreen).packsController.UpdateNotificationIconState();
		(ScreenManager.Instance as TDFScreenManager).topUI.ShowShopNotificationIfNeeded(false);

		// idleTime is the configured value (default 5 seconds) when the career button should be
		// pointed at. Otherwise it is float.MaxValue, which keeps the idle glow off. Both counters
		// restart on each enable.
		idleTime = ShouldSeeHandPointingCareerWhenIdle() ? Singleton<GameDataManager>.Instance.GetSimpleDataFloat("point_career_for_new_players_idle_time", 5f) : float.MaxValue;
		idleTimer = 0f;
		firstFramesTimerReseter = 0;

		if ((dailyChallengeTutorialScenario != null) && DailyChallengeTutorialScenario.TutorialStarted == false)
		{
			dailyChallengeTutorialScenario.TriggerTutorialIfNeeded();
		}
	}

	/// <summary>
	/// Seconds of unscaled time on this screen, counted against idleTime. Only OnEnable and the
	/// first LateUpdates after enable reset it.
	/// </summary>
	private float idleTimer = 0;
	private float idleTime = 3f;
	private int firstFramesTimerReseter = 0;
	void Update()
	{
		lockedItemsUpdateTimer -= Time.unscaledDeltaTime;
		if (lockedItemsUpdateTimer <= 0.0f)
		{
			// Set back to a full second, so any overshoot from a long frame is dropped.
			lockedItemsUpdateTimer = 1.0f;
			RefreshLockedMainHubItems();
		}


		// These tutorial flags only switch glows on. The idle check below runs later in the same
		// frame and sets the career glow from idleTimer whenever no mandatory tutorial is in
		// progress.
		if (TutorialController.OUTGAME_TUTORIAL_II && (careerButtonGlow != null))
		{
			if (careerButtonGlow.activeSelf == false)
			{
				careerButtonGlow.SetActive(true);
			}
		}


		if (TutorialController.OUTGAME_TUTORIAL_IV && (eventsButtonGlow != null))
		{
			if (eventsButtonGlow.activeSelf == false)
			{
				eventsButtonGlow.SetActive(true);
			}
		}


		// Once idleTimer passes idleTime, the career glow turns on and stays on, since nothing in
		// this class resets the timer on input.
		if (TutorialController.IsMandatoryTutorialInProgress() == false)
		{
			idleTimer += Time.unscaledDeltaTime;

			if (careerButtonGlow != null)
			{
				careerButtonGlow.SetActive(idleTimer > idleTime);
			}
		}
	}

	void LateUpdate()
	{
		// Runs on the first LateUpdate of the app run. The flag is set first, so these checks
		// never repeat, even for later instances. Each popup-producing check asks ArePopupsAllowed
		// separately.
		if (thingsCheckedOnLaunching == false)
		{
			thingsCheckedOnLaunching = true;

			if ((TutorialController.IsMandatoryTutorialInProgress() == false) && (SocialManager.IsLoggedIn() == false))
			{
				// Signs in only outside the mandatory tutorial and only when not already logged
				// in.
				Singleton<SocialManager>.Instance.Auth(true);
			}

			if (TDFScreenManager.ArePopupsAllowed())
			{
				Singleton<GameDataManager>.Instance.PlayerStateData.CheckForPromotions(null, PromotionWhenToStart.GAME_LAUNCH);
			}

			if (TDFScreenManager.ArePopupsAllowed())
			{
				Coroutiner.StartCoroutine(Singleton<IAPManager>.Instance.CheckIfThereIsAnythingToGiveToPlayer(() =>
				{
					// Only the first unclaimed purchase gets the claim modal; the whole list is
					// cleared afterwards.
					if ((Singleton<IAPManager>.Instance.BoughtItemsButNotGiven != null) && (Singleton<IAPManager>.Instance.BoughtItemsButNotGiven.Count > 0))
					{
						(ScreenManager.Instance as TDFScreenManager).IAPGrantedClaimModal.Setup(Singleton<IAPManager>.Instance.BoughtItemsButNotGiven[0]);
						Singleton<IAPManager>.Instance.BoughtItemsButNotGiven.Clear();
					}
				}));
			}

			if (TDFScreenManager.ArePopupsAllowed())
			{
				if (dailyRewardsContainerInPopup.AnythingToClaim())
				{
					DailyRewardClicked();
				}
			}

			if (TDFScreenManager.ArePopupsAllowed())
			{
				if (Singleton<PlayerProfile>.Instance.PurchaseHistory != null)
				{
					Singleton<PlayerProfile>.Instance.PurchaseHistory.CheckIfAnyPromotionContentToGive();
				}
			}
		}

		// For the first five LateUpdates after each enable, the idle timer is held at zero, so the
		// career glow countdown starts only after those frames.
		if (firstFramesTimerReseter < 5)
		{
			idleTimer = 0f;
			firstFramesTimerReseter += 1;
		}
	}

	/// <summary>
	/// True only in season 1 or lower while the selected competition comes before the stop stage:
	/// either an earlier competition Order, or the same Order with a lower current stage id. For
	/// example, if the stop stage 100105 sits in an Order 2 competition, then Order 1 gives true,
	/// Order 2 at stage 100104 gives true, and Order 2 at 100105 gives false.
	/// </summary>
	private bool ShouldSeeHandPointingCareerWhenIdle()
	{
		if (Singleton<PlayerProfile>.Instance.GetSeasonNumber() <= 1)
		{
			// 100105 is the default passed to GetSimpleDataInt for the stage that ends the
			// pointing.
			int stageToStopPointingAtIt = Singleton<GameDataManager>.Instance.GetSimpleDataInt("point_career_for_new_players_stage_id", 100105);
			CompetitionStateData cmp = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
			if (cmp != null)
			{
				EtapeStaticData etape = Singleton<GameDataManager>.Instance.CareerStaticData.FindEtapeStaticData(stageToStopPointingAtIt);
				CompetitionStaticData competition = Singleton<GameDataManager>.Instance.CareerStaticData.GetCompetitionWithId(etape.CompetitionId);
				if (cmp.StaticData.Order < competition.Order)
				{
					return true;
				}
				else if ((cmp.StaticData.Order == competition.Order) && (cmp.CurrentEtapeId < stageToStopPointingAtIt))
				{
					return true;
				}
			}
		}
		return false;
	}

	public override AbstractScreen CustomPrevScreen()
	{
		return base.CustomPrevScreen();
	}


	public void GoToCurrentCareerStep()
	{
		// The career screen cannot be entered while OUTGAME_TUTORIAL_IV is set.
		if (TutorialController.OUTGAME_TUTORIAL_IV == false)
		{
			ScreenManager.Instance.Change((ScreenManager.Instance as TDFScreenManager).CareerScreen);
		}
	}

	/// <summary>
	/// Sets the clan screen's entry view to Event before the burger-menu tap opens it, so these two
	/// calls must stay in this order.
	/// </summary>
	public void ClanEventBubbleTapped()
	{
		((ScreenManager.Instance as TDFScreenManager).ClanScreen as ClanScreenController).ClanViewToFocusOnEnter = ClanView.Event;
		(ScreenManager.Instance as TDFScreenManager).topUI.BurgerMenuItemTapped((int)BurgerMenuItem.Clan);
	}

	// returns the center (in world space) of the career button rect transform and its width relative to the screen width
	public Vector3 GetPositionOfCareerButton(out float widthOfRectangle)
	{
		// For example, world corners with x from 100 to 300 on a 1000-pixel-wide screen give a
		// width of 0.2, and the center is the mean of the four corners. The ratio matches screen
		// fractions when world units are pixels, as on a screen-space overlay canvas.
		Vector3[] corners = new Vector3 [4];
		careerButtonRectTrans.GetWorldCorners(corners);

		Vector3 center = Vector3.zero;
		float minX = float.MaxValue;
		float maxX = float.MinValue;
		for (int i = 0; i < corners.Length; ++i)
		{
			center += corners[i];
			if (corners[i].x < minX) 
			{
				minX = corners[i].x;
			}
			if (corners[i].x > maxX) 
			{
				maxX = corners[i].x;
			}
		}
		widthOfRectangle = (maxX - minX) / Screen.width;

		return (center / corners.Length);
	}


	/// <summary>
	/// Shows or hides each badge's parent object. Upgrades, Team, Daily Tasks and Career are always
	/// hidden; Clubs, Wheel and Promotions appear during the mandatory tutorial; Events appears
	/// while OUTGAME_TUTORIAL_III is set. Only the one-on-one badge carries text. Called on enable
	/// and once a second from Update.
	/// </summary>
	private void RefreshLockedMainHubItems()
	{
		lockedMainHubItem_Upgrades.text = string.Empty;
		lockedMainHubItem_Upgrades.transform.parent.gameObject.SetActive(false);

		lockedMainHubItem_Team.text = string.Empty;
		lockedMainHubItem_Team.transform.parent.gameObject.SetActive(false);

		lockedMainHubItem_DailyTasks.text = string.Empty;
		lockedMainHubItem_DailyTasks.transform.parent.gameObject.SetActive(false);

		lockedMainHubItem_Clubs.text = string.Empty;
		lockedMainHubItem_Clubs.transform.parent.gameObject.SetActive(TutorialController.IsMandatoryTutorialInProgress());

		lockedMainHubItem_WheelOfFortune.text = string.Empty;
		lockedMainHubItem_WheelOfFortune.transform.parent.gameObject.SetActive(TutorialController.IsMandatoryTutorialInProgress());

		lockedMainHubItem_Promotions.text = string.Empty;
		lockedMainHubItem_Promotions.transform.parent.gameObject.SetActive(TutorialController.IsMandatoryTutorialInProgress());

		// Replaces {1} in the localized string with the required XP level wrapped in a TextMeshPro
		// color tag. The badge shows while one-on-one is unavailable.
		lockedMainHubItem_OneOnOne.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_XP_LEVEL_REQUIRED").Replace("{1}", "<color=#FFCE4CFF>" + (PlayerInventory.RequiredXPLevelForOneOnOne()).ToString() + "</color>");
		lockedMainHubItem_OneOnOne.transform.parent.gameObject.SetActive(!PlayerInventory.IsOneOneOneAvailable());

		lockedMainHubItem_Events.text = string.Empty;
		lockedMainHubItem_Events.transform.parent.gameObject.SetActive(TutorialController.OUTGAME_TUTORIAL_III);

		lockedMainHubItem_Career.text = string.Empty;
		lockedMainHubItem_Career.transform.parent.gameObject.SetActive(false);
	}

	public void SetupStateForTutorial()
	{
		if (objectsToHideInTutorial != null)
		{
			for (int i = 0; i < objectsToHideInTutorial.Count; ++i)
			{
				if (objectsToHideInTutorial[i] != null)
				{
					objectsToHideInTutorial[i].SetActive(false);
				}
			}
		}
	}


	/// <summary>
	/// Prepares the popup container and presses it. The launch check in LateUpdate also calls this
	/// when something is claimable.
	/// </summary>
	public void DailyRewardClicked()
	{
		dailyRewardsContainerInPopup.AnythingToClaim();
		dailyRewardsContainerInPopup.Setup();
		dailyRewardsContainerInPopup.OnDailyRewardPressed();
	}


	public void ShowCareerButtonGlow(bool show = true)
	{
		if (careerButtonGlow != null)
		{
			careerButtonGlow.SetActive(show);
		}
	}

	public void ShowEventsButtonGlow(bool show = true)
	{
		if (eventsButtonGlow != null)
		{
			eventsButtonGlow.SetActive(show);
		}
	}

	/// <summary>
	/// Fetches up to 100 custom_reward messages addressed to this profile, newest first, and acts
	/// only on the newest. Its body is parsed for a rider id and a training level. The rider is
	/// granted through PlayliveManager only if it exists, is not owned and the level fits its
	/// league's training table. The message is then deleted whatever the outcome, so a message that
	/// fails these checks is not tried again.
	/// </summary>
	IEnumerator CheckForCustomRewardMessages()
	{
		Criteria criteria = new Criteria();
		criteria.SetFieldFilter(MessageFields.Destination, Singleton<PlayerProfile>.Instance.GetProfile().Id);
		criteria.SetPropertyFilter("me_type", "custom_reward");
		criteria.OrderBy = new OrderBy(MessageFields.Created, SortOrders.Descending);
		criteria.Limit = 100;

		var request = Registry.MessageRequestFactory.PrepareGetIncomingMessagesRequest(criteria);

		yield return request.Send();

		if (request.IsSuccessful)
		{
			if ((request.Result != null) && (request.Result.Count > 0))
			{
				List<Selrolor.Playlive.Entities.Message> messages = new List<Selrolor.Playlive.Entities.Message>(request.Result);

				if ((messages != null) && (messages.Count > 0))
				{
					// Rewrites the single-quoted keys c_id and c_lvl as double-quoted so MiniJSON
					// can decode them; other keys are left as sent.
					string messageJson = ((messages[0] != null) && (messages[0].Body != null)) ? messages[0].Body.Replace("'c_id'", "\"c_id\"").Replace("'c_lvl'", "\"c_lvl\"") : null;

					if (messageJson != null)
					{
						Hashtable jsonHash = (Hashtable)MiniJSON.JsonDecode(messageJson);

						if (jsonHash != null)
						{
							// A missing key gives -1, which fails the positive check below.
							int cyclistId = jsonHash.ContainsKey("c_id") ? int.Parse(jsonHash["c_id"].ToString()) : -1;
							int trainingLevel = jsonHash.ContainsKey("c_lvl") ? int.Parse(jsonHash["c_lvl"].ToString()) : -1;

							if ((cyclistId > 0) && (trainingLevel > 0))
							{
								CyclistStaticData cyclistStaticData = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == cyclistId);

								if (cyclistStaticData != null)
								{
									if (Singleton<PlayerInventory>.Instance.GetOwnedCyclists().Find(c => c.CyclistId == cyclistId) == null)
									{
										// The league index is LeagueLevel minus one. For example,
										// LeagueLevel 2 uses TrainingStaticDataList[1], and a
										// training level of 3 needs that entry to hold at least 3
										// items.
										int leagueId = (int)cyclistStaticData.LeagueLevel - 1;

										if ((leagueId >= 0) && (Singleton<TrainingManager>.Instance.TrainingStaticDataList.Count > leagueId) &&
											(trainingLevel > 0) && (trainingLevel <= Singleton<TrainingManager>.Instance.TrainingStaticDataList[leagueId].Count))
										{
											// The waiting popup stays up until GiveCyclist reports
											// success or failure; both callbacks hide it.
											Helpers.ShowWaitingPopup(true);

											Singleton<PlayliveManager>.Instance.GiveCyclist(cyclistId, trainingLevel, () =>
											{
												Helpers.ShowWaitingPopup(false);

												ScreenManager.Instance.SpecialEventCyclistRewardInfoModal.Setup(cyclistStaticData);
												ScreenManager.Instance.SpecialEventCyclistRewardInfoModal.SetTrainedRiderState(
													title: Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CUSTOM_REWARD_POPUP_TITLE"),
													description: Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CUSTOM_REWARD_POPUP_DESCRIPTION").Replace("{1}", "\n" + cyclistStaticData.Name).Replace("{2}", trainingLevel.ToString()),
													trainingLevel: trainingLevel);
											}, (ex) =>
											{
												Helpers.ShowWaitingPopup(false);
												Debug.LogError("MainScreen::CheckForCustomRewardMessages - GiveCyclist error: " + (ex != null ? ex.ToString() : "NULL"));
											});
										}
										else
										{
											Debug.LogError("MainScreen::CheckForCustomRewardMessages - no such training level: " + trainingLevel.ToString());
										}
									}
									else
									{
										Debug.LogError("MainScreen::CheckForCustomRewardMessages - player already has this cyclist: " + cyclistId.ToString());
									}
								}
								else
								{
									Debug.LogError("MainScreen::CheckForCustomRewardMessages - there is no such cyclist: " + cyclistId.ToString());
								}
							}
							else
							{
								Debug.LogError("MainScreen::CheckForCustomRewardMessages - wrong cyclist id: " + cyclistId.ToString() + " - or training level: " + trainingLevel);
							}
						}
						else
						{
							Debug.LogError("MainScreen::CheckForCustomRewardMessages - message hash is null");
						}
					}
					else
					{
						Debug.LogError("MainScreen::CheckForCustomRewardMessages - message json is null");
					}

					// Deletion is prepared for the newest message even if no reward was granted.
					// If creating the request throws, the error is logged and deletion is skipped.
					IRequest<bool?> requestRemove = null;

					try
					{ 
						requestRemove = Registry.MessageRequestFactory.PrepareDeleteMessageRequest(messages[0].Id);
					}
					catch (Exception e)
					{
						Debug.LogError("MainScreen::CheckForCustomRewardMessages - remove request creation exception: " + (e != null ? e.ToString() : "NULL"));
					}

					if (requestRemove != null)
					{
						// Runs right after GiveCyclist is called, without waiting for its
						// callbacks.
						yield return requestRemove.Send();

						if (requestRemove.IsSuccessful == false)
						{
							Debug.LogError("MainScreen::CheckForCustomRewardMessages - remove request answer exception: " + ((requestRemove != null) && (requestRemove.Error != null) ? requestRemove.Error.ToString() : "NULL"));
						}
					}
				}
			}
		}
		else
		{
			Debug.LogError("MainScreen::CheckForCustomRewardMessages - fetching messages request error: " + ((request != null) && (request.Error != null) ? request.Error.ToString() : "NULL"));
		}
    }
}
