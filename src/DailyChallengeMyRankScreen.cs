/*
 * Shows the player's daily challenge standing: a rank badge with jersey, three reward tiers with
 * the player's tier highlighted, and a leaderboard list. Update drives it. While the refreshed
 * flag is false it calls Refresh, which fills the tier panel and then requests fresh leaderboards
 * and ranks. Their callback runs ShowRanking, which chains two score requests before FillRanking
 * builds the rows. ForceRefresh and OnEnable clear the flag so the next frame rebuilds, and rows
 * and bike part icons are kept in lists so later passes can reuse or destroy them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.FenvaLin;
using Selrolor.TdF;
using Selrolor.Playlive.Entities;
using TdF.Localization;
using TMPro;
using TdF.Player;
using TdF.ResourcesManagement.Loading;

public class DailyChallengeMyRankScreen : MonoBehaviour
{
    [SerializeField]
    Image rankingJerseyImage;
    [SerializeField]
    TextMeshProUGUI rankLabel;

    [SerializeField]
    TextMeshProUGUI firstTierPosLabel;
    [SerializeField]
    TextMeshProUGUI firstTierRewardLabel;
    [SerializeField]
    RectTransform firstTierBikePartsRewardsIconsParent;
    [SerializeField]
    Image firstTierRewardIcon;
    [SerializeField]
    RawImage firstTierRewardBackground;
    [SerializeField]
    TextMeshProUGUI secondTierPosLabel;
    [SerializeField]
    TextMeshProUGUI secondTierRewardLabel;
    [SerializeField]
    RectTransform secondTierBikePartsRewardsIconsParent;
    [SerializeField]
    Image secondTierRewardIcon;
    [SerializeField]
    RawImage secondTierRewardBackground;
    [SerializeField]
    TextMeshProUGUI thirdTierPosLabel;
    [SerializeField]
    TextMeshProUGUI thirdTierRewardLabel;
    [SerializeField]
    RectTransform thirdTierBikePartsRewardsIconsParent;
    [SerializeField]
    Image thirdTierRewardIcon;
    [SerializeField]
    RawImage thirdTierRewardBackground;
    [SerializeField]
    Sprite softCurrencyIcon;
    [SerializeField]
    Sprite hardCurrencyIcon;
    [SerializeField]
    GameObject bikePartsRewardPrefab;

    [SerializeField]
    TextMeshProUGUI headerVictoriesOrPoints;

    [SerializeField]
    TextMeshProUGUI competitionName;
    [SerializeField]
    RankingDetailContainer playerRank;
    [SerializeField]
    Transform rankingRowsParent;
    [SerializeField]
    GameObject rankingRowPrefab, rankingSpacingRowPrefab;
    /// <summary>
    /// Spacer row shown between the top fifty rows and the rows near the player; it is created the
    /// first time it is needed and only toggled after that.
    /// </summary>
    GameObject separatorObject;

    [HideInInspector]
    public List<RankingDetailContainer> rankingObjects = new List<RankingDetailContainer>();

    /// <summary>
    /// Bike part icons built for all three tiers; FillJerseyLabels destroys them before building
    /// new ones, so icons don't pile up across refreshes.
    /// </summary>
    private List<BikePartRewardUI> bikePartsRewardsImagesList = new List<BikePartRewardUI>();
    
    /// <summary>
    /// Makes the jersey sprite load once per ForceRefresh instead of on every Refresh.
    /// </summary>
    bool jerseySpritesLoadInitialized = false;

    /// <summary>
    /// False means Update calls Refresh on the next frame; only Refresh sets it true, and only once
    /// challenge data exists.
    /// </summary>
    bool refreshed = false;
    bool waitingPlaylive = false;

    MultiplayerStateData multiplayerData;

    /// <summary>
    /// Localized challenge title cached for the header; it stays null until the static data is
    /// available.
    /// </summary>
    string challengeName;

    void Awake()
    {
        multiplayerData = GameDataManager.Instance.MultiplayerStateData;
    }

    void OnEnable()
    {
        // Each time the object is shown, the data is rebuilt on the next Update.
        refreshed = false;
    }

    void Update()
    {
        if (!refreshed)
        {
            Refresh();
        }

        // Placeholder kept until server time is synced and the challenge data has loaded, and also
        // once the time left turns negative.
        string timeLeftString = "[--:--:--]";
        if (ServerTime.IsUpdated && GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData != null && GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData.StaticData != null)
        {
            TimeSpan eventTimeLeft = GameDataManager.Instance.MultiplayerStateData.DailyChallengeTimeLeft();

            if (eventTimeLeft >= TimeSpan.Zero)
            {
                timeLeftString = "[" + Helpers.GetTimeLeftString(eventTimeLeft) + "]";
            }
        }

        // Looked up once, after which the cached name is reused each frame; Refresh overwrites it
        // when it runs.
        if (challengeName == null && multiplayerData != null && multiplayerData.CurrentDailyChallengeData != null && multiplayerData.CurrentDailyChallengeData.StaticData != null)
        {
            challengeName = LocalizationManager.Instance.GetLocalizedString(multiplayerData.CurrentDailyChallengeData.StaticData.ChallengeName);
        }
        competitionName.text = challengeName + " - " + timeLeftString;
    }

    public void ForceRefresh()
    {
        refreshed = false;
        // Clearing this as well makes the next Refresh load the jersey sprite again.
        jerseySpritesLoadInitialized = false;
    }

    private void Refresh()
    {
        multiplayerData = GameDataManager.Instance.MultiplayerStateData;

        if (multiplayerData != null && multiplayerData.CurrentDailyChallengeData != null && multiplayerData.CurrentDailyChallengeData.StaticData != null && !jerseySpritesLoadInitialized)
        {
            jerseySpritesLoadInitialized = true;
            if (rankingJerseyImage != null)
            {
                SpriteLoader.LoadSprite(rankingJerseyImage, "weekly-event-jerseys-fenvalin-gfx", Helpers.GetMultiJerseyImageName(multiplayerData.CurrentDailyChallengeData.StaticData.JerseyType));
            }
        }

        // Without challenge data, refreshed stays false, so Update retries every frame until the
        // data arrives.
        if (multiplayerData != null && multiplayerData.CurrentDailyChallengeData != null && multiplayerData.CurrentDailyChallengeData.StaticData != null)
        {
            refreshed = true;
            // StaticData is checked for null in the condition above, as in the jersey branch.
            challengeName = LocalizationManager.Instance.GetLocalizedString(multiplayerData.CurrentDailyChallengeData.StaticData.ChallengeName);
            FillJerseyLabels();
            // The ranking list waits for this fetch, and ShowRanking reads the Rank it leaves
            // behind.
            multiplayerData.CurrentDailyChallengeData.FetchCurrentLeaderboardsAndRanks(() =>
            {
                ShowRanking();
            });
        }
    }

    private void FillJerseyLabels()
    {
        int myPosition = multiplayerData.CurrentDailyChallengeData.Rank;
        // A rank below 1 means the player has no usable position yet. The tier panel is skipped,
        // and when the fetch completes refreshed is cleared, so Update runs Refresh again and
        // retries.
        if (myPosition < 1)
        {
            multiplayerData.CurrentDailyChallengeData.FetchCurrentLeaderboardsAndRanks(() =>
            {
                refreshed = false;
            });
            return;
        }

        for (int i = 0; i < bikePartsRewardsImagesList.Count; i++)
        {
            DestroyImmediate(bikePartsRewardsImagesList[i].gameObject);
        }
        bikePartsRewardsImagesList.Clear();

        PrizeReward[] rewards = multiplayerData.CurrentDailyChallengeData.StaticData.Rewards;
        for (int i = 0; i < rewards.Length; i++)
        {
            ItemsCollection xpMultipliedReward = new ItemsCollection();
            foreach (KeyValuePair<string, uint> pair in rewards[i].reward)
            {
                xpMultipliedReward.Add(pair.Key, (uint)(rewards[i].rewardMultiplierByXPLevel * GameDataManager.Instance.PlayerStateData.Level));
            }

            // This writes into the shared static reward data. A later call computes the same
            // amount again from the multiplier and the level, not from the value stored here.
            rewards[i].reward = xpMultipliedReward;
        }

        string rank = Helpers.GetRankSuffix(myPosition);
        rankLabel.text = String.Format("{0}<size=60><color=#EAB625FF>{1}</color></size>", myPosition, rank);

        // Tiers are read from indexes 0 to 2, so Rewards needs at least three entries.
        SetRankPosTextToLabel(firstTierPosLabel, firstTierRewardBackground, rewards[0].HighThreshold, rewards[0].LowThreshold, myPosition);
        SetRankPosTextToLabel(secondTierPosLabel, secondTierRewardBackground, rewards[1].HighThreshold, rewards[1].LowThreshold, myPosition);
        SetRankPosTextToLabel(thirdTierPosLabel, thirdTierRewardBackground, rewards[2].HighThreshold, rewards[2].LowThreshold, myPosition);

        SetRewardLabel(firstTierRewardLabel, firstTierRewardIcon, rewards[0].reward, BikeManager.GetAllPossibleRewards(multiplayerData.CurrentDailyChallengeData.StaticData.Rewards[0].bikeRewardsCountOverride), firstTierBikePartsRewardsIconsParent);
        SetRewardLabel(secondTierRewardLabel, secondTierRewardIcon, rewards[1].reward, BikeManager.GetAllPossibleRewards(multiplayerData.CurrentDailyChallengeData.StaticData.Rewards[1].bikeRewardsCountOverride), secondTierBikePartsRewardsIconsParent);
        SetRewardLabel(thirdTierRewardLabel, thirdTierRewardIcon, rewards[2].reward, BikeManager.GetAllPossibleRewards(multiplayerData.CurrentDailyChallengeData.StaticData.Rewards[2].bikeRewardsCountOverride), thirdTierBikePartsRewardsIconsParent);
    }

    /// <summary>
    /// Shows the tier's position range and paints the background blue when rank lies within
    /// highPos..lowPos inclusive. For example, with a range of 1 to 3, rank 2 is highlighted and
    /// rank 4 gets the translucent dark background.
    /// </summary>
    void SetRankPosTextToLabel(TextMeshProUGUI label, RawImage background, int highPos, int lowPos, int rank)
    {
        label.text = WeeklyEventMyRanksScreen.GetRanksString(highPos, lowPos);
        background.color = rank >= highPos && rank <= lowPos ? new Color(0, 0.3f, 0.71f) : new Color(0, 0, 0, 0.43f);
    }

    void SetRewardLabel(TextMeshProUGUI label, Image icon, ItemsCollection reward, List<BikePartItemReward> possibleBikeRewards, RectTransform bikePartsIconsParent)
    {
        uint quantity = 0;
        // Only positive soft or hard currency entries count. If several match, the last one
        // iterated sets both the icon and the number; if none match, the label reads 0 and the
        // icon keeps its previous sprite.
        if (reward != null)
        {
            foreach (KeyValuePair<string, uint> pair in reward)
            {
                if (pair.Key == "C_SOFT" && pair.Value > 0)
                {
                    icon.sprite = softCurrencyIcon;
                    quantity = pair.Value;
                }
                else if (pair.Key == "C_HARD" && pair.Value > 0)
                {
                    icon.sprite = hardCurrencyIcon;
                    quantity = pair.Value;
                }
            }
        }
        label.text = quantity.ToString();

        // One icon per possible bike part reward, tracked in the shared list so the next
        // FillJerseyLabels removes it.
        for (int i = 0; i < possibleBikeRewards.Count; i++)
        {
            GameObject bikePartsRewardGo = GameObject.Instantiate(bikePartsRewardPrefab, bikePartsIconsParent.transform, false);
            BikePartRewardUI bikePartUI = bikePartsRewardGo.GetComponent<BikePartRewardUI>();
            bikePartUI.Setup(possibleBikeRewards[i]);
            bikePartsRewardsImagesList.Add(bikePartUI);
        }
    }

    public void ShowRanking()
    {
        waitingPlaylive = true;
        headerVictoriesOrPoints.text = LocalizationManager.Instance.GetLocalizedString("ID_RANK_VICTORIES");
        playerRank.labelRanking.text = multiplayerData.CurrentDailyChallengeData.Rank.ToString();
        playerRank.labelRider.text = PlayerProfile.Instance.UniqueTeamName;
        playerRank.labelTime.text = multiplayerData.CurrentDailyChallengeData.Score.ToString();
        SpriteLoader.LoadSprite(playerRank.flagImage, "flagssmall-gfx", GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality);
        SpriteLoader.LoadSprite(playerRank.jerseyImage, "teamjerseys-gfx", GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId.ToString());
        // Read before the asynchronous calls, so the offset, the nearby request and the row
        // highlight all use the rank as it is at this moment.
        int playerRankValue = multiplayerData.CurrentDailyChallengeData.Rank;

        waitingPlaylive = true;
        // Two requests run in sequence: the top 50 from offset 0, then 20 entries starting ten
        // places before the player's rank. For example, rank 75 asks from offset 65. FillRanking
        // runs only after both have returned.
        multiplayerData.CurrentDailyChallengeData.GetScores(50, 0, (List<Score> scores) =>
        {
            multiplayerData.CurrentDailyChallengeData.GetScores(20, playerRankValue - 10, (List<Score> scoresCloseToPlayer) =>
            {
                FillRanking(scores, scoresCloseToPlayer, playerRankValue);
            });
        });
    }

    void FillRanking(List<Selrolor.Playlive.Entities.Score> scores, List<Selrolor.Playlive.Entities.Score> scoresCloseToPlayer, int playerRank)
    {
        // Hide all objects
        for (int i = 0; i < rankingObjects.Count; i++)
        {
            rankingObjects[i].gameObject.SetActive(false);
        }

        if (separatorObject != null)
        {
            separatorObject.SetActive(false);
        }

        int index = 0;
        // Top rows go first and take pool slots from 0 upward; index keeps counting so the rows
        // near the player continue after them.
        for (int i = 0; i < scores.Count; i++)
        {
            CreateRowObject(index, scores[i].Profile, scores[i].Rank.Value, scores[i].Value.Value, playerRank);

            index++;
        }

        // Example: if the nearby ranks are 41 to 60, the block is used, but only ranks 51 to 60
        // are added and no spacer appears, since 41 is not above 51. If the nearby ranks are 65 to
        // 84, a spacer comes first and all twenty rows follow.
        if (scoresCloseToPlayer != null && scoresCloseToPlayer.Count > 0
            && scoresCloseToPlayer[scoresCloseToPlayer.Count - 1].Rank > 50) // If the player is amongst the top, no need to show twice.
        {
            if (scoresCloseToPlayer[0].Rank > 51) // Create a spacing row only if the scores afterwards are more than 1 position away from the top 50 threshold.
            {
                if (separatorObject == null)
                {
                    separatorObject = GameObject.Instantiate(rankingSpacingRowPrefab, rankingRowsParent);
                }
                separatorObject.gameObject.SetActive(true);
                // Sibling index 50 places the spacer right after the first fifty children of the
                // rows parent, which are the top rows.
                separatorObject.transform.SetSiblingIndex(50);
            }

            for (int i = 0; i < scoresCloseToPlayer.Count; i++)
            {
                // A null Rank makes this comparison false, so such entries are skipped.
                if (scoresCloseToPlayer[i].Rank > 50) //Do not duplicate any row
                { 
                    CreateRowObject(index, scoresCloseToPlayer[i].Profile, scoresCloseToPlayer[i].Rank.Value, scoresCloseToPlayer[i].Value.Value, playerRank);
                    index++;
                }
            }
        }

        waitingPlaylive = false;
    }

    void CreateRowObject(int index, Profile profile, int rank, int value, int playerRank)
    {
        // Missing profile data falls back to no nationality, jersey -1 and an empty team name.
        string nationality = null;
        string teamName = String.Empty;
        int jersey = -1;
        if (profile != null && profile.Properties != null)
        {
            nationality = profile.Properties.ContainsKey("Nationality") ? profile.Properties["Nationality"].ToString() : null;
            // int.Parse throws if the stored jersey value is not an integer.
            jersey = profile.Properties.ContainsKey("Jersey") ? int.Parse(profile.Properties["Jersey"].ToString()) : -1;
            teamName = profile.Properties.ContainsKey("UniqueTeamName") ? profile.Properties["UniqueTeamName"].ToString() : String.Empty;
        }

        RankingDetailContainer rowObject = null;
        // Reuse the pooled row at this position, or create one and append it, so the pool only
        // grows to the longest list shown.
        if (index < rankingObjects.Count)
        {
            rowObject = rankingObjects[index];
        }
        else
        {
            rowObject = GameObject.Instantiate(rankingRowPrefab, rankingRowsParent).GetComponent<RankingDetailContainer>();
            rankingObjects.Add(rowObject);
        }

        rowObject.gameObject.SetActive(true);
        // index + 1 is the row's display position and is separate from rank; the row is marked as
        // the player's when its rank equals the player's rank.
        rowObject.Build(index + 1, rank, teamName, value, jersey, nationality, null, null, rank == playerRank);
    }
}
