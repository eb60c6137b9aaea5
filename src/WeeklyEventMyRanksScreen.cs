/*
 * Shows the player's yellow, green and polka ranks for one weekly event, along with three reward
 * tiers for each jersey. Update calls Refresh every frame until the event's data exists. Refresh
 * loads the reward jersey sprites once and then calls FillJerseyLabels. If no yellow rank is known
 * yet, FillJerseyLabels requests a leaderboard fetch whose callback clears refreshed, so polling
 * resumes. Otherwise SetupRewardsForJersey rebuilds each jersey's tier rewards, and
 * FillJerseyRankLabels writes their position ranges and amounts.
 */
using Selrolor.Playlive.Entities;
using System;
using System.Collections.Generic;
using TdF.Localization;
using TdF.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TdF.Player;

public class WeeklyEventMyRanksScreen : MonoBehaviour
{
    /// <summary>
    /// Label and icon slots for one jersey's three reward tiers.
    /// </summary>
    [Serializable]
    public class JerseyRankLabels
    {
        public TextMeshProUGUI FirstTierPosLabel;
        public TextMeshProUGUI FirstTierRewardLabel;
        public Image FirstTierRewardIcon;

        public TextMeshProUGUI SecondTierPosLabel;
        public TextMeshProUGUI SecondTierRewardLabel;
        public Image SecondTierRewardIcon;

        public TextMeshProUGUI ThirdTierPosLabel;
        public TextMeshProUGUI ThirdTierRewardLabel;
        public Image ThirdTierRewardIcon;
    }

    public TextMeshProUGUI RankLabelGreen;
    public TextMeshProUGUI RankLabelYellow;
    public TextMeshProUGUI RankLabelPolka;

    public TournamentType TournamentType;

    public Image SprintRankingRewardJerseyImage;
    public Image TimeRankingRewardJerseyImage;
    public Image MountainRankingRewardJerseyImage;

    private bool jerseySpritesLoadInitialized;

    public Sprite softCurrencyIcon;
    public Sprite hardCurrencyIcon;

    /// <summary>
    /// Needs at least three entries: index 0 for time, 1 for sprint and 2 for mountain, as
    /// FillJerseyLabels uses them.
    /// </summary>
    public List<JerseyRankLabels> JerseyRankLabelsList;
    

    private MultiplayerStateData multiplayerData;
    private bool refreshed = false; 

    private void OnEnable()
    {
        refreshed = false;
    }

    private void Update()
    {
        if (!refreshed)
            Refresh();
    }

    public void ForceRefresh()
    {
        refreshed = false;
        jerseySpritesLoadInitialized = false;
    }

    private void Refresh()
    {
        if (!refreshed)
        {
            multiplayerData = GameDataManager.Instance.MultiplayerStateData;

            if (multiplayerData != null && multiplayerData.MultiEventsData.ContainsKey(TournamentType) && multiplayerData.MultiEventsData[TournamentType] != null
                && multiplayerData.MultiEventsData[TournamentType].StaticData != null && !jerseySpritesLoadInitialized)
            {
                jerseySpritesLoadInitialized = true;
                var compType = multiplayerData.MultiEventsData[TournamentType].StaticData.Type;
                // Picks the reward sheet by rule type, with the third sheet as the default. The
                // time, mountain and sprint images take the yellow, polka and green frames.
                var jerseySpriteName = compType == CompetitionType.ITALY_RULES_COMPETITION ? "weekly-event-jerseys-it-gfx" : compType == CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION ? "weekly-event-jerseys-tdf-gfx" : "weekly-event-jerseys-lv-gfx";
                if (TimeRankingRewardJerseyImage != null)
                {
                    SpriteLoader.LoadSprite(TimeRankingRewardJerseyImage, jerseySpriteName, "yellowRanks");
                }

                if (MountainRankingRewardJerseyImage != null)
                {
                    SpriteLoader.LoadSprite(MountainRankingRewardJerseyImage, jerseySpriteName, "polkaRanks");
                }

                if (SprintRankingRewardJerseyImage != null)
                {
                    SpriteLoader.LoadSprite(SprintRankingRewardJerseyImage, jerseySpriteName, "greenRanks");
                }
            }

            // Needs only the event entry, so ranks show even while StaticData is null; the rewards
            // are skipped until it is set.
            if (multiplayerData != null && multiplayerData.MultiEventsData.ContainsKey(TournamentType) && multiplayerData.MultiEventsData[TournamentType] != null)
            {
                refreshed = true;

                FillJerseyLabels();

            }
        }
    }

    private void FillJerseyLabels()
    {
        int yellowRank = multiplayerData.MultiEventsData[TournamentType].YellowRank;
        int greenRank = multiplayerData.MultiEventsData[TournamentType].GreenRank;
        int polkaRank = multiplayerData.MultiEventsData[TournamentType].PolkaRank;

        FillRankLabel(RankLabelYellow, yellowRank);
        FillRankLabel(RankLabelGreen, greenRank);
        FillRankLabel(RankLabelPolka, polkaRank);
        // A yellow rank below 1, such as 0, is treated as not yet fetched, so the rewards wait
        // until the fetch callback restarts polling.
        if (yellowRank < 1)
        {
            multiplayerData.MultiEventsData[TournamentType].FetchCurrentLeaderboardsAndRanks(() =>
            {
                //this refresh needs to happen, because the server is slow, and we reach it before the user has a fetchedlist.
                this.refreshed = false;
            }, null);
        }
        else if (multiplayerData.MultiEventsData[TournamentType].StaticData != null)
        {
            SetupRewardsForJersey(JerseyType.TIME_RANKING_JERSEY, JerseyRankLabelsList[0]);
            SetupRewardsForJersey(JerseyType.SPRINT_RANKING_JERSEY, JerseyRankLabelsList[1]);
            SetupRewardsForJersey(JerseyType.MOUNTAIN_RANKING_JERSEY, JerseyRankLabelsList[2]);
        }
    }

