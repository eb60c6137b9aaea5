/*
 * Owns the in-race HUD through a static Instance: the action selection panel, the overlay and an
 * optional results screen, which it toggles for normal play, the win sequence and each tutorial
 * stage. Awake creates the results screen only when the gameplay controller asks for in-game
 * results. Start initialises the action panel from the player leader's team and the chosen
 * weather. Every frame, if the overlay is hidden outside a mandatory tutorial, it unpauses the
 * game, so the TutorialOnly methods that switch the overlay off also end a pause. The win
 * animation fades the listed canvas groups, and EndWinAnimation restores them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Selrolor.CrossPromo.CrossPromoInternal;

public class GameplayUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy. Other scripts, such as the tutorial steps, reach the
    /// HUD through it and read null once this object is destroyed.
    /// </summary>
    public static GameplayUI Instance;
    public GameObject InGameActionSelectionUIPrefab;
    public GameObject OverlayUIPrefab;
    public GameObject ResultsPrefab;
    public GameObject DebugAIWindowPrefab;
    public Selrolor.TdF.InGameActionSelectionController ActionSelection;
    public InGameOverlayUIController OverlayUI;
    public ResultScreen ResultScreen;
    [SerializeField]
    private Animation dissapearingAnimation;
    [SerializeField]
    private List<CanvasGroup> canvasGroupsList;
    /// <summary>
    /// Set by PlayWinAnimation and cleared only by EndWinAnimation. The fade coroutine finishing
    /// does not reset it.
    /// </summary>
    private bool playingWinAnimation = false;

    void Awake()
    {
        Instance = this;

        if (GameplayController.Instance.IngameResultsNeeded)
        {
            // The screen stays inactive until ShowResults calls TransitionIn. When in-game results
            // are not needed, nothing is created here.
            ResultScreen = Instantiate(ResultsPrefab).GetComponent<ResultScreen>();
            ResultScreen.transform.localScale = Vector3.one;
            ResultScreen.gameObject.SetActive(false);
        }
    }

    void Start()
    {
        ActionSelection.Init(GameplayController.Instance.PlayerLeader.Team, GameplayController.Instance.SelectedWeather.WeatherType);
    }

    void Update()
    {
        // Checked every frame. While the overlay is hidden and no mandatory tutorial runs, the
        // game cannot stay paused. A null OverlayUI skips the check entirely.
        if (!TutorialController.IsMandatoryTutorialInProgress() && OverlayUI != null && !OverlayUI.gameObject.activeInHierarchy && GameplayController.Instance.IsPaused())
        {
            GameplayController.Instance.Pause(false);
        }
    }

    void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// Displays our UI Results Pannel
    /// </summary>
    public bool ShowResults()
    {
        // Returns false when no results screen exists, so callers can tell whether anything was
        // shown.
        if (ResultScreen != null)
        {
            ResultScreen.TransitionIn();
            return true;
        }

        return false;
    }

    public void ShowGameplayUI(bool show)
    {
        ActionSelection.gameObject.SetActive(show);
        OverlayUI.gameObject.SetActive(show);
        // The map's road parent is hidden and shown together with the HUD.
        GameplayController.Instance.Map.RoadParent.SetActive(show);
    }

    /// <summary>
    /// Callback connected to the quit button
    /// </summary>
    public void OnQuitClick()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
        GameplayController.Instance.Quit();
    }
    /// <summary>
    /// Starts the fade through Coroutiner instead of this component's own StartCoroutine. The
    /// playing flag stays set until EndWinAnimation is called.
    /// </summary>
    public void PlayWinAnimation()
    {
        playingWinAnimation = true;
        Coroutiner.StartCoroutine(WinAnimation());
    }
    public bool IsWinAnimationPlaying()
    {
        return playingWinAnimation;
    }
    IEnumerator WinAnimation()
    {
        // Real time since startup is used, so the fade follows wall-clock time whatever
        // Time.timeScale is.
        float startTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < startTime + 2.0f)
        {
            // Alpha runs from 1 down to 0 over the first second and is clamped to 0 for the
            // second. For example, 0.3 s in gives 0.7, and 1.4 s in gives -0.4, which is clamped
            // to 0. The loop still lasts the full 2 s.
            var time = 1.0f - (Time.realtimeSinceStartup - startTime);
            if (canvasGroupsList != null)
            {
                for (int i = 0; i < canvasGroupsList.Count; i++)
                {
                    // Null entries in the serialized list are skipped.
                    if(canvasGroupsList[i] != null)
                        canvasGroupsList[i].alpha = time <= 0.0f ? 0.0f : time;
                }
            }
            yield return null;
        }
    
        yield return null;
    }
    public void EndWinAnimation()
    {
        // Sets every non-null listed canvas group back to full opacity, then clears the playing
        // flag.
        if (canvasGroupsList != null)
        {
            for (int i = 0; i < canvasGroupsList.Count; i++)
            {
                if (canvasGroupsList[i] != null)
                    canvasGroupsList[i].alpha = 1.0f;
            }
        }
        playingWinAnimation = false;
    }


    /// <summary>
    /// Brings both panels back and lets each one reset its own tutorial restrictions.
    /// </summary>
    public void TutorialOnly_Reset()
    {
        ActionSelection.gameObject.SetActive(true);
        ActionSelection.TutorialOnly_Reset();

        OverlayUI.gameObject.SetActive(true);
        OverlayUI.TutorialOnly_Reset();
    }
    public void TutorialOnly_EverythingExceptMinimap()
    {
        ActionSelection.gameObject.SetActive(true);

        OverlayUI.gameObject.SetActive(true);
        OverlayUI.HideGatePins();
    }
    public void TutorialOnly_ShowEmptyCyclistBubbles()
    {
        ActionSelection.gameObject.SetActive(true);
        ActionSelection.TutorialOnly_ShowEmptyCyclistBubbles();

        OverlayUI.gameObject.SetActive(false);
    }
    public void TutorialOnly_ShowActionSelection(CyclistActionType actionToShow, int amountOfButtons)
    {
        ActionSelection.gameObject.SetActive(true);
        ActionSelection.TutorialOnly_ShowActionSelection(actionToShow, amountOfButtons, false, false);

        OverlayUI.gameObject.SetActive(false);
    }
    public void TutorialOnly_ShowActionSelectionWithGoal(CyclistActionType actionToShow, int amountOfButtons)
    {
        ActionSelection.gameObject.SetActive(true);
        ActionSelection.TutorialOnly_ShowActionSelection(actionToShow, amountOfButtons, false, false);

        OverlayUI.gameObject.SetActive(true);
        OverlayUI.TutorialOnly_ShowGoal();
    }
    /// <summary>
    /// The optional flags are passed on: the bubble and autoplay glows go to the action panel, and
    /// fast-forward and gate glow go to the minimap.
    /// </summary>
    public void TutorialOnly_ShowActionSelectionWithMinimap(CyclistActionType actionToShow, int amountOfButtons, bool glowGates = false, bool glowCyclistBubble = false, bool glowAutoplay = false, bool showFastForward = false)
    {
        ActionSelection.gameObject.SetActive(true);
        ActionSelection.TutorialOnly_ShowActionSelection(actionToShow, amountOfButtons, glowCyclistBubble, glowAutoplay);

        OverlayUI.gameObject.SetActive(true);
        OverlayUI.TutorialOnly_ShowMinimap(showFastForward, glowGates);
    }
    /// <summary>
    /// Same as the minimap variant, with fast-forward shown and no glows.
    /// </summary>
    public void TutorialOnly_ShowActionSelectionWithMinimapFF(CyclistActionType actionToShow, int amountOfButtons)
    {
        ActionSelection.gameObject.SetActive(true);
        ActionSelection.TutorialOnly_ShowActionSelection(actionToShow, amountOfButtons, false, false);

        OverlayUI.gameObject.SetActive(true);
        OverlayUI.TutorialOnly_ShowMinimap(true, false);
    }
    
    public void TutorialOnly_ShowOnlyCyclistBoxes()
    {
        ActionSelection.gameObject.SetActive(true);
        ActionSelection.TutorialOnly_ShowOnlyCyclistBoxes();

        OverlayUI.gameObject.SetActive(false);
    }

    public void TutorialOnly_ShowAlsoActionSelection()
    {
        ActionSelection.gameObject.SetActive(true);
        ActionSelection.TutorialOnly_ShowAlsoActionSelection();

        OverlayUI.gameObject.SetActive(false);
    }
    public void TutorialOnly_ShowAlsoAutoplay()
    {
        ActionSelection.gameObject.SetActive(true);
        ActionSelection.TutorialOnly_ShowAlsoAutoplay();

        OverlayUI.gameObject.SetActive(true);
    }
    public void TutorialOnly_ShowEverythingExceptGoalAndFF()
    {
        ActionSelection.gameObject.SetActive(true);
        ActionSelection.TutorialOnly_ShowEverythingExceptGoalAndFF();

        OverlayUI.gameObject.SetActive(true);
        OverlayUI.TutorialOnly_ShowEverythingExceptGoalAndFF();
    }
}
