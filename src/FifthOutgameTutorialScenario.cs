/*
 * Runs one stage of an outgame tutorial as a step machine that Update checks against CurrentStep
 * on every call. It takes the player from the daily challenge screen to the team management
 * actions tab and shows an upgrade of the SPRINTING_SPRINT_BEHIND_SOMEONE action, first as a fake
 * upgrade with a currency animation and then as a real one. It then sends the player to the main
 * screen, loads the tutorial competition from the career screen and finally starts the tutorial
 * stage. One-shot flags keep setup calls from repeating across Updates, while the other checks run
 * again each time and pull the player back if they leave the expected screen. If any upgrade
 * already exists, step 0 jumps straight to step 7 and skips the upgrade steps.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Selrolor.TdF;
using Selrolor.FenvaLin;

public class FifthOutgameTutorialScenario : AbstractOutgameTutorialScenario
{
    private float popupTimer = 0;
    /// <summary>
    /// Holds the return value of GoToDailyChallengeLVL2, so the step-0 navigation is tried again on
    /// each Update until that call returns true.
    /// </summary>
    private bool step1SetupDone = false;
    bool step3SetupDone = false;
    bool step4SetupDone = false;
    bool step7SetupDone = false;

    /// <summary>
    /// Every entry is set inactive on every Update, so anything that turns one back on only lasts
    /// until the next Update.
    /// </summary>
    [SerializeField] List<GameObject> objectsToDisable;

    /// <summary>
    /// Ties this scenario to the OUTGAME_V tutorial step.
    /// </summary>
    public override GlobalTutorialStep tutorialStep
    {
        get { return GlobalTutorialStep.OUTGAME_V; }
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

        // Step 0 shows the waiting popup for as long as the daily challenge screen is not the
        // current screen.
        if (CurrentStep == 0)
        {
            if(screenManager.currentScreen != screenManager.DailyChallengeScreen)
            {
                Helpers.ShowWaitingPopup(true);
            }
            if (!step1SetupDone && screenManager.currentScreen != screenManager.DailyChallengeScreen)
                step1SetupDone = (screenManager.EventsScreen as EventsScreen).GoToDailyChallengeLVL2();

            (screenManager.DailyChallengeScreen as DailyChallengeScreen).SetupTutorialGlows(false, false, true);

            // If the daily challenge has ended or is outdated, the screen may never be reached, so
            // the popup is hidden before moving on.
            if (!GameDataManager.Instance.MultiplayerStateData.DailyChallengeIsOngoing()
                || GameDataManager.Instance.MultiplayerStateData.IsDailyChallengeOutdated())
            {
                Helpers.ShowWaitingPopup(false);
                Next();
            }

            // An upgrade that is already done or still running makes the fake and real upgrade
            // steps pointless, so the tutorial jumps to step 7.
            if (ActionsLevelingManager.Instance.AnyUpgradeDone() || ActionsLevelingManager.Instance.AnyUpgradeInProgress())
            {
                Helpers.ShowWaitingPopup(false);
                GoToStep(7);
            }
        }
        else if (CurrentStep == 1)
        {
            // Step 1 clears the popup and the challenge glows and turns on the top UI glow with
            // its second flag set.
            Helpers.ShowWaitingPopup(false);
            (screenManager.DailyChallengeScreen as DailyChallengeScreen).SetupTutorialGlows(false, false, false);
            screenManager.topUI.ShowTutorialGlow(false, true);

            if (!GameDataManager.Instance.MultiplayerStateData.DailyChallengeIsOngoing() ||
                GameDataManager.Instance.MultiplayerStateData.IsDailyChallengeOutdated())
            {
                Next();
            }
        }
        else if (CurrentStep == 2) //go to team management screen
        {
            // The first Update of step 2 changes to team management without checking; later
            // Updates change back only if the player has left that screen.
            ListTutorialSteps[CurrentStep].UpdateRectangle();
            screenManager.topUI.ShowTutorialGlow(false, false);
            if (!step3SetupDone)
            {
                step3SetupDone = true;
                screenManager.Change(screenManager.TeamManagment);
            }
            else if (screenManager.currentScreen != screenManager.TeamManagment)
            {
                screenManager.Change(screenManager.TeamManagment);
            }
        }
        else if (CurrentStep == 3) //my team
        {

            // GetPositionOfAction fills width through its out parameter, and the highlight is
            // placed on the sprint action again on every Update so it follows that entry.
            float width = 0;
            var v3 = ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ActionsLevelingController.GetPositionOfAction(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, out width);
            ListTutorialSteps[CurrentStep].SetRectangleAndFades(v3, width);

            // The first pass opens the actions tab. After that, leaving the screen brings the
            // player back and reopens the tab, and switching tabs on the screen reopens the
            // actions tab.
            if (!step4SetupDone)
            {
                step4SetupDone = true;
                (screenManager.TeamManagment as TeamManagmentScreen).GoToActionsTab();
            }
            else if (screenManager.currentScreen != screenManager.TeamManagment)
            {
                screenManager.Change(screenManager.TeamManagment);
                (screenManager.TeamManagment as TeamManagmentScreen).GoToActionsTab();
            }
            else if (!(screenManager.TeamManagment as TeamManagmentScreen).IsOnActionsTab())
            {
                (screenManager.TeamManagment as TeamManagmentScreen).GoToActionsTab();
            }

            // Opening the upgrade popup is the player action that moves on to step 4.
            if (screenManager.UpgradePopup.gameObject.activeInHierarchy)
            {
                Next();
            }
        }
        else if (CurrentStep == 4)
        {
            // Once the popup closes, the upgrade is simulated: a fake upgrade is added and the top
            // UI counts soft currency down by the next level's price.
            if (!screenManager.UpgradePopup.gameObject.activeInHierarchy)
            {
                ActionsLevelingManager.Instance.AddFakeUpgrade();
                var data = ActionsLevelingManager.Instance.ActionLevelingDataList.Find(a => a.StaticData.ActionType == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE);
                var lvlData = data.GetNextLevelStaticDataAllowNull();
                // A null next level falls back to 1000. With PriceSoft 250, for example, the
                // currency animates by -250 over 1 second.
                int action_price = lvlData == null ? 1000 : lvlData.PriceSoft;
                (ScreenManager.Instance as TDFScreenManager).topUI.AnimateSoftCurrencyBy(-action_price, 1f, 0);
                ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                Next();
            }
        }
        else if (CurrentStep == 5)
        {
            // Same highlight as step 3; opening the popup a second time moves on to step 6.
            float width = 0;
            var v3 = ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ActionsLevelingController.GetPositionOfAction(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, out width);
            ListTutorialSteps[CurrentStep].SetRectangleAndFades(v3, width);
            if (screenManager.UpgradePopup.gameObject.activeInHierarchy)
            {
                Next();
            }
        }
        else if (CurrentStep == 6)
        {
            // When the popup closes, a real upgrade is started only if none is done after the
            // reload, and its callback speeds up every existing upgrade.
            if (!screenManager.UpgradePopup.gameObject.activeInHierarchy)
            {
                ActionsLevelingManager.Instance.ReloadUpgrades();

                //fake upgrade done -> reload

                if(!ActionsLevelingManager.Instance.AnyUpgradeDone())
                {
                    var data = ActionsLevelingManager.Instance.ActionLevelingDataList.Find(a => a.StaticData.ActionType == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE);
                    ActionsLevelingManager.Instance.UpgradeAction(data, () =>
                    {
                        ActionsLevelingManager.Instance.SpeedUpAllExistingUpgrades();
                    },
                       null, true);
                }
                // After the upgrade, the player is sent to the main screen with the career button
                // glowing.
                screenManager.Change(screenManager.MainScreen);
                (screenManager.MainScreen as MainScreen).ShowCareerButtonGlow(true);
                Next();
            }
        }
        else if (CurrentStep == 7) //go to GAME btn glow
        {
            (screenManager.MainScreen as MainScreen).ShowCareerButtonGlow(true);
            // Step 7 is also where step 0 jumps to, from the daily challenge screen, so there the
            // check below passes on the first Update.
            screenManager.topUI.ShowTutorialGlow(false, true);
            if (screenManager.currentScreen != screenManager.TeamManagment)
            {
                Next();
            }
        }
        else if (CurrentStep == 8) //wait for career click.
        {
            (screenManager.MainScreen as MainScreen).ShowCareerButtonGlow(true);
            // Step 8 keeps the career glow on and waits for the player to open the career screen.
            screenManager.topUI.ShowTutorialGlow(false, false);
            (screenManager.MainScreen as MainScreen).SetupStateForTutorial();

            // Any screen other than career or main sends the player back to the main screen.
            if (screenManager.currentScreen != screenManager.CareerScreen && screenManager.currentScreen != screenManager.MainScreen)
            {
                screenManager.Change(screenManager.MainScreen);
            }

            // step7SetupDone makes the load run only once while Updates keep coming during the
            // asynchronous load. Next is called only from the load callback.
            if (screenManager.currentScreen == screenManager.CareerScreen && !step7SetupDone)
            {
                step7SetupDone = true;
                Helpers.ShowWaitingPopup(true);
                // The career state is initialised and the tutorial competition selected before its
                // dynamic data is loaded.
                GameDataManager.Instance.CareerStateData.InitInside();

                GameDataManager.Instance.CareerStateData.SetSelectedCompetition(Globals.TUTORIAL_COMPETITION_ID);
                GameDataManager.Instance.CareerStateData.GetSelectedCompetition().LoadDynamicData(() =>
                {
                    Helpers.ShowWaitingPopup(false);
                    var competitionStateData = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();

                    if (!competitionStateData.IsInProgress)
                    {
                        // A competition not yet started gets the player's team before its stage is
                        // set.
                        competitionStateData.InitializeWithTeam(new TeamData(null, true));
                    }

                    // Setting SelectedEtapeId equal to CurrentEtapeId makes the stage screen open
                    // on the tutorial stage.
                    competitionStateData.CurrentEtapeId = Globals.TUTORIAL_ETAPE_ID;
                    competitionStateData.SelectedEtapeId = competitionStateData.CurrentEtapeId;

                    (ScreenManager.Instance as TDFScreenManager).Change((ScreenManager.Instance as TDFScreenManager).StageScreen);
                    Next();
                });
            }
        }
        else if (CurrentStep == 9) // stageScreen
        {
            // Step 9 keeps the player on the stage screen.
            screenManager.topUI.ShowTutorialGlow(false, false);
            if (screenManager.currentScreen != screenManager.StageScreen)
            {
                screenManager.Change(screenManager.StageScreen);
            }
            
            // While the recommendations popup is inactive, it is set up for the tutorial stage on
            // each Update. If the competition or stage can't be found, the step is skipped.
            if (!ScreenManager.Instance.CareerStageRecommendationsPopup.gameObject.activeSelf)
            {
                var comp = GameDataManager.Instance.CareerStaticData.Competitions.Find(c => c.CompetitionId == Globals.TUTORIAL_COMPETITION_ID);
                var etape = comp != null ? comp.EtapeStaticDataList.Find(e => e.EtapeId == Globals.TUTORIAL_ETAPE_ID) : null;
                if(etape != null)
                {
                    ScreenManager.Instance.CareerStageRecommendationsPopup.Setup(etape);
                }
                else
                {
                    Next();
                }
            }
        }
        else if (CurrentStep == 10) // rek klick
        {
            // Step 10 closes the recommendations popup if it is open and plays the recommendation
            // button animation instead. No call in this branch moves on to step 11.
            if(ScreenManager.Instance.CareerStageRecommendationsPopup.gameObject.activeSelf)
            {
                ScreenManager.Instance.CareerStageRecommendationsPopup.Close();
                (((ScreenManager.Instance as TDFScreenManager).StageScreen) as StagesScreen).ShowStageRecommendationButtonAnim();
            }
            screenManager.topUI.ShowTutorialGlow(false, false);
            if (screenManager.currentScreen != screenManager.StageScreen)
            {
                screenManager.Change(screenManager.StageScreen);
            }
        }
        else if (CurrentStep == 11) // get to game
        {
            ((screenManager.StageScreen) as StagesScreen).toGame(Globals.TUTORIAL_ETAPE_ID);
            // Step 11 starts gameplay for the tutorial stage and moves on in the same Update.
            Next();
        }
    }
}
