/*
 * Steps through a list of localization ids as advice text, one per tap, with the game paused
 * without its UI while the advice is up. Setup shows the first entry and pauses. Each Tapped moves
 * on, and the tap past the last entry hides the object and unpauses. Update hides the alert and
 * its blocker while the game reports itself paused, and brings them back once it resumes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class IngameTutorialAdvices : IngameTutorialStepUI
{
    [SerializeField]
    private GameObject Alert;

    [SerializeField]
    private GameObject Blocker;

    private List<string> localizationIds;
    private int currentId;

    void Update()
    {
        if(GameplayController.Instance.IsPaused() && Alert.gameObject.activeInHierarchy)
        {
            Alert.SetActive(false);
            Blocker.SetActive(false);
        }else if(!GameplayController.Instance.IsPaused() && !Alert.gameObject.activeInHierarchy)
        {
            Alert.SetActive(true);
            Blocker.SetActive(true);
        }
    }

    public override void Tapped()
    {
        // The increment comes first. With three ids, the first two taps move to entries 1 and 2,
        // and the third tap hides the advice and unpauses.
        currentId++;

        if (currentId < localizationIds.Count)
        {
            if (tutorialText != null)
            {
                tutorialText.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString(localizationIds[currentId]);
            }
        }
        else
        {
            gameObject.SetActive(false);
            GameplayController.Instance.PauseWithoutUI(false);
        }
    }

    public void Setup(List<string> _localizationIds)
    {
        localizationIds = _localizationIds;
        currentId = 0;

        // A null or empty list hides the advice and does not pause.
        if (localizationIds != null && localizationIds.Count > 0)
        {
            gameObject.SetActive(true);
            if (tutorialText != null)
            {
                tutorialText.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString(localizationIds[currentId]);
            }
            GameplayController.Instance.PauseWithoutUI(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