    private void FillRankLabel(TextMeshProUGUI rankLabel, int rank)
    {
        string suffix = Helpers.GetRankSuffix(rank);
        // Rich text: the number at normal size, followed by its suffix at size 60 in the given hex
        // color.
        rankLabel.text = $"{rank}<size=60><color=#EAB625FF>{suffix}</color></size>";
    }

    /// <summary>
    /// Only rewards[0] to rewards[2] are shown; an array with fewer than three tiers throws
    /// IndexOutOfRangeException.
    /// </summary>
    private void FillJerseyRankLabels(JerseyRankLabels labels, PrizeReward[] rewards, JerseyType jerseyType)
    {
        //Show rank in UI
        SetRankPosTextToLabel(labels.FirstTierPosLabel, rewards[0].HighThreshold, rewards[0].LowThreshold);
        SetRankPosTextToLabel(labels.SecondTierPosLabel, rewards[1].HighThreshold, rewards[1].LowThreshold);
        SetRankPosTextToLabel(labels.ThirdTierPosLabel, rewards[2].HighThreshold, rewards[2].LowThreshold);

        //Show reward in UI
        SetRewardLabel(labels.FirstTierRewardLabel, labels.FirstTierRewardIcon, rewards[0].reward, jerseyType);
        SetRewardLabel(labels.SecondTierRewardLabel, labels.SecondTierRewardIcon, rewards[1].reward, jerseyType);
        SetRewardLabel(labels.ThirdTierRewardLabel, labels.ThirdTierRewardIcon, rewards[2].reward, jerseyType);
    }


    private void SetRankPosTextToLabel(TextMeshProUGUI label, int highPos, int lowPos)
    {
        label.text = GetRanksString(highPos, lowPos);
    }

    public static string GetRanksString(int highPos, int lowPos)
    {
        string suffixHigh = Helpers.GetRankSuffix(highPos);
        string suffixLow = Helpers.GetRankSuffix(lowPos);
        // Formats a range such as 1 - 10, with each suffix 8 points smaller than the surrounding
        // text and colored.
        return $"{highPos}<size=-8><color=#EAB625FF>{suffixHigh}</color></size> - {lowPos}<size=-8><color=#EAB625FF>{suffixLow}</color></size>";
    }

    /// <summary>
    /// Shows the amount of a positive soft or hard currency entry and sets the matching icon; if
    /// both appear, the later one in iteration order wins. With neither, the label shows 0 and the
    /// icon keeps its previous sprite.
    /// </summary>
    private void SetRewardLabel(TextMeshProUGUI label, Image icon, ItemsCollection reward, JerseyType jerseyType)
    {
        var amount = (uint)0;
        if (reward != null)
        {
            foreach (var pair in reward)
            {
                if (pair.Key == "C_SOFT" && pair.Value > 0)
                {
                    icon.sprite = softCurrencyIcon;
                    amount = pair.Value;
                }
                else if (pair.Key == "C_HARD" && pair.Value > 0)
                {
                    icon.sprite = hardCurrencyIcon;
                    amount = pair.Value;
                }
            }
        }

        label.text = amount.ToString();
    }

    private void SetupRewardsForJersey(JerseyType jersey, JerseyRankLabels view)
    {
        int yellowRank = multiplayerData.MultiEventsData[TournamentType].YellowRank;
        int greenRank = multiplayerData.MultiEventsData[TournamentType].GreenRank;
        int polkaRank = multiplayerData.MultiEventsData[TournamentType].PolkaRank;

        // Rewrites the three rank labels with the same values FillJerseyLabels has just set.
        FillRankLabel(RankLabelYellow, yellowRank);
        FillRankLabel(RankLabelGreen, greenRank);
        FillRankLabel(RankLabelPolka, polkaRank);

        // Yellow rewards are the default; the sprint jersey takes green and the mountain jersey
        // takes polka-dot.
        PrizeReward[] rewards = multiplayerData.MultiEventsData[TournamentType].StaticData.YellowJerseyRewards;
        if (jersey == JerseyType.SPRINT_RANKING_JERSEY)
            rewards = multiplayerData.MultiEventsData[TournamentType].StaticData.GreenJerseyRewards;
        else if (jersey == JerseyType.MOUNTAIN_RANKING_JERSEY)
            rewards = multiplayerData.MultiEventsData[TournamentType].StaticData.PolkaDotJerseyRewards;
        // Each tier's reward is rebuilt with the same item keys, but every amount becomes
        // rewardMultiplierByXPLevel times the player's level, cast to uint. A multiplier of 3 at
        // level 7 gives 21 for each item. The new collection replaces the tier's reward inside
        // StaticData.
        for (int i = 0; i < rewards.Length; i++)
        {
            ItemsCollection prizeCollection = new ItemsCollection();
            foreach (KeyValuePair<string,uint> prize in rewards[i].reward)
            {
                prizeCollection.Add(prize.Key, (uint)(rewards[i].rewardMultiplierByXPLevel * GameDataManager.Instance.PlayerStateData.Level));
            }
            rewards[i].reward = prizeCollection;
        }
        FillJerseyRankLabels(view, rewards, jersey);
    }
}
