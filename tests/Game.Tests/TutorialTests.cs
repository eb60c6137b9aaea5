using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Selrolor.FenvaLin;
using Selrolor.TdF;
using TdF.Player;
using TdF.ResourcesManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Xunit;
using static Game.Tests.Scene;
using static StartScene;

namespace Game.Tests
{
    /// <summary>
    /// The new player's tutorial: the menu's outgame scenarios as the menu scene's tutorial object
    /// holds them, the in-race tutorial of the gameplay scene, and the screens' table tutorials.
    /// </summary>
    [Collection("Engine")]
    public class TutorialTests : IDisposable
    {
        readonly string previousHome = Started("tutorial");

        // The tutorial's flags are static and outlive a scene, as in the game.
        public void Dispose()
        {
            foreach (var flag in typeof(TutorialController).GetFields().Where(f => f.IsStatic && f.FieldType == typeof(bool)))
                flag.SetValue(null, false);
            ThirdOutgameTutorialScenario.BLOCK_TRAINING_UIS = ThirdOutgameTutorialScenario.BLOCK_BIKE_UPGRADE_UIS = ThirdOutgameTutorialScenario.BLOCK_ACTION_UPGRADE_UIS = false;
            TDFScreenManager.SCREEN_TO_REDIRECT = TDFScreenManager.ScreenToRedirectType.NONE;
            DailyChallengeTutorialScenario.TutorialStarted = false;
            End(previousHome);
        }

        // A team panel as its prefab holds it: five rider cards made from the card prefab, and the
        // replacement list, flag selection and jersey shop that point back at it.
        static T TeamPanel<T>(GameObject parent, string name) where T : TeamController
        {
            T team = Child<T>(parent, name);
            team.PrefabCard = Card();
            ReplacementController riders = team.replacmentController = Child<ReplacementController>(team.gameObject, "Replacement");
            riders.teamController = team;
            FlagSelectionScreen flags = Child<FlagSelectionScreen>(team.gameObject, "FlagSelection");
            JerseyShop jerseys = Child<JerseyShop>(team.gameObject, "JerseyShop");
            jerseys.teamController = team;
            SetField(flags, "teamController", team);
            SetField(team, "flagSelectionScreen", flags);
            SetField(team, "flagSelectionScreenRectTransform", flags.GetComponent<RectTransform>());
            SetField(team, "jerseyShop", jerseys);
            SetField(team, "jerseyShopRectTransform", jerseys.GetComponent<RectTransform>());
            Fill(team);
            Fill(flags);
            Fill(jerseys);
            Fill(riders);
            riders.scroller.cardPrefab = Card();
            return team;
        }

        // The stages screen: its dragged panel (objectives, team, rankings, team creation, then the
        // stage's details), the stage content and stage button prefabs, the team panels.
        static StagesScreen Stages(GameObject menu)
        {
            StagesScreen stages = Screen<StagesScreen>(menu, "StagesScreen");
            GameObject prefabs = Inactive("Prefabs");
            stages.stageContentPrefab = Fill(Child<StageContainerController>(prefabs, "StageContent")).gameObject;
            stages.stageButtonsPrefab = Fill(Child<StageButtonController>(prefabs, "StageButton")).gameObject;
            DraggedPanel panel = stages.draggedPanel = Child<DraggedPanel>(stages.gameObject, "DraggedPanel");
            panel.scroll = panel.gameObject.AddComponent<ScrollRect>();
            panel.RectDraggedContainer = Child<RectTransform>(panel.gameObject, "Content");
            panel.contents = Enumerable.Range(0, 4).Select(i => Child<RectTransform>(panel.RectDraggedContainer.gameObject, "View" + i)).ToList();
            stages.controllersContainer = Child<RectTransform>(Child(stages.gameObject, "Controllers"), "Container");
            stages.teamController = TeamPanel<TeamController>(Child(stages.gameObject, "TeamPanel"), "Team");
            stages.CareerTeamController = TeamPanel<CareerTeamController>(Child(stages.gameObject, "CareerTeamPanel"), "CareerTeam");
            return Fill(stages);
        }

        // The shop: its pages, the second the packs with their cards.
        static ShopScreen Shop(GameObject menu)
        {
            ShopScreen shop = Screen<ShopScreen>(menu, "ShopScreen");
            PageView pages = shop.pageView = Child<PageView>(shop.gameObject, "Pages");
            pages.contentList = new[] { "featured", "packs" }.Select(label => new PageView.Content { label = label, container = Child<RectTransform>(pages.gameObject, label) }).ToList();
            PacksController packs = shop.packsController = pages.contentList[1].container.gameObject.AddComponent<PacksController>();
            packs.shopScreen = shop;
            packs.cardPrefab = Fill(Child<ShopPackCardView>(Inactive("Prefabs"), "PackCard"));
            Fill(packs).cardsList = new List<ShopPackCardView>();
            return Fill(shop);
        }

