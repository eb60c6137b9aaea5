/*
 * Runs the first outgame tutorial stage (OUTGAME_I) from Update. On every call it forces two lists
 * of objects off or on. It keeps the team widget cards hidden until the TutorialResults view is no
 * longer active in the hierarchy, then animates them once. Step 0 opens the team widget in its
 * tutorial state. Step 2 closes the widget, loads the tutorial competition and changes to the
 * stage screen once loading completes.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Selrolor.TdF;

public class FirstOutgameTutorialScenario : AbstractOutgameTutorialScenario
{
    [SerializeField] List<GameObject> objectsToDisable;
    /// <summary>
    /// Every entry is set active on every Update.
    /// </summary>
    [SerializeField] List<GameObject> objectsToActivate;

    /// <summary>
    /// Becomes true only after the cards have been animated, and from then on the cards are neither
    /// hidden nor animated again.
    /// </summary>
    bool teamAnimated = false;
    bool stageLoadStarted = false;

    public override GlobalTutorialStep tutorialStep
    {
        get { return GlobalTutorialStep.OUTGAME_I; }
    }

    void Update()
    {
        if (objectsToDisable != null)
        {
            for (int i = 0; i < objectsToDisable.Count; i++)
            {
                if (objectsToDisable[i] != null)
                {
                    objectsToDisable[i].SetActive(false);
                }
            }
        }

        if (objectsToActivate != null)
        {
            for (int i = 0; i < objectsToActivate.Count; i++)
            {
                if(objectsToActivate[i] != null)
                {
                    objectsToActivate[i].SetActive(true);
                }
            }
        }

        if(!teamAnimated)
        {
            (ScreenManager.Instance as TDFScreenManager).TeamWidget.HideCards();
        }

        // If TutorialResults is null, this check never passes, so the cards stay hidden on every
        // Update.
        if (!teamAnimated && ScreenManager.Instance.TutorialResults != null && !ScreenManager.Instance.TutorialResults.gameObject.activeInHierarchy)
        {
            (ScreenManager.Instance as TDFScreenManager).TeamWidget.Animate();
            teamAnimated = true;
        }

        if (CurrentStep == 0)
        {
            // OpenClicked and the tutorial setup run only while the widget is closed, so the
            // widget is not opened again on every Update.
            if (!(ScreenManager.Instance as TDFScreenManager).TeamWidget.IsOpened)
            {
                (ScreenManager.Instance as TDFScreenManager).TeamWidget.OpenClicked();
                (ScreenManager.Instance as TDFScreenManager).TeamWidget.SetupStateForTutorial();
            }
        }
        else if (CurrentStep == 1)
        {
        }
        else if (CurrentStep == 2)
        {
            // The widget is closed again on any Update where it is open during step 2.
            if ((ScreenManager.Instance as TDFScreenManager).TeamWidget.IsOpened)
            {
                (ScreenManager.Instance as TDFScreenManager).TeamWidget.CloseClicked();
            }

            // Starts loading once while off the stage screen; later frames wait for the load to
            // finish.
            if(!stageLoadStarted && (ScreenManager.Instance as TDFScreenManager).currentScreen != (ScreenManager.Instance as TDFScreenManager).StageScreen)
            {
                stageLoadStarted = true;
                Helpers.ShowWaitingPopup(true);
                GameDataManager.Instance.CareerStateData.InitInside();

                GameDataManager.Instance.CareerStateData.SetSelectedCompetition(Globals.TUTORIAL_COMPETITION_ID);
                GameDataManager.Instance.CareerStateData.GetSelectedCompetition().LoadDynamicData(() =>
                {
                    Helpers.ShowWaitingPopup(false);
                    var competitionStateData = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();

                    // A competition not yet in progress gets a new team before its stage is set.
                    if (!competitionStateData.IsInProgress)
                    {
                        competitionStateData.InitializeWithTeam(new TeamData(null, true));
                    }

                    // Setting SelectedEtapeId equal to CurrentEtapeId makes the stage screen open
                    // on the tutorial stage.
                    competitionStateData.CurrentEtapeId = Globals.TUTORIAL_ETAPE_ID;
                    competitionStateData.SelectedEtapeId = competitionStateData.CurrentEtapeId;


                    (ScreenManager.Instance as TDFScreenManager).Change((ScreenManager.Instance as TDFScreenManager).StageScreen);
                });
            }
        }
    }
}
