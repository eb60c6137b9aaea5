/*
 * Fills the daily-challenge panel from the game data singleton's current daily challenge. It shows
 * the stamina cost, three participation tiers with their soft-currency rewards, a participation
 * count text and bar, a lock over the start control, and a claim button per tier. The refreshed
 * flag gates this work, so Refresh runs on enable and then on every frame until the challenge and
 * its static data exist. ForceRefresh clears the flag so the next frame rebuilds the panel.
 * Launching and claiming act on the data cached by the last successful Refresh.
 */
using UnityEngine;
using TMPro;
using Selrolor.FenvaLin;

public class DailyChallengeTeamSelectionScreen : MonoBehaviour
{
    [SerializeField]
    private DailyChallengeScreen dailyChallengeScreenReference;

    [SerializeField]
    private ParticipationBarManager participationBar;

    [SerializeField]
    private TextMeshProUGUI tier1PartsLabel;
    [SerializeField]
    private TextMeshProUGUI tier2PartsLabel;
    [SerializeField]
    private TextMeshProUGUI tier3PartsLabel;

    [SerializeField]
    private TextMeshProUGUI tier1RewardsLabel;
    [SerializeField]
    private TextMeshProUGUI tier2RewardsLabel;
    [SerializeField]
    private TextMeshProUGUI tier3RewardsLabel;

    [SerializeField]
    private TextMeshProUGUI totalPartsLabel;

    [SerializeField]
    private GameObject startStageLock;

    [SerializeField]
    private GameObject[] claimButtons;

    [SerializeField]
    private TextMeshProUGUI staminaCostLabel;

    private MultiplayerStateData multiplayerData;
    /// <summary>
    /// Set only once the challenge data has been read; while false, Update retries every frame.
    /// </summary>
    private bool refreshed = false;

    // Use this for initialization
    void Awake()
    {
        // Tier marker positions on the bar, replacing the bar's own defaults before any count is
        // drawn.
        this.participationBar.FirstFillAmount = 0.246f;
        this.participationBar.SecondFillAmount = 0.618f;
    }

    void OnEnable()
    {
        this.refreshed = false;
        // Clearing the flag first makes each enable rebuild from current data instead of keeping
        // the last values.
        Refresh();
    }

    private void Update()
    {
        if (!refreshed)
        {
            Refresh();
        }
    }

    public void Build()
    {
    }

    public void StartGame()
    {
        this.OnLaunchStage();
    }

    public void OpenPlaypassModal()
    {
        global::ScreenManager.Instance.NotEnoughStaminaModal.SetModalType();
        global::ScreenManager.Instance.NotEnoughStaminaModal.confirmCallback = delegate
        {
        };
        global::ScreenManager.Instance.OpenInteractiveElement(global::ScreenManager.Instance.NotEnoughStaminaModal);
    }

    public void ForceRefresh()
    {
        // Does not redraw now; Update picks up the cleared flag on the next frame.
        this.refreshed = false;
    }

    void Refresh()
    {
        if (!refreshed)
        {
            multiplayerData = Singleton<GameDataManager>.Instance.MultiplayerStateData;
            if (multiplayerData != null && multiplayerData.CurrentDailyChallengeData != null && multiplayerData.CurrentDailyChallengeData.StaticData != null)
            {
                // Marked before the labels are written, so the panel is not rebuilt until
                // ForceRefresh or the next enable, even when the rewards array turns out to be
                // null.
                refreshed = true;

                // The lock covers the start control whenever the challenge refuses another launch.
                this.startStageLock.SetActive(!multiplayerData.CurrentDailyChallengeData.CanLaunchStage());

                this.staminaCostLabel.text = multiplayerData.CurrentDailyChallengeData.StaticData.StaminaCost.ToString();

                // Indices 0 to 2 are read below, so the array needs at least three tiers, lowest
                // threshold first.
                ParticipationReward[] participationRewards = multiplayerData.CurrentDailyChallengeData.StaticData.ParticipationRewards;
                if (participationRewards != null)
                {
                    this.tier1PartsLabel.text = participationRewards[0].participationsNeeded.ToString();
                    this.tier2PartsLabel.text = participationRewards[1].participationsNeeded.ToString();
                    this.tier3PartsLabel.text = participationRewards[2].participationsNeeded.ToString();

                    this.tier1RewardsLabel.text = participationRewards[0].SoftCurrencyReward.ToString();
                    this.tier2RewardsLabel.text = participationRewards[1].SoftCurrencyReward.ToString();
                    this.tier3RewardsLabel.text = participationRewards[2].SoftCurrencyReward.ToString();

                    // Localized template where {1} becomes the current participations and {2} the
                    // maximum, e.g. 4 and 10.
                    this.totalPartsLabel.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_DAILY_CHALLENGE_PARTICIPATION_COUNT").Replace("{1}", multiplayerData.CurrentDailyChallengeData.Participations.ToString()).Replace("{2}", multiplayerData.CurrentDailyChallengeData.StaticData.MaxParticipations.ToString());

                    this.participationBar.SetObjectives(participationRewards[0].participationsNeeded, participationRewards[1].participationsNeeded, participationRewards[2].participationsNeeded);
                    this.participationBar.SetParticipationCount(multiplayerData.CurrentDailyChallengeData.Participations);

                    for (int i = 0; i < 3; i++)
                    {
                        // A tier's button shows when its threshold is reached and fewer rewards
                        // than its rank have been claimed. Example: thresholds 3, 6 and 10, 7
                        // participations, 1 claimed: tier 1 is hidden (1 < 1 fails), tier 2 is
                        // shown, and tier 3 is hidden (7 < 10).
                        this.claimButtons[i].SetActive(multiplayerData.CurrentDailyChallengeData.Participations >= participationRewards[i].participationsNeeded && multiplayerData.CurrentDailyChallengeData.ParticipationRewardsClaimed < (i + 1));
                    }
                }
            }
        }
    }

    public void OnLaunchStage()
    {
        // Relies on multiplayerData having been set by a successful Refresh.
        if (this.multiplayerData.CurrentDailyChallengeData.CanLaunchStage())
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");

            // The launch is recorded only when the switch to the game succeeds.
            if(this.dailyChallengeScreenReference.ToGame())
            {
                this.multiplayerData.LaunchDailyChallenge();
            }
        }
        else
        {
            // A refused launch opens an info modal with the maximum-participations title, text and
            // button label.
            ScreenManager.Instance.InfoModal.Setup(Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_DAILY_CHALLENGE_REACHED_MAXIMUM_PARTICIPATIONS_TITLE"), Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_DAILY_CHALLENGE_REACHED_MAXIMUM_PARTICIPATIONS_DESCRIPTION"), Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_DAILY_CHALLENGE_REACHED_MAXIMUM_PARTICIPATIONS_BUTTON"));
        }
    }

    public void OnRewardClaim()
    {
        Singleton<SoundManager>.Instance.PlaySound("CLAIM_REWARD");

        for (int i = 0; i < 3; i++)
        {
            // All buttons are hidden at once so they cannot be tapped again while the claim is
            // pending; the claim callback then refreshes the whole UI.
            this.claimButtons[i].SetActive(false);
        }

        this.multiplayerData.CurrentDailyChallengeData.ClaimParticipationReward(delegate 
        {
            (ScreenManager.Instance as TDFScreenManager).refreshUI();
        });
    }
}
