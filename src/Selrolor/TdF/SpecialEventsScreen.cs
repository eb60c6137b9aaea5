/*
 * Drives the screen for a timed competition event: it shows the event name and countdown, the
 * daily-goal rewards and progress, three leaderboards, and buttons to play a stage, claim rewards
 * or close the event. Awake builds the ranking rows once. TransitionIn themes the screen and calls
 * Setup, which starts the event if needed, fetches leaderboards, then runs Refresh and opens the
 * time ranking. Update re-evaluates the event phase once per second. Claiming whole-competition
 * rewards or continuing goes through FinishEvent, which claims, clears and restarts the event and
 * then reruns Setup. All methods read the event from
 * GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData on each call instead
 * of caching it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TMPro;
using Selrolor.Playlive.Entities;
using TdF.Localization;
using UnityEngine.UI;
using GameAnalyticsSDK;
using TdF.ResourcesManagement.Loading;

namespace Selrolor.TdF
{
    public class SpecialEventsScreen : AbstractScreen
    {

        #region serialized

        [SerializeField] private TextMeshProUGUI eventNameLabel;
        [SerializeField] private TextMeshProUGUI timeLeftInfoLabel;
        [SerializeField] private TextMeshProUGUI timeLeftLabel;
        /// <summary>
        /// Restarted by ClaimEventReward when whole-competition rewards are claimed;
        /// dailyGoalHighlight below is restarted for daily-goal claims.
        /// </summary>
        [SerializeField] private GenericAnimationColorChange bigRewardsHighlight;
        [SerializeField] private GenericAnimationColorChange dailyGoalHighlight;
        /// <summary>
        /// Shown by Update only while the event is still running; TransitionIn hides it until the
        /// first tick decides the phase.
        /// </summary>
        [SerializeField] private GameObject goButton;
        /// <summary>
        /// Refresh hides this first and shows it again only when daily-goal or whole-competition
        /// rewards are waiting.
        /// </summary>
        [SerializeField] private GameObject claimButton;
        /// <summary>
        /// Update hides this on every tick and shows it only once the 15-minute claim window after
        /// the event end has passed.
        /// </summary>
        [SerializeField] private GameObject continueButton;

        [Header("Ranking")]
        [SerializeField] private GameObject rankingRowPrefab;
        /// <summary>
        /// One instance goes between the third and fourth ranking rows, separating the top three
        /// from the rest.
        /// </summary>
        [SerializeField] private GameObject spacingRowPrefab;
        [SerializeField] private Transform rankingRowsParent;
        /// <summary>
        /// Index i belongs to button number i + 1 in RefreshButtons: 1 is time, 2 is sprint and 3
        /// is mountain.
        /// </summary>
        [SerializeField] private List<TeamButtonsTabs> rankingButtons;
        /// <summary>
        /// Reads "victories" for the time ranking and "points" for the sprint and mountain
        /// rankings.
        /// </summary>
        [SerializeField] private TextMeshProUGUI headerVictoriesOrPoints;
        [SerializeField] private Image sprintRankingJerseyImage;
        [SerializeField] private Image timeRankingJerseyImage;
        [SerializeField] private Image mountainRankingJerseyImage;
        /// <summary>
        /// Daily-goal slots use these three icons in priority order: soft currency, then hard
        /// currency, then bike parts.
        /// </summary>
        [SerializeField] private Sprite softRewardIcon;
        [SerializeField] private Sprite hardRewardIcon;
        [SerializeField] private Sprite bikeRewardIcon;

        [Header("Achievements")]
        [SerializeField] private List<Image> dailyGoalRewardIcons;
        [SerializeField] private List<TextMeshProUGUI> dailyGoalRewardLabels;
        [SerializeField] private List<TextMeshProUGUI> dailyGoalLabels;
        [SerializeField] private List<Image> dailyGoalHighlights;
        [SerializeField] private TextMeshProUGUI winsLabel;
        /// <summary>
        /// Receives the three goal thresholds and the current win count in Refresh.
        /// </summary>
        [SerializeField] private ParticipationBarManager dailyGoalBar;
        [SerializeField] private TextMeshProUGUI playButtonStaminaCost;

        [Header("Color theming")]
        [SerializeField] private Color tdfMainColor;
        [SerializeField] private Color lvMainColor;
        [SerializeField] private List<Image> colouredElements;
        #endregion

        #region private

        /// <summary>
        /// Seconds left until Update next refreshes the labels; it starts at zero, so the first
        /// frame refreshes at once.
        /// </summary>
        private float updateTimer;
        private float refreshTimeLeft;

        /// <summary>
        /// Fixed six rows built in Awake and reused by every UpdateRanking call.
        /// </summary>
        private List<SpecialEventRankingRow> rankInfoList;
        /// <summary>
        /// The object that UpdateRanking shows or hides: either the spacer row itself or its first
        /// child.
        /// </summary>
        private GameObject spacingElement;
        /// <summary>
        /// Remembers the ranking shown last, so a tap on a row's rewards looks up prizes for the
        /// same jersey.
        /// </summary>
        private JerseyType currentRankingJersey;
           
        #endregion
        
        private static Action btp;

        private void Awake()
        {
            rankInfoList = new List<SpecialEventRankingRow>();
            // Rows are created in display order; after the third row (i == 2) the spacing row is
            // inserted so that it sits between rank 3 and rank 4.
            for(int i = 0; i < 6; i++)
            {
                rankInfoList.Add(Instantiate(rankingRowPrefab, rankingRowsParent).GetComponent<SpecialEventRankingRow>());

                if(i == 2)
                {
                    spacingElement = Instantiate(spacingRowPrefab, rankingRowsParent);
                    Transform spacingElementSpacer = spacingElement.transform.GetChild(0);
                    // When a first child exists, that child becomes the toggled object, and the
                    // outer spacing row stays in the layout.
                    if(spacingElementSpacer != null) // proper children configuration
                    {
                        spacingElement = spacingElementSpacer.gameObject;
                    }
                }

                // Every row starts empty, with position -1, no click callback and no rewards,
                // until UpdateRanking fills it.
                rankInfoList[rankInfoList.Count-1].Setup(i, null, null, -1, false, false, false, false, false, false, 0,0,0);
            }
        }

        private void Update()
        {
            // Unscaled time keeps the countdown ticking even when the game time scale is zero.
            updateTimer -= Time.unscaledDeltaTime;
            if (updateTimer <= 0)
            {
                // Adding 1 instead of setting it to 1 keeps the average cadence at one refresh per
                // second; a timer at -0.02 becomes 0.98.
                updateTimer += 1;

                CompetitionEventData eventData = GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData;
                continueButton.SetActive(false);
                if(eventData != null)
                {
                    DateTime eventEnd = GameDataManager.Instance.MultiplayerStateData.CompetitionEventEndDate();
                    // Rewards stay claimable for 15 minutes after the event ends.
                    DateTime eventRewardsClaimDeadline = eventEnd + new TimeSpan(0, 15, 0);

                    // Three phases: with an end at 12:00, a time of 11:50 shows 10 minutes left;
                    // 12:05 counts toward 12:15 for rewards and hides Go; 12:20 passes the current
                    // time, giving a zero span, and shows Continue.
                    if (eventEnd > ServerTime.Now)
                    {
                        eventNameLabel.text = LocalizationManager.Instance.GetLocalizedString(eventData.StaticData.EventName);
                        timeLeftInfoLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_TIME_LEFT").ToUpper();
                        UpdateTimer(eventEnd);
                        goButton.SetActive(true);
                    }
                    else if(eventRewardsClaimDeadline > ServerTime.Now)
                    {
                        eventNameLabel.text = LocalizationManager.Instance.GetLocalizedString(eventData.StaticData.EventName);
                        timeLeftInfoLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_REWARDS_TITLE").ToUpper() + " " + LocalizationManager.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TOP_REWARDS_TIMER").ToUpper();
                        UpdateTimer(eventRewardsClaimDeadline);
                        goButton.SetActive(false);
                    }
                    else
                    {
                        timeLeftInfoLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_TIME_LEFT").ToUpper();
                        eventNameLabel.text = LocalizationManager.Instance.GetLocalizedString(eventData.StaticData.EventName);
                        // Passing the current server time yields a zero span, so no time remains
                        // on the label.
                        UpdateTimer(ServerTime.Now);
                        goButton.SetActive(false);
                        continueButton.SetActive(true);
                    }
                }
            }
        }

        private void UpdateTimer(DateTime endDate)
        {
            // Formats the span from the current server time to endDate through
            // Helpers.GetTimeLeftString.
            this.timeLeftLabel.text = Helpers.GetTimeLeftString(endDate.Subtract(ServerTime.Now));
        }

        public override void TransitionIn()
        {
            // With no event data the theming falls back to Tour de France rules.
            base.TransitionIn();
            CompetitionType competitionType = GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData != null ? GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData.StaticData.Type : CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;

            // Italy rules and Tour de France rules each have their own jersey folder; every other
            // type uses the lv folder.
            string directory = competitionType == CompetitionType.ITALY_RULES_COMPETITION ? "rankings-buttons-italy"
                : competitionType == CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION ? "rankings-buttons-tdf"
                : "rankings-buttons-lv";

            if (timeRankingJerseyImage != null)
            {
                // Each folder holds the same three sprite names: time, mountain and sprint.
                SpriteLoader.LoadSprite(timeRankingJerseyImage, directory, "time", false, false);
            }

            if (mountainRankingJerseyImage != null)
            {
                SpriteLoader.LoadSprite(mountainRankingJerseyImage, directory, "mountain", false, false);
            }

            if (sprintRankingJerseyImage != null)
            {
                SpriteLoader.LoadSprite(sprintRankingJerseyImage, directory, "sprint", false, false);
            }

            if (colouredElements != null)
            {
                Color color = competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION
                    ? this.lvMainColor
                    : this.tdfMainColor;

                for (int i = 0; i < this.colouredElements.Count; i++)
                {
                    if (this.colouredElements[i] != null)
                    {
                        this.colouredElements[i].color = color;
                    }
                }
            }

            // Go stays hidden until the next Update tick decides whether the event is still
            // running; a design analytics event is sent on every entry.
            goButton.SetActive(false);
            Setup();
            GameAnalytics.NewDesignEvent("CompEvent:Entered");
        }

        private void Setup()
        {
            MultiplayerStateData multiplayerData = GameDataManager.Instance.MultiplayerStateData;
            // The event is started only when it is not outdated and either no event data exists or
            // the current one has not started.
            if(!multiplayerData.IsCompetitionEventOutdated())
            {
                GameDataManager.Instance.CareerStateData.InitInside();
                
                if (multiplayerData.CurrentCompetitionEventData == null || !multiplayerData.CurrentCompetitionEventData.IsStarted)
                {
                    multiplayerData.StartCompetitionEvent();
                }
            }

            if(multiplayerData.CurrentCompetitionEventData != null)
            {
                // The waiting popup covers the leaderboard fetch, and the callback hides it again
                // after filling the screen.
                Helpers.ShowWaitingPopup(true);
                multiplayerData.CurrentCompetitionEventData.FetchCurrentLeaderboardsAndRanks(() =>
                {
                    // If any of the three jersey scores is below zero, zero scores are submitted
                    // before the screen is filled.
                    if (multiplayerData.CurrentCompetitionEventData.YellowScore < 0 || multiplayerData.CurrentCompetitionEventData.GreenScore < 0 || multiplayerData.CurrentCompetitionEventData.PolkaScore < 0)
                    {
                        multiplayerData.CurrentCompetitionEventData.SubmitZeroScores();
                    }

                    Refresh();
                    // After each fetch the time ranking is opened as the default tab.
                    TappedTimeRankingButton();
                    Helpers.ShowWaitingPopup(false);
                }, null);
            }
        }

        private void Refresh()
        {
            CompetitionEventData data = GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData;            

            // Hidden first, so the button stays hidden whenever there is no event data.
            claimButton.SetActive(false);

            if(data != null)
            {
                // Every reward array and UI list must have at least three entries; otherwise the
                // slots and bar thresholds keep their earlier values.
                if (data.StaticData.DailyGoalRewards != null && data.StaticData.DailyGoalRewards.Length >= 3 && this.dailyGoalRewardIcons != null && this.dailyGoalRewardIcons.Count >= 3 && this.dailyGoalRewardLabels != null && this.dailyGoalRewardLabels.Count >= 3 && this.dailyGoalLabels != null && this.dailyGoalLabels.Count >= 3)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        // Only the first positive reward type is shown per slot; if all three are
                        // zero, the icon and amount label keep their previous content.
                        if (data.StaticData.DailyGoalRewards[i].SoftCurrencyReward > 0)
                        {
                            this.dailyGoalRewardIcons[i].sprite = this.softRewardIcon;
                            this.dailyGoalRewardLabels[i].text = data.StaticData.DailyGoalRewards[i].SoftCurrencyReward.ToString();
                        }
                        else if (data.StaticData.DailyGoalRewards[i].HardCurrencyReward > 0)
                        {
                            this.dailyGoalRewardIcons[i].sprite = this.hardRewardIcon;
                            this.dailyGoalRewardLabels[i].text = data.StaticData.DailyGoalRewards[i].HardCurrencyReward.ToString();
                        }
                        else if (data.StaticData.DailyGoalRewards[i].BikePartsToGive > 0)
                        {
                            this.dailyGoalRewardIcons[i].sprite = this.bikeRewardIcon;
                            this.dailyGoalRewardLabels[i].text = data.StaticData.DailyGoalRewards[i].BikePartsToGive.ToString();
                        }

                        this.dailyGoalLabels[i].text = data.StaticData.DailyGoalRewards[i].participationsNeeded.ToString();
                    }
                    
                    // The bar thresholds come from the participationsNeeded of the three goals, in
                    // order.
                    dailyGoalBar.SetObjectives(data.StaticData.DailyGoalRewards[0].participationsNeeded, data.StaticData.DailyGoalRewards[1].participationsNeeded, data.StaticData.DailyGoalRewards[2].participationsNeeded);
                }

                // Stage victories counted toward the daily goal drive both the wins label and the
                // bar fill.
                winsLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_WINS") + ": " + data.StageVictoriesForDailyGoal.ToString();
                dailyGoalBar.SetParticipationCount(data.StageVictoriesForDailyGoal);

                claimButton.SetActive(data.AreThereDailyGoalRewardsToClaim() || data.AreThereWholeCompetitionRewardsToClaim());
                int cost = data.StaticData != null ? data.StaticData.StaminaCost : 1;
                // Displays the same stamina cost that OnLaunchStage checks against the player's
                // tickets.
                playButtonStaminaCost.text = cost.ToString();

                if (this.dailyGoalHighlights != null && this.dailyGoalHighlights.Count >= 3)
                {
                    // Only the highlight whose index matches is shown; any other value, such as
                    // -1, hides all three.
                    int dailyGoalToClaim = data.GetDailyGoalRewardsToClaimIndex();
                    this.dailyGoalHighlights[0].gameObject.SetActive(dailyGoalToClaim == 0);
                    this.dailyGoalHighlights[1].gameObject.SetActive(dailyGoalToClaim == 1);
                    this.dailyGoalHighlights[2].gameObject.SetActive(dailyGoalToClaim == 2);
                }
            }

            // Continue is active only in the expired phase set by Update; when nothing is left to
            // claim, the event is finished without a tap. activeInHierarchy also needs the parents
            // to be active.
            if(claimButton != null && !claimButton.activeInHierarchy && continueButton != null && continueButton.activeInHierarchy)
            {
                continueButton.SetActive(false);
                ContinueButtonClicked();
            }

           
        }

        #region button clicks
        public void ContinueButtonClicked()
        {
            // Both the Continue button and the auto-continue path in Refresh end up in
            // FinishEvent.
            FinishEvent();
        }

        private void FinishEvent()
        {
            // Career state is initialised before the claim, as Setup also does before starting an
            // event.
            GameDataManager.Instance.CareerStateData.InitInside();
            Helpers.ShowWaitingPopup(true);
            var multiplayerStateData = GameDataManager.Instance.MultiplayerStateData;
            // The claim also reports false when there is nothing to give, so the event is kept
            // only when rewards were due and could not be granted.
            bool rewardsDue = multiplayerStateData.CurrentCompetitionEventData != null && multiplayerStateData.CurrentCompetitionEventData.AreThereWholeCompetitionRewardsToClaim();
            // This is checked before the claim runs, because the claim itself can change whether
            // rewards remain.
            multiplayerStateData.ClaimCompetitionEventRewardsAndFinish((success) =>
            {
                // On a failed claim with rewards due, only the popup is hidden: the event data
                // stays in place, so the player can try again.
                if (!success && rewardsDue)
                {
                    Helpers.ShowWaitingPopup(false);
                    return;
                }
                SoundManager.Instance.PlaySound("CLAIM_REWARD");
                // The event data is updated first, because the leaderboard refetch below runs only
                // if event data still exists afterward.
                multiplayerStateData.UpdateCompetitionEventData();
                Action finish = () =>
                {
                    // The finished event is cleared and saved before a new one starts, so
                    // StartCompetitionEvent sees no current event.
                    multiplayerStateData.CurrentCompetitionEventData = null;
                    multiplayerStateData.Save(true);

                    multiplayerStateData.StartCompetitionEvent();

                    (ScreenManager.Instance as TDFScreenManager).topUI.refresh();

                    // Setup fetches the new event's leaderboards, and the screen is left for the
                    // main screen only if no event is ongoing.
                    Setup();
                    Helpers.ShowWaitingPopup(false);

                    if (!multiplayerStateData.CompetitionEventIsOngoing())
                    {
                        ScreenManager.Instance.Change((ScreenManager.Instance as TDFScreenManager).MainScreen);
                    }
                };
                // With event data still present, the leaderboards are refetched before finishing;
                // otherwise finish runs at once.
                if (multiplayerStateData.CurrentCompetitionEventData != null)
                {

                    multiplayerStateData.CurrentCompetitionEventData.FetchCurrentLeaderboardsAndRanks(finish, null);
                }
                else
                {
                    finish();
                }
                
            });
        }

        public void ClaimEventReward()
        {
            // Hidden at once so that a second tap can't start another claim; Refresh shows it
            // again if rewards remain.
            claimButton.SetActive(false);
            CompetitionEventData ced = GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData;
            if (ced != null)
            {
                // Whole-competition rewards take precedence over daily-goal rewards and are
                // claimed through FinishEvent.
                if (ced.AreThereWholeCompetitionRewardsToClaim())
                {
                    bigRewardsHighlight.Restart();
                    SoundManager.Instance.PlaySound("MENU_SELECT");
                    FinishEvent();
                }
                else if (ced.AreThereDailyGoalRewardsToClaim())
                {
                    dailyGoalHighlight.Restart();
                    SoundManager.Instance.PlaySound("CLAIM_REWARD");
                    // After a daily-goal claim, the shared UI and this screen are refreshed, so
                    // the next goal's highlight and claim button are up to date.
                    GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData.ClaimParticipationReward(() => 
                    {
                        (ScreenManager.Instance as TDFScreenManager).refreshUI();
                        Refresh();
                    });
                }
            }
        }

        public void OnLaunchStage()
        {
            if (GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData != null)
            {
                SoundManager.Instance.PlaySound("MENU_SELECT");
                // Without static data the cost falls back to 1; with a cost of 2 and 1 ticket, the
                // stamina modal opens instead.
                int cost = GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData.StaticData != null ? GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData.StaticData.StaminaCost : 1;
                if (GameDataManager.Instance.PlayerStateData.TourTickets >= cost)
                {
                    // The stage is launched in the multiplayer data before the gameplay scene
                    // loads.
                    GameDataManager.Instance.MultiplayerStateData.LaunchCompetitionEventStage();

                    SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
                }
                else
                {
                    ScreenManager.Instance.NotEnoughStaminaModal.SetModalType();
                    // Confirming the modal does nothing beyond closing it.
                    ScreenManager.Instance.NotEnoughStaminaModal.confirmCallback = () =>
                    {
                        //do nothing
                    };
                    screenManager.OpenInteractiveElement(ScreenManager.Instance.NotEnoughStaminaModal);

                }
            }
        }



        #region rankings
        public void TappedTimeRankingButton()
        {
            // Without an event the tap is ignored, with no sound and no tab change.
            if(GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData == null)
            {
                return;
            }
            SoundManager.Instance.PlaySound("MENU_SELECT");

            // The time ranking counts victories and is button 1.
            RefreshButtons(true, 1);

            Helpers.ShowWaitingPopup(true);

            GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData.GetYellowScores((scores) =>
            {
                Helpers.ShowWaitingPopup(false);
                // The scores are copied into a new list before the rows are filled.
                UpdateRanking(new List<Score>(scores), JerseyType.TIME_RANKING_JERSEY);
            });
        }

        public void TappedSprintRankingButton()
        {
            if(GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData == null)
            {
                return;
            }

            SoundManager.Instance.PlaySound("MENU_SELECT");
            // The sprint ranking counts points and is button 2.
            RefreshButtons(false, 2);

            Helpers.ShowWaitingPopup(true);


            GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData.GetGreenScores((scores) =>
            {
                Helpers.ShowWaitingPopup(false);
                UpdateRanking(new List<Score>(scores), JerseyType.SPRINT_RANKING_JERSEY);
            });
        }

        public void TappedMountainRankingButton()
        {
            if (GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData == null)
            {
                return;
            }

            SoundManager.Instance.PlaySound("MENU_SELECT");
            // The mountain ranking counts points and is button 3.
            RefreshButtons(false, 3);

            Helpers.ShowWaitingPopup(true);

            GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData.GetPolkaScores((scores) =>
            {
                Helpers.ShowWaitingPopup(false);
                UpdateRanking(new List<Score>(scores), JerseyType.MOUNTAIN_RANKING_JERSEY);
            });
        }

        private void RefreshButtons(bool victories, int buttonIndex)
        {
            this.headerVictoriesOrPoints.text = LocalizationManager.Instance.GetLocalizedString(victories ? "ID_RANK_VICTORIES" : "ID_RANKINGS_POINTS");

            // buttonIndex is one-based, so buttonIndex 1 enables rankingButtons[0] and disables
            // all the others.
            for (int i = 0; i < rankingButtons.Count; ++i)
            {
                if(i + 1 == buttonIndex)
                    rankingButtons[i].Enable();
                else
                    rankingButtons[i].Disable();
            }
        }

        private void UpdateRanking(List<Score> scores, JerseyType jersey)
        {
            this.currentRankingJersey = jersey;
            int scoredPlayers = 0;
            // Each of the six rows is filled; rows beyond the score count get a null score and
            // position -1.
            for(int i = 0; i < rankInfoList.Count; i++)
            {
                Score score = i < scores.Count ? scores[i] : null;
                bool diamond = false;
                bool iron = false;
                bool gold = false;
                bool silver = false;
                bool bronze = false;
                bool master = false;
                int packs = 0;
                int hard = 0;
                int soft = 0;

                // Rewards are looked up by the score's rank, not by the row index: a row at index
                // 4 holding rank 57 shows the prizes for rank 57.
                int position = score != null && score.Rank.HasValue ? score.Rank.Value : -1;
                
                if(GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData != null)
                {
                    PrizeReward reward = GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData.GetRewardsForJersey(position, jersey);
                    // The bike pack count comes from the reward override, even when the reward has
                    // no items collection.
                    packs = reward != null ? reward.bikeRewardsCountOverride : 0;

                    if(reward != null && reward.reward != null)
                    {
                        ItemsCollection items = reward.reward;
                        CyclistStaticData cyclist = GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData.GetCyclistRewardForRank(position, jersey);
                        
                        if(cyclist != null)
                        {
                            // All flags compare the same LeagueLevel, so at most one is true;
                            // PLATINUM sets the iron flag.
                            master = master || cyclist.LeagueLevel == LeagueCategory.MASTER;
                            diamond = diamond || cyclist.LeagueLevel == LeagueCategory.DIAMOND;
                            iron = iron || cyclist.LeagueLevel == LeagueCategory.PLATINUM;
                            gold = gold || cyclist.LeagueLevel == LeagueCategory.GOLD;
                            silver = silver || cyclist.LeagueLevel == LeagueCategory.SILVER;
                            bronze = bronze || cyclist.LeagueLevel == LeagueCategory.BRONZE;
                        }
                        
                        // Only the C_HARD and C_SOFT items are read, and a later duplicate key
                        // overwrites an earlier one.
                        foreach (KeyValuePair<string, uint> item in items)
                        {
                            if(item.Key.Equals("C_HARD"))
                            {
                                hard = (int)item.Value;
                            }
                            else if(item.Key.Equals("C_SOFT"))
                            {
                                soft = (int) item.Value;
                            }                            
                        }
                    }
                }
                // Only rows with a score count toward showing the spacer.
                if(score != null)
                    scoredPlayers++;
                rankInfoList[i].Setup(i, score, RewardsForRankClicked, position, master, diamond, iron, gold, silver, bronze, hard, soft, packs);
            }
            
            if(spacingElement != null)
            {
                // The spacer is shown only when more than three rows have scores, meaning rows
                // below the top three are filled.
                spacingElement.SetActive(scoredPlayers > 3);
            }
        }

        private void RewardsForRankClicked(int rank)
        {
            if(GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData != null)
            {
                // The rank given by the row is paired with the jersey shown last; the modal opens
                // only when that rank carries a cyclist reward.
                CyclistStaticData cyclist = GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData.GetCyclistRewardForRank(rank, currentRankingJersey);
                if(cyclist != null)
                {
                    ScreenManager.Instance.SpecialEventCyclistRewardInfoModal.Setup(cyclist);
                }
            }
        }
        #endregion

        #endregion
    }
}
