/*
 * Shows the player's result for a finished daily challenge and enables the claim button once
 * leaderboard data has arrived. OnEnable puts the screen into a loading state with the button
 * disabled and arms a refresh. Update then requests the event jersey sprite once, and asks the
 * current challenge data to fetch leaderboards and then ranks, retrying three seconds after a
 * failure. When the ranks arrive, RefreshScreen rebuilds the rank, currency and bike-part reward
 * views from that shared challenge data, or fires the serialized event instead when the rank is
 * zero.
 */
using System.Collections.Generic;
using TMPro;
using TdF.Localization;
using TdF.ResourcesManagement;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TdF.ResourcesManagement.Loading;

public class DailyChallengeClaimRewardScreen : MonoBehaviour
{
    public TextMeshProUGUI Rank;
    public TextMeshProUGUI Reward;
    public TextMeshProUGUI RewardStaff;
    public Image Icon;
    public Image JerseyImage;
    public RectTransform RewardBikePartsParent;
    [SerializeField]
    GameObject bikePartsRewardPrefab;
    /// <summary>
    /// Set once the jersey sprite load has been requested; OnEnable does not clear it, so the
    /// sprite is requested at most once for the life of this component.
    /// </summary>
    bool jerseySpritesLoadInitialized;
    public TextMeshProUGUI ClaimButtonText;
    public Sprite softCurrencyIcon;
    public Sprite hardCurrencyIcon;
    [SerializeField]
    UnityEvent claimRewardsDeledate;

    /// <summary>
    /// Reward views made by the last RefreshScreen, kept so the next refresh can destroy them
    /// before adding new ones and repeated refreshes do not stack duplicates.
    /// </summary>
    List<BikePartRewardViewWithLevel> bikePartsRewardsImagesList = new List<BikePartRewardViewWithLevel>();

    /// <summary>
    /// True while a leaderboard fetch is due; cleared just before a fetch starts so Update does not
    /// start another one each frame while the first is pending.
    /// </summary>
    bool toRefresh;

    /// <summary>
    /// Seconds left before the next fetch attempt: zero on enable so the first fetch starts on the
    /// first Update, and three after a failed fetch.
    /// </summary>
    float refreshTimeLeft;

    MultiplayerStateData multiplayerData;

    void OnEnable()
    {
        multiplayerData = Singleton<GameDataManager>.Instance.MultiplayerStateData;
        refreshTimeLeft = 0;
        toRefresh = true;
        ClaimButtonText.text = LocalizationManager.Instance.GetLocalizedString("ID_LOADING");
        // The button stays disabled with the loading text until RefreshScreen has a nonzero rank
        // to show.
        ClaimButtonText.transform.parent.GetComponent<Button>().interactable = false;
    }

    void Update()
    {
        if (toRefresh)
        {
            // The jersey image name depends on the challenge's static data, so the load waits,
            // frame by frame, until that data exists.
            if ((multiplayerData != null) && (multiplayerData.CurrentDailyChallengeData != null) && (multiplayerData.CurrentDailyChallengeData.StaticData != null) && !jerseySpritesLoadInitialized)
            {
                jerseySpritesLoadInitialized = true;
                var sprites_file = "weekly-event-jerseys-tdf-gfx";
                if (JerseyImage != null)
                {
                    SpriteLoader.LoadSprite(JerseyImage, sprites_file, Helpers.GetMultiJerseyImageName(multiplayerData.CurrentDailyChallengeData.StaticData.JerseyType));
                }
            }

            refreshTimeLeft -= Time.deltaTime;

            // Clamping at zero lets the equality test below fire; after a failure, the 3 seconds
            // take about 180 frames at 60 frames per second.
            if (refreshTimeLeft < 0)
            {
                refreshTimeLeft = 0;
            }

            if (refreshTimeLeft == 0 && multiplayerData.CurrentDailyChallengeData != null)
            {
                toRefresh = false;
                // Ranks are fetched only after the leaderboards succeed, and RefreshScreen runs
                // when the ranks are in; on an error the timer is rearmed and the whole fetch is
                // tried again.
                multiplayerData.CurrentDailyChallengeData.FetchLeaderboardsFromStaticData(() =>
                {
                    multiplayerData.CurrentDailyChallengeData.FetchCurrentLeaderboardsRanks(RefreshScreen);
                },
                (e) => {
                    refreshTimeLeft = 3;
                    toRefresh = true;
                });
            }
        }
    }