        // The team screen: its tabs (weather, training, bike, actions, staff) with their cards, and
        // its upgrade slots.
        static TeamManagmentScreen TeamScreen(GameObject menu)
        {
            TeamManagmentScreen team = Screen<TeamManagmentScreen>(menu, "TeamManagment");
            GameObject prefabs = Inactive("Prefabs");
            SetField(team, "upgradeSlotPrefab", Fill(Child<UpgradeSlot>(prefabs, "UpgradeSlot")).gameObject);
            PageView tabs = team.TeamPageView = Child<PageView>(team.gameObject, "Tabs");
            tabs.contentList = new[] { "weather", "training", "bike", "actions", "staff" }.Select(label => new PageView.Content { label = label, container = Child<RectTransform>(tabs.gameObject, label) }).ToList();
            Func<int, GameObject> tab = i => tabs.contentList[i].container.gameObject;
            team.WeatherController = tab(0).AddComponent<WeatherTabController>();
            SetField(team.WeatherController, "weatherCardPrefab", Fill(Child<WeatherCardView>(prefabs, "WeatherCard")).gameObject);
            team.trainingController = Fill(Child<TrainingController>(tab(1), "Riders"));
            team.trainingController.scroller.cardPrefab = Card();
            team.BikeScreen = tab(2).AddComponent<BikeScreen>();
            team.BikeScreen.bikeUpgradesManagementController = Fill(Child<BikeUpgradesManagementController>(tab(2), "Bikes"));
            team.BikeScreen.bikeUpgradesManagementController.scroller.cardPrefab = Card();
            team.ActionsLevelingController = tab(3).AddComponent<ActionsLevelingController>();
            SetField(team.ActionsLevelingController, "actionCardPrefab", Fill(Child<ActionCardView>(prefabs, "ActionCard")).gameObject);
            team.StaffLevelingController = tab(4).AddComponent<StaffLevelingController>();
            SetField(team.StaffLevelingController, "staffCardPrefab", Fill(Child<StaffCardView>(prefabs, "StaffCard")).gameObject);
            foreach (Component controller in new Component[] { team.WeatherController, team.ActionsLevelingController, team.StaffLevelingController })
                Fill(controller);
            return Fill(team);
        }

        // The boosters panel: a card a booster, made from the card prefab, and the three slots they
        // are dragged into.
        static BoosterSelectionWidget Boosters(GameObject menu)
        {
            BoosterSelectionWidget boosters = Screen<BoosterSelectionWidget>(menu, "BoostersWidget");
            BoostersController list = Child<BoostersController>(boosters.gameObject, "Boosters");
            SetField(list, "boosterCardPrefab", Fill(Child<BoosterCardView>(Inactive("Prefabs"), "BoosterCard")).gameObject);
            BoosterSelectionWidgetButton slots = Child<BoosterSelectionWidgetButton>(boosters.gameObject, "Slots");
            SetField(slots, "iconList", Enumerable.Range(1, 3).Select(i => Child<Image>(slots.gameObject, "Slot" + i)).ToList());
            SetField(list, "selectedBoosters", slots);
            SetField(boosters, "boostersController", Fill(list));
            return Fill(boosters);
        }

        // The upgrade popup with its card prefabs: rider, action, staff and weather.
        static UpgradePopup UpgradeModal()
        {
            UpgradePopup popup = Modal<UpgradePopup>("UpgradePopupModal");
            GameObject prefabs = Inactive("Prefabs");
            SetField(popup, "cyclistCardPrefab", Card());
            SetField(popup, "actionCardPrefab", Fill(Child<ActionCardView>(prefabs, "ActionCard")).gameObject);
            SetField(popup, "staffCardPrefab", Fill(Child<StaffCardView>(prefabs, "StaffCard")).gameObject);
            SetField(popup, "weatherCardPrefab", Fill(Child<WeatherCardView>(prefabs, "WeatherCard")).gameObject);
            return popup;
        }

        // A scenario of the tutorial object with its parts, one a step.
        static T Scenario<T>(TutorialController controller, int parts) where T : AbstractOutgameTutorialScenario
        {
            T scenario = Child<T>(controller.gameObject, typeof(T).Name);
            scenario.TutorialController = controller;
            scenario.ListTutorialSteps = Enumerable.Range(0, parts).Select(i => Fill(Child<OutgameTutorialPart>(scenario.gameObject, "Step" + i))).ToList();
            controller.ListTutorial.Add(Fill(scenario));
            return scenario;
        }

