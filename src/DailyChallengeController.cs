/*
 * Switches the daily challenge panel between its start screen and its claim-reward screen, and
 * drives entering the next level and claiming rewards through the shared multiplayer state data.
 * Start picks the claim screen only when the challenge is outdated, ready to claim, and has both
 * its data and static data. Setup stores the two callbacks used after asynchronous work: one opens
 * the next level, the other refreshes the top UI. Both flows show a waiting popup while their
 * request is pending and hide it in the completion callback.
 */
using System;
using TdF.Localization;
using TMPro;
using UnityEngine;

public class DailyChallengeController : MonoBehaviour
{
    [SerializeField]
    DailyChallengeStartScreen StartScreen_LVL1;
    [SerializeField]
    DailyChallengeClaimRewardScreen ClaimRewards_LVL1;

    [SerializeField]
    GameObject tutorialGlow;

    /// <summary>
    /// Stored by Setup; each call site checks for null, so without Setup those steps are skipped.
    /// </summary>
    Action openLVL2Delegate;
    Action refreshTopUIDelegate;

    /// <summary>
    /// Set while an entry request is pending, so repeated taps are ignored until the leaderboards
    /// callback clears it.
    /// </summary>
    bool waiting;
    public bool SetupDone;

    void Start()
    {
        var toClaim = (GameDataManager.Instance.MultiplayerStateData.IsDailyChallengeOutdated()
            && GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData != null
            && GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData.StaticData != null);

        var toClaimAndIsOutdatedAndReadyToClaim = GameDataManager.Instance.MultiplayerStateData.IsDailyChallengeOutdatedAndReadyToClaim();

        var leaderboardsWaitingAndClaimScreen = toClaim && toClaimAndIsOutdatedAndReadyToClaim;

        ClaimRewards_LVL1.gameObject.SetActive(leaderboardsWaitingAndClaimScreen);
        StartScreen_LVL1.gameObject.SetActive(!leaderboardsWaitingAndClaimScreen);
    }

    void OnEnable()
    {
        if (tutorialGlow != null)
        {
            tutorialGlow.SetActive(Selrolor.TdF.DailyChallengeTutorialScenario.TutorialStarted);
        }
    }

    public void Setup(Action openLVL2, Action refreshTopUI)
    {
        openLVL2Delegate = openLVL2;
        refreshTopUIDelegate = refreshTopUI;

        StartScreen_LVL1.Setup();
        ClaimRewards_LVL1.Setup();
        SetupDone = true;
    }

    public void GoToLVL2()
    {
        GoToLVL2WithCheck();
    }

    /// <summary>
    /// Returns true once the fetch has started, not once the next level opens; that happens later
    /// in the callback. False means a request was already pending or the challenge is outdated.
    /// </summary>
    public bool GoToLVL2WithCheck(bool force = false)
    {
        if (waiting)
        {
            return false;
        }

        // When the challenge is outdated the method clears waiting again and returns false.
        waiting = true;

        var multiplayerData = GameDataManager.Instance.MultiplayerStateData;

        if (!multiplayerData.IsDailyChallengeOutdated())
        {
            SoundManager.Instance.PlaySound("MENU_SELECT");
            GameDataManager.Instance.CareerStateData.InitInside();

            // A challenge is started when none exists or it has not begun, so the fetch below has
            // challenge data to act on.
            if ((multiplayerData.CurrentDailyChallengeData == null) || !multiplayerData.CurrentDailyChallengeData.IsStarted)
            {
                multiplayerData.StartDailyChallenge();
            }

            Helpers.ShowWaitingPopup(true);

            multiplayerData.CurrentDailyChallengeData.FetchCurrentLeaderboardsAndRanks(() => {
                // A negative score counts as not yet submitted, so zero scores are submitted
                // before the next level opens.
                if (multiplayerData.CurrentDailyChallengeData.Score < 0)
                {
                    multiplayerData.CurrentDailyChallengeData.SubmitZeroScores();
                }

                Helpers.ShowWaitingPopup(false);
                waiting = false;

                if (openLVL2Delegate != null)
                {
                    openLVL2Delegate();
                }
            });

            return true;
        }
        waiting = false;
        return false;
    }

    public void ClaimEventReward()
    {
        SoundManager.Instance.PlaySound("MENU_SELECT");
        GameDataManager.Instance.CareerStateData.InitInside();

        var multiplayerData = GameDataManager.Instance.MultiplayerStateData;

        Helpers.ShowWaitingPopup(true);

        multiplayerData.ClaimDailyChallengeRewardsAndFinish((bool success) => {

            SoundManager.Instance.PlaySound("CLAIM_REWARD");
            // Refreshes the challenge data first; if a current challenge exists after that, its
            // leaderboards and ranks are fetched before finishingMethod runs, otherwise it runs at
            // once.
            multiplayerData.UpdateDailyChallengeData();

            // Clears and saves the finished challenge, refreshes the data and the top UI, hides
            // the popup, and loads the main menu when no challenge is ongoing.
            Action finishingMethod = (() => {

                multiplayerData.CurrentDailyChallengeData = null;
                multiplayerData.Save(true);
                multiplayerData.UpdateDailyChallengeData();

                if (refreshTopUIDelegate != null)
                {
                    refreshTopUIDelegate();
                }

                Helpers.ShowWaitingPopup(false);

                if (!multiplayerData.DailyChallengeIsOngoing())
                {
                    SceneRedirector.LoadScene("MainMenu", "menu-scene");
                }
            });

            if (multiplayerData.CurrentDailyChallengeData != null)
            {
                multiplayerData.CurrentDailyChallengeData.FetchCurrentLeaderboardsAndRanks(finishingMethod);
            }
            else
            {
                finishingMethod();
            }                
        });

        // The screens are swapped as soon as the claim request is sent, without waiting for its
        // callback.
        ClaimRewards_LVL1.gameObject.SetActive(false);
        StartScreen_LVL1.gameObject.SetActive(true);
    }

    public void ChangeToRewardScreen()
    {
        ClaimRewards_LVL1.gameObject.SetActive(true);
        StartScreen_LVL1.gameObject.SetActive(false);
    }
}
