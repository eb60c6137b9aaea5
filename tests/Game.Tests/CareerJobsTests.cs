using System;
using System.Collections.Generic;
using System.Linq;
using FenvaLin.UI;
using Selrolor.TdF;
using TdF.Player;
using TdF.ResourcesManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scene;
using static StartScene;

namespace Game.Tests
{
    /// <summary>
    /// The career's stages screen as the menu scene holds it: a competition's stages, their
    /// details and recommendations, stamina, the competition ridden through to each stage's
    /// results and rewards, the last stage's tweets, the riders' nights between stages and their
    /// podiums.
    /// </summary>
    [Collection("Engine")]
    public class CareerJobsTests
    {
        // A part of the scene that stays closed (inactive) until the player opens it.
        static T Closed<T>(string name) where T : Component
        {
            return Child<T>(Inactive(name), name);
        }

        // The rider picker of a team, its cards from the card prefab.
        static ReplacementController Replacement(GameObject parent, TeamController team)
        {
            ReplacementController replacement = Child<ReplacementController>(parent, "Replacement");
            replacement.teamController = team;
            Fill(Fill(replacement).scroller).cardPrefab = Card();
            return replacement;
        }

        // A team of five cards as the stages screen holds it, built from the card prefab; its jersey
        // shop and flag selection closed.
        static T Team<T>(GameObject parent, string name) where T : TeamController
        {
            T team = Child<T>(parent, name);
            SetField(team, "jerseyShop", Closed<JerseyShop>("JerseyShop"));
            SetField(team, "flagSelectionScreen", Closed<FlagSelectionScreen>("FlagSelection"));
            team.replacmentController = Replacement(team.gameObject, team);
            team.PrefabCard = Card();
            team.cardList = new[] { Card().GetComponent<CyclistCardView>() };
            return Fill(team);
        }

        /// <summary>
        /// The stages screen as its prefab holds it: the panel's four fixed pages (objectives, team,
        /// rankings, team creation) and its stage page, the stage buttons, the career team.
        /// </summary>
        static StagesScreen Stages(GameObject menu)
        {
            StagesScreen stages = Screen<StagesScreen>(menu, "StagesScreen");
            GameObject panel = Child(stages.gameObject, "Panel");
            stages.draggedPanel = panel.AddComponent<DraggedPanel>();
            stages.draggedPanel.contents = Enumerable.Range(0, 4).Select(i => Child<RectTransform>(panel, "Page" + i)).ToList();
            stages.objectivesController = Fill(Child<ObjectivesController>(stages.draggedPanel.contents[0].gameObject, "Objectives"));
            CompetitionThumbView listing = Fill(Child<CompetitionThumbView>(Inactive("Prefabs"), "StageTypeListing"));
            listing.type = EtapeSubType.NORMAL_FLAT;
            listing.iconList = Enumerable.Range(1, 7).Select(i => Child(listing.gameObject, "Icon" + i)).ToList();
            SetField(stages.objectivesController, "typeOfStageListingPrefab", listing.gameObject);
            SetField(stages.objectivesController, "bikePartsRewardPrefab", Fill(Child<BikePartRewardUI>(Inactive("Prefabs"), "BikePartReward")).gameObject);
            stages.teamController = Team<TeamController>(stages.draggedPanel.contents[1].gameObject, "Team");
            stages.CareerTeamController = Team<CareerTeamController>(stages.gameObject, "CareerTeam");
            stages.replacementController = Replacement(stages.gameObject, stages.teamController);
            StageContainerController content = Child<StageContainerController>(Inactive("Prefabs"), "StageContent");
            content.stageScreen = stages;
            stages.stageContentPrefab = Fill(content).gameObject;
            stages.stageController = content;
            GameObject button = Inactive("StageButton");
            Fill(button.AddComponent<StageButtonController>());
            stages.stageButtonsPrefab = button;
            var creation = Child<CareerTeamCreationController>(stages.draggedPanel.contents[3].gameObject, "TeamCreation");
            SetField(creation, "selectedRiderPrefab", Fill(Child<ClanEventSelectedCyclistView>(Inactive("Prefabs"), "SelectedRider")).gameObject);
            SetField(creation, "stageScreenReference", stages);
            SetField(stages, "careerTeamCreationController", Fill(creation));
            Fill(stages);
            return stages;
        }

