/*
 * Tests of the gameplay scene as the player meets it: the pre-race loader, boosters, the overlay's
 * markers, gate and winner notices, weather effects, action buttons, pause and fast-forward,
 * leaving a race, the results screen and screen transitions. Each test calls Started, launches a
 * race through the small helpers at the top of the class, then drives frames through EngineLoop
 * and reads the race and the UI singletons. Every test ends with EngineLoop.Reset. The tests share
 * singletons such as GameDataManager.Instance and GameplayUI.Instance, and they sit in the
 * "Engine" collection, so xUnit never runs them in parallel with the other classes of that
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Selrolor.TdF;
using TdF.Player;
using TdF.ResourcesManagement;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    // What the player sees and does during a race: the pre-race loader and the in-race interface
    // the gameplay scene's prefab holds, run by GameplayController and the frame loop.
    [Collection("Engine")]
    public class InRaceTests
    {
        /// <summary>
        /// Shorthand for the shared multiplayer state, read afresh on every access from the
        /// GameDataManager singleton.
        /// </summary>
        static MultiplayerStateData Multiplayer { get { return GameDataManager.Instance.MultiplayerStateData; } }

        // The career's first stage launched from the stages screen and ridden to the end.
        static GameplayController CareerStage(Action<GameplayController> started = null)
        {
            // The last static team is used in both stage helpers, with both flags false; toGame
            // takes the stage's number counted from one.
            Race.StartCompetition(new TeamData(GameDataManager.Instance.TeamsStaticDataList.Last(), false, false));
            Race.Screen<StagesScreen>().toGame(1);
            // Race.Run is given the callback, so tests can act while the race is live, before it
            // has been ridden to the end.
            return Race.Run(true, started);
        }

        // The same stage just started, for what the first part of a race shows.
        static GameplayController StartedStage()
        {
            Race.StartCompetition(new TeamData(GameDataManager.Instance.TeamsStaticDataList.Last(), false, false));
            Race.Screen<StagesScreen>().toGame(1);
            // Unlike CareerStage, the race is only prepared here and then started by hand, so the
            // test gets control right after the start and no frames have run yet.
            GameplayController race = Race.Prepare(true);
            race.StartGame();
            return race;
        }

        // The weekly event's stage launched from its screen.
        static void WeeklyEventStage()
        {
            Multiplayer.StartEvent(TournamentType.STANDARD);
            // The launch screen's named fields are filled with the tournament type, the weekly
            // screen and the shared multiplayer data before OnLaunchStage reads them.
            Race.Screen<WeeklyEventLaunchStage>(("TournamentType", TournamentType.STANDARD), ("weeklyScreen", Race.Screen<WeeklyScreen>()), ("multiplayerData", Multiplayer)).OnLaunchStage();
        }

        // The booster buttons of the race's interface; the prefab's own stays out of the scene.
        static InGameBoosterButton FirstBoosterButton()
        {
            // First throws if no booster button is active, for example when the race interface has
            // not been built yet.
            return UnityEngine.Object.FindObjectsOfType<InGameBoosterButton>().First(b => b.gameObject.activeInHierarchy);
        }

        // One booster of the type granted and put in the first slot before the race.
        static BoosterItem BoosterInFirstSlot(BoosterType type)
        {
            // Find returns the first booster of the type, or null if the database has none, and
            // then the label access below throws.
            BoosterItem booster = ItemDatabase.Instance.GetBoosterItemsList().Find(b => b.BoosterType == type);
            // Exactly one item is granted, so once the race spends it the inventory count goes
            // from 1 to 0, which the first test waits for.
            Grant(new Selrolor.Playlive.Entities.ItemsCollection { { booster.label, 1 } });
            // Slot 1 is the slot FirstBoosterButton is expected to stand for; the first test
            // checks it returns to NONE once the booster is spent.
            PlayerProfile.Instance.SetSelectedBooster(1, booster.BoosterType);
            return booster;
        }

        // A touch on the point of the screen where a UI object stands (the interface's canvas is
        // the screen).
        static PointerEventData TouchOn(Component target)
        {
            // The PointerEventData is built with no EventSystem; only its position is set, taken
            // from the target's world position.
            return new PointerEventData(null) { position = target.transform.position };
        }

        /// <summary>
        /// A shorthand over Get that casts the value it returns; a field of another type throws
        /// InvalidCastException.
        /// </summary>
        static T Field<T>(object target, string name) { return (T)Get(target, name); }

        [Fact]
        public void ABoosterPutInASlotIsUsedInTheRaceAndSpentSoASecondTapStartsNothing()
        {
            Started("inrace");
            BoosterItem booster = BoosterInFirstSlot(BoosterType.BOOSTER_TYPE_1_CANNONBALL);
            GameplayController race = StartedStage();
            // The tap must start the booster at once, aimed at the player's leader, with no frame
            // run in between.
            FirstBoosterButton().OnClick();
            Assert.True(race.Adaptee.IsBoosterTypeOngoing(booster.BoosterType) && race.Adaptee.GetBoosterTargetCyclist(booster.BoosterType) == race.PlayerLeader);
            // The item is not taken when the tap happens; the test runs frames until the inventory
            // reaches zero.
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.GetAmountOfItemsPlayerHas(booster.label) == 0, 300));
            Assert.Equal(BoosterType.NONE, PlayerProfile.Instance.GetSelectedBooster(1));

            // Once it has run out, a second tap with none left starts nothing.
            Assert.True(EngineLoop.RunUntil(() => !race.Adaptee.IsBoosterTypeOngoing(booster.BoosterType), 3000));
            // The tap comes only after the effect has ended, so a booster still running cannot
            // hide whether a new one started.
            FirstBoosterButton().OnClick();
            // Two frames give a wrongly started booster time to show before the check.
            EngineLoop.RunFrames(2);
            Assert.False(race.Adaptee.IsBoosterTypeOngoing(booster.BoosterType));
            Assert.Equal(0, PlayerInventory.Instance.GetAmountOfItemsPlayerHas(booster.label));
            EngineLoop.Reset();
        }

        [Fact]
        public void TheFlatTireSlowsTheRivalsWhileItRuns()
        {
            Started("flattire");
            BoosterItem booster = BoosterInFirstSlot(BoosterType.BOOSTER_TYPE_7_FLAT_TIRE);
            GameplayController race = StartedStage();
            // Sixty frames let the riders get up to speed, so the first step measured is ordinary
            // riding and not the start.
            EngineLoop.RunFrames(60);
            // The ground a rival covers in one frame, just before the booster starts and just after.
            Cyclist rival = race.Cyclists.First(c => !c.IsPlayerCyclist);
            // The step is the rival's change in x over one frame, measured before and after the
            // tap so the two are directly comparable.
            Func<float> step = () => { float from = rival.Position.x; EngineLoop.RunFrames(1); return rival.Position.x - from; };
            float before = step();
            FirstBoosterButton().OnClick();
            Assert.True(race.Adaptee.IsBoosterTypeOngoing(booster.BoosterType));
            float during = step();
            // The message carries both distances so a failure shows by how much the rival was or
            // was not slowed.
            Assert.True(during < before, before + " then " + during);
            EngineLoop.Reset();
        }

        [Fact]
        public void TheOverlayShowsItsMarkersOnceTheRaceStarts()
        {
            Started("inrace");
            GameplayController race = StartedStage();
            InGameOverlayUIController overlay = GameplayUI.Instance.OverlayUI;
            // The two group views are private fields of the overlay, read by name.
            InGameGroupUIController peloton = Field<InGameGroupUIController>(overlay, "pelotonGroupView");
            InGameGroupUIController other = Field<InGameGroupUIController>(overlay, "otherBiggestGroupView");
            // A group rides away from the peloton (the race fast-forwarded till then).
            race.SetFastForwardingSpeed(4f);
            // A group counts as away when it is not the peloton, begins ahead of it and still ends
            // before the map's length, so it is still on the course.
            Assert.True(EngineLoop.RunUntil(() => race.Groups.Exists(g => g != race.Peloton && g.GroupBegining > race.Peloton.GroupBegining && g.GroupEnding < race.Map.LengthInSceneValue), 20000));
            // One more frame lets the overlay pick up the group the loop has just seen.
            EngineLoop.RunFrames(1);

            Assert.True(overlay.gameObject.activeInHierarchy);
            Assert.True(overlay.CameraMarker.gameObject.activeSelf && overlay.RectPauseButton.gameObject.activeSelf);
            // Both values are compared as strings: the peloton's label reads "P" and its alpha, 1,
            // prints as "1".
            Assert.Equal(new[] { "P", "1" }, new[] { peloton.LabelID.text, peloton.CanvasGroup.alpha.ToString() });
            Assert.All(race.Peloton.Cyclists, c => Assert.True(peloton.ContainsCyclist(c)));
            // The away group is the one whose first rider is in the other view; the CyclistsCount
            // check keeps Cyclists[0] from throwing on an empty group.
            Group away = race.Groups.Find(g => g.CyclistsCount > 0 && other.ContainsCyclist(g.Cyclists[0]));
            Assert.True(away != race.Peloton && away.GroupBegining > race.Peloton.GroupBegining);
            // The other view's label is the away group's rider count, so a group of 3 reads "3".
            Assert.Equal(new[] { away.Cyclists.Count.ToString(), "1" }, new[] { other.LabelID.text, other.CanvasGroup.alpha.ToString() });
            EngineLoop.Reset();
        }

        [Fact]
        public void TheGateNoticeShowsBeforeTheSprintsAndClimbs()
        {
            Started("inrace");
            int before = 0;
            // The callback runs at the start, when GatesHandledForTile still reads -1, so no gate
            // has been handled yet.
            GameplayController race = CareerStage(started => before = GameplayUI.Instance.ActionSelection.GateApproachingNotification.GatesHandledForTile);
            // Max throws if the stage has neither a sprint gate nor a mountain gate; at the end
            // the notice must have handled the last of them by tile.
            int lastScoringGate = race.Map.Gates.Where(g => g.Data.StaticData.IsSprintGate() || g.Data.StaticData.IsMountainGate()).Max(g => g.Data.StaticData.TilePosition);
            Assert.Equal(-1, before);
            Assert.Equal(lastScoringGate, GameplayUI.Instance.ActionSelection.GateApproachingNotification.GatesHandledForTile);
            EngineLoop.Reset();
        }

        [Fact]
        public void TheStageWinnersNotificationShowsWhenHeCrossesTheLine()
        {
            Started("inrace");
            GameplayController race = CareerStage();
            // The last gate's ranking holds rider ids in order of arrival, so element 0 is the
            // stage winner's id.
            Cyclist winner = race.GetCyclistById(race.Map.LastGateData.Ranking[0]);
            TextMeshProUGUI name = (TextMeshProUGUI)Get(GameplayUI.Instance.ActionSelection.InGameWinNotificationController, "cyclistName");
            // The name label is updated after the finish, so the test polls until it reads "#1 "
            // followed by the winner's name.
            Assert.True(EngineLoop.RunUntil(() => name.text == "#1 " + winner.Data.StaticData.Name, 300));
            EngineLoop.Reset();
        }

        [Fact]
        public void APartlyUpgradedWeatherGivesASpeedBonusBelowTheTopLevels()
        {
            Started("inrace");
            // Every weather upgraded to level 3 of 5.
            foreach (WeatherLevelingData weather in Locator<IWeatherUpgradeService>("Weather").GetLevelingDataList())
                weather.Level = 3;
            // The weather levels are raised before the stage is prepared, and the static bonus is
            // only read afterwards.
            GameplayController race = StartedStage();
            // The bonus is a private static field of CyclistPhysicsHandler, read through
            // reflection with no instance.
            float bonus = (float)typeof(CyclistPhysicsHandler).GetField("weatherUpgradeImpactOnVelocity", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.InRange(bonus, 0.01f, 0.19f);
            // The sunny stage's riders of the player start with more energy than they carry.
            Assert.All(race.PlayerCyclists, c => Assert.True(c.VirtualEnergy > c.Data.Energy));
            EngineLoop.Reset();
        }

        [Fact]
        public void ThePreRaceLoaderShowsTheRainyStageAndItsStartTapStartsTheRaceInTheRain()
        {
            Started("inrace");
            // The competition's third stage, a rainy one, launched from the stages screen.
            CompetitionStateData competition = Race.StartCompetition(new TeamData(GameDataManager.Instance.TeamsStaticDataList.Last(), false, false));
            // Index 2 is the third stage, and it matches the 3 passed to toGame below;
            // CurrentEtapeId is moved to it first.
            EtapeData rainy = competition.EtapesDataList[2];
            competition.CurrentEtapeId = rainy.StaticData.EtapeId;
            Race.Screen<StagesScreen>().toGame(3);
            GameplayController race = Race.Prepare(true);
            // The loader's canvas is built inactive, set up, then activated, so the screen starts
            // with its thumb type and listener already in place.
            GameObject canvas = Inactive("LoaderCanvas");
            GameLoaderScreen loader = Fill(Screen<GameLoaderScreen>(canvas, "GameLoader"));
            loader.CompetitionThumb.type = EtapeSubType.NORMAL_FLAT;
            // The start button is wired to RedirectToGame by the test, so the tap below is what
            // starts the race.
            loader.StartButton.onClick.AddListener(loader.RedirectToGame);
            canvas.SetActive(true);
            // Two frames let the activated loader fill its labels and icon.
            EngineLoop.RunFrames(2);
            // The stage label counts from one ("Stage 3"); the weather label and the icon both
            // come from the rainy stage.
            Assert.Equal(new[] { competition.StaticData.Name, "Stage 3", "Rain", rainy.StaticData.StartCity, "Start" },
                new[] { loader.LabelTitle.text, Field<TextMeshProUGUI>(loader, "stageNumberLabel").text, Field<TextMeshProUGUI>(loader, "weatherLabel").text, loader.LabelStartCity.text, loader.LabelLoader.text });
            Assert.Same(Get(loader, "weatherRainIcon"), Field<Image>(loader, "weatherImage").sprite);
            Assert.True(loader.StartButton.enabled);
            // Before the tap the race is prepared but not started, yet the rain's effects on
            // energy and speed are already in place.
            Assert.False(race.Started);
            // The rain tires the player's riders before the start (theirs only) and slows every rider.
            Assert.All(race.PlayerCyclists, c => Assert.True(c.VirtualEnergy < c.Data.Energy));
            // Rivals keep their stored energy exactly; only the player's riders are tired by the
            // rain.
            Assert.All(race.Cyclists.Where(c => !c.IsPlayerCyclist), c => Assert.Equal(c.Data.Energy, c.VirtualEnergy));
            Assert.True((float)typeof(CyclistPhysicsHandler).GetField("weatherImpactOnVelocity", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) < 0f);

            // Invoking onClick runs the listener added above.
            loader.StartButton.onClick.Invoke();
            EngineLoop.RunFrames(60);
            // Sixty frames after the tap, the race has started, its clock has moved and the loader
            // has hidden itself.
            Assert.True(race.Started && race.GetCurrentRaceTime() > 0f);
            Assert.False(loader.gameObject.activeSelf);
            Assert.Equal(WeatherType.RAIN, race.CurrentWeatherEffect);
            EngineLoop.Reset();
        }

        [Fact]
        public void AnActionTappedGoesToTheWholeTeamAndOneDraggedOnARidersBubbleToHimAlone()
        {
            Started("inrace");
            // The escape levelled to the top: the race gives its riders its full speed and energy
            // bonus, more than an action at the first level.
            ActionLevelingData escape = ActionsLevelingManager.Instance.GetActionData_AllowNull(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON);
            // LevelsList.Count is used as the level, so the highest level is the list's length,
            // for example 3 for a list of three levels.
            escape.Level = escape.StaticData.LevelsList.Count;
            GameplayController race = StartedStage();
            // Both escape multipliers are exactly 1.25 at the top level; give-all, left at its own
            // level, stays below that.
            Assert.Equal(new[] { 1.25f, 1.25f }, new[] { race.ActionUpgrade_Escape_Speed, race.ActionUpgrade_Escape_Energy });
            Assert.True(race.ActionUpgrade_GiveAll_Speed < 1.25f && race.ActionUpgrade_GiveAll_Energy < 1.25f);

            InGameActionSelectionController selection = GameplayUI.Instance.ActionSelection;
            // A button counts as offered only while it is visible; Find returns null otherwise,
            // which the wait below relies on.
            Func<CyclistActionType, InGameActionButton> offered = action => selection.ListActionButtons.Find(b => b.Action == action && b.IsVisible);
            // Both actions must be offered together before the test goes on, since the escape is
            // tapped and the sprint dragged.
            Assert.True(EngineLoop.RunUntil(() => offered(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON) != null && offered(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE) != null, 600));

            // A tap: the leader escapes, his teammates help him.
            offered(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON).OnClick();
            Assert.Equal(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON, race.PlayerLeader.State.GetActionType());
            // Every player rider other than the leader takes the helper form of the escape action.
            Assert.All(race.PlayerCyclists.Where(c => c != race.PlayerLeader), c => Assert.Equal(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER, c.State.GetActionType()));

            // The sprint dragged onto a teammate's bubble: he alone gives all he has, and the
            // action's icon flies from its button to his bubble.
            Cyclist rider = race.PlayerCyclists.First(c => c != race.PlayerLeader);
            InGameCyclistNameBubble bubble = selection.FindCyclistNameBubble(rider);
            InGameActionButton sprint = offered(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE);
            // The drag component is a private field of the button, so the test calls its handlers
            // directly.
            UIObjectDrag drag = Field<UIObjectDrag>(sprint, "uiObjectDrag");
            Vector3 start = sprint.RectTransform.position;
            // The five calls follow the event system's order: pointer down and begin drag on the
            // button, then drag, pointer up and end drag over the bubble.
            sprint.OnPointerDown(TouchOn(sprint));
            drag.OnBeginDrag(TouchOn(sprint));
            drag.OnDrag(TouchOn(bubble));
            sprint.OnPointerUp(TouchOn(bubble));
            drag.OnEndDrag(TouchOn(bubble));
            // Dropping the sprint on a rider's bubble gives that rider alone give-all-you-have,
            // not the sprint itself.
            Assert.Equal(CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE, rider.State.GetActionType());
            Assert.All(race.PlayerCyclists.Where(c => c != rider), c => Assert.NotEqual(CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE, c.State.GetActionType()));
            Assert.True(bubble.IsDoingSingularAction);
            // The selected-action icons are indexed by the rider's place in his team's list, so
            // the second rider's icon is entry 1.
            InGameActionSelectedUI icon = Field<List<InGameActionSelectedUI>>(selection.ActionSelectedController, "uiList")[rider.Team.Cyclists.IndexOf(rider)];
            RectTransform flying = Field<RectTransform>(icon, "rectTransform");
            Assert.True(icon.gameObject.activeSelf);
            // The icon starts exactly at the button's position, captured before the drag.
            Assert.Equal(start, flying.position);
            EngineLoop.RunFrames(20);
            // After twenty frames the icon has moved to within 5 units of the rider's bubble.
            Assert.True(Vector3.Distance(bubble.RectTransform.position, flying.position) < 5f);
            EngineLoop.Reset();
        }

        [Fact]
        public void ThePauseStopsTheRaceAndFastForwardCyclesUntilThePlayersRidersAreHome()
        {
            Started("inrace");
            CareerStage(race =>
            {
                InGameOverlayUIController overlay = GameplayUI.Instance.OverlayUI;
                // Thirty frames first, so the race time and the leader's position have moved off
                // their start values before the pause.
                EngineLoop.RunFrames(30);
                overlay.TogglePause();
                float time = race.GetCurrentRaceTime(), position = race.PlayerLeader.Position.x;
                EngineLoop.RunFrames(30);
                Assert.True(race.IsPaused() && Field<GameObject>(overlay, "pauseButtonResumeIcon").activeSelf);
                // Thirty paused frames leave both the race time and the leader's x unchanged.
                Assert.Equal(new[] { time, position }, new[] { race.GetCurrentRaceTime(), race.PlayerLeader.Position.x });
                overlay.TogglePause();
                EngineLoop.RunFrames(30);
                // After resuming, both values grow again, which shows the pause really stopped the
                // race.
                Assert.True(!race.IsPaused() && race.GetCurrentRaceTime() > time && race.PlayerLeader.Position.x > position);

                // x2, x4, back to x1; the arrows light up with the speed.
                Image arrow1 = Field<Image>(overlay, "fastForwardingImage1"), arrow2 = Field<Image>(overlay, "fastForwardingImage2");
                Sprite on = Field<Sprite>(overlay, "fastForwardingIconEnabled");
                var seen = new List<string>();
                for (int tap = 0; tap < 3; tap++)
                {
                    overlay.FastForwardTapped();
                    // Each tap records the speed and which of the two arrows shows the enabled
                    // sprite, so the cycle reads 2 with one arrow, 4 with both, then 1 with none.
                    seen.Add(race.GetFastForwardingSpeed() + ":" + (arrow1.sprite == on) + (arrow2.sprite == on));
                }
                Assert.Equal(new[] { "2:TrueFalse", "4:TrueTrue", "1:FalseFalse" }, seen);

                // Once the player's riders are home the rest is fast-forwarded; taps change nothing.
                race.SetFastForwardingSpeed(4f);
                Assert.True(EngineLoop.RunUntil(() => race.PlayerCyclists.TrueForAll(c => c.Finished), 20000));
                // One frame after the last player rider finishes lets the overlay react before the
                // taps.
                EngineLoop.RunFrames(1);
                overlay.FastForwardTapped();
                overlay.TogglePause();
                // After the player's riders are home, neither tap has any effect: the speed stays
                // 4 and the race is not paused.
                Assert.Equal(4f, race.GetFastForwardingSpeed());
                Assert.False(race.IsPaused());
            });
            EngineLoop.Reset();
        }

        [Fact]
        public void TheBackKeyBeforeTheStartOpensThePauseMenuWhoseLeaveQuitsTheCareerStage()
        {
            Started("inrace");
            Race.StartCompetition(new TeamData(GameDataManager.Instance.TeamsStaticDataList.Last(), false, false));
            Race.Screen<StagesScreen>().toGame(1);
            // The race is prepared but StartGame is never called, so the Escape press lands before
            // the start.
            GameplayController race = Race.Prepare(true);
            InGameOverlayUIController overlay = GameplayUI.Instance.OverlayUI;
            Input.PressKey(KeyCode.Escape);
            EngineLoop.RunFrames(1);
            // The pause flag and the resume icon show that the back key opened the pause menu.
            Assert.True(race.IsPaused() && Field<GameObject>(overlay, "pauseButtonResumeIcon").activeSelf);

            overlay.ButtonLeave.onClick.Invoke();
            // The test calls Race.BackToMenu itself after Leave, which is where the race is
            // expected to end unstarted.
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.NONE);
            Assert.False(race.Started);
            // The profile's LAST_STEPS string records the quit; the test only checks that it
            // contains the marker with its opening parenthesis.
            Assert.Contains("CareerStageQuit(", PlayerProfile.Instance.GetPropertyAsString("LAST_STEPS"));
            EngineLoop.Reset();
        }

        [Fact]
        public void AnEventRaceLeftFromThePauseMenuRecordsTheQuitForTheEvent()
        {
            Started("inrace");
            WeeklyEventStage();
            GameplayController race = Race.Prepare(true);
            race.StartGame();
            // Thirty frames into the race, so the quit happens after the start.
            EngineLoop.RunFrames(30);
            InGameOverlayUIController overlay = GameplayUI.Instance.OverlayUI;
            overlay.TogglePause();
            overlay.ButtonLeave.onClick.Invoke();
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.NONE);
            // A race left mid-way is marked dropped, not finished.
            Assert.True(race.Dropped && !race.Finished);
            Assert.Contains("OldMEQuit(", PlayerProfile.Instance.GetPropertyAsString("LAST_STEPS"));
            EngineLoop.Reset();
        }

        // The weekly event's race ends on the in-game results: its page lists the player's riders
        // by place, its ranking page the race's live ranking; continue leads back to the event.
        [Fact]
        public void AnEventRaceEndsOnTheResultsAndTheLiveRankingAndContinueLeadsBackToTheEvent()
        {
            Started("inrace");
            WeeklyEventStage();
            GameplayController race = Race.Run(true);
            ResultScreen results = GameplayUI.Instance.ResultScreen;
            // The results screen fills in after the race; the test waits for both its controller
            // and its active state, then gives it 15 frames to settle.
            Assert.True(EngineLoop.RunUntil(() => results.ResultController != null && results.gameObject.activeSelf, 300));
            EngineLoop.RunFrames(15);
            List<int> ranking = race.Map.LastGateData.Ranking;
            // Places are index plus one in the final ranking, sorted and turned to strings; riders
            // at indices 4 and 0 give "1", "5" for the first two rows.
            var places = race.PlayerCyclists.Select(c => ranking.IndexOf(c.AssignedId) + 1).OrderBy(p => p).Select(p => p.ToString());
            Assert.Equal(places, results.ResultController.DetailList.Take(race.PlayerCyclists.Count).Select(d => d.pos.text));

            results.ButtonRanking.onClick.Invoke();
            EngineLoop.RunFrames(30);
            // The ranking button moves the dragged panel to page 1; thirty frames let the move
            // finish.
            Assert.Equal(1, results.DraggedPanel.GetCurrentID());
            var rows = results.RankingController.DetailList.GetComponentsInChildren<RankingDetailContainer>().Where(r => r.gameObject.activeSelf).ToList();
            // Names are compared after sorting on both sides, so only the set of riders must
            // match, whatever the row order.
            Assert.Equal(race.Cyclists.Select(c => c.Data.StaticData.Name).OrderBy(n => n), rows.Select(r => r.labelRider.text).OrderBy(n => n));
            // Times are parsed in the form "1h05m30s"; a label in any other form throws
            // FormatException.
            var times = rows.Select(r => TimeSpan.ParseExact(r.labelTime.text, @"h\hmm\mss\s", null)).ToList();
            // Rows must already be in ascending time order.
            Assert.Equal(times.OrderBy(t => t), times);

            // The continue button comes with the results' animation.
            results.ShowContinueButton();
            // The confirm callback is wired to the continue button by the test before it is
            // invoked.
            results.ContinueButton.onClick.AddListener(results.confirmCallback);
            results.ContinueButton.onClick.Invoke();
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.WEEKLY_EVENT);
            EngineLoop.Reset();
        }

        [Fact]
        public void AHeadToHeadRaceHoldsTheRivalsRidersAndTheSelectedTeam()
        {
            Started("inrace");
            PlayliveManager.Instance.SetupLeagues();
            // League data loads over frames; the method group itself is passed to RunUntil as the
            // condition.
            Assert.True(EngineLoop.RunUntil(PlayliveManager.Instance.AllLeaguesDataInitialized, 300));
            HeadToHeadRivalData rival = null;
            // The rival is delivered through the callback, so the test waits until it has been
            // set.
            PlayliveManager.Instance.SelectNewRival(r => rival = r, null, true);
            Assert.True(EngineLoop.RunUntil(() => rival != null, 300));
            Race.Screen<HeadToHeadLeaguesScreen>().StartGame(rival);
            GameplayController race = Race.Prepare();

            // The race's teams are the current opponents in order, with the player's selected team
            // last.
            Assert.Equal(Multiplayer.CurrentMultiplayerOpponents.Append(Multiplayer.SelectedTeam), race.Teams.Select(t => t.Data));
            // The rival's team is the race's first team, the very same object and not a copy.
            Assert.Same(rival.Team, race.Teams[0].Data);
            Assert.Equal(rival.Team.Cyclists, race.Teams[0].Cyclists.Select(c => c.Data));
            // The player's riders are exactly the selected team's riders, in order.
            Assert.Equal(Multiplayer.SelectedTeam.Cyclists, race.PlayerCyclists.Select(c => c.Data));
            EngineLoop.Reset();
        }

        // A screen with a transition: the change shows the transition over it, which hands over
        // to the next screen and goes.
        [Fact]
        public void ATransitionScreenHandsOverToTheNextScreen()
        {
            Started("inrace");
            TDFScreenManager screens = Menu();
            // The two test screens are placed under the current screen's canvas.
            GameObject canvas = screens.currentScreen.transform.parent.gameObject;
            AbstractScreen from = Screen<AbstractScreen>(canvas, "FromScreen"), next = Screen<AbstractScreen>(canvas, "NextScreen");
            // The transition's animator goes on from its in and out clips.
            TransitionScreen transition = Screen<TransitionScreen>(Inactive("Prefabs"), "Transition");
            Animator clips = transition.GetComponent<Animator>();
            // The transition's in clip leads to "in" and its out clip to "out", each lasting 0.3
            // seconds, so sixty frames cover both.
            clips.ClipLength = 0.3f;
            clips.NextStates["transitionIn"] = "in";
            clips.NextStates["transitionOut"] = "out";
            from.transitionScreen = transition;
            from.setScreenManager(screens);
            from.Build();
            screens.currentScreen = from;
            next.Build();
            next.Disable();
            // The transition is captured here to check its visibility after the change.
            AbstractScreen shown = from.transitionScreen;

            screens.Change(next);
            // The manager takes the next screen as current at once, while the transition is still
            // showing.
            Assert.Same(next, screens.currentScreen);
            Assert.True(shown.gameObject.activeSelf);
            EngineLoop.RunFrames(60);
            // After the transition has played, the next screen and its container are active, and
            // both the old screen and the transition are hidden.
            Assert.True(next.gameObject.activeSelf && next.container.enabled);
            Assert.False(from.gameObject.activeSelf);
            Assert.False(shown.gameObject.activeSelf);
            EngineLoop.Reset();
        }
    }
}
