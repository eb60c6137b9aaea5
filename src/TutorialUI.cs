/*
 * Single scene instance that shows the UI object for the current in-game tutorial step.
 * SetUIForStep hides every step object in all three lists. It then enables the step's object in
 * the first active tutorial whose list is long enough. Tapped reports a completed tutorial action
 * to GameplayController.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy. With several instances, the last one to wake wins.
    /// </summary>
    public static TutorialUI Instance;

    [SerializeField] List<IngameTutorialStepUI> TutorialIngame1;
    [SerializeField] List<IngameTutorialStepUI> TutorialIngame2;
    [SerializeField] List<IngameTutorialStepUI> TutorialIngame3;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public void Tapped()
    {
        GameplayController.Instance.TutorialActionDone();
    }

    public bool SetUIForStep(int stepNumber)
    {
        return SetUIForTutorial(stepNumber);
    }

    /// <summary>
    /// Step numbers are 1-based and must be 1 or more. Returns false when no active tutorial has
    /// that step, and in that case every step object stays hidden.
    /// </summary>
    private bool SetUIForTutorial(int stepNumber)
    {
        DisableTutorialSteps();

        // The flags are checked in order I, II, III. When more than one is on, the first list that
        // has the step is used.
        if (TutorialController.INGAME_TUTORIAL_I)
        {
            if (TutorialIngame1.Count > stepNumber - 1)
            {
                TutorialIngame1[stepNumber - 1].gameObject.SetActive(true);
                return true;
            }
        }
        if (TutorialController.INGAME_TUTORIAL_II)
        {
            if (TutorialIngame2.Count > stepNumber - 1)
            {
                TutorialIngame2[stepNumber - 1].gameObject.SetActive(true);
                return true;
            }
        }
        if (TutorialController.INGAME_TUTORIAL_III)
        {
            if (TutorialIngame3.Count > stepNumber - 1)
            {
                TutorialIngame3[stepNumber - 1].gameObject.SetActive(true);
                return true;
            }
        }


        return false;
    }

    private void DisableTutorialSteps()
    {
        for (int i = 0; i < TutorialIngame1.Count; i++)
        {
            TutorialIngame1[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < TutorialIngame2.Count; i++)
        {
            TutorialIngame2[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < TutorialIngame3.Count; i++)
        {
            TutorialIngame3[i].gameObject.SetActive(false);
        }
    }
}
