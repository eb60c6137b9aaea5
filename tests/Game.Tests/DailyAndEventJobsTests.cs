using System;
using System.Collections.Generic;
using System.Linq;
using Selrolor.FenvaLin;
using Selrolor.Playlive.Entities;
using Selrolor.TdF;
using Selrolor.WheelOfFortune;
using TdF.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scene;
using static StartScene;

namespace Game.Tests
{
    /// <summary>
    /// The daily tasks, the daily challenge, the wheel of fortune, the events' and the leagues'
    /// screens as the menu scene holds them: their taps, their claims, the mistakes they refuse.
    /// </summary>
    [Collection("Engine")]
    public class DailyAndEventJobsTests : IDisposable
    {
        readonly string previousHome = Started("dailyandevents");

        public void Dispose()
        {
            ServerTime.InvalidateServerTime();
            End(previousHome);
        }

        static MultiplayerStateData Multiplayer { get { return GameDataManager.Instance.MultiplayerStateData; } }

        // The day's tasks: collecting coins fills the coins task; its reward is claimed from the
        // task list once achieved, not before.
        [Fact]
        public void ADailyTaskProgressesAndItsRewardIsClaimed()
        {
            TDFScreenManager screens = Menu();
            var tasks = Fill(Screen<DailyTasksScreen>(new GameObject("DailyTasksCanvas"), "DailyTasksScreen"));
            screens.DailyTasksScreen = tasks;
            Button claim = (Button)Get(tasks, "claimButton");
            tasks.TransitionIn();
            DailyTaskData coins = GameDataManager.Instance.DailyTasksOfPlayer.CurrentDailyTasks.Single(t => t.DailyTaskType == DailyTaskType.COLLECT_X_SOFT);
            Func<DailyTasksListRow> row = () => ((RectTransform)Get(tasks, "rowsParent")).GetComponentsInChildren<DailyTasksListRow>().SingleOrDefault(r => r.Data == coins);
            Assert.Equal("0/1000", ((TextMeshProUGUI)Get(row(), "stateLabel")).text);
            int hard = PlayerInventory.Instance.HardCurrencyAmount;
            Assert.False(claim.interactable);
            tasks.ClaimTapped();
            EngineLoop.RunFrames(30);
            Assert.Equal(hard, PlayerInventory.Instance.HardCurrencyAmount);

            // 1000 coins given, as every reward gives them.
            bool added = false;
            PlayerInventory.Instance.AddItems(new ItemsCollection { { "C_SOFT", 1000 } }, ok => added = ok);
            Assert.True(EngineLoop.RunUntil(() => added, 300));
            tasks.TransitionIn();
            EngineLoop.RunFrames(1);
            Assert.Equal("1000/1000", ((TextMeshProUGUI)Get(row(), "stateLabel")).text);
            Assert.True(claim.interactable);
            tasks.ClaimTapped();
            Assert.True(EngineLoop.RunUntil(() => row() == null, 300));
            RewardsConfigStaticData reward = GameDataManager.Instance.RewardConfigStaticDataList.Find(r => r.Id == coins.RewardId);
            Assert.Equal(hard + reward.HardAmount, PlayerInventory.Instance.HardCurrencyAmount);
        }

        // A stage launched counts a participation: the first tier's reward shows on the
        // challenge's screen and its claim gives its coins.
        [Fact]
        public void TheDailyChallengesParticipationRewardIsClaimed()
        {
            TDFScreenManager screens = Menu();
            Multiplayer.StartDailyChallenge();
            DailyChallengeData challenge = Multiplayer.CurrentDailyChallengeData;
            DailyChallengeScreen screen = EventScreens.DailyChallenge(screens);
            var launch = (DailyChallengeTeamSelectionScreen)Get(screen, "teamSelectionWithParticipationRewards");
            var claims = (GameObject[])Get(launch, "claimButtons");
            EngineLoop.RunFrames(2);
            Assert.False(claims[0].activeSelf);

            // What the launch button does before the race (the race is RaceResultTests').
            Multiplayer.LaunchDailyChallenge();
            screen.Setup();
            EngineLoop.RunFrames(2);
            Assert.True(claims[0].activeSelf);
            int soft = PlayerInventory.Instance.SoftCurrencyAmount;
            launch.OnRewardClaim();
            Assert.True(EngineLoop.RunUntil(() => challenge.ParticipationRewardsClaimed == 1, 300));
            Assert.Equal(soft + challenge.StaticData.ParticipationRewards[0].SoftCurrencyReward, PlayerInventory.Instance.SoftCurrencyAmount);
            Assert.False(claims[0].activeSelf);
        }