        // The menu scene as a new player reaches it at the given tutorial step (the in-race
        // tutorial before it saved the step): its screen manager with the screens the tutorial
        // leads through and the tutorial object with the three outgame scenarios.
        static TDFScreenManager MenuScene(GlobalTutorialStep step, Action<TDFScreenManager> screens = null)
        {
            PlayerProfile.Instance.SetTutorialStep((int)step, true);
            Modal<TutorialResultsPopup>("TutorialResultsPopupModal");
            Modal<AbstractModalController>("OpaqueWaitingModal");
            Modal<AbstractModalController>("NoInternetModal");
            Modal<NotEnoughCashModalController>("NotEnoughCashModal");
            Modal<CareerStageRecommendationsPopup>("CareerStageRecommendationsPopupModal");
            // The buy modal's bike part rows (levels 2-10) each hold their amount three levels down.
            var buy = Modal<BuyShopPackModalController>("BuyShopPackModal");
            buy.SpecificLevelOfBikePartsAmountLabels = Enumerable.Range(2, 9).Select(level => Child<TextMeshProUGUI>(Child(Child(Child(buy.gameObject, "Level" + level), "Row"), "Amount"), "Label")).ToList();
            Modal<PackOpenModalController>("PackOpenModal");
            Modal<ChangeCardsModalController>("ChangeCardsModal").PrefabCard = Card();
            GameObject menu = Inactive("ScreenManager");
            var manager = MenuScreens(menu);
            Fill(manager.topUI = Screen<OutgameTopUIController>(menu, "TopUI"));
            // The team panel, closed: hidden until opened.
            manager.TeamWidget = Screen<TeamSelectionWidget>(menu, "TeamWidget");
            manager.TeamWidget.gameObject.SetActive(false);
            SetField(manager.TeamWidget, "teamController", TeamPanel<TeamController>(manager.TeamWidget.gameObject, "Team"));
            Fill(manager.TeamWidget);
            manager.BoostersWidget = Boosters(menu);
            screens?.Invoke(manager);

            TutorialController tutorial = manager.TutorialController = Screen<TutorialController>(menu, "Tutorial");
            manager.Tutorial = tutorial.gameObject;
            tutorial.EnabledTutorial = true;
            tutorial.ListTutorial = new List<AbstractOutgameTutorialScenario>();
            tutorial.TutorialResultsPopup = ModalManager.Instance.GetModal<TutorialResultsPopup>("TutorialResultsPopupModal");
            Scenario<FirstOutgameTutorialScenario>(tutorial, 3);
            Scenario<SecondOutgameTutorialScenario>(tutorial, 15);
            Scenario<ThirdOutgameTutorialScenario>(tutorial, 27);
            foreach (var field in typeof(TDFScreenManager).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(f => f.FieldType == typeof(AbstractScreen) && f.GetValue(manager) == null))
                field.SetValue(manager, Screen<AbstractScreen>(menu, field.Name));
            menu.SetActive(true);
            return manager;
        }

        // After the first in-race tutorial: the results popup's reward, the team panel, then the
        // first stage of competition 1001 with the player's own riders; its end loads the second
        // in-race tutorial.
        [Fact]
        public void TheFirstOutgameTutorialLeadsWithThePlayersRidersToTheSecondInRaceTutorial()
        {
            TDFScreenManager menu = MenuScene(GlobalTutorialStep.OUTGAME_I_RESULT_SCREEN);
            EngineLoop.RunFrames(3);
            var first = (FirstOutgameTutorialScenario)menu.TutorialController.ListTutorial[0];
            Assert.True(first.TutorialActive);
            TutorialResultsPopup results = menu.TutorialController.TutorialResultsPopup;
            Assert.True(results.gameObject.activeSelf);
            // Its continue gives the reward (with no reward settings on the server, 500 coins and 5
            // XP) and moves the saved step on.
            int soft = PlayerInventory.Instance.SoftCurrencyAmount;
            int xp = GameDataManager.Instance.PlayerStateData.XP;
            results.CustomClose();
            Assert.True(EngineLoop.RunUntil(() => !results.gameObject.activeSelf, 300));
            Assert.Equal((int)GlobalTutorialStep.OUTGAME_I, PlayerProfile.Instance.GetTutorialStep());
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.SoftCurrencyAmount == soft + 500, 300));
            Assert.Equal(xp + 5, GameDataManager.Instance.PlayerStateData.XP);

