using System;
using System.Collections.Generic;
using System.Linq;
using Selrolor.TdF;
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
    /// The career's stages screen as the menu scene holds it: a competition's stages, their
    /// details and recommendations, stamina, a stage ridden to its results and rewards, the
    /// competition ridden through to its tweets, and the riders' nights between stages.
    /// </summary>
    [Collection("Engine")]
    public class CareerJobsTests
    {
        // A rider card as its prefab holds it.
        static GameObject Card()
        {
            return Fill(Child<CyclistCardView>(Inactive("Prefabs"), "CyclistCard")).gameObject;
        }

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
        public static StagesScreen Stages(GameObject menu)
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
        public static TDFScreenManager MenuScene()
        {
            Modal<AbstractModalController>("NoInternetModal");
            Modal<NotEnoughStaminaModalController>("NotEnoughStaminaModal");
            Modal<CareerStageRecommendationsPopup>("CareerStageRecommendationsPopupModal");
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

        static string Text(object view, string label)
        {
            return ((TextMeshProUGUI)Get(view, label)).text;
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
            Assert.True(recommendations.gameObject.activeSelf);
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
            Assert.True(refill.gameObject.activeSelf);
            Assert.Equal("18", refill.refilValue.text);
            EngineLoop.RunFrames(70);
            Assert.Equal(1, player.TourTickets);
            Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            Grant(new Selrolor.Playlive.Entities.ItemsCollection { { "C_HARD", 18 } });
            refill.onConfirm();
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.HardCurrencyAmount == 0, 300));
            EngineLoop.RunFrames(70);
            Assert.Equal("10/10", counter.text);
            EngineLoop.Reset();
        }
    }
}
