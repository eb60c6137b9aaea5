/*
 * Displays the text box for the current tutorial step and keeps it in step with progress. Setup
 * stores the TutorialData. Update then watches for a step change and reruns Setup only when the
 * new step's trigger screen matches the one last shown, otherwise it hides the box. InternalSetup
 * sets the text, hand, side and a delayed pause or resume, and a shared request counter lets Hide
 * or a later step cancel a pending pause.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.CrossPromo.CrossPromoInternal;

public class TutorialTextBox : MonoBehaviour
{
  [SerializeField]
  private TextMeshProUGUI textLabel;

  [SerializeField]
  private Image personImage;

  [SerializeField]
  private GenericAnimationScaleChange scaleAnimation;

  [SerializeField]
  private TutorialHandUI tutorialHand;

  private TutorialData tutorialData;

  private RectTransform rectTransform;

  [SerializeField]
  private Vector2 anchorLeftMin = new Vector2(0f, 0f);
  [SerializeField]
  private Vector2 anchorLeftMax = new Vector2(0.3f, 0.7f);

  [SerializeField]
  private Vector2 anchorRightMin = new Vector2(0.7f, 0f);
  [SerializeField]
  private Vector2 anchorRightMax = new Vector2(1.0f, 0.7f);

  /// <summary>
  /// -1 means nothing shown yet, so the first Setup always proceeds.
  /// </summary>
  private int currentlyDisplayedStep = -1;
  private string currentScreenName = string.Empty;
  private int pauseRequestId;

  private void Awake()
  {
    rectTransform = GetComponent<RectTransform>();
  }

  private void Update()
  {
    if (tutorialData != null && currentlyDisplayedStep != tutorialData.CurrentStep)
    {
      if (tutorialData.CurrentStep >= 0 && tutorialData.StaticData.Steps.Count > tutorialData.CurrentStep)
      {
        // A step meant for another screen hides the box. Once inactive, Update stops running, so
        // only a new Setup call shows it again.
        if (currentScreenName.Equals(tutorialData.StaticData.Steps[tutorialData.CurrentStep].ScreenToTriggerOn))
        {
          Setup(tutorialData);
        }
        else
        {
          Hide();
        }
      }
      else
      {
        Hide();
      }
    }
  }

  public void Setup(TutorialData data)
  {
    tutorialData = data;

    if (data != null &&
      data.CurrentStep >= 0 && 
      data.StaticData.Steps.Count > data.CurrentStep)
    {
      var stepData = data.StaticData.Steps[data.CurrentStep];

      InternalSetup(stepData);
    }
    else
    {
      Hide();
    }
  }

  private void InternalSetup(TutorialStepStaticData data)
  {
    // Repeated Setup calls for the same step do nothing, which keeps the scale animation and pause
    // timer from restarting.
    if (currentlyDisplayedStep == tutorialData.CurrentStep)
    {
      return;
    }

    currentScreenName = data.ScreenToTriggerOn;
    currentlyDisplayedStep = tutorialData.CurrentStep;

    // An id shorter than two characters counts as no text. The else branch keeps this object
    // active but hides all its children and the hand.
    if (data.TextLocalizationId != null && data.TextLocalizationId.Length > 1)
    {
      gameObject.SetActive(true);
      EnableNeededObjects(true);

      if (textLabel != null)
      {
        textLabel.text = TdF.Localization.LocalizationManager.Instance.GetLocalizedString(data.TextLocalizationId);
      }

      if (scaleAnimation != null)
      {
        scaleAnimation.Restart();
      }

      if (!data.IsSpecialActionNeeded)
      {
        tutorialHand.gameObject.SetActive(true);
        // The hand compares against CurrentStep, a zero-based index. StepNumber is reduced by one
        // for every type except ONE_ON_ONE, e.g. StepNumber 3 targets index 2.
        tutorialHand.SetNewValues(data.TutorialType, data.StepNumber - (tutorialData.StaticData.TutorialType != TutorialType.ONE_ON_ONE ? 1 : 0));
      }
      else
      {
        tutorialHand.gameObject.SetActive(false);
      }

      // Position index 4 anchors the box on the right and mirrors the person image. Every other
      // value uses the left anchors and normal scale.
      if (data.PositionIndex == 4)
      {
        rectTransform.anchorMin = anchorRightMin;
        rectTransform.anchorMax = anchorRightMax;
        rectTransform.anchoredPosition = Vector2.zero;

        if (personImage != null)
        {
          personImage.rectTransform.localScale = new Vector3(-1f, 1f, 1f);
        }
      }
      else
      {
        rectTransform.anchorMin = anchorLeftMin;
        rectTransform.anchorMax = anchorLeftMax;
        rectTransform.anchoredPosition = Vector2.zero;

        if (personImage != null)
        {
          personImage.rectTransform.localScale = new Vector3(1f, 1f, 1f);
        }
      }
    }
    else
    {
      gameObject.SetActive(true);
      EnableNeededObjects(false);
      tutorialHand.gameObject.SetActive(false);
    }

    // Each setup takes a new id, and the delayed pause runs only if no later setup or Hide has
    // bumped the counter. For example, a pausing step takes id 4, and if the next step takes id 5
    // within the second, the pause is skipped. The delayed resume is not checked against the id.
    int requestId = ++pauseRequestId;
    if (data.ShouldPauseGameplay)
    {
      Coroutiner.CallMethodWithDelayUnscaled(() => { if (requestId == pauseRequestId) PauseGameplay(); }, 1f);
    }
    else
    {
      Coroutiner.CallMethodWithDelayUnscaled(ResumeGameplay, 1f);
    }
  }

  private void EnableNeededObjects(bool enable = true)
  {
    for (int i = 0; i < gameObject.transform.childCount; i++)
    {
      gameObject.transform.GetChild(i).gameObject.SetActive(enable);
    }
  }

  private void PauseGameplay()
  {
    if (GameplayController.Instance != null)
    {
      // Speed 0 acts as the pause, and ResumeGameplay restores speed 1.
      GameplayController.Instance.SetFastForwardingSpeed(0);
    }
  }

  private void ResumeGameplay()
  {
    if (GameplayController.Instance != null)
    {
      GameplayController.Instance.SetFastForwardingSpeed(1f);
    }
  }

  public void Hide(bool show = false)
  {
    gameObject.SetActive(show);
    // Bumping the id cancels any pause still waiting before gameplay resumes.
    pauseRequestId++;
    ResumeGameplay();
  }

  public void BoxTapped()
  {
    // Taps are only forwarded. TutorialData decides whether the step advances.
    if (tutorialData != null)
      tutorialData.BoxTapped();
  }
}
