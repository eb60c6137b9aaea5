/*
 * Runs the daily challenge tutorial on its own MonoBehaviour, with its own list of steps.
 * TriggerTutorialIfNeeded starts it only when the profile's done flag is unset, no challenge has
 * been played or loaded, the main screen is current, the player's level meets a configurable
 * threshold and a challenge is ongoing. Steps 0 to 5, run from Update, lead the player through
 * events into the daily challenge and into gameplay. TriggerSecondPartOfTutorialIfNeeded later
 * resumes at step 7. The static flags are shared across instances, and finishing stores the done
 * flag in the player profile.
 */
using System.Collections.Generic;
using Selrolor.TdF;
using TdF.Player;
using UnityEngine;
using Selrolor.FenvaLin;


namespace Selrolor.TdF
{
    public class DailyChallengeTutorialScenario : MonoBehaviour
    {
        /// <summary>
        /// Profile integer properties where 1 means set and a missing value reads as 0.
        /// </summary>
        public const string DIALY_CHALLENGE_PLAYED_KEY = "DailyChPlay";
        public const string DIALY_CHALLENGE_TUTORIAL_DONE_KEY = "DailyChTut";
        /// <summary>
        /// Step where the second part resumes; it also decides which object list is shown in
        /// Update.
        /// </summary>
        public const int AFTER_GAMEPLAY_STEP = 7;
        /// <summary>
        /// Static, so the value is shared by every instance and survives this object being
        /// destroyed or recreated.
        /// </summary>
        public static bool TutorialStarted = false;
        public List<OutgameTutorialPart> ListTutorialSteps;

        [SerializeField] List<GameObject> objectsToDisable;
        [SerializeField] List<GameObject> objectsToActivate;

        public static bool SecondPartOfTutorialStarted = false;

        public int CurrentStep { get; protected set; }

        public static bool WentToGameplay = false;

        private bool step0SetupDone = false;
        private bool step1SetupDone = false;

        /// <summary>
        /// StartTutorial moves to step 0, and GoToStep then jumps to 7. This works only if
        /// ListTutorialSteps has at least 9 parts: with 9, 7 &lt; 9 - 1 passes.
        /// </summary>
        public void TriggerSecondPartOfTutorialIfNeeded()
        {
            if (TutorialStarted && WentToGameplay && !SecondPartOfTutorialStarted)
            {
                StartTutorial();
                GoToStep(AFTER_GAMEPLAY_STEP);
                SecondPartOfTutorialStarted = true;
            }
        }

        public void TriggerTutorialIfNeeded()
        {
            if (!TutorialStarted)
            {
                bool tutorialDone = PlayerProfile.Instance.GetPropertyAsInt(DIALY_CHALLENGE_TUTORIAL_DONE_KEY, 0) == 1;

                if (!tutorialDone)
                {
                    // A played flag in the profile or existing challenge data both count as a
                    // challenge already started.
                    bool dailyChStarted = PlayerProfile.Instance.GetPropertyAsInt(DIALY_CHALLENGE_PLAYED_KEY, 0) == 1
                                          || GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData != null;
                    var d = ScreenManager.Instance as TDFScreenManager;
                    if (!dailyChStarted
                        && d.currentScreen == d.MainScreen
                        && GameDataManager.Instance.PlayerStateData.Level >= GameDataManager.Instance.GetSimpleDataInt("daily_challenge_tutorial_xp_level_to_trigger", 3)
                        && GameDataManager.Instance.MultiplayerStateData.DailyChallengeIsOngoing())
                    {
                        StartTutorial();
                    }
                }
            }
        }

        void StartTutorial()
        {
            // All parts are hidden first, and the step is reset to -1 so that Next activates part
            // 0.
            CurrentStep = -1;
            for (int i = 0; i < ListTutorialSteps.Count; i++)
                ListTutorialSteps[i].PartGameObject.SetActive(false);

            gameObject.SetActive(true);
            TutorialStarted = true;
            Next();
        }

