using System;
using System.Collections.Generic;
using System.Linq;
using Selrolor.TdF;
using TdF.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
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
            End(previousHome);
        }

        // A rider card as its prefab holds it.
        static GameObject Card()
        {
            var card = new GameObject("CyclistCard", typeof(RectTransform));
            card.SetActive(false);
            Fill(card.AddComponent<CyclistCardView>());
            return card;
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
            GameObject menu = Inactive("ScreenManager");
            var manager = menu.AddComponent<TDFScreenManager>();
            manager.screenList = new AbstractScreen[0];
            manager.currentScreen = manager.MainScreen = Screen<AbstractScreen>(menu, "MainScreen");
            var wheel = Child(menu, "WheelOfFortuneScreen");
            wheel.AddComponent<Selrolor.WheelOfFortune.WheelOfFortune>();
            Fill(manager.WheelOfFortuneScreen = wheel.AddComponent<Selrolor.TdF.WheelOfFortuneScreen>());
            Fill(manager.topUI = Screen<MainHUD>(menu, "TopUI"));
            manager.LoadingScreen = new GameObject("Loading");
            manager.AnimatorFade = menu.AddComponent<Animator>();
            Fill(manager.TeamWidget = Screen<TeamSelectionWidget>(menu, "TeamWidget"));
            CardsScroller riders = ((TeamController)Get(manager.TeamWidget, "teamController")).replacmentController.scroller;
            Fill(riders);
            riders.cardPrefab = Card();
            Fill(manager.BoostersWidget = Screen<BoosterSelectionWidget>(menu, "BoostersWidget"));
            screens?.Invoke(manager);

            TutorialController tutorial = manager.TutorialController = Screen<TutorialController>(menu, "Tutorial");
            manager.Tutorial = tutorial.gameObject;
            tutorial.EnabledTutorial = true;
            tutorial.ListTutorial = new List<AbstractOutgameTutorialScenario>();
            tutorial.TutorialResultsPopup = ModalManager.Instance.GetModal<TutorialResultsPopup>("TutorialResultsPopupModal");
            Scenario<FirstOutgameTutorialScenario>(tutorial, 3);
            Scenario<SecondOutgameTutorialScenario>(tutorial, 15);
            Scenario<ThirdOutgameTutorialScenario>(tutorial, 27);
            foreach (var field in typeof(TDFScreenManager).GetFields().Where(f => f.FieldType == typeof(AbstractScreen) && f.GetValue(manager) == null))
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
            int soft = PlayerInventory.Instance.SoftCurrencyAmount;
            results.CustomClose();
            Assert.True(EngineLoop.RunUntil(() => !results.gameObject.activeSelf, 300));
            Assert.Equal((int)GlobalTutorialStep.OUTGAME_I, PlayerProfile.Instance.GetTutorialStep());
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.SoftCurrencyAmount == soft + 500, 300));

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
        }
    }
}
