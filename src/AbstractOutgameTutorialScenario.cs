/*
 * Runs a linear sequence of UI tutorial parts. ActiveTutorial resets the position to -1 and hides
 * every part; each Next or GoToStep then hides the current part, shows the target part and reports
 * progress to GameAnalytics and to TutorialController. Moving past the end sets finished, sends a
 * completion report and removes the scenario from TutorialController. After that, ActiveTutorial,
 * Next and GoToStep all return at once. Subclasses override tutorialStep, which selects the
 * analytics index.
 */
using System.Collections.Generic;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;

public abstract class AbstractOutgameTutorialScenario : MonoBehaviour
{
    protected const float ANIMATION_TIME_FACTOR = 0.5f;

    private const string TUTORIAL_CATEGORY_NAME = "Tutorial";
    private const string TUTORIAL_STEP_NAME = "Step";
    private const string TUTORIAL_OUTGAME_NAME = "OutgameTutorial_";

    public List<OutgameTutorialPart> ListTutorialSteps;
    public TutorialController TutorialController;

    [SerializeField]
    protected Image tutorialOverlay;

    /// <summary>
    /// This class never resets it to false, so a finished scenario cannot be restarted through
    /// ActiveTutorial.
    /// </summary>
    protected bool finished = false;
    protected bool isAnimationEnd = false;

    protected TDFScreenManager screenManager { get { return ScreenManager.Instance as TDFScreenManager; } }

    /// <summary>
    /// The END default maps to analytics index 6 in SendAnalyticsEvent.
    /// </summary>
    public virtual GlobalTutorialStep tutorialStep { get { return GlobalTutorialStep.END; } }
    public int CurrentStep { get; protected set; }
    public bool TutorialActive { get; protected set; }

    protected void Start()
    {
        gameObject.SetActive(TutorialActive);
    }

    public virtual void ActiveTutorial()
    {
        if (finished)
        {
            return;
        }
        // Starts at -1 so that the first Next shows part 0 without hiding anything.
        CurrentStep = -1;
        TutorialActive = true;

        for (int i = 0; i < ListTutorialSteps.Count; i++)
        {
            ListTutorialSteps[i].PartGameObject.SetActive(false);
        }
        gameObject.SetActive(TutorialActive);
    }

    public virtual void DeactiveTutorial()
    {
        TutorialActive = false;
        gameObject.SetActive(TutorialActive);
    }

    public virtual void Next()
    {
        if (finished)
        {
            return;
        }

        // With 3 parts, successive Next calls show parts 0, 1 and 2, and the fourth call finishes.
        // Finishing does not hide the part that is still shown.
        if (CurrentStep < ListTutorialSteps.Count - 1)
        {
            if (CurrentStep >= 0)
                ListTutorialSteps[CurrentStep].PartGameObject.SetActive(false);
            CurrentStep++;
            ListTutorialSteps[CurrentStep].PartGameObject.SetActive(true);

            SendAnalyticsEvent();
        }
        else
        {
            finished = true;

            SendAnalyticsEvent(true);
            TutorialController.Remove(this);
        }
    }

    public virtual void GoToStep(int nextStep)
    {
        if (finished)
        {
            return;
        }

        // Only indexes below Count - 1 are shown. With 4 parts, targets 0 to 2 are displayed, any
        // target of 3 or more finishes the tutorial, and a negative target does nothing.
        if (nextStep >= 0 && nextStep < ListTutorialSteps.Count - 1)
        {
            if (CurrentStep >= 0 && CurrentStep < ListTutorialSteps.Count - 1)
            {
                ListTutorialSteps[CurrentStep].PartGameObject.SetActive(false);
            }
            CurrentStep = nextStep;
            ListTutorialSteps[CurrentStep].PartGameObject.SetActive(true);

            SendAnalyticsEvent();
        }
        else
        {
            if (nextStep >= ListTutorialSteps.Count - 1)
            {
                finished = true;

                SendAnalyticsEvent(true);
                TutorialController.Remove(this);
            }
        }
    }

    protected virtual void SendAnalyticsEvent(bool finished = false)
    {
        // OUTGAME_I to OUTGAME_V map to 1 to 5. Any other value, including END, maps to 6.
        int index = tutorialStep == GlobalTutorialStep.OUTGAME_I ? 1 :
            tutorialStep == GlobalTutorialStep.OUTGAME_II ? 2 :
            tutorialStep == GlobalTutorialStep.OUTGAME_III ? 3 :
            tutorialStep == GlobalTutorialStep.OUTGAME_IV ? 4 :
            tutorialStep == GlobalTutorialStep.OUTGAME_V ? 5 : 6;

        // Here `finished` is the parameter, which shadows the field. For OUTGAME_II at CurrentStep
        // 2, the event is "Tutorial:OutgameTutorial_2:Step03".
        if (!finished)
            GameAnalytics.NewDesignEvent(TUTORIAL_CATEGORY_NAME + ":" + TUTORIAL_OUTGAME_NAME + index + ":" + TUTORIAL_STEP_NAME + (CurrentStep + 1).ToString("00"));

        // The completion report adds one: finishing while CurrentStep is 2 reports step 4.
        TutorialController.SendTutorialAnalytics(true, index, CurrentStep + 1 + (finished ? 1 : 0));
    }
}