        /// <summary>
        /// Advances while the step is below the last index. With 9 parts, steps 0 to 7 advance, and
        /// a call at step 8 ends the tutorial, hides this object and stores the done flag in the
        /// profile.
        /// </summary>
        public void Next()
        {
            if (CurrentStep < ListTutorialSteps.Count - 1)
            {
                //disabling along with glow
                if(CurrentStep >= 0)
                    ListTutorialSteps[CurrentStep].PartGameObject.SetActive(false);
                //switching
                CurrentStep += 1;
                ListTutorialSteps[CurrentStep].PartGameObject.SetActive(true);
                SendAnalyticsEvent();
            }
            else
            {
                TutorialStarted = false;
                SendAnalyticsEvent(true);
                gameObject.SetActive(false);

                PlayerProfile.Instance.SetProperty(DIALY_CHALLENGE_TUTORIAL_DONE_KEY, 1);

                PlayerProfile.Instance.UpdateProfile(() =>
                {
                },
                null);
            }
        }

        void SendAnalyticsEvent(bool finished = false)
        {
            //not sending
        }

        /// <summary>
        /// Accepts only 0 to Count - 2. Any higher value only calls SendAnalyticsEvent(true) and
        /// leaves CurrentStep unchanged, and negative values do nothing.
        /// </summary>
        public void GoToStep(int nextStep)
        {
            if (nextStep >= 0 && nextStep < ListTutorialSteps.Count - 1)
            {
                // The range check skips deactivation when CurrentStep is -1.
                if (CurrentStep >= 0 && CurrentStep < ListTutorialSteps.Count - 1)
                    ListTutorialSteps[CurrentStep].PartGameObject.SetActive(false);

                CurrentStep = nextStep;
                ListTutorialSteps[CurrentStep].PartGameObject.SetActive(true);
                SendAnalyticsEvent();
            }
            else if (nextStep >= ListTutorialSteps.Count - 1)
                SendAnalyticsEvent(true);
        }