            // The team panel, then taps on the steps' panels to the first stage.
            Assert.True(menu.TeamWidget.IsOpened);
            first.Next();
            first.Next();
            Assert.True(EngineLoop.RunUntil(() => menu.currentScreen == menu.StageScreen, 300));
            CompetitionStateData competition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
            Assert.Equal(100101, competition.SelectedEtapeId);
            Assert.Equal(PlayerInventory.Instance.BoughtCyclistsIds.OrderBy(id => id), competition.PlayerTeam.Cyclists.Select(c => c.StaticData.CyclistId).OrderBy(id => id));
            first.Next();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == Globals.GAMEPLAY_SCENE_NAME, 300));
            Assert.Equal((int)GlobalTutorialStep.INGAME_II, PlayerProfile.Instance.GetTutorialStep());
            Assert.True(TutorialController.INGAME_TUTORIAL_II);
            // The second tutorial race opens without the welcome intro.
            Assert.False(TutorialCanvas().gameObject.activeSelf);
        }

        // After the second in-race tutorial: the career, the stages screen with its recommendations,
        // the shop's small pack free, a rider of it swapped in from the team panel, then the first
        // stage with that team; its end loads the third in-race tutorial.
        [Fact]
        public void TheSecondOutgameTutorialSwapsInTheFreePacksRiderAndLeadsToTheThirdInRaceTutorial()
        {
            TDFScreenManager menu = MenuScene(GlobalTutorialStep.OUTGAME_II, manager =>
            {
                manager.StageScreen = Stages(manager.gameObject);
                manager.ShopScreen = Shop(manager.gameObject);
            });
            EngineLoop.RunFrames(3);
            var second = (SecondOutgameTutorialScenario)menu.TutorialController.ListTutorial[1];
            Assert.Equal(0, second.CurrentStep);
            // Taps on the steps' panels: the career, its first stage and the stage's
            // recommendations, then the store.
            second.Next();
            Assert.True(EngineLoop.RunUntil(() => menu.currentScreen == menu.CareerScreen, 300));
            second.Next();
            Assert.True(EngineLoop.RunUntil(() => menu.currentScreen == menu.StageScreen, 300));
            second.Next();
            Assert.True(EngineLoop.RunUntil(() => ScreenManager.Instance.CareerStageRecommendationsPopup.gameObject.activeSelf, 300));
            Assert.Equal(100101, ScreenManager.Instance.CareerStageRecommendationsPopup.StaticData.EtapeId);
            second.Next();
            second.GoToStore();
            Assert.True(EngineLoop.RunUntil(() => second.CurrentStep == 5, 300));
            EngineLoop.RunFrames(3);

            // The small pack's card, free, opens its modal; the tutorial's tap gives the pack.
            PacksController packs = ((ShopScreen)menu.ShopScreen).packsController;
            ShopPackCardView small = packs.cardsList.Single(c => c.ShopPackItem.NameLocId == "ID_SMALL_SHOP_PACK");
            Assert.Equal(TdF.Localization.LocalizationManager.Instance.GetLocalizedString("ID_FREE").ToUpper(), small.PackPrice.text);
            small.onConfirm();
            Assert.True(EngineLoop.RunUntil(() => second.CurrentStep == 6, 300));
            second.GetNeededCyclist();
            PackOpenModalController opened = ScreenManager.Instance.PackOpenModal;
            Assert.True(EngineLoop.RunUntil(() => opened.gameObject.activeSelf, 300));
            Assert.Equal(TdF.Localization.LocalizationManager.Instance.GetLocalizedString("ID_SMALL_SHOP_PACK"), opened.Title.text);
            CyclistStaticData received = ((ShopPackReward)Get(opened, "packReward")).cyclistData;
            Assert.Equal(LeagueCategory.SILVER, received.LeagueLevel);
            Assert.Equal(CyclistType.SPRINTER, received.Type);
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.BoughtCyclistsIds.Contains(received.CyclistId), 300));
            opened.onConfirm();

            // The team panel opens over the shop; its first rider is replaced by the pack's.
            TeamController team = (TeamController)Get(menu.TeamWidget, "teamController");
            Assert.True(EngineLoop.RunUntil(() => second.CurrentStep == 8 && menu.TeamWidget.IsOpened && team.Built, 300));
            team.cardList[0].actionButton.onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => second.CurrentStep == 9, 300));
            team.replacmentController.scroller.cardPrefabList.Select(c => c.GetComponent<CyclistCardView>())
                .First(c => c != null && c.cyclistModel != null && c.cyclistModel.StaticData.CyclistId == received.CyclistId).actionButton.onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => second.CurrentStep == 10, 300));
            second.ConfirmReplacement();
            Assert.True(EngineLoop.RunUntil(() => second.CurrentStep == 11, 300));
            // The stage again, then the tap to ride.
            second.Next();
            // The stage's team, before the race.
            Assert.True(EngineLoop.RunUntil(() => menu.currentScreen == menu.StageScreen && ((StagesScreen)menu.StageScreen).draggedPanel.GetCurrentID() == 1, 600));
            second.Next();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == Globals.GAMEPLAY_SCENE_NAME, 600));
            Assert.Equal((int)GlobalTutorialStep.INGAME_III, PlayerProfile.Instance.GetTutorialStep());
            Assert.True(TutorialController.INGAME_TUTORIAL_III);
            CompetitionStateData competition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
            Assert.Equal(100101, competition.SelectedEtapeId);
            Assert.Contains(received.CyclistId, competition.PlayerTeam.Cyclists.Select(c => c.StaticData.CyclistId));
            Assert.All(competition.PlayerTeam.Cyclists, c => Assert.Contains(c.StaticData.CyclistId, PlayerInventory.Instance.BoughtCyclistsIds));
        }

        // The gameplay scene's tutorial canvas: one step panel a step of each in-race tutorial (10, 16
        // and 26), the first of the first tutorial holding the welcome intro.
        static WelcomeScreen TutorialCanvas()
        {
            GameObject canvas = Inactive("TutorialCanvas");
            TutorialUI steps = canvas.AddComponent<TutorialUI>();
            foreach ((string list, int count) in new[] { ("TutorialIngame1", 10), ("TutorialIngame2", 16), ("TutorialIngame3", 26) })
                SetField(steps, list, Enumerable.Range(1, count).Select(i => Child<IngameTutorialStepUI>(canvas, list + "Step" + i)).ToList());
            GameObject intro = ((List<IngameTutorialStepUI>)Get(steps, "TutorialIngame1"))[0].gameObject;
            WelcomeScreen welcome = Fill(Child<WelcomeScreen>(intro, "Welcome"));
            canvas.SetActive(true);
            return welcome;
        }

        // The gameplay scene of an in-race tutorial: its tutorial canvas, and the race's controller
        // and interface as Race.Run builds them; the race started.
        static GameplayController TutorialRace(out WelcomeScreen welcome)
        {
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == Globals.GAMEPLAY_SCENE_NAME, 300));
            welcome = TutorialCanvas();
            GameObject root = Inactive("GameplayController");
            GameplayController race = root.AddComponent<GameplayController>();
            race.MainCamera = new GameObject("MainCamera").AddComponent<Camera>();
            race.CyclistCamera = new GameObject("CyclistCamera").AddComponent<Camera>();
            race.ForegroundsCamera = new GameObject("ForegroundsCamera").AddComponent<Camera>();
            SetField(race, "weatherFogEffectParent", new GameObject("Fog"));
            SetField(race, "weatherParticleRainEffect", new GameObject("Rain").AddComponent<ParticleSystem>());
            SetField(race, "weatherParticleSnowEffect", new GameObject("Snow").AddComponent<ParticleSystem>());
            race.GameplayUIPrefab = Race.Interface();
            root.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => race.ScenePreparationStarted, 300));
            EngineLoop.RunFrames(2);
            race.StartGame();
            return race;
        }

        // A new player's first race is the first in-race tutorial: the welcome intro, then each
        // step's panel until the player's tap (or the race) moves it on; its end saves the step and
        // leads back to the menu, to the first outgame tutorial.
        [Fact]
        public void TheFirstInRaceTutorialWelcomesANewPlayerAndMovesOnWithHisTaps()
        {
            Assert.Equal((int)GlobalTutorialStep.INGAME_I, PlayerProfile.Instance.GetTutorialStep());
            MenuScene(GlobalTutorialStep.INGAME_I);
            GameplayController race = TutorialRace(out WelcomeScreen welcome);
            var tutorial = (GameplayControllerHandlerTutorial)race.Adaptee;
            Assert.Equal(1, tutorial.TutorialStep);
            Assert.True(((GameObject)Get(welcome, "elementToEnable")).activeSelf);
            Assert.True(EngineLoop.RunUntil(() => tutorial.TutorialStep == 2, 600));
            Assert.False(welcome.gameObject.activeInHierarchy);
            List<int> seen = new List<int>();
            int[] taps = { 2, 4, 5, 8, 10 };
            while (SceneManager.GetActiveScene().name == Globals.GAMEPLAY_SCENE_NAME)
            {
                int step = tutorial.TutorialStep;
                seen.Add(step);
                if (taps.Contains(step))
                {
                    // The step's panel waits for the tap.
                    EngineLoop.RunFrames(5);
                    Assert.Equal(step, tutorial.TutorialStep);
                    ((List<IngameTutorialStepUI>)Get(TutorialUI.Instance, "TutorialIngame1"))[step - 1].Tapped();
                }
                Assert.True(EngineLoop.RunUntil(() => tutorial.TutorialStep != step || SceneManager.GetActiveScene().name != Globals.GAMEPLAY_SCENE_NAME, 20000));
            }
            // Step 9 ends as the first rider finishes; after the tenth the race leaves.
            Assert.Equal(Enumerable.Range(2, 8), seen.Take(8));
            Assert.Equal((int)GlobalTutorialStep.OUTGAME_I_RESULT_SCREEN, PlayerProfile.Instance.GetTutorialStep());
            Assert.Equal(Globals.OUTGAME_SCENE_NAME, SceneManager.GetActiveScene().name);
        }

        // A season-1 player who has not played a daily challenge comes back to the main screen while
        // one runs: below the level the settings name the daily challenge tutorial waits; from it,
        // the tutorial starts on its first step.
        [Fact]
        public void TheMainScreenStartsTheDailyChallengeTutorialFromItsLevelWhileAChallengeRuns()
        {
            int[] levels = GameDataManager.Instance.LevelStaticData.ExpRequiredForNextLevel;
            GameDataManager.Instance.PlayerStateData.XP = levels[0];
            DailyChallengeTutorialScenario scenario = Inactive("DailyChallengeTutorial").AddComponent<DailyChallengeTutorialScenario>();
            scenario.ListTutorialSteps = Enumerable.Range(0, 9).Select(i => Fill(Child<OutgameTutorialPart>(scenario.gameObject, "Step" + i))).ToList();
            TDFScreenManager menu = MenuScene(GlobalTutorialStep.END, manager =>
            {
                manager.ShopScreen = Shop(manager.gameObject);
                MainScreen hub = Screen<MainScreen>(manager.gameObject, "Hub");
                SetField(hub, "dailyChallengeTutorialScenario", scenario);
                manager.currentScreen = manager.MainScreen = Fill(hub, 1);
            });
            Assert.True(GameDataManager.Instance.MultiplayerStateData.DailyChallengeIsOngoing());
            Assert.Equal(2, GameDataManager.Instance.PlayerStateData.Level);
            Assert.False(DailyChallengeTutorialScenario.TutorialStarted);

            // Back on the main screen at level 3.
            GameDataManager.Instance.PlayerStateData.XP = levels[1];
            menu.MainScreen.gameObject.SetActive(false);
            menu.MainScreen.gameObject.SetActive(true);
            Assert.True(DailyChallengeTutorialScenario.TutorialStarted);
            Assert.Equal(0, scenario.CurrentStep);
            Assert.True(scenario.gameObject.activeSelf);
            Assert.True(scenario.ListTutorialSteps[0].PartGameObject.activeSelf);
        }

        // A player who reaches the staff's level gets the staff table tutorial on the team screen:
        // its box moves on with taps but not on the step that needs the manager's upgrade, which
        // the manager's free upgrade then ends; the finished tutorial is kept.
        [Fact]
        public void TheStaffTableTutorialMovesOnWithTapsAndTheManagersUpgradeAndIsKeptFinished()
        {
            PlayerStateData player = GameDataManager.Instance.PlayerStateData;
            int[] xp = GameDataManager.Instance.LevelStaticData.ExpRequiredForNextLevel;
            player.GrantXP(xp[PlayerInventory.RequiredXPLevelForStaff() - 2] - player.XP, null);
            Assert.True(PlayerInventory.IsStaffAvailable());
            UpgradePopup popup = UpgradeModal();
            TDFScreenManager menu = Menu();
            menu.TeamManagment = Fill(Child<TeamManagmentScreen>(menu.gameObject, "TeamManagment"), 1);
            menu.topUI = Fill(Child<OutgameTopUIController>(menu.gameObject, "TopUI"));
            TutorialTextBox box = Fill(Child(new GameObject("TeamScreen"), "TutorialTextBox").AddComponent<TutorialTextBox>());

            // The team screen takes up the tutorial and its box shows the current step.
            Assert.True(TeamManagmentScreen.TriggerStaffTutorialIfNeeded());
            TutorialData tutorial = Tutorial.TutorialController.Instance.CurrentTutorialData;
            Assert.Equal(TutorialType.STAFF, tutorial.StaticData.TutorialType);
            box.Setup(tutorial);
            TextMeshProUGUI text = (TextMeshProUGUI)Get(box, "textLabel");
            for (int step = 0; step < 3; step++)
            {
                Assert.Equal(TdF.Localization.LocalizationManager.Instance.GetLocalizedString("ID_TUTORIAL_2_STEP_" + (step + 1)), text.text);
                box.BoxTapped();
                EngineLoop.RunFrames(1);
            }
            Assert.Equal(3, tutorial.CurrentStep);
            box.BoxTapped();
            Assert.Equal(3, tutorial.CurrentStep);

            // The manager's upgrade, free, ends it.
            TeamManagmentScreen.TryToUpgradeStaff(Locator<IStaffUpgradeService>("Staff").GetStaffData_AllowNull(StaffType.MANAGER));
            Assert.True(popup.gameObject.activeSelf);
            popup.onConfirm();
            Assert.True(tutorial.IsFinished());
            Assert.Null(Tutorial.TutorialController.Instance.CurrentTutorialData);
            EngineLoop.RunFrames(60);
            Restart();
            Assert.Null(GameDataManager.Instance.TutorialState.GetTutorialOfTypeIfNotFinished(TutorialType.STAFF));
            Assert.False(TeamManagmentScreen.TriggerStaffTutorialIfNeeded());
        }

        // After the third in-race tutorial: the daily task, a rider's training, a bike part and an
        // action, each sped up, the task's reward, a free booster put in its slot; the tutorial
        // then ends for good.
        [Fact]
        public void TheThirdOutgameTutorialTrainsUpgradesClaimsAndEquipsABoosterThenEnds()
        {
            UpgradePopup popup = UpgradeModal();
            Modal<BuyBoosterPopup>("BuyBoosterPopupModal");
            TDFScreenManager menu = MenuScene(GlobalTutorialStep.OUTGAME_III, manager =>
            {
                manager.TeamManagment = TeamScreen(manager.gameObject);
                manager.DailyTasksScreen = Fill(Screen<DailyTasksScreen>(manager.gameObject, "DailyTasksScreen"));
                // The hub, its daily challenge tutorial hidden until it is triggered.
                MainScreen hub = Screen<MainScreen>(manager.gameObject, "Hub");
                SetField(hub, "dailyChallengeTutorialScenario", Inactive("DailyChallengeTutorial").AddComponent<DailyChallengeTutorialScenario>());
                manager.currentScreen = manager.MainScreen = Fill(hub, 1);
            });
            EngineLoop.RunFrames(3);
            var third = (ThirdOutgameTutorialScenario)menu.TutorialController.ListTutorial[2];
            var team = (TeamManagmentScreen)menu.TeamManagment;
            // A tap on the step's panel moves it on.
            Action tap = () => { third.Next(); EngineLoop.RunFrames(3); };
            Func<int, bool> reaches = step => EngineLoop.RunUntil(() => third.CurrentStep == step, 300);
            CyclistStaticData sprinter = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.Type == CyclistType.SPRINTER && PlayerInventory.Instance.BoughtCyclistsIds.Contains(c.CyclistId));
            Func<RiderSelectionFilters, CyclistCardView> card = list =>
            {
                Func<CyclistCardView> shown = () => list.scroller.cardPrefabList?.Select(c => c.GetComponent<CyclistCardView>()).FirstOrDefault(c => c != null && c.cyclistModel != null && c.cyclistModel.StaticData.CyclistId == sprinter.CyclistId);
                Assert.True(EngineLoop.RunUntil(() => shown() != null, 300));
                return shown();
            };

            // The daily tasks, then the team screen's training: the sprinter's card, the popup's
            // confirm, then his card again to speed it up with the new player's own bolts.
            for (int i = 0; i < 4; i++)
                tap();
            Assert.Same(team, menu.currentScreen);
            card(team.trainingController).CardTapped();
            Assert.True(reaches(5));
            popup.onConfirm();
            Assert.True(reaches(6));
            card(team.trainingController).CardTapped();
            Assert.True(reaches(7));
            popup.onConfirm();

            // The bike: a pedal upgrade, then its speed-up.
            Assert.True(reaches(8));
            card(team.BikeScreen.bikeUpgradesManagementController).CardTapped();
            Assert.True(reaches(9));
            EngineLoop.RunFrames(3);
            var bikes = (BikeManagementController)Get(popup, "bikeManagement");
            bikes.SelectPartType(BikePartType.PEDAL);
            ((Button)Get(bikes, "upgradeButton")).onClick.Invoke();
            Assert.True(reaches(10));
            card(team.BikeScreen.bikeUpgradesManagementController).CardTapped();
            Assert.True(reaches(11));
            popup.onConfirm();

            // The sprint action, upgraded then sped up; back to the hub.
            Assert.True(reaches(12));
            tap();
            tap();
            Func<ActionCardView> sprint = () => team.ActionsLevelingController.GetComponentsInChildren<ActionCardView>().First(a => a.Data.StaticData.ActionType == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE);
            sprint().CardTapped();
            Assert.True(reaches(15));
            popup.onConfirm();
            Assert.True(reaches(16));
            sprint().CardTapped();
            Assert.True(reaches(17));
            popup.onConfirm();
            Assert.True(reaches(18));
            Assert.Same(menu.MainScreen, menu.currentScreen);

            // The daily task done and its reward claimed; then the free boosters.
            DailyTaskData task = GameDataManager.Instance.DailyTasksOfPlayer.CurrentDailyTasks[0];
            int reward = GameDataManager.Instance.RewardConfigStaticDataList.Find(r => r.Id == task.RewardId).SoftAmount;
            int soft = PlayerInventory.Instance.SoftCurrencyAmount;
            tap();
            tap();
            Assert.DoesNotContain(task, GameDataManager.Instance.DailyTasksOfPlayer.CurrentDailyTasks);
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.SoftCurrencyAmount == soft + reward, 300));
            for (int i = 0; i < 3; i++)
                tap();
            BoosterStaticData cannonball = GameDataManager.Instance.BoostersDataList.Find(b => b.BoosterType == BoosterType.BOOSTER_TYPE_1_CANNONBALL);
            string boosterLabel = ItemDatabase.Instance.GetBoosterItemsList().Find(b => b.BoosterType == BoosterType.BOOSTER_TYPE_1_CANNONBALL).label;
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.GetAmountOfItemsPlayerHas(boosterLabel) == cannonball.Pack1Quantity, 300));

            // The team panel's boosters button, then the booster dragged into the first slot.
            tap();
            Assert.True(menu.TeamWidget.IsOpened);
            menu.BoostersWidget.OpenClicked();
            Assert.True(reaches(25));
            EngineLoop.RunFrames(3);
            BoosterCardView booster = menu.BoostersWidget.GetComponentsInChildren<BoosterCardView>().First(b => b.Data.BoosterType == BoosterType.BOOSTER_TYPE_1_CANNONBALL);
            Image slot = ((BoosterSelectionWidgetButton)Get(Get(menu.BoostersWidget, "boostersController"), "selectedBoosters")).IconList[0];
            var drag = booster.Icon.GetComponent<ImageDrag>();
            var drop = new UnityEngine.EventSystems.PointerEventData(null) { position = slot.transform.position };
            drag.OnBeginDrag(drop);
            drag.OnEndDrag(drop);
            Assert.True(reaches(26));
            tap();

            // The tutorial is over, and stays so.
            Assert.False(TutorialController.IsMandatoryTutorialInProgress());
            Assert.Equal((int)GlobalTutorialStep.END, PlayerProfile.Instance.GetTutorialStep());
            Assert.True(PlayerProfile.Instance.GetTutorialFinishTicks() > 0);
            EngineLoop.RunFrames(60);
            Restart();
            Assert.Equal((int)GlobalTutorialStep.END, PlayerProfile.Instance.GetTutorialStep());
            Assert.Equal(BoosterType.BOOSTER_TYPE_1_CANNONBALL, PlayerProfile.Instance.GetSelectedBooster(1));
        }

        // The gameplay scene's pre-race loader of a head-to-head race: the teams' table, its
        // template row the player's, and its start button.
        static MatchmakingTableFiller HeadToHeadLoader()
        {
            GameObject canvas = Inactive("LoaderCanvas");
            MatchmakingTableFiller loader = Child(canvas, "MatchmakingTable").AddComponent<MatchmakingTableFiller>();
            MatchmakingElement row = Fill(Child<MatchmakingElement>(Child(loader.gameObject, "Rows"), "Row"));
            row.gameObject.AddComponent<LayoutElement>();
            loader.matchMakingElements = new List<MatchmakingElement> { row };
            SetField(loader, "isForHeadToHead", true);
            Fill(loader);
            loader.StartButton.onClick.AddListener(loader.RedirectToGame);
            canvas.SetActive(true);
            return loader;
        }

        // A player at the level that opens head-to-head meets its tutorial on the leagues screen:
        // its boxes move on with taps or with what they ask for, through a free race (the loader's
        // start, the sprint, fast-forward), its results and the tabs, to its end; Play then costs
        // stamina.
        [Fact]
        public void ANewPlayerWalksTheHeadToHeadTutorialThroughItsFreeRaceResultsAndTabs()
        {
            EventScreens.AtHeadToHeadLevel();
            PlayerStateData player = GameDataManager.Instance.PlayerStateData;
            int stamina = player.TourTickets;
            TutorialData tutorial = GameDataManager.Instance.TutorialState.GetTutorialOfType(TutorialType.ONE_ON_ONE);
            Func<int, string> textOf = step => TdF.Localization.LocalizationManager.Instance.GetLocalizedString("ID_TUTORIAL_1_STEP_" + step);
            Action<int, TutorialTextBox> shows = (step, box) =>
            {
                Assert.Equal(step, tutorial.CurrentStep);
                Assert.True(box.gameObject.activeSelf);
                Assert.Equal(textOf(step), Text(box, "textLabel"));
            };

            // The first box moves on with a tap, the second with Play, which starts the race for
            // free.
            TDFScreenManager screens = Menu();
            HeadToHeadLeaguesScreen leagues = EventScreens.Leagues(screens);
            screens.GoToLeagues();
            var leaguesBox = (TutorialTextBox)Get(leagues, "tutorialTextBox");
            Assert.True(EngineLoop.RunUntil(() => Text(leaguesBox, "textLabel") == textOf(0), 300));
            shows(0, leaguesBox);
            leaguesBox.BoxTapped();
            EngineLoop.RunFrames(1);
            shows(1, leaguesBox);
            var play = (HeadToHeadLeaguesScreenPlay)Get(leagues, "headToHeadLeaguesScreenPlay");
            Assert.True(EngineLoop.RunUntil(play.IsRivalSelected, 600));
            play.PlayTapped();
            Assert.Equal(2, tutorial.CurrentStep);
            Assert.Equal(stamina, player.TourTickets);

            // The loader's box waits for its start; in the race, the sprint moves the step on,
            // and fast-forward changes nothing before its own step, which it moves on.
            GameplayController race = Race.Prepare(true);
            MatchmakingTableFiller loader = HeadToHeadLoader();
            EngineLoop.RunFrames(1);
            Assert.True(EngineLoop.RunUntil(() => loader.StartButton.enabled, 600));
            shows(2, (TutorialTextBox)Get(loader, "tutorialTextBox"));
            loader.StartButton.onClick.Invoke();
            EngineLoop.RunFrames(1);
            InGameOverlayUIController overlay = GameplayUI.Instance.OverlayUI;
            var raceBox = (TutorialTextBox)Get(overlay, "tutorialTextBox");
            shows(3, raceBox);
            InGameActionSelectionController selection = GameplayUI.Instance.ActionSelection;
            Func<InGameActionButton> sprint = () => selection.ListActionButtons.Find(b => b.Action == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE && b.IsVisible);
            Assert.True(EngineLoop.RunUntil(() => sprint() != null, 600));
            sprint().OnClick();
            EngineLoop.RunFrames(1);
            shows(4, raceBox);
            overlay.FastForwardTapped();
            Assert.Equal(1f, race.GetFastForwardingSpeed());
            raceBox.BoxTapped();
            EngineLoop.RunFrames(1);
            shows(5, raceBox);
            raceBox.BoxTapped();
            EngineLoop.RunFrames(1);
            shows(6, raceBox);
            overlay.FastForwardTapped();
            Assert.Equal(7, tutorial.CurrentStep);
            // The box, hiding, set the speed back to 1; two taps race at 4.
            EngineLoop.RunFrames(40);
            Assert.False(raceBox.gameObject.activeSelf);
            overlay.FastForwardTapped();
            overlay.FastForwardTapped();
            Assert.Equal(4f, race.GetFastForwardingSpeed());
            Assert.True(EngineLoop.RunUntil(() => race.Finished, 20000));
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.HEAD_TO_HEAD);

            // Back on the leagues screen, the results popup's box waits for its close; then the
            // tabs unlock and each step that asks for one moves on as it opens; taps end it.
            screens = Menu();
            AbstractScreen main = screens.currentScreen;
            leagues = EventScreens.Leagues(screens);
            screens.Change(leagues);
            ResultPopup popup = ScreenManager.Instance.ResultPopup;
            Assert.True(EngineLoop.RunUntil(() => popup.gameObject.activeSelf, 600));
            shows(7, (TutorialTextBox)Get(popup, "tutorialTextBox"));
            popup.CustomClose();
            leaguesBox = (TutorialTextBox)Get(leagues, "tutorialTextBox");
            Assert.True(EngineLoop.RunUntil(() => Text(leaguesBox, "textLabel") == textOf(8), 600));
            var taps = new (string tab, Action tap)[]
            {
                ("headToHeadLeaguesScreenPlayButton", leagues.PlayButtonTapped), (null, leaguesBox.BoxTapped),
                ("leaguesScreenLeaguesInfoButton", leagues.LeaguesButtonTapped), ("headToHeadLeaguesScreenRivalsButton", leagues.RivalsButtonTapped),
                ("leaguesScreenGlobalsRankingButton", leagues.BestButtonTapped), (null, leaguesBox.BoxTapped), (null, leaguesBox.BoxTapped), (null, leaguesBox.BoxTapped)
            };
            for (int step = 8; step < 16; step++)
            {
                shows(step, leaguesBox);
                (string tab, Action tap) = taps[step - 8];
                Assert.True(tab == null || ((Button)Get(leagues, tab)).gameObject.activeSelf);
                tap();
                EngineLoop.RunFrames(1);
            }
            Assert.True(tutorial.IsFinished());
            Assert.False(leaguesBox.gameObject.activeSelf);

            // The screen keeps the tutorial it opened with until it is left: opened again, its
            // Play costs stamina.
            screens.Change(main);
            Assert.True(EngineLoop.RunUntil(() => main.gameObject.activeSelf && EventScreens.LeaguesReady(), 600));
            screens.GoToLeagues();
            Assert.True(EngineLoop.RunUntil(() => leagues.gameObject.activeInHierarchy, 300));
            play = (HeadToHeadLeaguesScreenPlay)Get(leagues, "headToHeadLeaguesScreenPlay");
            Assert.True(EngineLoop.RunUntil(play.IsRivalSelected, 600));
            play.PlayTapped();
            Assert.Equal(stamina - GameDataManager.Instance.HeadToHeadStaticData.GameplayPlaypassCost, player.TourTickets);
        }
    }
}