        // A stage won, then the challenge over (its rewards open 15 minutes after its end): the
        // events screen's window shows the rank and its reward, and the claim gives them and
        // ends the challenge.
        [Fact]
        public void TheDailyChallengesRankRewardIsClaimedAfterItEnds()
        {
            Menu();
            Multiplayer.StartDailyChallenge();
            DailyChallengeData challenge = Multiplayer.CurrentDailyChallengeData;
            challenge.FetchCurrentLeaderboardsAndRanks(challenge.SubmitZeroScores);
            Assert.True(EngineLoop.RunUntil(() => challenge.Score == 0, 300));
            challenge.SubmitScores(1);
            Assert.True(EngineLoop.RunUntil(() => challenge.Score == 1, 300));
            Clock.Pass(challenge.StaticData.EndTime.AddMinutes(16) - ServerTime.Now);

            GameObject canvas = Inactive("EventsCanvas");
            var controller = (DailyChallengeController)Get(Fill(Child<EventsScreen>(canvas, "EventsScreen")), "dailyChallengeController");
            var claim = (DailyChallengeClaimRewardScreen)Get(controller, "ClaimRewards_LVL1");
            GameObject prefabs = Inactive("Prefabs");
            SetField(claim, "bikePartsRewardPrefab", Fill(Child<BikePartRewardViewWithLevel>(prefabs, "BikePartReward")).gameObject);
            SetField(Get(controller, "StartScreen_LVL1"), "bikePartsRewardPrefab", Fill(Child<BikePartRewardUI>(prefabs, "BikePartRewardIcon")).gameObject);
            Button claimButton = claim.ClaimButtonText.transform.parent.gameObject.AddComponent<Button>();
            canvas.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => claimButton.interactable, 300));
            Assert.True(claim.gameObject.activeSelf);
            Assert.StartsWith("1<", claim.Rank.text);
            int hard = PlayerInventory.Instance.HardCurrencyAmount;
            int parts = BikeManager.Instance.GetTotalAmountOfBikeParts();
            int won = int.Parse(claim.Reward.text);
            Assert.True(won > 0);