        void Update()
        {
            // Before AFTER_GAMEPLAY_STEP, the disable list is off and the activate list is on;
            // from step 7 on they swap. At step 3, for example, objectsToDisable entries are
            // inactive.
            if(objectsToDisable != null)
            {
                for(int i = 0; i < objectsToDisable.Count; i++)
                {
                    if(objectsToDisable[i] != null)
                    {
                        objectsToDisable[i].SetActive(CurrentStep >= AFTER_GAMEPLAY_STEP);
                    }
                }
            }
            if (objectsToActivate != null)
            {
                for (int i = 0; i < objectsToActivate.Count; i++)
                {
                    if (objectsToActivate[i] != null)
                    {
                        objectsToActivate[i].SetActive(CurrentStep < AFTER_GAMEPLAY_STEP);
                    }
                }
            }

            var ssm = ScreenManager.Instance as TDFScreenManager;
            if (CurrentStep == 0) //go to events
            {
                // Steps 0 to 5 hide the parent of the career results popup on every Update.
                ssm.CareerResultsPopup.transform.parent.gameObject.SetActive(false);

                (ssm.EventsScreen as EventsScreen).ScrollToDailyChallengeWindow = true;
                (ssm.MainScreen as MainScreen).ShowEventsButtonGlow(true);
                (ssm.MainScreen as MainScreen).ShowCareerButtonGlow(false);

                // Any screen other than events or main sends the player back to the main screen,
                // where the events button glows.
                if (ssm.currentScreen != ssm.EventsScreen && ssm.currentScreen != ssm.MainScreen)
                {
                    ssm.Change(ssm.MainScreen);
                }

                //to step 1
                if (ssm.currentScreen == ssm.EventsScreen)
                {
                    Next();
                }
            }
            else if (CurrentStep == 1) //start click event
            {
                // Step 1 keeps the player on the events screen.
                ssm.CareerResultsPopup.transform.parent.gameObject.SetActive(false);

                if (ssm.currentScreen != ssm.EventsScreen)
                {
                    ssm.Change(ssm.EventsScreen);
                }

                //to step 2
                if (ssm.DailyChallengeScreen.gameObject.activeInHierarchy)
                {
                    Next();
                }

                //if this is moved to the prev if it wont switch
                if (!GameDataManager.Instance.MultiplayerStateData.DailyChallengeIsOngoing())
                {
                    Next();
                }
            }
            else if (CurrentStep == 2)
            {
                ssm.CareerResultsPopup.transform.parent.gameObject.SetActive(false);
                if (ssm.currentScreen != ssm.DailyChallengeScreen)
                {
                    Helpers.ShowWaitingPopup(true);
                }
                // Same retry as step1SetupDone: navigation repeats until GoToDailyChallengeLVL2
                // returns true.
                if (!step0SetupDone && ssm.currentScreen != ssm.DailyChallengeScreen)
                    step0SetupDone = (ssm.EventsScreen as EventsScreen).GoToDailyChallengeLVL2();

                (ssm.DailyChallengeScreen as DailyChallengeScreen).SetupTutorialGlows(true, false, false);

                //to step 3
                if (ssm.currentScreen == ssm.DailyChallengeScreen)
                {
                    Next();
                }

                // An ended or outdated challenge also advances, and the waiting popup is hidden
                // because the screen may never appear.
                if (!GameDataManager.Instance.MultiplayerStateData.DailyChallengeIsOngoing() ||
                    GameDataManager.Instance.MultiplayerStateData.IsDailyChallengeOutdated())
                {
                    Helpers.ShowWaitingPopup(false);
                    Next();
                }
            }
            else if (CurrentStep == 3)
            {
                // Steps 3 and 4 each light a different challenge glow. In this method they advance
                // only when the challenge ends.
                ssm.CareerResultsPopup.transform.parent.gameObject.SetActive(false);
                Helpers.ShowWaitingPopup(false);
                (ssm.DailyChallengeScreen as DailyChallengeScreen).SetupTutorialGlows(true, false, false);

                if (!GameDataManager.Instance.MultiplayerStateData.DailyChallengeIsOngoing())
                {
                    Next();
                }
            }
            else if (CurrentStep == 4)
            {
                ssm.CareerResultsPopup.transform.parent.gameObject.SetActive(false);
                (ssm.DailyChallengeScreen as DailyChallengeScreen).SetupTutorialGlows(false, true, false);

                if (!GameDataManager.Instance.MultiplayerStateData.DailyChallengeIsOngoing())
                {
                    Next();
                }
            }
            else if (CurrentStep == 5)
            {
                ssm.CareerResultsPopup.transform.parent.gameObject.SetActive(false);

                (ssm.MainScreen as MainScreen).ShowEventsButtonGlow(false);

                // Next runs first, so the step is already 6 whether the main menu scene loads or
                // gameplay starts. WentToGameplay allows the second part to start later.
                Next();

                if(!GameDataManager.Instance.MultiplayerStateData.DailyChallengeIsOngoing())
                {
                    SceneRedirector.LoadScene("MainMenu", "menu-scene");
                }
                else
                {
                    WentToGameplay = true;
                    (ssm.DailyChallengeScreen as DailyChallengeScreen).TryGoToGoGame();
                }
            }
            else if (CurrentStep == 6)
            {
                //nothing here
            }
            else if (CurrentStep == 7)
            {
                // Step 7 shows the waiting popup while away from the daily challenge screen and
                // hides it once there.
                if (ssm.currentScreen != ssm.DailyChallengeScreen)
                {
                    Helpers.ShowWaitingPopup(true);
                }
                else
                {
                    Helpers.ShowWaitingPopup(false);
                }
                // Separate flag from step 0, so the navigation runs again in the second part.
                if (!step1SetupDone && ssm.currentScreen != ssm.DailyChallengeScreen)
                    step1SetupDone = (ssm.EventsScreen as EventsScreen).GoToDailyChallengeLVL2();

                (ssm.DailyChallengeScreen as DailyChallengeScreen).SetupTutorialGlows(false, false, true);

                if (!GameDataManager.Instance.MultiplayerStateData.DailyChallengeIsOngoing() ||
                    GameDataManager.Instance.MultiplayerStateData.IsDailyChallengeOutdated())
                {
                    Helpers.ShowWaitingPopup(false);
                    Next();
                }
            }
            else if (CurrentStep == 8)
            {
                // Step 8 clears the glows and calls Next on the same Update. If 8 is the last
                // index, that call ends the tutorial.
                Helpers.ShowWaitingPopup(false);
                (ssm.DailyChallengeScreen as DailyChallengeScreen).SetupTutorialGlows(false, false, false);
                Next();
            }
        }
    }
}