        /// <summary>
        /// The menu scene as it loads: its screen manager on the main screen (or on the screen a
        /// race's end redirects to), the top bar, the team and booster widgets, the stages screen
        /// and the career's modals.
        /// </summary>
        static TDFScreenManager MenuScene()
        {
            Modal<AbstractModalController>("NoInternetModal");
            Modal<NotEnoughStaminaModalController>("NotEnoughStaminaModal");
            Modal<CareerStageRecommendationsPopup>("CareerStageRecommendationsPopupModal");
            Modal<LevelUpModalController>("LevelUpModal");
            CareerResultsPopup results = Modal<CareerResultsPopup>("CareerResultsPopupModal");
            SetField(results, "rewardObjectPrefab", Fill(Child<ResultScreenRewardObject>(Inactive("Prefabs"), "Reward")).gameObject);
            CareerTweetModal tweets = Modal<CareerTweetModal>("CareerTweetModal");
            foreach (string name in new[] { "firstTweetPanel", "secondTweetPanel" })
            {
                var panel = new CareerTweetModal.TweetPanel { mainContainer = Child<RectTransform>(tweets.gameObject, name) };
                foreach (string label in new[] { "tweetMessage", "tweetAuthor", "tweetAuthorLink" })
                    SetField(panel, label, Child<TextMeshProUGUI>(panel.mainContainer.gameObject, label));
                SetField(tweets, name, panel);
            }

            GameObject menu = Inactive("ScreenManager");
            var manager = menu.AddComponent<TDFScreenManager>();
            manager.currentScreen = manager.MainScreen = Screen<AbstractScreen>(menu, "MainScreen");
            var wheel = Closed<Selrolor.WheelOfFortune.WheelOfFortune>("WheelOfFortuneScreen");
            Fill(manager.WheelOfFortuneScreen = wheel.gameObject.AddComponent<WheelOfFortuneScreen>());
            manager.StageScreen = Stages(menu);
            manager.screenList = new[] { manager.MainScreen, manager.StageScreen };
            Fill(manager.topUI = Screen<MainHUD>(menu, "TopUI"));
            Fill(manager.TutorialController = Screen<TutorialController>(menu, "Tutorial"));
            manager.LoadingScreen = new GameObject("Loading");
            manager.AnimatorFade = menu.AddComponent<Animator>();
            Fill(manager.TeamWidget = Closed<TeamSelectionWidget>("TeamWidget"));
            Fill(manager.BoostersWidget = Closed<BoosterSelectionWidget>("BoostersWidget"));
            menu.SetActive(true);
            EngineLoop.RunFrames(3);
            return manager;
        }

        // A new launch of the program: no screen to redirect to (a static the races set).
        static void NoRedirect()
        {
            TDFScreenManager.SCREEN_TO_REDIRECT = TDFScreenManager.ScreenToRedirectType.NONE;
        }

        // The stages screen of the season's competition, 1001, opened from its career card.
        static StagesScreen OpenStages(TDFScreenManager menu)
        {
            StagesScreen stages = (StagesScreen)menu.StageScreen;
            CareersCardsList cards = Inactive("CareerCards").AddComponent<CareersCardsList>();
            cards.targetScreen = stages;
            cards.Redirect(1001);
            Assert.True(EngineLoop.RunUntil(() => stages.bottomButtonsList.Count == 4, 300));
            EngineLoop.RunFrames(150);
            return stages;
        }