            controller.ClaimEventReward();
            Assert.True(EngineLoop.RunUntil(() => Multiplayer.CurrentDailyChallengeData == null, 300));
            Assert.Equal(hard + won, PlayerInventory.Instance.HardCurrencyAmount);
            Assert.Equal(parts + challenge.SelectedBikeRewards.Sum(p => p.Quantity), BikeManager.Instance.GetTotalAmountOfBikeParts());
            // No challenge runs any more: the menus start again on the main screen.
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Globals.OUTGAME_SCENE_NAME, 300));
        }

        // After the day's free spin the wheel costs a spin token: without one the spin is
        // refused (the store does not sell one unpaid); with one, the spin takes it.
        [Fact]
        public void APaidSpinTakesASpinToken()
        {
            WheelOfFortuneScreen screen = EventScreens.Wheel(Menu());
            var wheel = screen.GetComponent<WheelOfFortune>();
            // The day's free spin taken, as a spin records it.
            new WoFDateProvider().SetDateOfLastSpinUTC(ServerTime.Now, () => { });
            new WoFSpinTokenHandler().SetNumberOfSpinsPerformedToday(1, () => { });
            screen.TransitionIn();
            Assert.Equal(1, wheel.GetCurrentConfiguration().PriceInTokens);

            screen.OnSpinButtonPressed();
            EngineLoop.RunFrames(60);
            Assert.False(wheel.IsRotationStarted());

            Grant(new ItemsCollection { { "SPIN_TOKEN", 1 } });
            screen.OnSpinButtonPressed();
            Assert.True(EngineLoop.RunUntil(wheel.IsRotationStarted, 300));
            Assert.Equal(0, WoFSpinTokenHandler.GetAmountOfSpinTokens());
            Assert.Equal(2, new WoFSpinTokenHandler().GetNumberOfSpinsPerformedToday());
            Assert.True(EngineLoop.RunUntil(wheel.IsRotationFinished, 2000));
            Assert.NotNull(wheel.GetWonReward());
        }

        // The player on the weekly event's boards with a stage won and its points; the event
        // over (its rewards open 15 minutes after its end): its window shows the three ranks and
        // their rewards, and the claim gives them and ends the event.
        [Fact]
        public void TheWeeklyEventsRankingRewardsAreClaimedAfterItEnds()
        {
            TDFScreenManager screens = Menu();
            Multiplayer.StartEvent(TournamentType.STANDARD);
            MultiEventData weekly = Multiplayer.MultiEventsData[TournamentType.STANDARD];
            weekly.FetchCurrentLeaderboardsAndRanks(weekly.SubmitZeroScores);
            Assert.True(EngineLoop.RunUntil(() => weekly.YellowScore == 0 && weekly.GreenScore == 0 && weekly.PolkaScore == 0, 300));
            weekly.SubmitScores(1, 20, 5);
            Assert.True(EngineLoop.RunUntil(() => weekly.YellowScore == 1 && weekly.GreenScore == 20 && weekly.PolkaScore == 5, 300));
            Clock.Pass(weekly.StaticData.EndTime.AddMinutes(16) - ServerTime.Now);

            EventScreens.Weekly(screens);
            WeeklyEventController window = EventScreens.WeeklyWindow(TournamentType.STANDARD);
            WeeklyEventClaimRewardScreen claim = window.ClaimRewards_LVL1;
            Assert.True(EngineLoop.RunUntil(() => claim.ClaimButtonText.transform.parent.GetComponent<Button>().interactable, 300));
            Assert.True(claim.gameObject.activeSelf);
            Assert.All(new[] { claim.YellowJerseyRank, claim.GreenJerseyRank, claim.PolkaJerseyRank }, rank => Assert.StartsWith("1<", rank.text));
            int won = new[] { claim.YellowJerseyReward, claim.GreenJerseyReward, claim.PolkaJerseyReward }.Sum(reward => int.Parse(reward.text));
            Assert.True(won > 0);
            int hard = PlayerInventory.Instance.HardCurrencyAmount;

            window.ClaimEventReward();
            Assert.True(EngineLoop.RunUntil(() => Multiplayer.MultiEventsData[TournamentType.STANDARD] == null, 300));
            Assert.Equal(hard + won, PlayerInventory.Instance.HardCurrencyAmount);
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Globals.OUTGAME_SCENE_NAME, 300));
        }

        // The one-day event (raced under its own rules): its window joins it, a stage is raced
        // from its screen, and back from the race the participation earns the first tier's
        // reward, claimed on the event's screen.
        [Fact]
        public void AOneDayEventIsJoinedRacedAndItsParticipationRewardClaimed()
        {
            TDFScreenManager screens = Menu();
            WeeklyScreen screen = EventScreens.Weekly(screens);
            EventScreens.WeeklyWindow(TournamentType.ONE_DAY_EVENT).GoToLVL2();
            Assert.True(EngineLoop.RunUntil(() => screens.currentScreen == screen, 300));
            MultiEventData oneDay = Multiplayer.MultiEventsData[TournamentType.ONE_DAY_EVENT];
            Assert.Contains(oneDay.StaticData, GameDataManager.Instance.OneDayEventsStaticDataList);
            Assert.True(EngineLoop.RunUntil(() => oneDay.YellowScore == 0, 300));
            int stamina = GameDataManager.Instance.PlayerStateData.TourTickets;
            screen.WeeklyEventLaunchStage.OnLaunchStage();
            Assert.Equal(stamina - oneDay.StaticData.StaminaCost, GameDataManager.Instance.PlayerStateData.TourTickets);
            GameplayController race = Race.Run();
            Assert.Equal(oneDay.StaticData.StageEtapeId, race.Map.EtapeData.StaticData.EtapeId);
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.WEEKLY_EVENT);

            // The menus open on the event's screen, set up for the event raced.
            screens = Menu();
            screen = EventScreens.Weekly(screens);
            screen.Setup(Multiplayer.SelectedMultiEventData.TournamentType);
            EngineLoop.RunFrames(2);
            Assert.True(screen.WeeklyEventLaunchStage.ClaimButtons[0].activeSelf);
            int soft = PlayerInventory.Instance.SoftCurrencyAmount;
            screen.WeeklyEventLaunchStage.OnRewardClaim();
            Assert.True(EngineLoop.RunUntil(() => oneDay.ParticipationRewardsClaimed == 1, 300));
            Assert.Equal(soft + oneDay.StaticData.ParticipationRewards[0].SoftCurrencyReward, PlayerInventory.Instance.SoftCurrencyAmount);
        }

        // A stage won counts toward the competition event's daily goal: back on the event's
        // screen the win shows with the claim button, and the claim gives the first goal's reward.
        [Fact]
        public void ACompetitionEventsDailyGoalRewardIsClaimed()
        {
            SpecialEventsScreen screen = EventScreens.Competition(Menu());
            screen.TransitionIn();
            CompetitionEventData competition = Multiplayer.CurrentCompetitionEventData;
            Assert.True(EngineLoop.RunUntil(() => competition.YellowScore == 0, 300));
            var claim = (GameObject)Get(screen, "claimButton");
            Assert.False(claim.activeSelf);

            // What the race's end does with a stage won (the race is RaceResultTests').
            competition.StageVictoriesForDailyGoal++;
            screen.TransitionIn();
            Assert.True(EngineLoop.RunUntil(() => claim.activeSelf, 300));
            Assert.EndsWith(": 1", ((TextMeshProUGUI)Get(screen, "winsLabel")).text);
            int soft = PlayerInventory.Instance.SoftCurrencyAmount;
            screen.ClaimEventReward();
            Assert.True(EngineLoop.RunUntil(() => competition.StageVictoriesRewardsClaimed == 1, 300));
            Assert.Equal(soft + competition.StaticData.DailyGoalRewards[0].SoftCurrencyReward, PlayerInventory.Instance.SoftCurrencyAmount);
            Assert.False(claim.activeSelf);
        }

        // Races' points (a win's each) reach the bike-parts event's first pack; the event over
        // (its rewards open 15 minutes after its end), its window shows the pack won, and the
        // claim gives the pack's coins and bike parts, listed in the claim popup.
        [Fact]
        public void TheBikePartsEventsPackWonIsClaimedAfterItEnds()
        {
            Menu();
            BikePartsEventClaimPopup popup = Modal<BikePartsEventClaimPopup>("BikePartsEventClaimModal");
            // The popup lists a row for each of the five kinds of bike part.
            var kinds = (List<BikePartRewardViewWithAllLevels>)Get(popup, "bikeRewards");
            kinds.RemoveRange(Enum.GetValues(typeof(BikePartType)).Length, kinds.Count - Enum.GetValues(typeof(BikePartType)).Length);
            BikePartsEventController window = EventScreens.BikeParts();
            window.Setup();
            BikePartsEventData bikeParts = Multiplayer.CurrentBikePartsEventData;
            BikePartsRewardStaticData first = bikeParts.StaticData.RewardLevel1;
            while (bikeParts.CurrentScore < first.PointsNeededToGetReward)
                bikeParts.AchievedScore(1, 0, 0);
            Clock.Pass(bikeParts.StaticData.EndTime.AddMinutes(16) - ServerTime.Now);

            window.Setup();
            var rewards = (BikePartsEventRewardsScreen)Get(window, "rewardsScreen");
            Assert.True(rewards.gameObject.activeSelf);
            Assert.False(((BikePartsEventStartScreen)Get(window, "startScreen")).gameObject.activeSelf);
            int soft = PlayerInventory.Instance.SoftCurrencyAmount;
            int parts = BikeManager.Instance.GetTotalAmountOfBikeParts();
            rewards.ClaimRewards();
            Assert.True(EngineLoop.RunUntil(() => popup.gameObject.activeSelf, 300));
            Assert.Null(Multiplayer.CurrentBikePartsEventData);
            Assert.Equal(soft + first.SoftReward, PlayerInventory.Instance.SoftCurrencyAmount);
            BikePartsEventPackStaticData pack = first.RewardPack;
            Assert.Equal(parts + pack.BikePartsLvl2 + pack.BikePartsLvl3 + pack.BikePartsLvl4, BikeManager.Instance.GetTotalAmountOfBikeParts());
            Assert.Equal(first.SoftReward.ToString(), ((TextMeshProUGUI)Get(popup, "softRewardLabel")).text);
        }

        // A player at the level that opens head-to-head, the leagues set up as the main screen
        // does and a match's fans in: the leagues screen, opened from the main screen, lists him
        // among the best players and gives his fans in the leagues info, and its Play tab finds a
        // rival. At the season's end his fans place him in the league they reach, whose group
        // lists him.
        [Fact]
        public void TheLeaguesScreenShowsThePlayerAndFindsARival()
        {
            TDFScreenManager screens = Menu();
            EventScreens.AtHeadToHeadLevel();
            Assert.True(PlayerInventory.IsOneOneOneAvailable());
            int fans = HeadToHeadLeaguesScreen.GetPlayerLeagueStaticData().HeadToHeadMatchFansReward;
            Score submitted = null;
            PlayliveManager.Instance.SubmitLeagueScore(fans, score => submitted = score);
            Assert.True(EngineLoop.RunUntil(() => submitted != null, 300));
            PlayliveManager.Instance.ResetLeagues();
            PlayliveManager.Instance.SetupLeagues();
            Assert.True(EngineLoop.RunUntil(PlayliveManager.Instance.AllLeaguesDataInitialized, 300));

            HeadToHeadLeaguesScreen screen = EventScreens.Leagues(screens);
            screens.GoToLeagues();
            Assert.True(EngineLoop.RunUntil(() => screens.currentScreen == screen && screen.gameObject.activeInHierarchy, 300));
            string me = PlayerProfile.Instance.UniqueTeamName;
            Component best = (Component)Get(screen, "leaguesScreenGlobalsRanking");
            screen.BestButtonTapped();
            Assert.True(EngineLoop.RunUntil(() => EventScreens.Rows(best).Contains(me + ": " + fans), 300));
            screen.LeaguesButtonTapped();
            Assert.Contains(fans.ToString(), ((TextMeshProUGUI)Get(Get(screen, "leaguesScreenLeaguesInfo"), "titleLabel")).text);
            screen.PlayButtonTapped();
            var play = (HeadToHeadLeaguesScreenPlay)Get(screen, "headToHeadLeaguesScreenPlay");
            Assert.True(EngineLoop.RunUntil(play.IsRivalSelected, 600));
            var rival = (HeadToHeadRivalData)Get(play, "selectedRival");
            Assert.True(EngineLoop.RunUntil(() => ((TextMeshProUGUI)Get(play, "nameLabel")).text == rival.Name, 600));

            // The season's end: the player is placed in the league his fans reach.
            Component group = (Component)Get(screen, "leaguesScreenGroupRanking");
            screen.GroupButtonTapped();
            Assert.True(group.gameObject.activeSelf);
            Assert.Empty(EventScreens.Rows(group));
            Clock.Pass(PlayliveManager.Instance.GetLeagueSeasonEndTime() + TimeSpan.FromMinutes(1));
            League league = PlayliveLeaguesManager.GetPlayerLeagueNextSeason(GameDataManager.Instance.LeagueInfoList, fans);
            Assert.True(EngineLoop.RunUntil(() => EventScreens.Rows(group).Contains(me + ": " + fans), 600));
            Assert.Equal(league.Name, PlayerProfile.Instance.GetLeagueInternalName());
            Assert.Equal("1", ((TextMeshProUGUI)Get(group, "playerHighlightedRank")).text);
        }
    }

    /// <summary>
    /// The player's stamina as a launch checks it: spent down below a cost, given back as a
    /// reward gives it.
    /// </summary>
    static class Stamina
    {
        static PlayerStateData Player { get { return GameDataManager.Instance.PlayerStateData; } }

        public static void LeaveBelow(int cost)
        {
            Player.ConsumeTourTicket(Player.TourTickets - cost + 1);
            Assert.Equal(cost - 1, Player.TourTickets);
        }

        // Returns the stamina the player then has.
        public static int Give(int amount)
        {
            Player.RefillTourTickets(amount);
            return Player.TourTickets;
        }
    }

    /// <summary>
    /// The events' screens as the menu scene holds them, switched on, with the modals they open.
    /// </summary>
    static class EventScreens
    {
        // A screen's participation bar draws on its own image.
        static void Bar(Component screen, string field)
        {
            ((Component)Get(screen, field)).gameObject.AddComponent<Image>();
        }

        // The player at the level that opens head-to-head, the leagues and head-to-head set up as
        // the main screen does.
        public static void AtHeadToHeadLevel()
        {
            PlayerProfile.Instance.SetXP(GameDataManager.Instance.LevelStaticData.ExpRequiredForNextLevel[PlayerInventory.RequiredXPLevelForOneOnOne() - 2], true);
            PlayliveManager.Instance.SetupLeagues();
            PlayliveManager.Instance.SetupHeadToHead();
            Assert.True(EngineLoop.RunUntil(LeaguesReady, 300));
        }

        public static bool LeaguesReady()
        {
            return PlayliveManager.Instance.AllLeaguesDataInitialized() && PlayliveManager.Instance.AllHeadToHeadDataInitialized();
        }

        // The daily challenge's screen (its tutorial not running), the screen manager's.
        public static DailyChallengeScreen DailyChallenge(TDFScreenManager screens)
        {
            Modal<NotEnoughStaminaModalController>("NotEnoughStaminaModal");
            GameObject canvas = Inactive("DailyChallengeCanvas");
            var screen = Fill(Screen<DailyChallengeScreen>(canvas, "DailyChallengeScreen"));
            ((Component)Get(screen, "dailyChallengeTutorialScenario")).gameObject.SetActive(false);
            var ranks = (DailyChallengeMyRankScreen)Get(screen, "myRanksAndLeaderboards");
            SetField(ranks, "bikePartsRewardPrefab", Fill(Child<BikePartRewardUI>(canvas, "BikePartReward")).gameObject);
            SetField(ranks, "rankingRowPrefab", Fill(Child<RankingDetailContainer>(canvas, "RankingRow")).gameObject);
            var launch = (DailyChallengeTeamSelectionScreen)Get(screen, "teamSelectionWithParticipationRewards");
            // Its reference to the screen is the screen (Fill made one of its own).
            UnityEngine.Object.DestroyImmediate(((Component)Get(launch, "dailyChallengeScreenReference")).transform.parent.gameObject);
            SetField(launch, "dailyChallengeScreenReference", screen);
            Bar(launch, "participationBar");
            screens.DailyChallengeScreen = screen;
            canvas.SetActive(true);
            return screen;
        }

        // The weekly and one-day events' screen: its pages' and ranking's tabs, each a button,
        // its rows made from the row prefab; its ranks' labels; its launch panel's screen the
        // screen itself.
        public static WeeklyScreen Weekly(TDFScreenManager screens)
        {
            Modal<NotEnoughStaminaModalController>("NotEnoughStaminaModal");
            GameObject canvas = Inactive("WeeklyCanvas");
            var screen = Fill(Screen<WeeklyScreen>(canvas, "WeeklyScreen"));
            screen.setScreenManager(screens);
            screens.WeeklyEventScreen = screen;
            WeeklyEventMultiplayerRanking ranking = screen.WeeklyEventMultiplayerRanking;
            foreach (SliderButton tab in ranking.teamButtonList.Concat(screen.draggedPanel.sliderButtons)) tab.button = tab.gameObject.AddComponent<Button>();
            ranking.rankingObjects.Clear();
            SetField(ranking, "rankingRowPrefab", Fill(Child<RankingDetailContainer>(canvas, "RankingRow")).gameObject);
            WeeklyEventMyRanksScreen ranks = screen.WeeklyEventMyRanksScreen;
            ranks.JerseyRankLabelsList = Enumerable.Range(0, 3).Select(i => new WeeklyEventMyRanksScreen.JerseyRankLabels()).ToList();
            foreach (var labels in ranks.JerseyRankLabelsList)
                foreach (var field in typeof(WeeklyEventMyRanksScreen.JerseyRankLabels).GetFields())
                    field.SetValue(labels, field.FieldType == typeof(Image) ? Child<Image>(ranks.gameObject, field.Name) : Child<TextMeshProUGUI>(ranks.gameObject, field.Name));
            WeeklyEventLaunchStage launch = screen.WeeklyEventLaunchStage;
            UnityEngine.Object.DestroyImmediate(launch.weeklyScreen.transform.parent.gameObject);
            launch.weeklyScreen = screen;
            Bar(launch, "participationBar");
            canvas.SetActive(true);
            return screen;
        }

        // The events hub's window of a weekly or one-day event, set up by the hub as it opens: its
        // second level is the events' screen (Weekly) set up for the type.
        public static WeeklyEventController WeeklyWindow(TournamentType type)
        {
            GameObject canvas = Inactive("EventsCanvas");
            EventsScreen hub = Screen<EventsScreen>(canvas, "EventsScreen");
            string field = type == TournamentType.STANDARD ? "weeklyEventController" : "oneDayEventController";
            var window = Fill(Child<WeeklyEventController>(hub.gameObject, "WeeklyEventWindow"));
            window.ClaimRewards_LVL1.ClaimButtonText.transform.parent.gameObject.AddComponent<Button>();
            SetField(hub, field, window);
            Fill(hub);
            canvas.SetActive(true);
            hub.TransitionIn();
            return window;
        }

        // The competition event's screen: its six ranking rows and their spacer made from the
        // prefabs; its ranking tabs, each a button.
        public static SpecialEventsScreen Competition(TDFScreenManager screens)
        {
            Modal<NotEnoughStaminaModalController>("NotEnoughStaminaModal");
            GameObject canvas = Inactive("SpecialEventsCanvas");
            GameObject prefabs = Inactive("Prefabs");
            var screen = Screen<SpecialEventsScreen>(canvas, "SpecialEventsScreen");
            SetField(screen, "rankingRowPrefab", Fill(Child<SpecialEventRankingRow>(prefabs, "RankingRow")).gameObject);
            SetField(screen, "spacingRowPrefab", Child(Child(prefabs, "SpacingRow"), "Spacer").transform.parent.gameObject);
            Fill(screen);
            foreach (TeamButtonsTabs tab in (List<TeamButtonsTabs>)Get(screen, "rankingButtons")) tab.button = tab.gameObject.AddComponent<Button>();
            Bar(screen, "dailyGoalBar");
            screen.setScreenManager(screens);
            screens.SpecialEventsScreen = screen;
            canvas.SetActive(true);
            return screen;
        }

        // The competition event's ranking rows shown.
        public static SpecialEventRankingRow[] Rows(SpecialEventsScreen screen)
        {
            return ((Transform)Get(screen, "rankingRowsParent")).GetComponentsInChildren<SpecialEventRankingRow>().Where(r => ((GameObject)Get(r, "container")).activeSelf).ToArray();
        }

        // The events screen's bike-parts event window, with its start and rewards screens.
        public static BikePartsEventController BikeParts()
        {
            Modal<NotEnoughStaminaModalController>("NotEnoughStaminaModal");
            GameObject canvas = Inactive("EventsCanvas");
            var window = Fill(Child<BikePartsEventController>(canvas, "BikePartsEventWindow"));
            canvas.SetActive(true);
            return window;
        }

        // The head-to-head leagues screen, with the match results' popup and its tutorial box:
        // its rankings', leagues' and rivals' rows made from their prefabs.
        public static HeadToHeadLeaguesScreen Leagues(TDFScreenManager screens)
        {
            Modal<NotEnoughStaminaModalController>("NotEnoughStaminaModal");
            ResultPopup results = Modal<ResultPopup>("ResultPopupModal");
            SetField(results, "tutorialTextBox", Fill(Child(results.gameObject, "TutorialTextBox").AddComponent<TutorialTextBox>()));
            GameObject canvas = Inactive("LeaguesCanvas");
            GameObject prefabs = Inactive("Prefabs");
            var screen = Fill(Screen<HeadToHeadLeaguesScreen>(canvas, "LeaguesScreen"));
            GameObject row = Fill(Child<RankingDetailContainer>(prefabs, "RankingRow")).gameObject;
            SetField(Get(screen, "leaguesScreenGroupRanking"), "rankingRowPrefab", row);
            SetField(Get(screen, "leaguesScreenGlobalsRanking"), "rankingRowPrefab", row);
            SetField(Get(screen, "leaguesScreenLeaguesInfo"), "leagueInfoPrefab", Fill(Child<LeagueInfoUI>(prefabs, "LeagueInfo")).gameObject);
            SetField(Get(screen, "headToHeadLeaguesScreenRivals"), "rivalElementPrefab", Fill(Child<HeadToHeadLeaguesRivalRow>(prefabs, "RivalRow")).gameObject);
            screen.setScreenManager(screens);
            screens.LeaguesScreen = screen;
            // Closed until the screen manager opens it.
            screen.gameObject.SetActive(false);
            canvas.SetActive(true);
            return screen;
        }

        // The rows a ranking panel of the leagues screen shows: team name and points.
        public static string[] Rows(Component panel)
        {
            return ((GameObject)Get(panel, "rankingRowsParent")).GetComponentsInChildren<RankingDetailContainer>().Select(r => r.labelRider.text + ": " + r.labelTime.text).ToArray();
        }

        // The wheel of fortune's screen, set up as the screen manager's start does, then shown.
        public static WheelOfFortuneScreen Wheel(TDFScreenManager screens)
        {
            var screen = Fill(Screen<WheelOfFortuneScreen>(Inactive("WheelCanvas"), "WheelOfFortuneScreen"), 5);
            // The wheel holds a slice for each reward, made from its prefab; the screen's curves.
            var ui = (WoFScreenUIHandler)Get(screen, "UIHandler");
            SetField(Get(ui, "WheelView"), "RewardsEntries", new List<WoFRewardEntry>());
            foreach (string curve in new[] { "BgGlowAnimation", "TitleColorAnimation", "ClaimButtonSizeAnimation" })
                SetField(ui, curve, AnimationCurve.Linear(0f, 1f, 1f, 1f));
            screens.WheelOfFortuneScreen = screen;
            screen.Init();
            screen.transform.parent.gameObject.SetActive(true);
            screen.TransitionIn();
            return screen;
        }

        // The random draw of the next spin set to land on the slice (draws run from 0 to 100
        // over the slices' probabilities in order).
        public static void NextDrawOn(WoFConfiguration wheel, WoFReward slice)
        {
            float from = wheel.RewardsList.TakeWhile(r => r != slice).Sum(r => r.Probability);
            int seed = Enumerable.Range(0, 10000).First(s =>
            {
                UnityEngine.Random.InitState(s);
                float draw = UnityEngine.Random.Range(0f, 100f);
                return draw > from && draw <= from + slice.Probability;
            });
            UnityEngine.Random.InitState(seed);
        }
    }

    /// <summary>
    /// The game's clock (ServerTime, synced with the server's) moved on, as time passing would.
    /// </summary>
    static class Clock
    {
        public static void Pass(TimeSpan span)
        {
            var synced = typeof(ServerTime).GetField("syncedUtc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Assert.True(ServerTime.IsUpdated);
            synced.SetValue(null, (DateTime)synced.GetValue(null) + span);
        }
    }
}
