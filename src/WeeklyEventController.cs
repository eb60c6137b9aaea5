/*
 * Drives one weekly event tile, switching between the start screen and the claim-reward screen.
 * Setup stores the tournament type and the two callbacks and passes the type to both child
 * screens. Start reads that type, so Setup has to run before it. Start shows the claim screen only
 * when the event is outdated, has static data and is ready to claim. GoToLVL2 starts or resumes
 * the event and opens the next level after a leaderboard fetch. ClaimEventReward claims the
 * rewards, clears the stored event data and may send the player back to the main menu.
 */
using System;
using DG.Tweening;
using TdF.Localization;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyEventController : MonoBehaviour
{
    [SerializeField]
    public WeeklyEventStartScreen StartScreen_LVL1;

    [SerializeField]
    public WeeklyEventClaimRewardScreen ClaimRewards_LVL1;

    private Action<TournamentType> openLVL2Delegate;
    private Action refreshTopUIDelegate;

    private bool waiting;

    public TournamentType TournamentType { get; private set; }

    private void Start()
    {
        // Because && short-circuits, the StaticData check runs only when the event is outdated.
        var outdated = Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayerEventOutdated(TournamentType) &&
                       Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiEventsData[TournamentType]
                           .StaticData != null;
        var outdatedCanClaim = Singleton<GameDataManager>.Instance.MultiplayerStateData
            .IsPlayerEventOutdatedAndReadyToClaim(TournamentType);
        var claimReward = outdated && outdatedCanClaim;
        ClaimRewards_LVL1.gameObject.SetActive(claimReward);
        StartScreen_LVL1.gameObject.SetActive(!claimReward);
    }

    public void Setup(TournamentType type, Action<TournamentType> openLVL2, Action refreshTopUI)
    {
        TournamentType = type;
        openLVL2Delegate = openLVL2;
        refreshTopUIDelegate = refreshTopUI;
        StartScreen_LVL1.Setup(type);
        ClaimRewards_LVL1.Setup(type);
    }

    public void GoToLVL2()
    {
        // Blocks repeated taps while the fetch runs. If the event is already outdated the flag is
        // cleared again at once.
        if (waiting) return;
        waiting = true;
        var multyplayerData = Singleton<GameDataManager>.Instance.MultiplayerStateData;
        if (!multyplayerData.IsPlayerEventOutdated(TournamentType)) {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
            Singleton<GameDataManager>.Instance.CareerStateData.InitInside();
            // Starts the event when it has no entry, a null entry, or has not started yet. The
            // fetch below indexes the entry directly, so this step has to come first.
            if (!multyplayerData.MultiEventsData.ContainsKey(TournamentType) ||
                multyplayerData.MultiEventsData[TournamentType] == null ||
                !multyplayerData.MultiEventsData[TournamentType].IsStarted)
            {
                multyplayerData.StartEvent(TournamentType);
            }

            Helpers.ShowWaitingPopup(true);
            multyplayerData.MultiEventsData[TournamentType].FetchCurrentLeaderboardsAndRanks(() =>
            {
                // A negative score in any of the three jerseys makes the event submit zero scores
                // before the next level opens.
                if (multyplayerData.MultiEventsData[TournamentType].YellowScore < 0 ||
                    multyplayerData.MultiEventsData[TournamentType].GreenScore < 0 ||
                    multyplayerData.MultiEventsData[TournamentType].PolkaScore < 0)
                {
                    multyplayerData.MultiEventsData[TournamentType].SubmitZeroScores();
                }
                
                Helpers.ShowWaitingPopup(false);
                waiting = false;
                openLVL2Delegate?.Invoke(TournamentType);

            }, null);
        }
        else waiting = false;
    }

    public void ClaimEventReward()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        Singleton<GameDataManager>.Instance.CareerStateData.InitInside();
        var multyplayerData = Singleton<GameDataManager>.Instance.MultiplayerStateData;
        Helpers.ShowWaitingPopup(true);
        // The rewards are claimed asynchronously. The callback updates the player's event data and
        // then runs FetchEventData.
        multyplayerData.ClaimRewardsAndFinish(TournamentType, success =>
        {
            Singleton<SoundManager>.Instance.PlaySound("CLAIM_REWARD");
            multyplayerData.UpdatePlayerEventData(TournamentType);

            void RefreshTopUIAndLoadEventData()
            {
                // Clearing the entry and saving drops the finished event's data. The main menu is
                // reloaded only when the tournament is no longer ongoing.
                multyplayerData.MultiEventsData[TournamentType] = null;
                multyplayerData.Save(true);
                refreshTopUIDelegate?.Invoke();
                
                Helpers.ShowWaitingPopup(false);
                MultiEventData.SubmitCurrentChancesToLeaderboards();
                if (!multyplayerData.TournamentIsOngoing(TournamentType)) {
                    SceneRedirector.LoadScene("MainMenu", "menu-scene");
                }
            }

            void FetchEventData()
            {
                // While data is still present, ranks are fetched first and the cleanup runs from
                // the fetch callback; otherwise the cleanup runs at once.
                if (multyplayerData.MultiEventsData[TournamentType] != null)
                {
                    multyplayerData.MultiEventsData[TournamentType].FetchCurrentLeaderboardsAndRanks(RefreshTopUIAndLoadEventData, null);
                    return;
                }
                RefreshTopUIAndLoadEventData();
            }

            FetchEventData();
        });

        // The screens swap right away, before the claim callback runs.
        ClaimRewards_LVL1.gameObject.SetActive(false);
        StartScreen_LVL1.gameObject.SetActive(true);
    }

    public void ChangeToRewardScreen()
    {
        ClaimRewards_LVL1.gameObject.SetActive(true);
        StartScreen_LVL1.gameObject.SetActive(false);
    }
}