        // The stages screen opened on 1001: its four stages by their buttons, the first open, the
        // others locked; a tap on a stage shows its details; the recommendation button its
        // recommended riders; the team's compatibility with the stage to ride. The top bar counts
        // the stamina: a start with too little opens the refill offer and spends nothing; the
        // offer refills it for bolts.
        [Fact]
        public void TheStagesScreenShowsAStagesDetailsAndRecommendationsAndRefillsStaminaForBolts()
        {
            Started("career");
            NoRedirect();
            TDFScreenManager menu = MenuScene();
            StagesScreen stages = OpenStages(menu);
            Assert.Equal(new[] { 1, 3, 3, 3 }, stages.bottomButtonsList.Select(b => b.statesList.FindIndex(state => state.activeSelf)));
            Assert.Equal("Milano - Verona", Text(stages.stageController, "routeLabel"));

            stages.bottomButtonsList[2].button.onClick.Invoke();
            EngineLoop.RunFrames(30);
            Assert.Equal("Bologna - Firenze", Text(stages.stageController, "routeLabel"));
            Assert.True(((GameObject)Get(stages.stageController, "lockParent")).activeSelf);

            stages.StageRecommendationButtonTapped();
            CareerStageRecommendationsPopup recommendations = ScreenManager.Instance.CareerStageRecommendationsPopup;
            Assert.True(recommendations.IsStillOpen());
            var specialities = (List<TextMeshProUGUI>)Get(recommendations, "specialityLabels");
            Assert.Equal(new[] { "Climber", "Puncher" }, specialities.Where(l => l.gameObject.activeSelf).Select(l => l.text));
            // The team's one sprinter suits the first stage, the one to ride: 2 of 10.
            Assert.Equal(2, ((List<Image>)Get(stages.CareerTeamController, "compatibilityProgressBarElements")).Count(bar => bar.enabled));

            PlayerStateData player = GameDataManager.Instance.PlayerStateData;
            TextMeshProUGUI counter = (TextMeshProUGUI)Get(Get(menu.topUI, "staminaController"), "labelCounter");
            player.ConsumeTourTicket(player.TourTickets - 1);
            EngineLoop.RunFrames(70);
            Assert.Equal("1/10", counter.text);
            ((Button)Get(stages.CareerTeamCreationController, "startButton")).onClick.Invoke();
            NotEnoughStaminaModalController refill = ScreenManager.Instance.NotEnoughStaminaModal;
            Assert.True(refill.IsStillOpen());
            Assert.Equal("18", refill.refilValue.text);
            EngineLoop.RunFrames(70);
            Assert.Equal(1, player.TourTickets);
            Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            int bolts = PlayerInventory.Instance.HardCurrencyAmount;
            Grant(new Selrolor.Playlive.Entities.ItemsCollection { { "C_HARD", 18 } });
            refill.onConfirm();
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.HardCurrencyAmount == bolts, 300));
            EngineLoop.RunFrames(70);
            Assert.Equal("10/10", counter.text);
            EngineLoop.Reset();
        }

        // The career's start button: the stage to ride.
        static void Start(StagesScreen stages)
        {
            ((Button)Get(stages.CareerTeamCreationController, "startButton")).onClick.Invoke();
        }

        // The menu scene loaded again after a stage: its results open on the stages screen, and
        // their continue button claims the rewards. Returns whether the objective was met.
        static bool ClaimResults(EtapeData stage, out StagesScreen stages)
        {
            TDFScreenManager menu = MenuScene();
            stages = (StagesScreen)menu.StageScreen;
            Assert.Same(stages, menu.currentScreen);
            CareerResultsPopup results = ScreenManager.Instance.CareerResultsPopup;
            Assert.True(EngineLoop.RunUntil(results.IsStillOpen, 300));
            Assert.Equal(stage.StaticData.Name, Text(results, "titleLabel"));
            bool met = ((GameObject)Get(results, "titleAchieved")).activeSelf;
            EtapeObjectivesStaticData objective = stage.StaticData.ObjectivesStaticData;
            int soft = met ? objective.RewardSoftCurrency : objective.FailedRewardSoftCurrency;
            int coins = PlayerInventory.Instance.SoftCurrencyAmount + soft + Mathf.CeilToInt(soft * Locator<IStaffUpgradeService>("Staff").GetCurrentStaffEffect(StaffType.MANAGER));
            int xp = PlayerProfile.Instance.GetXP() + (met ? objective.RewardPlayerExperience : objective.FailedRewardPlayerExperience);
            results.CustomClose();
            // A level reached with the stage's experience opens its reward, claimed too.
            var levelUp = ModalManager.Instance.GetModal<LevelUpModalController>("LevelUpModal");
            Assert.True(EngineLoop.RunUntil(() => !results.IsStillOpen() || levelUp.IsStillOpen(), 600));
            if (levelUp.IsStillOpen())
            {
                coins += int.Parse(Text(levelUp, "softRewardLabel"));
                levelUp.ClaimedClicked();
            }
            Assert.True(EngineLoop.RunUntil(() => !results.IsStillOpen(), 600));
            Assert.Equal(coins, PlayerInventory.Instance.SoftCurrencyAmount);
            Assert.Equal(xp, PlayerProfile.Instance.GetXP());
            return met;
        }

        // Competition 1001 ridden with the starting team, each stage started from the stages
        // screen, the first race with no taps, the others on autoplay: a raced stage costs its
        // stamina and ends on the stages screen with its results, their rewards claimed; a met
        // objective opens the next stage, which a second start finds again. The last stage, the
        // time trial, is simulated for no stamina and ends the competition on its results.
        [Fact]
        public void Competition1001IsRiddenThroughFromItsStagesScreen()
        {
            Started("career");
            NoRedirect();
            StagesScreen stages = OpenStages(MenuScene());
            PlayerStateData player = GameDataManager.Instance.PlayerStateData;
            CompetitionStateData competition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
            for (int races = 0; competition.CurrentEtapeNumber < 4; races++)
            {
                Assert.True(races < 5, "stuck at stage " + competition.CurrentEtapeNumber);
                EtapeData stage = competition.EtapesDataList[competition.CurrentEtapeNumber - 1];
                int tickets = player.TourTickets;
                Start(stages);
                Assert.Equal(tickets - stage.StaticData.StaminaCost, player.TourTickets);
                GameplayController race = Race.Run(false, r => { if (races > 0) r.ToggleAutoplay(); });
                Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.STAGE);
                bool met = ClaimResults(stage, out stages);
                Assert.Equal(met, Race.BestPlace(race) <= stage.StaticData.ObjectivesStaticData.BeTopX);
                int next = stage.StaticData.EtapeNumber + (met ? 1 : 0);
                Assert.Equal(next, competition.CurrentEtapeNumber);
                Assert.True(stages.bottomButtonsList[next - 1].statesList[1].activeSelf);
                if (met && next == 2)
                {
                    EngineLoop.RunFrames(120);
                    Restart();
                    NoRedirect();
                    stages = OpenStages(MenuScene());
                    competition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
                    player = GameDataManager.Instance.PlayerStateData;
                    Assert.Equal(new[] { 0, 1, 3, 3 }, stages.bottomButtonsList.Select(b => b.statesList.FindIndex(state => state.activeSelf)));
                }
            }

            int staminaLeft = player.TourTickets;
            Start(stages);
            Assert.Equal(-1L, competition.CurrentEtapeId);
            Assert.Equal(TDFScreenManager.ScreenToRedirectType.STAGE, TDFScreenManager.SCREEN_TO_REDIRECT);
            Assert.True(EngineLoop.RunUntil(() => ScreenManager.Instance == null, 300));
            Assert.Equal(staminaLeft, player.TourTickets);
            ClaimResults(competition.EtapesDataList[3], out stages);
            EngineLoop.Reset();
        }

        // From the third session on, a stage won that brings the wins in a row to the rate-app
        // table's count asks the rate question once the menus are back.
        [Fact]
        public void AStageWonThatCompletesTheWinsInARowAsksTheRateQuestionBackInTheMenus()
        {
            Started("career");
            Func<RateAppConditionData> inARow = () => RateAppHelper.Instance.ConditionsData.Find(c => c.StaticData.ConditionType == RateAppConditionType.GAMEPLAY_WIN_IN_ROW);
            // The saved profile: one win short of the count, in its third session.
            inARow().CurrentConditionValue = inARow().StaticData.ConditionValue - 1;
            PlayerProfile.Instance.SaveRateAppData();
            AccountJobsTests.ProfileSaved();
            while (GameDataManager.Instance.PlayerStateData.SessionNumber < 3)
                AccountJobsTests.NextLaunch();
            Assert.Equal(inARow().StaticData.ConditionValue - 1, inARow().CurrentConditionValue);

            // The weathers, the escape and the sprint upgraded to the top, the two team boosters
            // in the slots.
            foreach (WeatherLevelingData weather in Locator<IWeatherUpgradeService>("Weather").GetLevelingDataList())
                weather.Level = weather.StaticData.LevelsList.Count;
            foreach (CyclistActionType action in new[] { CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON, CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE })
            {
                ActionLevelingData upgraded = ActionsLevelingManager.Instance.GetActionData_AllowNull(action);
                upgraded.Level = upgraded.StaticData.LevelsList.Count;
            }
            Func<BoosterType, string> label = type => ItemDatabase.Instance.GetBoosterItemsList().Find(b => b.BoosterType == type).label;
            Grant(new Selrolor.Playlive.Entities.ItemsCollection { { label(BoosterType.BOOSTER_TYPE_3_TEAM_TRIAL), 1 }, { label(BoosterType.BOOSTER_TYPE_2_TEAM_MORALE), 1 } });
            PlayerProfile.Instance.SetSelectedBooster(1, BoosterType.BOOSTER_TYPE_3_TEAM_TRIAL);
            PlayerProfile.Instance.SetSelectedBooster(2, BoosterType.BOOSTER_TYPE_2_TEAM_MORALE);

            // Won for sure: the weather makes the team's riders a fifth faster all day and the
            // escape puts them ahead; the last 100 units they sprint, boosted 1.38 times past the
            // rivals' cap of 180.
            NoRedirect();
            Start(OpenStages(MenuScene()));
            GameplayController race = Race.Prepare(true);
            race.StartGame();
            race.SetFastForwardingSpeed(4f);
            Func<CyclistActionType, InGameActionButton> offered = action => GameplayUI.Instance.ActionSelection.ListActionButtons.Find(b => b.Action == action && b.IsVisible);
            Assert.True(EngineLoop.RunUntil(() =>
            {
                if (race.PlayerCyclists.Max(c => c.Position.x) < race.Map.LengthInSceneValue - 100f)
                    offered(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON)?.OnClick();
                else
                {
                    foreach (InGameBoosterButton booster in UnityEngine.Object.FindObjectsOfType<InGameBoosterButton>())
                        booster.OnClick();
                    offered(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE)?.OnClick();
                }
                return race.Finished;
            }, 20000));
            Assert.Equal(1, Race.BestPlace(race));

            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.STAGE);
            Assert.Equal(inARow().StaticData.ConditionValue, inARow().CurrentConditionValue);
            RateAppModalController question = Modal<RateAppModalController>("RateAppModal");
            MenuScene();
            Assert.True(EngineLoop.RunUntil(() => question.gameObject.activeSelf, 600));
            EngineLoop.Reset();
        }

        // The menu scene loaded again on the stages screen, as a stage's end (raced or simulated)
        // loads it.
        static void BackToTheStagesScreen()
        {
            TDFScreenManager.SCREEN_TO_REDIRECT = TDFScreenManager.ScreenToRedirectType.STAGE;
            SceneRedirector.LoadScene("MainMenu", "menu-scene");
            Assert.True(EngineLoop.RunUntil(() => ScreenManager.Instance == null, 300));
        }

        // The competition's last stage won, then (the competition started again) lost with its
        // objective missed, as the time trial's simulation reports it: each time its results lead
        // to a tweet with its text.
        [Fact]
        public void AfterTheLastStageWonOrLostATweetShowsItsText()
        {
            Started("career");
            NoRedirect();
            OpenStages(MenuScene());
            CompetitionStateData competition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
            EtapeData last = competition.EtapesDataList.Last();
            string rival = competition.TourTeams[0].Name;
            string team = "<color=#58C1FF>@" + PlayerProfile.Instance.UniqueTeamName + "</color>";
            foreach ((int place, string text) in new[] { (1, team + " wins the stage and meets its goal!"), (20, "A hard day for " + team + ": <color=#58C1FF>@" + rival + "</color> had the better legs.") })
            {
                competition.InitializeWithTeam(GameDataManager.Instance.PlayerStateData.TeamDataList[0]);
                competition.CurrentEtapeId = last.StaticData.EtapeId;
                competition.StageFinished(last, place, 30, 0, 0, place, place, place, rival);
                BackToTheStagesScreen();
                ClaimResults(last, out _);
                CareerTweetModal tweets = ((TDFScreenManager)ScreenManager.Instance).CareerTweetModal;
                Assert.True(EngineLoop.RunUntil(tweets.IsStillOpen, 300));
                Assert.StartsWith(text + "\n", Text(Get(tweets, "firstTweetPanel"), "tweetMessage"));
                Assert.Contains(Text(Get(tweets, "firstTweetPanel"), "tweetAuthorLink"), new[] { "@CyclingFan", "@RoadNews" });
            }
            EngineLoop.Reset();
        }

        // A stage ended, as the race's end reports it: overnight the player's riders share the
        // nightly energy points, the most drained first, and a drained rival team recovers as
        // much; back on the stages screen, the rider cards' bars show each one's energy.
        [Fact]
        public void AfterAStageTheRidersRecoverOvernightAndTheirCardsShowIt()
        {
            Started("career");
            NoRedirect();
            OpenStages(MenuScene());
            CompetitionStateData competition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
            List<CyclistData> riders = competition.PlayerTeam.Cyclists;
            float[] drained = { 2000f, 5000f, 9500f, 10000f, 10000f };
            for (int i = 0; i < riders.Count; i++)
                riders[i].Energy = drained[i];
            TeamData rivals = competition.TourTeams[0];
            rivals.Cyclists.ForEach(c => c.Energy = 0f);

            competition.StageFinished(competition.EtapesDataList[0], 5, 30, 0, 0, 5, 5, 5, rivals.Name);
            // 12 points for 8 + 5 + 1 needed: the first two give one back each.
            Assert.Equal(new[] { 9000f, 9000f, 10000f, 10000f, 10000f }, riders.Select(c => c.Energy));
            Assert.Equal(12000f, rivals.Cyclists.Sum(c => c.Energy));

            BackToTheStagesScreen();
            StagesScreen stages = (StagesScreen)MenuScene().StageScreen;
            EngineLoop.RunFrames(60);
            Assert.Equal(new[] { 0.9f, 0.9f, 1f, 1f, 1f }, stages.CareerTeamController.cardList.Select(card => card.energyBar.fillAmount));
            EngineLoop.Reset();
        }

        // Overnight the nightly points fall short of what the drained riders need, the first rider
        // rested: the drained ones share the points, and the rested one takes none from them.
        [Fact]
        public void OvernightARestedFirstRiderLeavesTheNightsPointsToTheDrainedOnes()
        {
            Started("career");
            CompetitionStateData competition = Race.StartCompetition(GameDataManager.Instance.PlayerStateData.TeamDataList[0]);
            List<CyclistData> riders = competition.PlayerTeam.Cyclists;
            float[] drained = { 10000f, 2000f, 5000f, 9500f, 10000f };
            for (int i = 0; i < riders.Count; i++)
                riders[i].Energy = drained[i];
            EtapeData first = competition.EtapesDataList[0];
            competition.CurrentEtapeId = first.StaticData.EtapeId;

            competition.StageFinished(first, 5, 30, 0, 0, 5, 5, 5, competition.TourTeams[0].Name);
            // 12 points for 8 + 5 + 1 needed: the two most drained give one back each.
            Assert.Equal(new[] { 10000f, 9000f, 9000f, 10000f, 10000f }, riders.Select(c => c.Energy));
            EngineLoop.Reset();
        }

        // The competition's last stage ridden: each of the player's riders counts a podium for a
        // place in the top three of the general, sprint or mountain classification, but none in a
        // classification where he scored nothing.
        [Fact]
        public void APodiumInTheSprintOrMountainClassificationNeedsPoints()
        {
            Started("career");
            CompetitionStateData competition = Race.StartCompetition(GameDataManager.Instance.PlayerStateData.TeamDataList[0]);
            // The player's riders behind on time; one rival climbed for points; the player's first
            // rider sprinted for the most, his teammates for none.
            competition.TourCyclists.ForEach(c => c.TotalTime = competition.PlayerTeam.Cyclists.Contains(c) ? 100f : 0f);
            competition.TourTeams[0].Cyclists[0].MountainPoints = 10;
            CyclistData sprinter = competition.PlayerTeam.Cyclists[0];
            sprinter.SprintPoints = 30;
            EtapeData last = competition.EtapesDataList.Last();
            competition.CurrentEtapeId = last.StaticData.EtapeId;

            competition.StageFinished(last, 12, 30, 0, 0, 31, 1, 2, competition.TourTeams[0].Name);
            foreach (CyclistData rider in competition.PlayerTeam.Cyclists)
                Assert.Equal(rider == sprinter ? 1 : 0, PlayliveManager.Instance.GetCyclistStatisticsData(rider.StaticData.CyclistId).PodiumsCount);
            EngineLoop.Reset();
        }
    }
}
