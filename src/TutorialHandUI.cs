/*
 * Shows a pointing-hand animation and its linked objects only while the current tutorial is at a
 * configured type and step. The check runs once per second of unscaled time, so it keeps working
 * while gameplay speed is zero. SetNewValues retargets the hand and forces a check on the next
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialHandUI : MonoBehaviour
{
  [SerializeField]
  private TutorialType tutorialTypeToActivate;
  [SerializeField]
  private int tutorialStepToActivate;

  [SerializeField]
  private Animation animationComponent;
  [SerializeField]
  private List<GameObject> elementsToActivate;

  [SerializeField]
  private Canvas canvasElement;
  private bool canvasCheckFlag;

  private float checkTimer = 1;

  private void Start()
  {
    for (int i = 0; i < elementsToActivate.Count; i++)
    {
      elementsToActivate[i].SetActive(false);
    }
  }

  private void Update()
  {
    checkTimer -= Time.unscaledDeltaTime;

    if (checkTimer <= 0)
    {
      checkTimer = 1;

      // During gameplay, the ONE_ON_ONE hand keeps its last state unless head-to-head mode is
      // active.
      if (tutorialTypeToActivate == TutorialType.ONE_ON_ONE && GameplayController.Instance != null
        && GameDataManager.Instance != null && GameDataManager.Instance.MultiplayerStateData != null
        && !GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
      {
        return;
      }

      TutorialData data = Tutorial.TutorialController.Instance.CurrentTutorialData;
      // Any other tutorial, or another step, hides the hand and stops its animation.
      if (data != null && data.StaticData.TutorialType == tutorialTypeToActivate
        && data.CurrentStep == tutorialStepToActivate)
      {
        if (animationComponent != null && !animationComponent.isPlaying)
        {
          animationComponent.Play();
        }
        for (int i = 0; i < elementsToActivate.Count; i++)
        {
          elementsToActivate[i].SetActive(true);
        }
      }
      else
      {
        if (animationComponent != null && animationComponent.isPlaying)
        {
          animationComponent.Stop();
        }
        for (int i = 0; i < elementsToActivate.Count; i++)
        {
          elementsToActivate[i].SetActive(false);
        }
      }

      if (canvasElement != null)
      {
        // Starting from false, the checks shift sortingOrder by -1 then +1 alternately, so it
        // toggles between its start value and one below without drifting.
        canvasElement.sortingOrder += canvasCheckFlag ? 1 : -1;
        canvasCheckFlag = !canvasCheckFlag;
      }
    }
  }

  public void SetNewValues(TutorialType type, int step)
  {
    tutorialTypeToActivate = type;
    tutorialStepToActivate = step;
    // Zero makes the next Update run the check immediately.
    checkTimer = 0;
  }

}
