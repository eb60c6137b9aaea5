using System;
using System.Linq;
using Selrolor.TdF;
using TdF.Player;
using TdF.ResourcesManagement;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    // What the player sees and does during a career stage: the in-race interface the gameplay
    // scene's prefab holds, run by GameplayController and the frame loop.
    [Collection("Engine")]
    public class InRaceTests
    {
        static GameplayController CareerStage(Action<GameplayController> started = null)
        {
            Race.StartCompetition(new TeamData(GameDataManager.Instance.TeamsStaticDataList.Last(), false, false));
            Race.Screen<StagesScreen>().toGame(1);
            return Race.Run(true, started);
        }

        // The booster buttons of the race's interface; the prefab's own stays out of the scene.
        static InGameBoosterButton FirstBoosterButton()
        {
            return UnityEngine.Object.FindObjectsOfType<InGameBoosterButton>().First(b => b.gameObject.activeInHierarchy);
        }

        [Fact]
        public void ABoosterPutInASlotIsUsedInTheRaceAndSpentSoNoneIsLeftForTheNext()
        {
            Started("inrace");
            BoosterItem booster = ItemDatabase.Instance.GetBoosterItemsList().Find(b => b.BoosterType == BoosterType.BOOSTER_TYPE_1_CANNONBALL);
            Grant(new Selrolor.Playlive.Entities.ItemsCollection { { booster.label, 1 } });
            PlayerProfile.Instance.SetSelectedBooster(1, booster.BoosterType);

            bool ongoing = false;
            CareerStage(race =>
            {
                FirstBoosterButton().OnClick();
                ongoing = race.Adaptee.IsBoosterTypeOngoing(booster.BoosterType) && race.Adaptee.GetBoosterTargetCyclist(booster.BoosterType) == race.PlayerLeader;
            });
            Assert.True(ongoing);
            Assert.Equal(0, PlayerInventory.Instance.GetAmountOfItemsPlayerHas(booster.label));
            Assert.Equal(BoosterType.NONE, PlayerProfile.Instance.GetSelectedBooster(1));

            // The next stage: the slot is empty and a tap starts nothing.
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.STAGE);
            Race.Screen<StagesScreen>().toGame(2);
            Race.Run(true, race =>
            {
                FirstBoosterButton().OnClick();
                ongoing = race.Adaptee.IsBoosterTypeOngoing(booster.BoosterType);
            });
            Assert.False(ongoing);
            EngineLoop.Reset();
        }

        [Fact]
        public void TheOverlayShowsItsMarkersOnceTheRaceStarts()
        {
            Started("inrace");
            bool[] shown = null;
            CareerStage(race =>
            {
                InGameOverlayUIController overlay = GameplayUI.Instance.OverlayUI;
                shown = new[] { overlay.CameraMarker.gameObject.activeSelf, ((GameObject)Get(overlay, "pauseButtonParent")).activeSelf,
                    ((Component)Get(overlay, "pelotonGroupView")).gameObject.activeSelf };
            });
            Assert.Equal(new[] { true, true, true }, shown);
            EngineLoop.Reset();
        }

        [Fact]
        public void TheGateNoticeShowsBeforeTheSprintsAndClimbs()
        {
            Started("inrace");
            int before = 0;
            GameplayController race = CareerStage(started => before = GameplayUI.Instance.ActionSelection.GateApproachingNotification.GatesHandledForTile);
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
            Cyclist winner = race.GetCyclistById(race.Map.LastGateData.Ranking[0]);
            TMPro.TextMeshProUGUI name = (TMPro.TextMeshProUGUI)Get(GameplayUI.Instance.ActionSelection.InGameWinNotificationController, "cyclistName");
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
            CareerStage();
            float bonus = (float)typeof(CyclistPhysicsHandler).GetField("weatherUpgradeImpactOnVelocity", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Assert.InRange(bonus, 0.01f, 0.19f);
            EngineLoop.Reset();
        }
    }
}
