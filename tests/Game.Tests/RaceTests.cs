using System;
using System.IO;
using UnityEngine;
using Xunit;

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
            Environment.SetEnvironmentVariable("GAME_STANDIN_HOME", Path.Combine(Path.GetTempPath(), "race-" + Guid.NewGuid().ToString("N")));
            EngineLoop.Reset();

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
    }
}
