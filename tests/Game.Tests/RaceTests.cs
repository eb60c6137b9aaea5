using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Selrolor.TdF;
using Selrolor.FenvaLin;
using TdF.Player;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    [Collection("Engine")]
    public class RaceTests
    {
        // Globals.GROUPS_SPLITTING_GAP and GROUPS_MERGING_GAP.
        const float SplittingGap = 9f;
        const float MergingGap = 6f;

        static string MapText(string name)
        {
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "Resources", "Data", "Maps", name + ".xml"));
        }

        [Fact]
        public void TheRoadOfAStageMapClimbsAndDescendsAsItsTilesSay()
        {
            Fresh("race");

            // The mountain stage: flat, a light then a hard climb, a descent, flat, a long climb.
            MapRoad road = new MapRoad(MapText("stage_mountain"), 10f);
            Assert.Equal(150, road.LengthInTiles);
            Assert.Equal(MapRoadType.FLAT, road.GetRoadType(5));
            Assert.Equal(MapRoadType.LIGHT_ASC_BEGIN, road.GetRoadType(20));
            Assert.Equal(MapRoadType.LIGHT_ASC, road.GetRoadType(30));
            Assert.Equal(MapRoadType.LIGHT_ASC_END, road.GetRoadType(39));
            Assert.Equal(MapRoadType.HARD_ASC, road.GetRoadType(45));
            Assert.Equal(MapRoadType.HARD_DESC, road.GetRoadType(65));
            Assert.Equal(MapRoadType.LIGHT_DESC, road.GetRoadType(80));
            Assert.Equal(MapRoadType.HARD_ASC, road.GetAverageRoadType(50));
            Assert.Equal(MapRoadType.HARD_DESC, road.GetAverageRoadType(68));
            Assert.Equal(MapRoadType.FLAT, road.GetAverageRoadType(10));

            Assert.Equal(MapRoad.HARD_SLOPE_DEGREES, road.GetRoadTilt(45 * 10f + 5f));
            Assert.Equal(-MapRoad.HARD_SLOPE_DEGREES, road.GetRoadTilt(65 * 10f + 5f));
            Assert.Equal(0f, road.GetRoadHeight(200f));
            float lightClimb = 20 * 10f * Mathf.Tan(MapRoad.LIGHT_SLOPE_DEGREES * Mathf.Deg2Rad);
            Assert.Equal(lightClimb, road.GetRoadHeight(400f), 3);
            Assert.True(road.GetRoadHeight(600f) > road.GetRoadHeight(400f));
            Assert.True(road.GetRoadHeight(900f) < road.GetRoadHeight(600f));
            Assert.True(road.GetRoadHeight(1500f) > road.GetRoadHeight(900f));

            // The flat stage stays flat all along.
            MapRoad flat = new MapRoad(MapText("stage_flat"), 10f);
            for (int tile = 0; tile < flat.LengthInTiles; tile++)
                Assert.Equal(MapRoadType.FLAT, flat.GetAverageRoadType(tile));
            Assert.Equal(0f, flat.GetRoadHeight(1499f));
        }

        [Fact]
        public void GatesScoreByPlace()
        {
            Assert.Equal(20, GatePoints.Sprint(EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT, false, EtapeFinishType.ETAPE_FINISH_FLAT, 0));
            Assert.Equal(1, GatePoints.Sprint(EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT, false, EtapeFinishType.ETAPE_FINISH_FLAT, 14));
            Assert.Equal(0, GatePoints.Sprint(EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT, false, EtapeFinishType.ETAPE_FINISH_FLAT, 15));
            Assert.Equal(50, GatePoints.Sprint(EtapeGateType.GATE_TYPE_FINISH_LINE, true, EtapeFinishType.ETAPE_FINISH_FLAT, -1));
            Assert.Equal(20, GatePoints.Sprint(EtapeGateType.GATE_TYPE_FINISH_LINE, true, EtapeFinishType.ETAPE_FINISH_HIGH_MOUNTAIN, 0));
            Assert.Equal(0, GatePoints.Sprint(EtapeGateType.GATE_TYPE_MOUNTAIN_1, false, EtapeFinishType.ETAPE_FINISH_FLAT, 0));
            Assert.Equal(20, GatePoints.Mountain(EtapeGateType.GATE_TYPE_MOUNTAIN_HC, 0));
            Assert.Equal(3, GatePoints.Mountain(EtapeGateType.GATE_TYPE_MOUNTAIN_2, 1));
            Assert.Equal(0, GatePoints.Mountain(EtapeGateType.GATE_TYPE_MOUNTAIN_4, 1));
            Assert.Equal(0, GatePoints.Mountain(EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT, 0));
        }

        [Fact]
        public void GroupsFormAndSplitByPosition()
        {
            // Riders front to back: two escapees, a bunch of four, one dropped rider.
            float[] positions = { 150f, 149f, 100f, 99f, 97f, 96.5f, 70f };
            int[] groups = GroupFormation.Form(positions, new bool[7], SplittingGap, MergingGap);
            Assert.Equal(new[] { 0, 0, 1, 1, 1, 1, 2 }, groups);
            int peloton = GroupFormation.PelotonIndex(groups);
            Assert.Equal(1, peloton);
            Assert.Equal(GroupType.ECHAPE, GroupFormation.TypeOf(0, peloton, 149f, 100f, SplittingGap));
            Assert.Equal(GroupType.PELOTON, GroupFormation.TypeOf(1, peloton, 96.5f, 100f, SplittingGap));
            Assert.Equal(GroupType.LAGGERS, GroupFormation.TypeOf(2, peloton, 70f, 100f, SplittingGap));

            // A gap of 7: riders who rode together stay together (splitting gap 9), riders apart
            // do not join (merging gap 6).
            float[] stretched = { 100f, 93f };
            Assert.Equal(new[] { 0, 0 }, GroupFormation.Form(stretched, new[] { false, true }, SplittingGap, MergingGap));
            Assert.Equal(new[] { 0, 1 }, GroupFormation.Form(stretched, new[] { false, false }, SplittingGap, MergingGap));
        }

        [Fact]
        public void AnAiNetworkReadFromItsEncogTextComputesItsOutputs()
        {
            // Two inputs and a bias feeding one sigmoid output (layers are listed output first).
            string eg = "encog,BasicNetwork,java,3.0.0,1,0\n[BASIC]\n[BASIC:NETWORK]\ninputCount=2\nlayerCounts=1,3\n" +
                "layerFeedCounts=1,2\nweightIndex=0,3\nweights=2,-2,0.5\n[BASIC:ACTIVATION]\n\"org.encog.engine.network.activation.ActivationSigmoid\"\n";
            BasicNetworkContainer network = EgReader.LoadNeuralNetwork(eg);
            Assert.Equal(new[] { true, true }, network.InputsList);
            double[] output = new double[1];
            network.BasicNetwork.Compute(new[] { 1d, 0.5d }, output);
            Assert.Equal(1d / (1d + Math.Exp(-1.5d)), output[0], 6);

            DownloadedEncogData.SaveNeuralNetwork("tdf2016_static_cyclist_strategy_escape", network);
            Assert.Same(network, DownloadedEncogData.GetNeuralNetwork("tdf2016_static_cyclist_strategy_escape"));
            Assert.Null(EgReader.LoadNeuralNetwork(string.Empty));
        }

        // The whole race, set up as the game does: the start, the career's stage launched from the
        // stages screen, the gameplay scene's GameplayController.
        [Fact]
        public void ACareerStageRunsThroughTheFrameLoopFromStartToFinish()
        {
            Started("race");
            GameDataManager data = GameDataManager.Instance;

            // The career: the selected competition started with a team, its first stage launched.
            CompetitionStateData competition = Race.StartCompetition(new TeamData(data.TeamsStaticDataList.Last(), false, false));
            Race.Screen<StagesScreen>().toGame(1);
            GameplayController race = Race.Run();

            // The road is the first stage's, with its gates and the finish.
            EtapeData stage = competition.EtapesDataList[0];
            Map map = race.Map;
            Assert.Same(stage, map.EtapeData);
            Assert.Equal(stage.EtapeGatesData.Count(g => g.StaticData.Type != EtapeGateType.GATE_TYPE_START_LINE), map.Gates.Count);

            // Every rider crossed every gate, in order of time, and the finish scored the winner.
            foreach (Gate gate in map.Gates)
            {
                Assert.Equal(race.Cyclists.Count, gate.Data.Ranking.Distinct().Count());
                for (int i = 1; i < gate.Data.CyclistsTime.Count; i++)
                    Assert.True(gate.Data.CyclistsTime[i] >= gate.Data.CyclistsTime[i - 1]);
            }
            Cyclist winner = race.GetCyclistById(map.LastGateData.Ranking[0]);
            Assert.True(winner.VirtualSprintPoints >= GatePoints.Sprint(EtapeGateType.GATE_TYPE_FINISH_LINE, true, stage.StaticData.FinishType, 0));
            Cyclist[] general = Singleton<StatisticsHelper>.Instance.TimeRanking;
            Assert.Same(winner, general[0]);
            Assert.True(general.Zip(general.Skip(1), (a, b) => a.VirtualTotalTime <= b.VirtualTotalTime).All(ok => ok));
            Assert.Equal(winner.VirtualTotalTime, winner.Data.TotalTime);
            Assert.Equal(stage.StaticData.EtapeId, competition.LastPlayedGameplayStage);
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.STAGE);
            EngineLoop.Reset();
        }

        // Past his first season, a flat career stage can draw the peloton speed-up scenario: the
        // four strongest AI teams' executors push to the front until 75% of the stage, their plan
        // revalidated every 2 seconds. A revalidation keeps the action already running.
        [Fact]
        public void APelotonSpeedUpRiderKeepsHisActionAcrossRevalidations()
        {
            Started("race");
            PlayerProfile.Instance.SetSeasonNumber(2);
            Race.StartCompetition(new TeamData(GameDataManager.Instance.TeamsStaticDataList.Last(), false, false));
            Race.Screen<StagesScreen>().toGame(1);
            // The race's random draws set as those of a race that draws the big scenario.
            UnityEngine.Random.InitState(1);
            GameplayController race = Race.Prepare();
            Assert.Equal(ScenarioType.FLAT_PELOTON_SPEED_UP, race.ScenarioType);
            race.StartGame();
            race.SetFastForwardingSpeed(4f);
            Assert.True(EngineLoop.RunUntil(() => race.Cyclists.Exists(c => c.ExecutorStrategy is CyclistScenarioPelotonSpeedUpStrategyHandler), 300));
            Cyclist rider = race.Cyclists.Find(c => c.ExecutorStrategy is CyclistScenarioPelotonSpeedUpStrategyHandler);

            // Past every rider's random escape point (at most 40%), before the finale.
            Assert.True(EngineLoop.RunUntil(() => rider.Position.x > 0.45f * race.Map.LengthInSceneValue, 20000));
            rider.ExecutorStrategy.RevalidateAction();
            CyclistState running = rider.State;
            rider.ExecutorStrategy.RevalidateAction();
            Assert.Same(running, rider.State);
            Assert.Equal(CyclistActionType.GROUP_REACH_FRONT, rider.State.GetActionType());
            EngineLoop.Reset();
        }
    }

    /// <summary>
    /// The set-up the race tests share once the start reached the main menu: after a launch, the
    /// gameplay scene's controller as the scene holds it, its race run from start to end.
    /// </summary>
    static class Race
    {
        /// <summary>
        /// The career's selected competition, its stages built as the careers list builds them,
        /// started with the team.
        /// </summary>
        public static CompetitionStateData StartCompetition(TeamData team)
        {
            GameDataManager.Instance.CareerStateData.InitInside();
            CompetitionStateData competition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
            competition.InitializeWithTeam(team, true);
            return competition;
        }

        /// <summary>
        /// A screen's component on an inactive object, its serialized fields set.
        /// </summary>
        public static T Screen<T>(params (string, object)[] fields) where T : Component
        {
            GameObject screen = new GameObject(typeof(T).Name);
            screen.SetActive(false);
            T component = screen.AddComponent<T>();
            foreach ((string name, object value) in fields)
                StartScene.SetField(component, name, value);
            return component;
        }

        /// <summary>
        /// The launched race: the gameplay scene loads, its controller prepares the stage, and the
        /// race runs fast-forwarded until every rider has finished. With the interface, the scene's
        /// prefab is built; started runs once the race has started.
        /// </summary>
        public static GameplayController Run(bool withInterface = false, Action<GameplayController> started = null)
        {
            GameplayController race = Prepare(withInterface);
            race.StartGame();
            started?.Invoke(race);
            race.SetFastForwardingSpeed(4f);
            Assert.True(EngineLoop.RunUntil(() => race.Finished, 20000));
            return race;
        }

        /// <summary>
        /// The gameplay scene loaded after a launch, its controller (and the interface) built as
        /// the scene holds them, the stage prepared and not yet started.
        /// </summary>
        public static GameplayController Prepare(bool withInterface = false)
        {
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == Globals.GAMEPLAY_SCENE_NAME, 300));
            GameObject root = new GameObject("GameplayController");
            root.SetActive(false);
            GameplayController race = root.AddComponent<GameplayController>();
            race.MainCamera = new GameObject("MainCamera").AddComponent<Camera>();
            race.CyclistCamera = new GameObject("CyclistCamera").AddComponent<Camera>();
            race.ForegroundsCamera = new GameObject("ForegroundsCamera").AddComponent<Camera>();
            StartScene.SetField(race, "weatherFogEffectParent", new GameObject("Fog"));
            StartScene.SetField(race, "weatherParticleRainEffect", new GameObject("Rain").AddComponent<ParticleSystem>());
            StartScene.SetField(race, "weatherParticleSnowEffect", new GameObject("Snow").AddComponent<ParticleSystem>());
            race.GameplayUIPrefab = withInterface ? Interface() : null;
            root.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => race.ScenePreparationStarted, 300));
            EngineLoop.RunFrames(2);
            return race;
        }

        /// <summary>
        /// The gameplay scene's interface prefab: the action selection with its notifications and
        /// booster buttons, the overlay with its minimap, group markers and objectives, each panel
        /// the code shows and hides holding its part (the gap labels, the autoplay button, the
        /// action container, the minimap), and the results screen of the multiplayer modes.
        /// </summary>
        public static GameObject Interface()
        {
            GameObject prefabs = Inactive("Prefabs");
            GameplayUI ui = Part<GameplayUI>(prefabs, "GameplayUI");
            ui.ActionSelection = Part<InGameActionSelectionController>(ui.gameObject, "ActionSelection");
            ui.ActionSelection.PrefabBoosterButton = Fill(Part<InGameBoosterButton>(prefabs, "BoosterButton")).gameObject;
            InGameCyclistNameBubble bubble = Part<InGameCyclistNameBubble>(prefabs, "NameBubble");
            bubble.RectTransform = (RectTransform)bubble.transform;
            ui.ActionSelection.CyclistNameBubblePrefab = Fill(bubble).gameObject;
            InGameActionButton action = Part<InGameActionButton>(prefabs, "ActionButton");
            action.RectTransform = (RectTransform)action.transform;
            ui.ActionSelection.PrefabActionButton = Fill(action).gameObject;
            ui.ActionSelection.RectTransformActionContainer = Child<RectTransform>(Child(Child(ui.ActionSelection.gameObject, "ActionsPanel"), "Actions"), "ActionContainer");
            StartScene.SetField(ui.ActionSelection, "autoplayButtonBackground", Child<Image>(Child(ui.ActionSelection.gameObject, "AutoplayButton"), "Background"));
            Fill(ui.ActionSelection);
            // The action buttons and their outlines are made by the selection at the start.
            ui.ActionSelection.ListActionButtons = new System.Collections.Generic.List<InGameActionButton>();
            ui.ActionSelection.ListActionButtonsOutlines = new System.Collections.Generic.List<GameObject>();
            ui.OverlayUI = Part<InGameOverlayUIController>(ui.gameObject, "Overlay");
            ui.OverlayUI.PrefabPeloton = Fill(Part<InGameGroupUIController>(prefabs, "Group")).gameObject;
            ui.OverlayUI.PrefabPin = Fill(Part<TopologyPinController>(prefabs, "Pin")).gameObject;
            ui.OverlayUI.InGameObjectivePrefab = Fill(Part<InGameObjectives>(prefabs, "Objective")).gameObject;
            ui.OverlayUI.MiniMap = Part<MiniMap>(Child(ui.OverlayUI.gameObject, "MiniMapPanel"), "MiniMap");
            foreach (string gap in new[] { "LabelDistanceGroupAhead", "LabelDistanceGroupBehind" })
                StartScene.SetField(ui.OverlayUI, gap, Child<TMPro.TextMeshProUGUI>(Child(Child(ui.OverlayUI.gameObject, gap + "Panel"), "Gap"), gap));
            foreach (string sliderButton in new[] { "ButtonSFX", "ButtonMusic" })
            {
                SliderButton button = Fill(Part<SliderButton>(ui.OverlayUI.gameObject, sliderButton));
                button.gameObject.AddComponent<Button>();
                StartScene.SetField(ui.OverlayUI, sliderButton, button);
            }
            Fill(ui.OverlayUI);
            ResultScreen results = Scene.Screen<ResultScreen>(prefabs, "Results");
            results.ResultPrefab = Fill(Part<ResultController>(prefabs, "Result")).gameObject;
            RankingController ranking = Part<RankingController>(prefabs, "Ranking");
            ranking.DetailPrefab = Fill(Part<RankingDetailContainer>(prefabs, "RankingRow")).gameObject;
            results.RankingPrefab = Fill(ranking).gameObject;
            ui.ResultsPrefab = Fill(results).gameObject;
            // The results' tabs are buttons.
            foreach (SliderButton tab in prefabs.GetComponentsInChildren<SliderButton>(true))
                if (tab.GetComponent<Button>() == null)
                    tab.gameObject.AddComponent<Button>();
            return ui.gameObject;
        }

        // A UI object of the prefab with its component.
        static T Part<T>(GameObject parent, string name) where T : Component
        {
            return Child(parent, name).AddComponent<T>();
        }

        /// <summary>
        /// The player's best place at the finish (1: a stage won).
        /// </summary>
        public static int BestPlace(GameplayController race)
        {
            return race.Map.LastGateData.Ranking.FindIndex(id => race.PlayerCyclists.Exists(c => c.AssignedId == id)) + 1;
        }

        /// <summary>
        /// The race leaves for the menus, which open on the given screen.
        /// </summary>
        public static void BackToMenu(TDFScreenManager.ScreenToRedirectType screen)
        {
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == Globals.OUTGAME_SCENE_NAME, 300));
            Assert.Equal(screen, TDFScreenManager.SCREEN_TO_REDIRECT);
        }
    }
}