    public void Setup()
    {            
    }

    void RefreshScreen()
    {
        if (multiplayerData != null && multiplayerData.CurrentDailyChallengeData != null)
        {
            // DestroyImmediate removes the old reward views at once rather than at the end of the
            // frame, before new ones are instantiated under the same parent.
            for (int i = 0; i < bikePartsRewardsImagesList.Count; i++)
            {
                GameObject.DestroyImmediate(bikePartsRewardsImagesList[i].gameObject);
            }
            bikePartsRewardsImagesList.Clear();

            int rank = multiplayerData.CurrentDailyChallengeData.Rank;                
            uint currencyReward = multiplayerData.CurrentDailyChallengeData.GetMyCurrencyReward("C_SOFT");

            // A rank of zero skips the labels, the new reward views and the button, so the button
            // keeps its disabled loading state.
            if (rank == 0)
            {
                if (claimRewardsDeledate != null)
                {
                    claimRewardsDeledate.Invoke();
                }
                return;
            }

            // Soft currency is shown first; hard currency is checked only when the soft reward is
            // zero, and with neither the labels show 0 with the soft icon. For example, soft 0 and
            // hard 20 shows 20 with the hard icon.
            if (currencyReward > 0)
            {
                SetJerseyLabels(Rank, Reward, RewardStaff, Icon, rank, currencyReward, true);
            }
            else
            {
                currencyReward = multiplayerData.CurrentDailyChallengeData.GetMyCurrencyReward("C_HARD");
                if (currencyReward > 0)
                {
                    SetJerseyLabels(Rank, Reward, RewardStaff, Icon, rank, currencyReward, false);
                }
                else
                {
                    SetJerseyLabels(Rank, Reward, RewardStaff, Icon, rank, 0, true);
                }
            }

            var bikeRewards = multiplayerData.CurrentDailyChallengeData.SelectedBikeRewards;
            for (int i = 0; i < bikeRewards.Count; i++)
            {
                var backPartReward = Instantiate(bikePartsRewardPrefab, RewardBikePartsParent.transform, false);
                var backPartViewWithLevelScript = backPartReward.GetComponent<BikePartRewardViewWithLevel>();
                backPartViewWithLevelScript.SetData(bikeRewards[i].Item.Type, bikeRewards[i].Item.Level, bikeRewards[i].Quantity, true, false);
                bikePartsRewardsImagesList.Add(backPartViewWithLevelScript);
            }

            ClaimButtonText.transform.parent.GetComponent<Button>().interactable = true;
            // Here currencyReward holds the soft amount, else the hard amount, else zero, so the
            // claim label appears whenever any currency was won and the OK label otherwise.
            ClaimButtonText.text = LocalizationManager.Instance.GetLocalizedString(currencyReward > 0 ? "ID_CLAIM" : "ID_LOGIN_OK_BTN");
        }
    }

    private void SetJerseyLabels(TextMeshProUGUI rankLabel, TextMeshProUGUI rewardLabel, TextMeshProUGUI rewardStaffLabel, Image rewardIcon, int rank, uint reward, bool isSoft)
    {
        var rankSuffix = Helpers.GetRankSuffix(rank);

        // TextMeshPro rich text draws the rank suffix smaller and in gold after the plain rank
        // number.
        var rankStringBuilder = "{0}<size=60><color=#EAB625FF>{1}</color></size>";
        rankLabel.text = string.Format(rankStringBuilder, rank, rankSuffix);
        rewardLabel.text = reward.ToString();
        rewardIcon.sprite = isSoft ? softCurrencyIcon : hardCurrencyIcon;          

        rewardStaffLabel.transform.parent.gameObject.SetActive(isSoft);

        if (isSoft)
        {
            // The bonus is the reward times the manager staff effect, rounded up; for example, 100
            // with an effect of 0.125 gives 12.5, shown as 13.
            rewardStaffLabel.text = Mathf.CeilToInt(reward * Singleton<Selrolor.TdF.ServiceLocator>.Instance.Staff.GetCurrentStaffEffect(Selrolor.TdF.StaffType.MANAGER)).ToString();
        }
    }
}
