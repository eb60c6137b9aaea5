/*
 * Shows the player's final yellow, green and polka jersey ranks and rewards for a finished weekly
 * event, and readies the claim button. Setup stores the tournament type. OnEnable locks the button
 * and shows a loading text. Update then loads the jersey sprites once and asks the event data to
 * fetch leaderboards and then ranks, retrying every three seconds on failure. When the ranks
 * arrive, RefreshScreen chooses soft or hard currency for each jersey, fills the labels through
 * SetJerseyLabels and unlocks the button.
 */
using System;
using DG.Tweening;
using Selrolor.TdF;
using TdF.Localization;
using TdF.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class WeeklyEventClaimRewardScreen : MonoBehaviour
{
    /// <summary>
    /// Taken from GameDataManager on each enable, and every later read of event data goes through
    /// it.
    /// </summary>
    private MultiplayerStateData multiplayerData;

    public TextMeshProUGUI GreenJerseyRank;
    public TextMeshProUGUI GreenJerseyReward;
    public Image GreenRewardIcon;
    public TextMeshProUGUI GreenJerseyRewardFromManagerLabel;
    public Image SprintRankingRewardJerseyImage;

    public TextMeshProUGUI YellowJerseyRank;
    public TextMeshProUGUI YellowJerseyReward;
    public Image YellowRewardIcon;
    public TextMeshProUGUI YellowJerseyRewardFromManagerLabel;
    public Image TimeRankingRewardJerseyImage;

    public TextMeshProUGUI PolkaJerseyRank;
    public TextMeshProUGUI PolkaJerseyReward;
    public Image PolkaRewardIcon;
    public TextMeshProUGUI PolkaJerseyRewardFromManagerLabel;
    public Image MountainRankingRewardJerseyImage;

    /// <summary>
    /// Never reset, so the jersey sprites are requested at most once per component instance, even
    /// across disable and enable.
    /// </summary>
    private bool jerseySpritesLoadInitialized = false;

    public TextMeshProUGUI ClaimButtonText;
    public Sprite softCurrencyIcon;
    public Sprite hardCurrencyIcon;

    /// <summary>
    /// Invoked instead of filling the screen when any of the three ranks comes back as 0.
    /// </summary>
    [SerializeField]
    private UnityEvent claimRewardsDeledate;

    /// <summary>
    /// toRefresh keeps Update trying to start a fetch, and refreshTimeLeft is the delay in seconds
    /// before the next try.
    /// </summary>
    private bool toRefresh;
    private float refreshTimeLeft;
    /// <summary>
    /// Set by Setup; until then it holds the enum's default value.
    /// </summary>
    private TournamentType tournamentType;

    private void OnEnable()
    {
        multiplayerData = Singleton<GameDataManager>.Instance.MultiplayerStateData;
        // A zero delay makes the first Update start the fetch at once.
        refreshTimeLeft = 0f;
        toRefresh = true;
        ClaimButtonText.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LOADING");
        // The button stays locked until RefreshScreen has filled the labels.
        ClaimButtonText.transform.parent.GetComponent<Button>().interactable = false;
    }

    private void Update()
    {
        if (toRefresh)
        {
            // The sprite folder depends on the competition type in StaticData, so loading waits
            // until that data exists.
            if (multiplayerData != null && multiplayerData.MultiEventsData.ContainsKey(tournamentType) &&
                multiplayerData.MultiEventsData[tournamentType] != null &&
                multiplayerData.MultiEventsData[tournamentType].StaticData != null &&
                !jerseySpritesLoadInitialized)
            {
                jerseySpritesLoadInitialized = true;
                CompetitionType competitionType = multiplayerData.MultiEventsData[tournamentType].StaticData.Type;
                // Italy rules pick the it folder and Tour de France rules the tdf folder; any
                // other type falls back to lv.
                var folder = competitionType == CompetitionType.ITALY_RULES_COMPETITION
                    ? "weekly-event-jerseys-it-gfx"
                    : competitionType == CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION
                        ? "weekly-event-jerseys-tdf-gfx"
                        : "weekly-event-jerseys-lv-gfx";

                if (TimeRankingRewardJerseyImage != null)
                {
                    SpriteLoader.LoadSprite(TimeRankingRewardJerseyImage, folder, "yellowRanks");
                }

                if (MountainRankingRewardJerseyImage != null)
                {
                    SpriteLoader.LoadSprite(MountainRankingRewardJerseyImage, folder, "polkaRanks");
                }

                if (SprintRankingRewardJerseyImage != null)
                {
                    SpriteLoader.LoadSprite(SprintRankingRewardJerseyImage, folder, "greenRanks");
                }
            }

            // Counts the retry delay down by frame time. For example, after a failure sets 3
            // seconds, at 0.02 s per frame the next try starts about 150 frames later.
            refreshTimeLeft -= Time.deltaTime;
            // Clamping to exactly 0 is what lets the equality test below succeed.
            if (refreshTimeLeft < 0f)
            {
                refreshTimeLeft = 0f;
            }

            if (refreshTimeLeft == 0f && multiplayerData.MultiEventsData.ContainsKey(tournamentType) &&
                multiplayerData.MultiEventsData[tournamentType] != null)
            {
                // Cleared before the asynchronous fetch so that Update does not start a second
                // fetch while this one is pending.
                toRefresh = false;
                // Leaderboards are fetched first. Only on their success are the player's ranks
                // fetched, and that fetch then calls RefreshScreen.
                multiplayerData.MultiEventsData[tournamentType].FetchLeaderboardsFromStaticData(() =>
                {
                    multiplayerData.MultiEventsData[tournamentType]
                        .FetchCurrentLeaderboardsRanks(RefreshScreen);
                }, _ =>
                {
                    // On failure, another try is scheduled for 3 seconds later.
                    refreshTimeLeft = 3f;
                    toRefresh = true;
                });
            }
        }
    }

    public void Setup(TournamentType type)
    {
        tournamentType = type;
    }

    private void RefreshScreen()
    {
        if (multiplayerData != null && multiplayerData.MultiEventsData.ContainsKey(tournamentType) &&
            multiplayerData.MultiEventsData[tournamentType] != null)
        {
            MultiEventData data = multiplayerData.MultiEventsData[tournamentType];
            int yellowRank = data.YellowRank;
            uint softCurrencyYellowRewardStaff =
                data.GetMyYellowJerseyCurrencyReward("C_SOFT");
            uint chances = data.GetMyYellowJerseyChancesReward();
            int greenRank = data.GreenRank;
            uint softCurrencyGreenRewardStaff = data.GetMyGreenJerseyCurrencyReward("C_SOFT");
            uint greenchances = data.GetMyGreenJerseyChancesReward();
            int polkaRank = data.PolkaRank;
            uint softCurrencyPolkaRewardStaff = data.GetMyPolkaJerseyCurrencyReward("C_SOFT");
            uint polkaChances = data.GetMyPolkaJerseyChancesReward();

            // A rank of 0 in any jersey stops the fill. The values are logged, the serialized
            // event runs, and the claim button stays locked.
            if (yellowRank == default || greenRank == default || polkaRank == default)
            {
                Debug.LogError("yellowRank: " + yellowRank);
                Debug.LogError("greenRank: " + greenRank);
                Debug.LogError("polkaRank: " + polkaRank);
                claimRewardsDeledate?.Invoke();

                return;
            }


            // Soft currency is used when present. Otherwise hard currency is looked up, and if
            // both are 0 the row shows 0 with the soft icon. The local variable then holds
            // whichever amount was shown, and the button text below relies on that.
            if (softCurrencyYellowRewardStaff > default(uint))
            {
                SetJerseyLabels(YellowJerseyRank, YellowJerseyReward, YellowJerseyRewardFromManagerLabel,
                    YellowRewardIcon,
                    yellowRank, softCurrencyYellowRewardStaff, true);
            }
            else
            {
                softCurrencyYellowRewardStaff = multiplayerData.MultiEventsData[tournamentType]
                    .GetMyYellowJerseyCurrencyReward("C_HARD");
                if (softCurrencyYellowRewardStaff > default(uint))
                {
                    SetJerseyLabels(YellowJerseyRank, YellowJerseyReward, YellowJerseyRewardFromManagerLabel,
                        YellowRewardIcon,
                        yellowRank, softCurrencyYellowRewardStaff, false);
                }
                else
                {
                    SetJerseyLabels(YellowJerseyRank, YellowJerseyReward, YellowJerseyRewardFromManagerLabel,
                        YellowRewardIcon,
                        yellowRank, 0, true);
                }
            }

            if (softCurrencyGreenRewardStaff > default(uint))
            {
                SetJerseyLabels(GreenJerseyRank, GreenJerseyReward, GreenJerseyRewardFromManagerLabel, GreenRewardIcon,
                    greenRank, softCurrencyGreenRewardStaff, true);
            }
            else
            {
                softCurrencyGreenRewardStaff = multiplayerData.MultiEventsData[tournamentType]
                    .GetMyGreenJerseyCurrencyReward("C_HARD");
                if (softCurrencyGreenRewardStaff > default(uint))
                {
                    SetJerseyLabels(GreenJerseyRank, GreenJerseyReward, GreenJerseyRewardFromManagerLabel,
                        GreenRewardIcon,
                        greenRank, softCurrencyGreenRewardStaff, false);
                }
                else
                {
                    SetJerseyLabels(GreenJerseyRank, GreenJerseyReward, GreenJerseyRewardFromManagerLabel,
                        GreenRewardIcon,
                        greenRank, 0, true);
                }
            }

            if (softCurrencyPolkaRewardStaff > default(uint))
            {
                SetJerseyLabels(PolkaJerseyRank, PolkaJerseyReward, PolkaJerseyRewardFromManagerLabel, PolkaRewardIcon,
                    polkaRank, softCurrencyPolkaRewardStaff, true);
            }
            else
            {
                softCurrencyPolkaRewardStaff = multiplayerData.MultiEventsData[tournamentType]
                    .GetMyPolkaJerseyCurrencyReward("C_HARD");
                if (softCurrencyPolkaRewardStaff > default(uint))
                {
                    SetJerseyLabels(PolkaJerseyRank, PolkaJerseyReward, PolkaJerseyRewardFromManagerLabel,
                        PolkaRewardIcon,
                        polkaRank, softCurrencyPolkaRewardStaff, false);
                }
                else
                {
                    SetJerseyLabels(PolkaJerseyRank, PolkaJerseyReward, PolkaJerseyRewardFromManagerLabel,
                        PolkaRewardIcon,
                        polkaRank, 0, true);
                }
            }

            ClaimButtonText.transform.parent.GetComponent<Button>().interactable = true;
            // The sum covers the soft or hard amounts chosen above. For example, 0 + 0 + 50 gives
            // ID_CLAIM, while all zeros give ID_LOGIN_OK_BTN.
            ClaimButtonText.text =
                Singleton<LocalizationManager>.Instance.GetLocalizedString(softCurrencyYellowRewardStaff +
                    softCurrencyGreenRewardStaff + softCurrencyPolkaRewardStaff > 0
                        ? "ID_CLAIM"
                        : "ID_LOGIN_OK_BTN");
        }
    }

    /// <summary>
    /// Fills one jersey row: the rank with its suffix, the reward amount and currency icon, and the
    /// manager bonus line for soft rewards.
    /// </summary>
    private void SetJerseyLabels(TextMeshProUGUI rankLabel, TextMeshProUGUI rewardLabel,
        TextMeshProUGUI rewardFromManagerLabel, Image rewardIcon, int rank, uint reward, bool isSoft)
    {
        string rankSuffix = Helpers.GetRankSuffix(rank);
        // The rank number is followed by its suffix, drawn smaller and in a fixed color through
        // TextMeshPro rich-text tags.
        string texReplacingPattern = "{0}<size=60><color=#EAB625FF>{1}</color></size>";
        rankLabel.text = string.Format(texReplacingPattern, rank, rankSuffix);
        rewardLabel.text = reward.ToString();
        rewardIcon.sprite = isSoft ? softCurrencyIcon : hardCurrencyIcon;
        // The manager bonus row is shown only for soft rewards. For hard rewards its text is left
        // untouched while the row is hidden.
        rewardFromManagerLabel.transform.parent.gameObject.SetActive(isSoft);
        
        if (isSoft) {
            // Scales the reward by the current manager staff effect and rounds up. For example,
            // 100 with an effect of 1.25 shows 125, and 10 with 1.05 gives 10.5, shown as 11.
            rewardFromManagerLabel.text = Mathf.CeilToInt(reward *
                    Singleton<ServiceLocator>.Instance.Staff.GetCurrentStaffEffect(StaffType.MANAGER))
                .ToString();
        }
    }
}
