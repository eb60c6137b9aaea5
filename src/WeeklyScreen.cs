/*
 * Hosts a multiplayer event's screen as a dragged panel paged with next and previous buttons.
 * Setup passes the tournament type to the ranks, ranking and launch views and refreshes them.
 * TransitionIn rebuilds the panel and rewires the buttons, and toGame checks the entry cost in
 * tickets before loading gameplay.
 */
using System;
using System.Collections.Generic;
using GameAnalyticsSDK;
using Selrolor.Playlive.Entities;
using TdF.Player;
using UnityEngine;
using UnityEngine.UI;
using UIManager;

public class WeeklyScreen : AbstractScreen
{
    private enum EWeeklyScreen
    {
        MY_RANKS,
        LEADERBOARDS
    };

    public DraggedPanel draggedPanel;
    public WeeklyEventMyRanksScreen WeeklyEventMyRanksScreen;
    public WeeklyEventMultiplayerRanking WeeklyEventMultiplayerRanking;
    public WeeklyEventLaunchStage WeeklyEventLaunchStage;
    [SerializeField] Image background;
    [SerializeField] Sprite defaultBackground;
    [SerializeField] Sprite italyBackground;
    public Button nextButton;
    public Button prevButton;

    private TournamentType tournamentType;

    public void OpenPlaypassModal()
    {
        ScreenManager.Instance.NotEnoughStaminaModal.SetModalType();
        ScreenManager.Instance.NotEnoughStaminaModal.confirmCallback = () =>
        {
        };
        screenManager.OpenInteractiveElement(ScreenManager.Instance.NotEnoughStaminaModal);
    }

    public bool toGame()
    {
        // The entry cost is the event's stamina cost from its static data, or 1 when the player's
        // event data or its static data is missing.
        int entryCost = GameDataManager.Instance.MultiplayerStateData.MultiEventsData != null &&
                        GameDataManager.Instance.MultiplayerStateData.MultiEventsData.ContainsKey(tournamentType) &&
                        GameDataManager.Instance.MultiplayerStateData.MultiEventsData[tournamentType].StaticData != null
            ? GameDataManager.Instance.MultiplayerStateData.MultiEventsData[tournamentType].StaticData.StaminaCost
            : 1;

        // With fewer tickets than the cost, for example 0 tickets against a cost of 1, the
        // playpass modal opens and no scene loads.
        if (GameDataManager.Instance.PlayerStateData.TourTickets < entryCost)
        {
			OpenPlaypassModal();
            return false;
        }

        SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
        return true;
    }

    public override void endTransitionOut()
    {
        // The panel is emptied and reset before the screen is disabled, so the next TransitionIn
        // starts from a fresh build.
        draggedPanel.DestroyContents();
        draggedPanel.Reset(-1);
        Disable();
        base.endTransitionOut();
    }

    public override void TransitionOut(IInteractiveElement _nextScreen, List<Action> callbacks = null)
    {
       base.TransitionOut(_nextScreen, callbacks);
    }

    public override void TransitionIn()
    {
        Enable();
        draggedPanel.DestroyContents();

        draggedPanel.DestroyContents();
        // Panel contents are rebuilt and reset on each entry. Dragging is turned off, so page
        // changes come only from the buttons.
        draggedPanel.Init();
        draggedPanel.Build();
        draggedPanel.Reset(-1);
        draggedPanel.Fade(0, 1, 0.8f, 0.5f);
        draggedPanel.DeativeDrag();


        // Listeners are cleared before being added, so repeated transitions don't stack duplicate
        // handlers that would move more than one page per click.
        nextButton.onClick.RemoveAllListeners();
        nextButton.onClick.AddListener(() =>
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
            goToNext();
        });
        prevButton.onClick.RemoveAllListeners();
        prevButton.onClick.AddListener(() =>
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
            goToPrev();
        });
        base.TransitionIn();


        // After entering, the view is on page 0, so only the next button shows.
        prevButton.gameObject.SetActive(false);
        nextButton.gameObject.SetActive(true);

        GameAnalytics.NewDesignEvent("MultiEvent:" + tournamentType.ToString());
		
		draggedPanel.GoTo(0, 0);
    }

	/// <summary>
	/// Button visibility assumes two pages: after moving back only next is shown, and goToNext
	/// shows only prev.
	/// </summary>
	private void goToPrev()
    {
        prevButton.gameObject.SetActive(false);
        nextButton.gameObject.SetActive(true);

        int newTarget = draggedPanel.GetCurrentID() - 1;
        draggedPanel.GoTo(newTarget);
    }

    private void goToNext()
    {
        prevButton.gameObject.SetActive(true);
        nextButton.gameObject.SetActive(false);

        int newTarget = draggedPanel.GetCurrentID() + 1;
        draggedPanel.GoTo(newTarget);
    }

    public void Setup(TournamentType type)
    {
        tournamentType = type;

        this.WeeklyEventMyRanksScreen.TournamentType = type;
        this.WeeklyEventMultiplayerRanking.TournamentType = type;
        this.WeeklyEventLaunchStage.TournamentType = type;

        this.WeeklyEventMyRanksScreen.ForceRefresh();
        this.WeeklyEventMultiplayerRanking.ForceRefresh();
        this.WeeklyEventLaunchStage.ForceRefresh();

        // The background swap is skipped when no image is assigned. One-day events use their own
        // sprite, and every other type uses the default.
        if (background != null)
        {
            if (type == TournamentType.ONE_DAY_EVENT)
            {
                background.sprite = italyBackground;
            }
            else
            {
                background.sprite = defaultBackground;
            }
        }
    }

   
}
