/*
 * Shows the participation-reward panel of a weekly event and launches its stages. Refresh fills
 * the three tier labels, the participation bar and the claim buttons from the event's static data.
 * Update keeps calling it each frame until that data is present. After that it runs only again
 * when ForceRefresh or a new enable re-arms it. OnLaunchStage starts a stage or shows a limit
 * message, and OnRewardClaim hides the claim buttons and claims the next participation reward.
 */
using TdF.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyEventLaunchStage : MonoBehaviour
{
    public TournamentType TournamentType;
    public WeeklyScreen weeklyScreen;
    public ParticipationBarManager participationBar;

    public TextMeshProUGUI Tier1PartsLabel;
    public TextMeshProUGUI Tier2PartsLabel;

    public TextMeshProUGUI Tier1RewardsLabel;
    public TextMeshProUGUI Tier2RewardsLabel;
    public TextMeshProUGUI Tier3RewardsLabel;

    public TextMeshProUGUI Tier3PartsLabel;
    public TextMeshProUGUI TotalPartsLabel;
    public GameObject PlayButtonLock;
    public GameObject[] ClaimButtons;

    private MultiplayerStateData multiplayerData;
    /// <summary>
    /// False means the panel still needs filling. It is set to true only once static data has been
    /// read.
    /// </summary>
    private bool refreshed = false;

    void OnEnable()
    {
        refreshed = false;
        Refresh();
    }

    private void Update()
    {
        if (!refreshed)
        {
            Refresh();
        }
    }

    public void ForceRefresh()
    {
        refreshed = false;
    }

    void Refresh()
    {
        if (!refreshed)
        {
            // Read on each try, so data that arrives later is picked up on a later frame.
            multiplayerData = Singleton<GameDataManager>.Instance.MultiplayerStateData;
            if (multiplayerData != null && multiplayerData.MultiEventsData.ContainsKey(TournamentType) &&
                multiplayerData.MultiEventsData[TournamentType] != null &&
                multiplayerData.MultiEventsData[TournamentType].StaticData != null)
            {
                refreshed = true;
                MultiEventStaticData data = multiplayerData.MultiEventsData[TournamentType].StaticData;

                ParticipationReward[] spots = data.ParticipationRewards;
                PlayButtonLock.SetActive(!multiplayerData.MultiEventsData[TournamentType].CanLaunchStage());
                // The first three entries of the rewards array are read by index, one per tier.
                if (spots != null)
                {
                    Tier1PartsLabel.text = spots[0].participationsNeeded.ToString();
                    Tier2PartsLabel.text = spots[1].participationsNeeded.ToString();
                    Tier3PartsLabel.text = spots[2].participationsNeeded.ToString();

                    Tier1RewardsLabel.text = spots[0].SoftCurrencyReward.ToString();
                    Tier2RewardsLabel.text = spots[1].SoftCurrencyReward.ToString();
                    Tier3RewardsLabel.text = spots[2].SoftCurrencyReward.ToString();

                    int partsCount = multiplayerData.MultiEventsData[TournamentType].ParticipationsInTotal;

                    TotalPartsLabel.text =
                        $"{Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_PARTICIPATION_COUNT")} {partsCount}";
                    participationBar.SetObjectives(spots[0].participationsNeeded, spots[1].participationsNeeded,
                        spots[2].participationsNeeded);
                    participationBar.SetParticipationCount(partsCount);

                    // Button i shows when the player has reached tier i and fewer than i+1 rewards
                    // are claimed. For example, with needs of 3, 6 and 10, 7 participations and 1
                    // claimed, only the second button shows.
                    for (int i = 0; i < 3; i++)
                    {
                        ClaimButtons[i].SetActive(partsCount >= spots[i].participationsNeeded &&
                                                  multiplayerData.MultiEventsData[TournamentType]
                                                      .ParticipationRewardsClaimed < i + 1);
                    }
                }
            }
        }
    }

    public void OnLaunchStage()
    {
        if (multiplayerData.MultiEventsData[TournamentType].CanLaunchStage())
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
            // The stage is launched in the data only if the switch to the game screen returns
            // true.
            if (weeklyScreen.toGame())
            {
                multiplayerData.LaunchStage(TournamentType);
            }
        }
        else
        {
            // Shown instead of launching when CanLaunchStage is false.
            ScreenManager.Instance.InfoModal.Setup(
                Singleton<LocalizationManager>.Instance.GetLocalizedString(
                    "ID_MULTIPLAYER_REACHED_MAXIMUM_PARTICIPATIONS_TITLE"),
                Singleton<LocalizationManager>.Instance.GetLocalizedString(
                    "ID_MULTIPLAYER_REACHED_MAX_DESC_ALL_LOCKED"),
                Singleton<LocalizationManager>.Instance.GetLocalizedString(
                    "ID_MULTIPLAYER_REACHED_MAXIMUM_PARTICIPATIONS_BUTTON"),
                null);
        }
    }

    public void OnRewardClaim()
    {
        Singleton<SoundManager>.Instance.PlaySound("CLAIM_REWARD");
        // All buttons are hidden at once. Because refreshed stays true, they stay hidden until
        // ForceRefresh or a new enable.
        for (int i = 0; i < 3; i++)
        {
            ClaimButtons[i].SetActive(false);
        }

        multiplayerData.MultiEventsData[TournamentType].ClaimParticipationReward(() =>
        {
            // The top UI is refreshed only when the active screen manager is a TDFScreenManager.
            if (ScreenManager.Instance is TDFScreenManager)
            {
                (ScreenManager.Instance as TDFScreenManager).refreshUI();
            }
        });
    }
}
