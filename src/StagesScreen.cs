/*
 * Drives the career stage screen for the selected competition. A DraggedPanel holds five views: 0
 * to 3 are opened by ShowObjectives, ShowTeamBeforeGameplay, ShowRankingsFromTeamScreen and
 * ShowPlusTeamCreation, and 4 is the stage details. A bottom strip holds one button per stage.
 * TransitionIn rebuilds both from CompetitionStateData on every opening and creates one stage
 * content view, which SwitchStageContent refills when a button is tapped or the current stage is
 * activated. The TeamController calls back into toggleReplacement and updateAlloweds to switch
 * between team and replacement modes, and CustomPrevScreen walks back through these views before
 * leaving the screen.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using GameAnalyticsSDK;
using TdF.Player;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.TdF;
using Selrolor.CrossPromo.CrossPromoInternal;

public class StagesScreen : AbstractScreen
{
	/// <summary>
	/// Paged container whose view index (0 to 4) decides which sub-view is visible; GetCurrentID
	/// drives back navigation and the stage button handler.
	/// </summary>
	public DraggedPanel draggedPanel;

	public GameObject stageButtonsPrefab;

	public RectTransform controllersContainer;

	/// <summary>
	/// One button per stage in stage order. Each button's click handler reads itself back from this
	/// list by the index it had when added, so the list is only cleared and rebuilt as a whole in
	/// TransitionIn.
	/// </summary>
	public List<StageButtonController> bottomButtonsList = default(List<StageButtonController>);

	public ScrollRect BottomButtonsScrollRect = default(ScrollRect);

	public GameObject BottomButtonsContainer = default(GameObject);

	/// <summary>
	/// Hidden alongside the controllers strip in most navigation steps, and shown again by toTeam
	/// and changeBehaviour.
	/// </summary>
	[SerializeField]
	private GameObject ridersRecommendationsButton;

	[SerializeField]
	private GameObject ridersRecommendationsButtonAnim;

	public GameObject stageContentPrefab;

	public TeamController teamController;

	public ReplacementController replacementController;

	public CareerTeamController CareerTeamController;

	public RankingController rankingController;

	public RectTransform rankingContainer;

	[SerializeField]
	private CareerTeamCreationController careerTeamCreationController;

	[SerializeField]
	private TutorialTextBox tutorialTextBox;

	public ObjectivesController objectivesController;

	/// <summary>
	/// Snapshot of the selected competition taken in TransitionIn; stage lock, completion and
	/// button logic read from it, while toGame and changeBehaviour fetch the selected competition
	/// afresh.
	/// </summary>
	private CompetitionStateData competitionStateData;

	/// <summary>
	/// Set by toggleReplacement and null until the team controller first reports a mode change, so
	/// updateAlloweds skips its card refresh until then.
	/// </summary>
	private TeamController currentTeamController;

	private float tutorialUpdateTimer = 0.5f;

	/// <summary>
	/// The StageContainerController of the single stage content view; cleared whenever the panel
	/// contents are destroyed so buildStageContent picks up the new instance.
	/// </summary>
	public StageContainerController stageController;

	private const int stageDetailsScreenIndexOnDraggedPanel = 4;

	private const int teamCreationViewIndex = 3;

	/// <summary>
	/// True while the team controller is in replacement mode; CustomPrevScreen checks it first so
	/// back leaves replacement before any view change.
	/// </summary>
	public bool InReplace = default(bool);

	/// <summary>
	/// Set by ShowResultsIfNeeded and consumed once by the next TransitionIn to open the results
	/// popup.
	/// </summary>
	private bool resultsToShow;

	public CareerTeamCreationController CareerTeamCreationController => careerTeamCreationController;

	private void Update()
	{
		UpdateTutorial();
	}

	/// <summary>
	/// Hooks the team controller so switching between team and replacement goes through
	/// toggleReplacement and a team-set change refreshes card states through updateAlloweds.
	/// </summary>
	public override void Build()
	{
		base.Build();
		teamController.changeEnvironmentCallback = toggleReplacement;
		teamController.changeTeamSetCallback = updateAlloweds;
	}

	/// <summary>
	/// Back navigation in priority order: leave replacement mode, then from rankings (2) or team
	/// creation (3) return to the team view (1), then from views 0 or 1 go to stage details (4).
	/// Only when none applies, or the competition is not in progress, does the screen hide its
	/// controls and defer to the base. Returning this keeps the screen open.
	/// </summary>
	public override AbstractScreen CustomPrevScreen()
	{
		if (InReplace)
		{
			currentTeamController.ToTeamManagment(force: false);
			replacementController.gameObject.SetActive(value: false);
			return this;
		}
		if (competitionStateData != null && competitionStateData.IsInProgress && draggedPanel.GetCurrentID() == 2)
		{
			ShowTeamBeforeGameplay();
			return this;
		}
		if (competitionStateData != null && competitionStateData.IsInProgress && draggedPanel.GetCurrentID() == 3)
		{
			ShowTeamBeforeGameplay();
			return this;
		}
		if (competitionStateData != null && competitionStateData.IsInProgress && draggedPanel.GetCurrentID() < 4)
		{
			draggedPanel.GoTo(4);
			controllersContainer.transform.parent.gameObject.SetActive(value: true);
			RefreshStageContent();
			return this;
		}
		controllersContainer.transform.parent.gameObject.SetActive(value: false);
		ridersRecommendationsButton.gameObject.SetActive(value: false);
		return base.CustomPrevScreen();
	}

	/// <summary>
	/// Rebuilds the whole screen from the selected competition; several later steps are deferred by
	/// 1, 1.5 or 2 seconds through Coroutiner and Invoke.
	/// </summary>
	public override void TransitionIn()
	{
		competitionStateData = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
		Enable();
		draggedPanel.DestroyContents();
		stageController = null;
		if (bottomButtonsList != null)
		{
			foreach (StageButtonController bottomButtons in bottomButtonsList)
			{
				UnityEngine.Object.DestroyImmediate(bottomButtons.gameObject);
			}
		}
		bottomButtonsList = new List<StageButtonController>();
		objectivesController.setStateData(competitionStateData);
		// True when browsing a competition other than the season's current one; such a competition
		// opens on objectives and is not bound to the team below.
		bool isNotCurrentCompetition = competitionStateData.StaticData.CompetitionId != PlayerProfile.Instance.GetSeasonCurrentCompetitionId();
		teamController.ShowTeamSets();
		draggedPanel.DestroyContents();
		stageController = null;
		draggedPanel.Init();
		controllersContainer.transform.parent.gameObject.SetActive(value: false);
		ridersRecommendationsButton.gameObject.SetActive(value: false);
		bool locked = false;
		bool completed = false;
		// Stage state rule, with CurrentEtapeNumber counted from 1 and i from 0. For
		// CurrentEtapeNumber 3, indices 0 and 1 are completed, 2 is neither, and 3 onward are
		// locked.
		for (int i = 0; i < competitionStateData.EtapesDataList.Count; i++)
		{
			locked = false;
			completed = false;
			if (i >= competitionStateData.CurrentEtapeNumber)
			{
				locked = true;
			}
			else if (i < competitionStateData.CurrentEtapeNumber - 1)
			{
				completed = true;
			}
			// Only one content view is created, for the first stage; other stages are shown by
			// refilling it through SwitchStageContent.
			if (i == 0)
			{
				GameObject content = draggedPanel.addDynamicContent(stageContentPrefab);
				buildStageContent(content, competitionStateData.EtapesDataList[i], locked, completed, competitionStateData.StaticData.Type, competitionStateData.StaticData.TypeRawValue, i + 1);
			}
			// Button background type: 3 when locked, 0 when completed, 1 otherwise.
			int setType = 1;
			if (locked)
			{
				setType = 3;
			}
			else if (completed)
			{
				setType = 0;
			}
			StageButtonController stageButtonController = addButton(competitionStateData.EtapesDataList[i].StaticData.SubType);
			stageButtonController.SetBackType(setType);
			stageButtonController.EtapeId = competitionStateData.EtapesDataList[i].StaticData.EtapeId;
			stageButtonController.SetStageNumber(i + 1);
		}
		draggedPanel.completeGo = completeGoTo;
		draggedPanel.Build();
		draggedPanel.Reset();
		draggedPanel.Fade(0f, 1f, 0.8f, 0.5f);
		draggedPanel.DeativeDrag();
		base.TransitionIn();
		replacementController.ShowCyclistsInBusy();
		objectivesController.ShowBackButton(show: false);
		// Invoke looks updateListeners up by name, so renaming that method silently drops this
		// delayed team-set refresh.
		Invoke("updateListeners", 2f);
		// For the season's current competition, jump to the current stage's details after one
		// second; otherwise show objectives, unless the mandatory tutorial is running.
		if (!isNotCurrentCompetition)
		{
			Coroutiner.CallMethodWithDelay(delegate
			{
				ActivateCurrentStage();
			}, 1f);
		}
		else if (isNotCurrentCompetition && !TutorialController.IsMandatoryTutorialInProgress())
		{
			Coroutiner.CallMethodWithDelay(delegate
			{
				draggedPanel.GoTo(0);
				controllersContainer.transform.parent.gameObject.SetActive(value: false);
			}, 1f);
		}
		// Opens the results popup once. It prefers the stage matching LastPlayedGameplayStage over
		// GetLastPlayedStageData, then resets that id to -1 so a later opening does not reuse it.
		if (resultsToShow)
		{
			resultsToShow = false;
			Coroutiner.CallMethodWithDelay(delegate
			{
				EtapeData resultStageData = competitionStateData.GetLastPlayedStageData();
				EtapeData lastGameplayStageData = competitionStateData.EtapesDataList.Find((EtapeData e) => e.StaticData.EtapeId == competitionStateData.LastPlayedGameplayStage);
				if (lastGameplayStageData != null)
				{
					resultStageData = lastGameplayStageData;
				}
				ScreenManager.Instance.CareerResultsPopup.Setup(resultStageData);
				competitionStateData.LastPlayedGameplayStage = -1L;
			}, 1.5f);
		}
		if (competitionStateData.IsInProgress)
		{
			changeBehaviour();
		}
		// First opening of the current competition: bind it to the selected team and make sure a
		// leader exists. During the mandatory tutorial every sprinter becomes leader regardless of
		// the player's choice; otherwise the first cyclist is picked when none is marked.
		if (!competitionStateData.IsInProgress && competitionStateData.StaticData.CompetitionId == PlayerProfile.Instance.GetSeasonCurrentCompetitionId())
		{
			competitionStateData.InitializeWithTeam(GameDataManager.Instance.PlayerStateData.TeamDataList[GameDataManager.Instance.MultiplayerStateData.SelectedTeamNumber]);
			bool hasSelectedLeader = competitionStateData.PlayerTeam.Cyclists != null && competitionStateData.PlayerTeam.Cyclists.Count > 0 && competitionStateData.PlayerTeam.Cyclists.Find((CyclistData c) => c.IsPlayerSelectedLeader) != null;
			if (TutorialController.IsMandatoryTutorialInProgress())
			{
				for (int j = 0; j < competitionStateData.PlayerTeam.Cyclists.Count; j++)
				{
					competitionStateData.PlayerTeam.Cyclists[j].IsPlayerSelectedLeader = (competitionStateData.PlayerTeam.Cyclists[j].StaticData.Type == CyclistType.SPRINTER);
				}
			}
			else if (!hasSelectedLeader)
			{
				competitionStateData.PlayerTeam.Cyclists[0].IsPlayerSelectedLeader = true;
			}
			changeBehaviour();
		}
		updateAlloweds();
		replacementController.gameObject.SetActive(value: false);
		// The mandatory tutorial keeps the controllers strip hidden even after changeBehaviour
		// showed it.
		if (TutorialController.IsMandatoryTutorialInProgress())
		{
			controllersContainer.transform.parent.gameObject.SetActive(value: false);
		}
		CareerTeamController.Build();
		Coroutiner.CallMethodWithDelay(delegate
		{
			CenterStagesButtonsOnCurrentOne();
		}, 1f);
		TriggerRecommendationTutorialIfNeeded();
	}

	/// <summary>
	/// Makes the unfinished career-recommendations tutorial current. It is skipped during the
	/// mandatory tutorial or when that tutorial is already current, and does nothing once it is
	/// finished.
	/// </summary>
	public static void TriggerRecommendationTutorialIfNeeded()
	{
		if (!TutorialController.IsMandatoryTutorialInProgress() && (!(Tutorial.TutorialController.Instance.CurrentTutorialData != null) || Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType != TutorialType.CAREER_RECOMMENDATIONS))
		{
			TutorialData tutorialOfTypeIfNotFinished = Singleton<GameDataManager>.Instance.TutorialState.GetTutorialOfTypeIfNotFinished(TutorialType.CAREER_RECOMMENDATIONS);
			if (tutorialOfTypeIfNotFinished != null)
			{
				Tutorial.TutorialController.Instance.SetCurrentTutorial(tutorialOfTypeIfNotFinished);
			}
		}
	}

	/// <summary>
	/// The strip is only centred with more than nine buttons. The container slides over 0.2 s so
	/// the current stage's button sits at x 0; for example, a button at local x 600 moves the
	/// container to -600.
	/// </summary>
	private void CenterStagesButtonsOnCurrentOne()
	{
		if (bottomButtonsList.Count > 9)
		{
			StageButtonController stageButtonController = bottomButtonsList.Find((StageButtonController b) => b.EtapeId == competitionStateData.CurrentEtapeId);
			if (stageButtonController != null)
			{
				BottomButtonsContainer.transform.DOLocalMoveX(0f - stageButtonController.transform.localPosition.x, 0.2f);
			}
		}
	}

	/// <summary>
	/// Returns the team controller to team management, with force set, before the base transition
	/// runs.
	/// </summary>
	public override void TransitionOut(UIManager.IInteractiveElement _nextScreen, List<Action> callbacks = null)
	{
		teamController.ToTeamManagment(force: true);
		base.TransitionOut(_nextScreen, callbacks);
	}

	/// <summary>
	/// Tears down the panel contents and drops the cached stageController, so the next TransitionIn
	/// builds a fresh content view.
	/// </summary>
	public override void endTransitionOut()
	{
		controllersContainer.transform.parent.gameObject.SetActive(value: false);
		ridersRecommendationsButton.gameObject.SetActive(value: false);
		draggedPanel.DestroyContents();
		stageController = null;
		draggedPanel.Reset();
		Disable();
		base.endTransitionOut();
	}

	/// <summary>
	/// Team controller callback on a mode change. It records that controller for CustomPrevScreen
	/// and updateAlloweds, hides or restores the team views, and always reactivates the replacement
	/// controller pointed at it.
	/// </summary>
	public void toggleReplacement(TeamController _currentTeamController)
	{
		currentTeamController = _currentTeamController;
		CareerTeamController.updateCards();
		if (currentTeamController.inReplace)
		{
			controllersContainer.transform.parent.gameObject.SetActive(value: false);
			ridersRecommendationsButton.gameObject.SetActive(value: false);
			toReplace();
			InReplace = true;
		}
		else
		{
			toTeam();
			InReplace = false;
		}
		updateAlloweds();
		replacementController.teamController = currentTeamController;
		replacementController.gameObject.SetActive(value: true);
	}

	/// <summary>
	/// Replaces any earlier confirm callback with one that does nothing, then opens the stamina
	/// modal.
	/// </summary>
	public void OpenStaminaModal()
	{
		ScreenManager.Instance.NotEnoughStaminaModal.SetModalType();
		ScreenManager.Instance.NotEnoughStaminaModal.confirmCallback = delegate
		{
		};
		ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughStaminaModal);
	}

	/// <summary>
	/// id is the one-based stage number: 1 maps to EtapesDataList[0], and anything outside 1..Count
	/// yields no stage and an etapeId of -1.
	/// </summary>
	public void toGame(int id)
	{
		GameDataManager.Instance.MultiplayerStateData.MultiplayerGameStarted = false;
		int selectedEtapeNumber = id;
		CompetitionStateData selectedCompetition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
		EtapeData etapeData = null;
		etapeData = ((selectedEtapeNumber >= 1 && selectedEtapeNumber <= selectedCompetition.EtapesDataList.Count) ? selectedCompetition.EtapesDataList[selectedEtapeNumber - 1] : null);
		long etapeId = (etapeData != null) ? etapeData.StaticData.EtapeId : (-1);
		if (etapeId > 0)
		{
			selectedCompetition.SelectedEtapeId = etapeId;
		}
		// Time trials are not played; they are simulated into the rankings and the main menu is
		// reloaded with a redirect to the stage screen, without charging tickets.
		if (etapeData != null && (etapeData.StaticData.Type == EtapeType.ETAPE_TIME_TRIAL || etapeData.StaticData.Type == EtapeType.ETAPE_TEAM_TIME_TRIAL))
		{
			RankingsHelpers.SimulateTimeTrial(selectedCompetition, etapeData, etapeData.StaticData.Type == EtapeType.ETAPE_TEAM_TIME_TRIAL);
			TDFScreenManager.SCREEN_TO_REDIRECT = TDFScreenManager.ScreenToRedirectType.STAGE;
			SceneRedirector.LoadScene("MainMenu", "menu-scene");
			return;
		}
		int staminaCost = 0;
		if (etapeData != null && etapeData.StaticData != null)
		{
			staminaCost = etapeData.StaticData.StaminaCost;
		}
		// Stamina is paid in tour tickets; with too few, the modal opens and nothing is consumed.
		// A missing stage costs 0 and passes this check.
		if (GameDataManager.Instance.PlayerStateData.TourTickets < staminaCost)
		{
			OpenStaminaModal();
			return;
		}
		GameDataManager.Instance.PlayerStateData.ConsumeTourTicket(staminaCost);
		// Resets the stage objective before loading the gameplay scene, then records analytics and
		// the daily career task; an invalid id only logs an error.
		if (etapeId > 0)
		{
			selectedCompetition.GetCurrentStageObjective().Reset();
			SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
			GameDataManager.Instance.CareerStateData.HandleWinRatioAnalytics();
			GameAnalytics.NewDesignEvent("Career:Competition_" + selectedCompetition.StaticData.NameLocalizationId + ":EtapeNumber_" + id);
			GameDataManager.Instance.DailyTasksOfPlayer.HandleTask(DailyTaskType.PLAY_X_CAREER, 1);
		}
		else
		{
			Debug.LogError("StagesScreen::toGame - wrong etape id - id: " + id + ", selectedCompetitionId: " + selectedCompetition.StaticData.CompetitionId + ", competition etapes count: " + ((selectedCompetition.EtapesDataList != null) ? selectedCompetition.EtapesDataList.Count.ToString() : "NULL"));
		}
	}

	/// <summary>
	/// Hides the controllers strip, the recommendations button and the team view, leaving the
	/// replacement controller as the visible content.
	/// </summary>
	public void toReplace()
	{
		controllersContainer.transform.parent.gameObject.SetActive(value: false);
		ridersRecommendationsButton.gameObject.SetActive(value: false);
		if (teamController != null)
		{
			teamController.transform.parent.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Restores the team view and recommendations button after replacement, refreshing card states
	/// first; the controllers strip stays hidden.
	/// </summary>
	public void toTeam()
	{
		updateAlloweds();
		controllersContainer.transform.parent.gameObject.SetActive(value: false);
		ridersRecommendationsButton.gameObject.SetActive(value: true);
		if (teamController != null)
		{
			teamController.transform.parent.gameObject.SetActive(value: true);
		}
	}

	private void updateListeners()
	{
		teamController.ShowTeamSets();
	}

	private StageButtonController addButton(int id)
	{
		StageButtonController stageButtonController = addButton();
		stageButtonController.SetStandard(id);
		stageButtonController.SetBackType(0, -1);
		return stageButtonController;
	}

	/// <summary>
	/// Creates a stage button under controllersContainer. catched is the list count before Add,
	/// which is exactly this button's index, so the click handler finds the button in
	/// bottomButtonsList.
	/// </summary>
	private StageButtonController addButton(EtapeSubType type = EtapeSubType.CLOBBERSTONE)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(stageButtonsPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		gameObject.transform.SetParent(controllersContainer.transform, worldPositionStays: false);
		StageButtonController component = gameObject.GetComponent<StageButtonController>();
		component.Build(type);
		int catched = bottomButtonsList.Count;
		component.button.onClick.AddListener(delegate
		{
			Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
			// screenChange is true only when the panel is not already on the stage details view
			// (4).
			SwitchStageContent(bottomButtonsList[catched].EtapeId, draggedPanel.GetCurrentID() != 4);
			RefreshStageContent();
			bottomButtonsList[catched].Active();
			draggedPanel.GoTo(4);
			controllersContainer.transform.parent.gameObject.SetActive(value: true);
		});
		bottomButtonsList.Add(component);
		return component;
	}

	/// <summary>
	/// Binds the competition to the selected team and advances the panel one view; once the new
	/// view index is 2 or more, it also applies the in-progress layout through changeBehaviour.
	/// </summary>
	private void confirmTeam()
	{
		competitionStateData.InitializeWithTeam(GameDataManager.Instance.PlayerStateData.TeamDataList[GameDataManager.Instance.MultiplayerStateData.SelectedTeamNumber]);
		int nextViewId = draggedPanel.GetCurrentID() + 1;
		draggedPanel.GoTo(nextViewId);
		controllersContainer.transform.parent.gameObject.SetActive(value: false);
		if (nextViewId >= 2)
		{
			changeBehaviour();
		}
		Invoke("completeGoTo", 0.5f);
	}

	/// <summary>
	/// Refreshes each card of the current team controller with its cyclist's energy as a fraction
	/// of Globals.CYCLIST_MAX_ENERGY, pairing cyclist i with card i, so cardList needs at least as
	/// many entries as there are cyclists. It then resets the replacement filters to ALL.
	/// </summary>
	private void updateAlloweds()
	{
		if (currentTeamController != null && currentTeamController.cardList != null && currentTeamController.cardList.Length > 0)
		{
			List<CyclistData> currentCyclists = currentTeamController.GetCurrentCyclists();
			if (currentCyclists != null)
			{
				for (int i = 0; i < currentCyclists.Count; i++)
				{
					currentTeamController.cardList[i].updateState();
					currentTeamController.cardList[i].removeNotAllowedState();
					currentTeamController.cardList[i].HideAllStates();
					currentTeamController.cardList[i].ShowEnergy();
					currentTeamController.cardList[i].UpdateEnergy(currentCyclists[i].Energy / Globals.CYCLIST_MAX_ENERGY);
				}
			}
		}
		replacementController.ResetCyclistData();
		replacementController.UpdateFilter(ShopFilteringType.ALL);
		replacementController.UpdateRarityFilter(ShopFilteringType.ALL);
	}

	/// <summary>
	/// Switches to the in-progress layout: rankings are built only after the first stage, the team
	/// and controls are shown, and the panel jumps to the current stage.
	/// </summary>
	private void changeBehaviour()
	{
		CompetitionStateData selectedCompetition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
		if (selectedCompetition.CurrentEtapeNumber > 1)
		{
			rankingController.Build(showGameplayRankings: false);
		}
		teamController.ShowTeamSets();
		CareerTeamController.Build();
		controllersContainer.transform.parent.gameObject.SetActive(value: true);
		ridersRecommendationsButton.gameObject.SetActive(value: true);
		ActivateCurrentStage();
	}

	/// <summary>
	/// Jumps the panel to stage details and fills it with the stage at CurrentEtapeId.
	/// </summary>
	private void ActivateCurrentStage()
	{
		draggedPanel.GoTo(4, 0f, false, true);
		controllersContainer.transform.parent.gameObject.SetActive(value: true);
		SwitchStageContent(competitionStateData.CurrentEtapeId);
	}

	private void completeGoTo()
	{
	}

	public void BackFromObjectives()
	{
		(ScreenManager.Instance as TDFScreenManager).CustomPrevScreen();
	}

	public void BackFromRankings()
	{
		(ScreenManager.Instance as TDFScreenManager).CustomPrevScreen();
	}

	public void BackFromTeamCreation()
	{
		(ScreenManager.Instance as TDFScreenManager).CustomPrevScreen();
	}

	public void ShowObjectives()
	{
		draggedPanel.GoTo(0);
		controllersContainer.transform.parent.gameObject.SetActive(value: true);
		objectivesController.ShowBackButton(show: true);
	}

	public void ShowTeamBeforeGameplay()
	{
		draggedPanel.GoTo(1);
		controllersContainer.transform.parent.gameObject.SetActive(value: false);
	}

	public void ShowRankingsFromTeamScreen()
	{
		draggedPanel.GoTo(2);
		rankingController.Reload(JerseyType.TIME_RANKING_JERSEY);
		rankingController.ResetFilterButtons();
		controllersContainer.transform.parent.gameObject.SetActive(value: false);
	}

	public void ShowPlusTeamCreation()
	{
		draggedPanel.GoTo(3);
		controllersContainer.transform.parent.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// The first call caches the content's StageContainerController and gives it a back-reference
	/// to this screen; later calls reuse it.
	/// </summary>
	private void buildStageContent(GameObject content, EtapeData etapeModel, bool locked, bool completed, CompetitionType competitionType, int competitionRawType, int number)
	{
		if (stageController == null)
		{
			stageController = content.GetComponent<StageContainerController>();
			stageController.stageScreen = this;
		}
		SwitchStageContent(etapeModel, locked, completed, competitionType, competitionRawType, number);
	}

	/// <summary>
	/// Highlights only the button whose EtapeId matches, then derives locked and completed from the
	/// stage's index with the same rule as TransitionIn. An unknown id leaves every button inactive
	/// and the content unchanged.
	/// </summary>
	private void SwitchStageContent(long etapeId, bool screenChange = false, bool forceReload = false)
	{
		EtapeData etapeModel = competitionStateData.EtapesDataList.Find((EtapeData e) => e.StaticData.EtapeId == etapeId);
		for (int i = 0; i < bottomButtonsList.Count; i++)
		{
			bottomButtonsList[i].Deactive();
			if (etapeModel != null && bottomButtonsList[i].EtapeId == etapeModel.StaticData.EtapeId)
			{
				bottomButtonsList[i].Active();
			}
		}
		if (etapeModel != null)
		{
			int stageIndex = competitionStateData.EtapesDataList.FindIndex((EtapeData e) => e.StaticData.EtapeId == etapeId);
			SwitchStageContent(etapeModel, stageIndex >= competitionStateData.CurrentEtapeNumber, stageIndex < competitionStateData.CurrentEtapeNumber && stageIndex < competitionStateData.CurrentEtapeNumber - 1, competitionStateData.StaticData.Type, competitionStateData.StaticData.TypeRawValue, stageIndex + 1, screenChange, forceReload);
		}
	}

	/// <summary>
	/// Refills the content view only when it shows a different stage or forceReload is set. The
	/// rebuild runs inside the replace animation callback, and during the mandatory tutorial a
	/// generated tutorial stage replaces etapeModel.
	/// </summary>
	private void SwitchStageContent(EtapeData etapeModel, bool locked, bool completed, CompetitionType competitionType, int competitionRawType, int number, bool screenChange = false, bool forceReload = false)
	{
		if (stageController != null && (stageController.GetCurrentEtapeData() != etapeModel || forceReload))
		{
			stageController.PlayContentReplaceAnimation(delegate
			{
				stageController.setLock(locked);
				if (completed)
				{
					stageController.setComplete();
				}
				if (TutorialController.IsMandatoryTutorialInProgress())
				{
					string tourVO = string.Empty;
					etapeModel = new EtapeData(GameplayController.GenerateRandomEtapeStaticDataHelper(isTutorial: true, out tourVO));
				}
				stageController.buildStage(number, etapeModel, competitionType, competitionRawType, completed, competitionStateData.GetStageObjective(number));
				stageController.PrepareGatesData();
			}, screenChange);
		}
	}

	/// <summary>
	/// Refreshes the cached content view; does nothing before any content exists.
	/// </summary>
	public void RefreshStageContent()
	{
		if (stageController != null)
		{
			stageController.Refresh();
		}
	}

	/// <summary>
	/// Defers the results popup to the next TransitionIn.
	/// </summary>
	public void ShowResultsIfNeeded()
	{
		resultsToShow = true;
	}

	/// <summary>
	/// Opens recommendations for the stage shown in the content view. It reads stageController
	/// directly, so a content view must already exist.
	/// </summary>
	public void StageRecommendationButtonTapped()
	{
		EtapeData currentEtapeData = stageController.GetCurrentEtapeData();
		if (currentEtapeData != null)
		{
			ScreenManager.Instance.CareerStageRecommendationsPopup.Setup(currentEtapeData.StaticData);
		}
		GameAnalytics.NewDesignEvent("CareerRecomm:RecommendationTap");
	}

	public void ShowStageRecommendationButtonAnim()
	{
		if (ridersRecommendationsButtonAnim != null)
		{
			ridersRecommendationsButtonAnim.SetActive(value: true);
		}
	}

	private void UpdateTutorial()
	{
	}
}
