/*
 * Fills the daily challenge start panel each frame from the shared multiplayer data: a countdown,
 * the challenge name, the player's participation count and three reward tiers with currency
 * amounts and bike part icons. Until server time is synced, only a loading text is shown. After
 * the challenge ends, a fifteen minute reward window is counted down with the go button hidden,
 * and past that window the rewards screen event is invoked. Reward tiers are rebuilt only when the
 * challenge ID changes, while the name and participations are written once per component.
 */
using System;
using System.Collections.Generic;
using Selrolor.FenvaLin;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Selrolor.Playlive.Entities;
using TdF.Localization;
using Selrolor.TdF;

public class DailyChallengeStartScreen : MonoBehaviour 
{
    [SerializeField]
    TextMeshProUGUI eventNameLabel;
    [SerializeField]
    TextMeshProUGUI eventDescriptionLabel;
    [SerializeField]
    TextMeshProUGUI timeLeftLabel;
    [SerializeField]
    TextMeshProUGUI participationsLabel;

    [SerializeField]
    List<TextMeshProUGUI> rewardsRanks;
    [SerializeField]
    List<TextMeshProUGUI> rewardsQuantitySoft;
    [SerializeField]
    List<TextMeshProUGUI> rewardsQuantityHard;
    [SerializeField]
    List<RectTransform> bikePartsRewardsIconsParent;
    [SerializeField]
    UnityEvent changeToRewardsScreenDelegate;
    [SerializeField]
    GameObject bikePartsRewardPrefab;
    [SerializeField]
    GameObject goButton;

    private bool nameInitialized = false;
    /// <summary>
    /// ID of the challenge the reward tiers were last built for; a different ID triggers a rebuild.
    /// </summary>
    private string rewardsInitializedForEventId = "0";

    private List<BikePartRewardUI> bikePartsRewardsImagesList = new List<BikePartRewardUI>();

    void Start()
    {
        nameInitialized = false;
    }

    void Update()
    {
        MultiplayerStateData multiplayerData = GameDataManager.Instance.MultiplayerStateData;

        // Shown by default on every frame; only the reward window branch below hides it again.
        goButton.SetActive(true);
        if (ServerTime.IsUpdated)
        {
            TimeSpan eventTimeLeft = multiplayerData.DailyChallengeTimeLeft();

            if (eventTimeLeft >= TimeSpan.Zero)
            {
                timeLeftLabel.text = Helpers.GetTimeLeftString(eventTimeLeft);
            }
            else
            {
                var endDate = multiplayerData.DailyChallengeEndDate();
                // Time left in the fifteen minute window after the end. For example, a challenge
                // that ended 5 minutes ago gives 10 minutes; after 15 minutes the value turns
                // negative.
                var diff = new TimeSpan(0, 15, 0) - (ServerTime.Now - endDate);
                if (diff >= TimeSpan.Zero)
                {
                    timeLeftLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_REWARDS_TITLE") + " " + LocalizationManager.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TOP_REWARDS_TIMER") + " " + Helpers.GetTimeLeftString(diff);
                    goButton.SetActive(false);
                }
                else if (changeToRewardsScreenDelegate != null)
                {
                    // Invoked on every frame that reaches this branch, not just once.
                    changeToRewardsScreenDelegate.Invoke();
                }
            }

            DailyChallengeStaticData eventData = multiplayerData.CurrentDailyChallengeData != null ? multiplayerData.CurrentDailyChallengeData.StaticData : null;

            if (eventData != null && !rewardsInitializedForEventId.Equals(eventData.ChallengeID))
            {
                for (int i = 0; i < eventData.Rewards.Length; i++)
                {
                    // Same level scaling as on the rank screen, and it also writes into the shared
                    // reward data. Each item's amount is the multiplier times the level, whatever
                    // the amount stored, so opening both screens gives the same values.
                    ItemsCollection xpMultipliedReward = new ItemsCollection();
                    foreach (KeyValuePair<string, uint> pair in eventData.Rewards[i].reward)
                    {
                        xpMultipliedReward.Add(pair.Key, (uint)(eventData.Rewards[i].rewardMultiplierByXPLevel * GameDataManager.Instance.PlayerStateData.Level));
                    }

                    eventData.Rewards[i].reward = xpMultipliedReward;
                }

                rewardsRanks[0].text = WeeklyEventMyRanksScreen.GetRanksString(eventData.Rewards[0].HighThreshold, eventData.Rewards[0].LowThreshold);
                rewardsRanks[1].text = WeeklyEventMyRanksScreen.GetRanksString(eventData.Rewards[1].HighThreshold, eventData.Rewards[1].LowThreshold);
                rewardsRanks[2].text = WeeklyEventMyRanksScreen.GetRanksString(eventData.Rewards[2].HighThreshold, eventData.Rewards[2].LowThreshold);

                // Earlier icons are destroyed so a new challenge's icons don't add to the old
                // ones.
                for (int i = 0; i < bikePartsRewardsImagesList.Count; i++)
                {
                    DestroyImmediate(bikePartsRewardsImagesList[i].gameObject);
                }
                bikePartsRewardsImagesList.Clear();

                // Exactly three tiers are filled, so the rewards array and all four label and
                // parent lists need at least three entries.
                for (int i = 0; i < 3; i++)
                {
                    // Read from the level-scaled amounts written just above, then shown as whole
                    // numbers.
                    int rewardSoft = (int)MultiEventData.GetMyJerseyCurrencyReward(eventData.Rewards[i].reward, "C_SOFT");
                    int rewardHard = (int)MultiEventData.GetMyJerseyCurrencyReward(eventData.Rewards[i].reward, "C_HARD");

                    rewardsQuantitySoft[i].text = rewardSoft.ToString();
                    rewardsQuantityHard[i].text = rewardHard.ToString();

                    List<BikePartItemReward> possibleBikeRewards = BikeManager.GetAllPossibleRewards(eventData.Rewards[i].bikeRewardsCountOverride);
                    for (int j = 0; j < possibleBikeRewards.Count; j++)
                    {
                        GameObject bikePartsRewardGo = GameObject.Instantiate(bikePartsRewardPrefab, bikePartsRewardsIconsParent[i].transform, false);
                        BikePartRewardUI bikePartUI = bikePartsRewardGo.GetComponent<BikePartRewardUI>();
                        bikePartUI.Setup(possibleBikeRewards[j]);
                        bikePartsRewardsImagesList.Add(bikePartUI);
                    }
                }

                rewardsInitializedForEventId = eventData.ChallengeID;
            }

            // Set once for this component's lifetime; Start is the only place that clears the
            // flag, so a later challenge keeps the first name and count.
            if (!nameInitialized && multiplayerData.CurrentDailyChallengeData != null && multiplayerData.CurrentDailyChallengeData.StaticData != null)
            {
                nameInitialized = true;

                eventNameLabel.text = LocalizationManager.Instance.GetLocalizedString( multiplayerData.CurrentDailyChallengeData.StaticData.ChallengeName);

                participationsLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_YOUR_PARTICIPATION") + ": "
                    + multiplayerData.CurrentDailyChallengeData.Participations
                    + "/" + multiplayerData.CurrentDailyChallengeData.StaticData.MaxParticipations;
            }
        }
        else
        {
            timeLeftLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LOADING");
        }
    }

    public void Setup()
    {
    }
}
