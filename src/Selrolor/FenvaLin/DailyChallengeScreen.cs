/*
 * Hosts the daily challenge screen, linking the rank and leaderboard panel with the team selection
 * panel and managing three tutorial highlight objects. Build prepares team selection and hides
 * every highlight; TransitionIn enables the screen, logs an analytics event and may resume the
 * tutorial. ToGame checks the player's tour tickets against the entry cost and loads the gameplay
 * scene only when they suffice. Setup makes both panels refresh.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using GameAnalyticsSDK;
using Selrolor.TdF;

namespace Selrolor.FenvaLin
{
    public class DailyChallengeScreen : AbstractScreen
    {
        [SerializeField]
        private DailyChallengeMyRankScreen myRanksAndLeaderboards;
        [SerializeField]
        private DailyChallengeTeamSelectionScreen teamSelectionWithParticipationRewards;

        [SerializeField]
        private GameObject tutorialGlowRewards;
        [SerializeField]
        private GameObject tutorialGlowPlayButton;
        [SerializeField]
        private GameObject tutorialGlowRankings;

        [SerializeField]
        private DailyChallengeTutorialScenario dailyChallengeTutorialScenario = null;

        

        public override void Build()
        {
            base.Build();
            teamSelectionWithParticipationRewards.Build();

            SetupTutorialGlows(false, false, false);
        }

        public override void TransitionIn()
        {
            Enable();
            base.TransitionIn();

            GameAnalytics.NewDesignEvent("DailyChallenge:Enter");

            if (dailyChallengeTutorialScenario != null)
            {
                dailyChallengeTutorialScenario.TriggerSecondPartOfTutorialIfNeeded();
            }
        }

        public bool ToGame()
        {
            // The cost falls back to 1 when challenge data hasn't loaded, and becomes 0 while the
            // tutorial runs.
            int participationCost = GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData != null && GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData.StaticData != null
                ? GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData.StaticData.StaminaCost : 1;

            if (DailyChallengeTutorialScenario.TutorialStarted)
            {
                participationCost = 0;
            }

            // With too few tickets, the pass modal opens and the method returns false without
            // loading the scene.
            if (GameDataManager.Instance.PlayerStateData.TourTickets < participationCost)
            {
                teamSelectionWithParticipationRewards.OpenPlaypassModal();
                return false;
            }

            GameAnalytics.NewDesignEvent("DailyChallenge:Play");
            SceneRedirector.LoadScene("Gameplay", "gameplay-scene");

            return true;
        }

        public void TryGoToGoGame()
        {
            teamSelectionWithParticipationRewards.StartGame();
        }

        public void Setup()
        {
            // The rank panel only clears its flags here and rebuilds on its next Update.
            myRanksAndLeaderboards.ForceRefresh();
            teamSelectionWithParticipationRewards.ForceRefresh();
        }

        /// <summary>
        /// Each highlight is toggled only if assigned, so unset ones are ignored.
        /// </summary>
        public void SetupTutorialGlows(bool glowRewards, bool glowPlay, bool glowRankings)
        {
            if (tutorialGlowRewards != null)
            {
                tutorialGlowRewards.SetActive(glowRewards);
            }
            if (tutorialGlowPlayButton != null)
            {
                tutorialGlowPlayButton.SetActive(glowPlay);
            }
            if (tutorialGlowRankings != null)
            {
                tutorialGlowRankings.SetActive(glowRankings);
            }
        }
    }
}
