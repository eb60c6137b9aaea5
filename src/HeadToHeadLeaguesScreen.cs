/*
 * Runs the head-to-head leagues screen: a tab bar switches between five sub-panels (play, league
 * info, group ranking, best ranking, rivals), and the sub-panels are refilled from league and
 * rival data. Update polls the league manager each frame, and the actual refresh work waits until
 * both leagues and head-to-head data report initialized. Refresh only sets a flag; RefreshInternal
 * does the work and also asks for a new rival once no rival is selected. An active one-on-one
 * tutorial hides tabs by step and advances its step when the matching tab is opened. Starting a
 * match goes through OnLaunchStage, which charges tickets and loads the gameplay scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Selrolor.Playlive.Entities;
using DG.Tweening;
using TdF.Localization;
using TdF.Player;
using TdF.ResourcesManagement.Loading;
using TMPro;
using GameAnalyticsSDK;
using Tutorial;

public class HeadToHeadLeaguesScreen : AbstractScreen
{
	public enum HeadToHeadScreenType
	{
		PLAY,
		LEAGUES_INFO,
		LEAGUE_GROUP_RANKING,
		LEAGUES_BEST_RANKING,
		RIVALS
	}

	/// <summary>
	/// Starts true so the first frame with all data ready runs RefreshInternal; Refresh sets it
	/// again and Update clears it.
	/// </summary>
	private bool toRefresh = true;

	/// <summary>
	/// Not read or written anywhere in this class.
	/// </summary>
	private int previouslySelectedTeamId = -1;

	/// <summary>
	/// Last tutorial step seen by Update; -1 makes the first step read differ from it, so tabs are
	/// updated once.
	/// </summary>
	private int currentTutorialStep = -1;

	/// <summary>
	/// Snapshot of the main leaderboard taken in RefreshInternal; LeagueSeasonChanged compares it
	/// with the live one to notice a new season.
	/// </summary>
	private LeagueLeaderboard currentLeagueSeasonLeaderboard;

	[SerializeField]
	private HeadToHeadLeaguesScreenPlay headToHeadLeaguesScreenPlay;

	[SerializeField]
	private LeaguesScreenLeaguesInfo leaguesScreenLeaguesInfo;

	[SerializeField]
	private LeaguesScreenGroupRanking leaguesScreenGroupRanking;

	[SerializeField]
	private LeaguesScreenGlobalsRanking leaguesScreenGlobalsRanking;

	[SerializeField]
	private HeadToHeadLeaguesScreenRivals headToHeadLeaguesScreenRivals;

	[SerializeField]
	private Button headToHeadLeaguesScreenPlayButton;

	[SerializeField]
	private Button leaguesScreenLeaguesInfoButton;

	[SerializeField]
	private Button leaguesScreenGroupRankingButton;

	[SerializeField]
	private Button leaguesScreenGlobalsRankingButton;

	[SerializeField]
	private Button headToHeadLeaguesScreenRivalsButton;

	[SerializeField]
	private TextMeshProUGUI selectedTeamNumberLabel;

	[SerializeField]
	private TextMeshProUGUI selectedTeamValueLabel;

	[SerializeField]
	private List<Image> selectedTeamCyclistsLeagueImages;

	[SerializeField]
	private List<Sprite> miniCardSprites;

	[SerializeField]
	private TextMeshProUGUI leagueNameLabel;

	[SerializeField]
	private TextMeshProUGUI fansCountLabel;

	[SerializeField]
	private Image leagueBadgeImage;

	[SerializeField]
	private TextMeshProUGUI rivalsNotificationCountLabel;

	[SerializeField]
	private Image loadingIndicator;

	[SerializeField]
	private TutorialTextBox tutorialTextBox;

	/// <summary>
	/// Only non-null while an unfinished one-on-one tutorial is running; TransitionIn clears it
	/// when the tutorial is finished.
	/// </summary>
	private TutorialData currentTutorialData;

	private void Awake()
	{
	}

	/// <summary>
	/// Coming back from a head-to-head match opens the group ranking tab, and the flag is cleared
	/// so only that first return does so; otherwise the play tab opens.
	/// </summary>
	private void OnEnable()
	{
		SetSelectedTeam();
		if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
		{
			Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode = false;
			FocusOnScreen(HeadToHeadScreenType.LEAGUE_GROUP_RANKING);
		}
		else
		{
			FocusOnScreen(HeadToHeadScreenType.PLAY);
		}
	}

	private void Start()
	{
		// Clears any rival kept from an earlier match before the first refresh.
		Singleton<PlayliveManager>.Instance.SetCurrentHeadToHeadRival(null);
		Setup();
		(ScreenManager.Instance as TDFScreenManager).topUI.RefreshClan();
	}

	/// <summary>
	/// Per-frame polling; the order matters because the refresh flag is set again below whenever
	/// data is not ready.
	/// </summary>
	private void Update()
	{
		Singleton<PlayliveManager>.Instance.SetupHeadToHeadResultPopupIfNeeded();
		bool allDataInitialized = Singleton<PlayliveManager>.Instance.AllLeaguesDataInitialized() && Singleton<PlayliveManager>.Instance.AllHeadToHeadDataInitialized();
		// Runs at most once per request, and only once both data sets are ready.
		if (toRefresh && allDataInitialized)
		{
			toRefresh = false;
			RefreshInternal();
		}
		// Tutorial steps can advance elsewhere (for example in PlayTapped), so the step is polled
		// here and tab visibility updated without reloading the tutorial text.
		if (currentTutorialData != null && !currentTutorialData.IsFinished() && currentTutorialStep != currentTutorialData.CurrentStep)
		{
			currentTutorialStep = currentTutorialData.CurrentStep;
			RefreshTutorialState(false);
		}
		// Keeps the refresh pending while loading, so the first frame with data fills the panels.
		if (!allDataInitialized)
		{
			Refresh();
		}
		if (LeagueSeasonChanged())
		{
			Refresh();
		}
		Singleton<PlayliveManager>.Instance.CheckLeagueSeasonEnd();
		// The spinner's parent is shown only while data is missing; it turns at 200 degrees per
		// second of unscaled time, so it still spins when the game is paused.
		loadingIndicator.transform.parent.gameObject.SetActive(!allDataInitialized);
		if (!allDataInitialized)
		{
			loadingIndicator.transform.localEulerAngles += new Vector3(0f, 0f, Time.unscaledDeltaTime * 200f);
		}
	}

	public override void TransitionIn()
	{
		Enable();
		GameAnalytics.NewDesignEvent("OneOnOne:Enter");
		// A finished tutorial is treated as no tutorial, which unlocks all tabs in
		// RefreshTutorialState.
		currentTutorialData = Singleton<GameDataManager>.Instance.TutorialState.GetTutorialOfType(TutorialType.ONE_ON_ONE);
		if (currentTutorialData != null && currentTutorialData.IsFinished())
		{
			currentTutorialData = null;
		}
		Singleton<Tutorial.TutorialController>.Instance.SetCurrentTutorial(currentTutorialData);
		base.TransitionIn();
	}

	/// <summary>
	/// Detaches the tutorial from the controller so it does not carry over to the next screen.
	/// </summary>
	public override void TransitionOut(UIManager.IInteractiveElement _nextScreen, List<Action> callbacks = null)
	{
		Singleton<Tutorial.TutorialController>.Instance.SetCurrentTutorial(null);
		base.TransitionOut(_nextScreen, callbacks);
	}

	public override void Build()
	{
		base.Build();
	}

	public override void endTransitionOut()
	{
		Disable();
		Singleton<Tutorial.TutorialController>.Instance.SetCurrentTutorial(null);
		base.endTransitionOut();
	}

	/// <summary>
	/// Passed as the start callback to the play and rivals panels; the rival is stored before
	/// OnLaunchStage reads it back from the manager.
	/// </summary>
	public void StartGame(HeadToHeadRivalData rival)
	{
		Singleton<PlayliveManager>.Instance.SetCurrentHeadToHeadRival(rival);
		OnLaunchStage();
	}

	public void OnLaunchStage()
	{
		Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
		// During the one-on-one tutorial the match costs 0 tickets, so a player with 0 tickets can
		// still play it.
		bool isOneOnOneTutorial = currentTutorialData != null && currentTutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE;
		int playpassCost = ((!isOneOnOneTutorial) ? Singleton<GameDataManager>.Instance.HeadToHeadStaticData.GameplayPlaypassCost : 0);
		// With enough tickets, every other multiplayer mode flag is cleared so only head-to-head
		// is set; OnEnable reads this flag on return.
		if (Singleton<GameDataManager>.Instance.PlayerStateData.TourTickets >= playpassCost)
		{
			Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode = true;
			Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode = false;
			Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingPackEvent = false;
			Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingClanEvent = false;
			Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingBikePartsEvent = false;
			Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingCompetitionEvent = false;
			Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiplayerGameStarted = true;
			Singleton<GameDataManager>.Instance.MultiplayerStateData.StartMultiplayerWithCorrectTeam(Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeamNumber);
			// Tickets are consumed only after the team is started and before state is saved, so
			// the saved state includes the cost.
			Singleton<GameDataManager>.Instance.PlayerStateData.ConsumeTourTicket(playpassCost);
			Singleton<PlayliveManager>.Instance.PlayRivalStarted(Singleton<PlayliveManager>.Instance.GetCurrentHeadToHeadRival());
			Singleton<GameDataManager>.Instance.MultiplayerStateData.Save(alsoLeaderboardEntry: true);
			GameAnalytics.NewDesignEvent("OneOnOne:Play");
			SceneRedirector.LoadScene ("Gameplay", "gameplay-scene");
		}
		else
		{
			// Not enough tickets opens the stamina modal with a confirm callback that does
			// nothing.
			ScreenManager.Instance.NotEnoughStaminaModal.SetModalType();
			ScreenManager.Instance.NotEnoughStaminaModal.confirmCallback = delegate
			{
			};
			ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughStaminaModal);
		}
	}

	/// <summary>
	/// Applies the stored team number again as the selected team.
	/// </summary>
	public void SetSelectedTeam()
	{
		Singleton<GameDataManager>.Instance.MultiplayerStateData.SetSelectedTeam(Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeamNumber);
	}

	public void Setup()
	{
		RefreshTutorialState();
		SetSelectedTeam();
		Refresh();
	}

	public void Refresh()
	{
		toRefresh = true;
	}

	/// <summary>
	/// Tabs unlock as the tutorial goes on: play from step 0, group ranking from 7, league info
	/// from 10, rivals from 11, best ranking from 12; with no tutorial all five are shown. For
	/// example at step 10 play, group and info are visible, rivals and best are not.
	/// </summary>
	private void RefreshTutorialState(bool refreshAlsoTutorialText = true)
	{
		if (refreshAlsoTutorialText)
		{
			tutorialTextBox.Setup(currentTutorialData);
		}
		headToHeadLeaguesScreenPlayButton.gameObject.SetActive(currentTutorialData == null || currentTutorialData.CurrentStep > -1);
		leaguesScreenLeaguesInfoButton.gameObject.SetActive(currentTutorialData == null || currentTutorialData.CurrentStep >= 10);
		leaguesScreenGroupRankingButton.gameObject.SetActive(currentTutorialData == null || currentTutorialData.CurrentStep >= 7);
		leaguesScreenGlobalsRankingButton.gameObject.SetActive(currentTutorialData == null || currentTutorialData.CurrentStep >= 12);
		headToHeadLeaguesScreenRivalsButton.gameObject.SetActive(currentTutorialData == null || currentTutorialData.CurrentStep >= 11);
	}

	/// <summary>
	/// Fills the header and all five sub-panels from the manager, then asks for a rival if the play
	/// panel has none and new rivals are not blocked.
	/// </summary>
	private void RefreshInternal()
	{
		RefreshTutorialState();
		currentLeagueSeasonLeaderboard = Singleton<PlayliveManager>.Instance.GetMainLeagueLeaderboard();
		League playerLeague = Singleton<PlayliveManager>.Instance.GetPlayerLeague();
		int leagueScore = Singleton<PlayerProfile>.Instance.GetLeagueScore();
		// The fan count shown is the profile's league score, followed by the localized fans word.
		fansCountLabel.text = leagueScore + " " + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_FANS");
		if (playerLeague != null)
		{
			leagueNameLabel.text = PlayliveLeaguesManager.GetLeagueLocalizedName(playerLeague.Name);
			// Badge sprite key is the league name; a player with no league gets the "Trainee"
			// badge and a dash as name.
			SpriteLoader.LoadSprite(leagueBadgeImage, "leagues-badges-gfx", playerLeague.Name);
		}
		else
		{
			leagueNameLabel.text = "-";
			SpriteLoader.LoadSprite(leagueBadgeImage, "leagues-badges-gfx", "Trainee");
		}
		int headToHeadMatchesAwaiting = Singleton<PlayliveManager>.Instance.GetHeadToHeadMatchesAwaiting();
		// The badge over the rivals tab is hidden when no matches are awaiting.
		rivalsNotificationCountLabel.transform.parent.gameObject.SetActive(headToHeadMatchesAwaiting > 0);
		rivalsNotificationCountLabel.text = headToHeadMatchesAwaiting.ToString();
		headToHeadLeaguesScreenPlay.Refresh(StartGame, currentTutorialData);
		leaguesScreenLeaguesInfo.Refresh(playerLeague, leagueScore);
		leaguesScreenGroupRanking.Refresh(Singleton<PlayliveManager>.Instance.GetPlayerLeagueGroupScores(), playerLeague);
		leaguesScreenGlobalsRanking.Refresh(Singleton<PlayliveManager>.Instance.GetBestLeaguePlayersScores());
		headToHeadLeaguesScreenRivals.Refresh(StartGame);
		if (!headToHeadLeaguesScreenPlay.IsRivalSelected() && !Singleton<PlayliveManager>.Instance.ShouldBlockNewHeadToHeadRivals())
		{
			// Without a player league, the first entry of LeagueInfoList is used as the league for
			// rival search.
			string leagueInternalName = Singleton<GameDataManager>.Instance.LeagueInfoList[0].Name;
			if (playerLeague != null)
			{
				leagueInternalName = playerLeague.Name;
			}
			bool forTutorial = currentTutorialData != null;
			// Through tutorial step 6 the rival is forced to be fake; later steps still pass
			// forTutorial while any tutorial is running.
			bool forceFakeRival = currentTutorialData != null && currentTutorialData.CurrentStep <= 6;
			// The play panel's OpponentChosen receives the rival once it is chosen, which ends its
			// loading animation.
			Singleton<PlayliveManager>.Instance.SelectNewRival(headToHeadLeaguesScreenPlay.OpponentChosen, leagueInternalName, forTutorial, forceFakeRival);
		}
	}

	/// <summary>
	/// True when the live main leaderboard is a different object by Equals or has another expiry
	/// time than the snapshot; false while leagues data is loading or either leaderboard is null.
	/// </summary>
	private bool LeagueSeasonChanged()
	{
		if (Singleton<PlayliveManager>.Instance.AllLeaguesDataInitialized() && currentLeagueSeasonLeaderboard != null && Singleton<PlayliveManager>.Instance.GetMainLeagueLeaderboard() != null)
		{
			if (!currentLeagueSeasonLeaderboard.Equals(Singleton<PlayliveManager>.Instance.GetMainLeagueLeaderboard()))
			{
				return true;
			}
			if (!currentLeagueSeasonLeaderboard.Expires.Equals(Singleton<PlayliveManager>.Instance.GetMainLeagueLeaderboard().Expires))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Opening a tab at its tutorial step advances the tutorial: play at 8, league info at 10,
	/// rivals at 11, best ranking at 12; group ranking never advances it.
	/// </summary>
	public void FocusOnScreen(HeadToHeadScreenType screenToShow)
	{
		if (currentTutorialData != null)
		{
			switch (screenToShow)
			{
			case HeadToHeadScreenType.PLAY:
				if (currentTutorialData.CurrentStep == 8)
				{
					currentTutorialData.NextStep();
					tutorialTextBox.Setup(currentTutorialData);
				}
				break;
			case HeadToHeadScreenType.LEAGUES_INFO:
				if (currentTutorialData.CurrentStep == 10)
				{
					currentTutorialData.NextStep();
					tutorialTextBox.Setup(currentTutorialData);
				}
				break;
			case HeadToHeadScreenType.RIVALS:
				if (currentTutorialData.CurrentStep == 11)
				{
					currentTutorialData.NextStep();
					tutorialTextBox.Setup(currentTutorialData);
				}
				break;
			case HeadToHeadScreenType.LEAGUES_BEST_RANKING:
				if (currentTutorialData.CurrentStep == 12)
				{
					currentTutorialData.NextStep();
					tutorialTextBox.Setup(currentTutorialData);
				}
				break;
			}
		}
		// Exactly one sub-panel is active after this, and its own tab button is made
		// non-interactable.
		headToHeadLeaguesScreenPlay.gameObject.SetActive(screenToShow == HeadToHeadScreenType.PLAY);
		leaguesScreenLeaguesInfo.gameObject.SetActive(screenToShow == HeadToHeadScreenType.LEAGUES_INFO);
		leaguesScreenGroupRanking.gameObject.SetActive(screenToShow == HeadToHeadScreenType.LEAGUE_GROUP_RANKING);
		leaguesScreenGlobalsRanking.gameObject.SetActive(screenToShow == HeadToHeadScreenType.LEAGUES_BEST_RANKING);
		headToHeadLeaguesScreenRivals.gameObject.SetActive(screenToShow == HeadToHeadScreenType.RIVALS);
		headToHeadLeaguesScreenPlayButton.interactable = !headToHeadLeaguesScreenPlay.gameObject.activeSelf;
		leaguesScreenLeaguesInfoButton.interactable = !leaguesScreenLeaguesInfo.gameObject.activeSelf;
		leaguesScreenGroupRankingButton.interactable = !leaguesScreenGroupRanking.gameObject.activeSelf;
		leaguesScreenGlobalsRankingButton.interactable = !leaguesScreenGlobalsRanking.gameObject.activeSelf;
		headToHeadLeaguesScreenRivalsButton.interactable = !headToHeadLeaguesScreenRivals.gameObject.activeSelf;
	}

	public void PlayButtonTapped()
	{
		FocusOnScreen(HeadToHeadScreenType.PLAY);
	}

	public void LeaguesButtonTapped()
	{
		FocusOnScreen(HeadToHeadScreenType.LEAGUES_INFO);
	}

	public void GroupButtonTapped()
	{
		FocusOnScreen(HeadToHeadScreenType.LEAGUE_GROUP_RANKING);
	}

	public void BestButtonTapped()
	{
		FocusOnScreen(HeadToHeadScreenType.LEAGUES_BEST_RANKING);
	}

	public void RivalsButtonTapped()
	{
		FocusOnScreen(HeadToHeadScreenType.RIVALS);
	}

	/// <summary>
	/// Only a Texture2D is turned into a sprite covering the whole texture; any other texture or
	/// null leaves the image as it was.
	/// </summary>
	public static void FacebookAvatarLoaded(Texture texture, Image image)
	{
		if (texture != null && texture is Texture2D)
		{
			var texture2D = texture as Texture2D;
			image.sprite = Sprite.Create(texture2D, new Rect(0f, 0f, texture2D.width, texture2D.height), new Vector2(texture2D.width, texture2D.height));
		}
	}

	/// <summary>
	/// Builds one line with team rating and bike level, then a second line with league name and fan
	/// count unless onlyTeamAndBike is set. For example rating 45, bike 12 gives labels followed by
	/// ": 45, " and ": 12".
	/// </summary>
	public static void SetParamsText(TextMeshProUGUI label, int teamRating, int bikeLevel, string leagueInternalName, int fansNumber, bool onlyTeamAndBike = false)
	{
		label.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_RANKINGS_TEAM") + ": " + teamRating + ", " + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_BIKE") + ": " + bikeLevel;
		if (!onlyTeamAndBike)
		{
			label.text = label.text + "\n" + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE") + ": " + PlayliveLeaguesManager.GetLeagueLocalizedName(leagueInternalName) + ", " + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_FANS") + ": " + fansNumber;
		}
	}

	/// <summary>
	/// Looks up static data for the player's league, or the first LeagueInfoList entry when the
	/// player has no league, by matching LeagueInternalName; logs an error and returns null when
	/// none matches.
	/// </summary>
	public static PlayliveLeagueStaticData GetPlayerLeagueStaticData()
	{
		string leagueInternalName = Singleton<GameDataManager>.Instance.LeagueInfoList[0].Name;
		League playerLeague = Singleton<PlayliveManager>.Instance.GetPlayerLeague();
		if (playerLeague != null)
		{
			leagueInternalName = playerLeague.Name;
		}
		PlayliveLeagueStaticData playliveLeagueStaticData = Singleton<GameDataManager>.Instance.LeagueStaticDataList.Find((PlayliveLeagueStaticData l) => l.LeagueInternalName.Equals(leagueInternalName));
		if (playliveLeagueStaticData != null)
		{
			return playliveLeagueStaticData;
		}
		Debug.LogError("HeadToHeadLeaguesScreen::GetPlayerLeagueStaticData - error - not found LeagueStaticData with name: " + leagueInternalName);
		return null;
	}
}
