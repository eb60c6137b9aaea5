/*
 * Builds the playable road of a stage. MapRoad reads the road from the map text, and the stage's
 * gates are placed on their tiles as objects under a Road object. The distance scale is then
 * derived from the finishing line. Gameplay asks Map for tiles, heights, tilts and slope types at
 * scene positions, which Map passes on to MapRoad. BuildGates must run after Road is set, because
 * gate heights and prefabs depend on it, and the length values need FinishingLine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stage's road as the riders see it: the road of the stage's TMX map text (one tile is one road
/// element, see MapRoad) and the gates of the stage's data placed along it, the last one being the
/// finishing line.
/// </summary>
public class Map
{
    public EtapeData EtapeData;
    public MapSpritesReferences SpritesReferences;
    /// <summary>
    /// Parent of every gate object; created in the constructor.
    /// </summary>
    public GameObject RoadParent;

    /// <summary>
    /// All placed gates in tile order. SprintGates and MountainGates hold subsets of it, and the
    /// finishing line appears only here.
    /// </summary>
    public List<Gate> Gates = new List<Gate>();
    public List<Gate> SprintGates = new List<Gate>();
    public List<Gate> MountainGates = new List<Gate>();
    public Gate FinishingLine;

    public int LengthInTiles { get; private set; }
    public float RoadElementWidthInSceneValues { get; private set; }
    /// <summary>
    /// Distance from the start to the finishing line.
    /// </summary>
    public float LengthInSceneValue { get; private set; }
    public float OneKmOfStageInSceneValues { get; private set; }
    public float TrackBeginPosition { get { return 0f; } }
    public float TrackEndPosition { get { return LengthInTiles * RoadElementWidthInSceneValues; } }

    public EtapeGateData LastGateData { get { return FinishingLine != null ? FinishingLine.Data : null; } }

    public MapRoad Road { get; private set; }

    public Map(EtapeData etapeData, string mapText, MapSpritesReferences spritesReferences = null)
    {
        EtapeData = etapeData;
        SpritesReferences = spritesReferences ?? new MapSpritesReferences();
        // Scene width of one tile, taken from the sprites' pixel width. Every conversion between
        // tiles and scene units uses it.
        RoadElementWidthInSceneValues = MapHelpers.PixelValueToSceneValue(SpritesReferences.RoadElementWidth);
        RoadParent = new GameObject("Road");

        Road = new MapRoad(mapText, RoadElementWidthInSceneValues);
        LengthInTiles = Road.LengthInTiles;
        BuildGates();

        // Measured to the finishing line rather than to the road's end.
        LengthInSceneValue = FinishingLine.Position.x;
        // Without a positive distance in the static data, three tiles count as one km, so 90 tiles
        // give 30 km.
        float km = EtapeData != null && EtapeData.StaticData != null && EtapeData.StaticData.DistanceKM > 0f ? EtapeData.StaticData.DistanceKM : LengthInTiles / 3f;
        // Example: a finishing line at x = 60 on a 30 km stage gives 2 scene units per km.
        OneKmOfStageInSceneValues = LengthInSceneValue / km;

        // The minimap draws the stage profile from the static data's heights.
        if (EtapeData != null && EtapeData.StaticData != null && (EtapeData.StaticData.RawData == null || EtapeData.StaticData.RawData.Length == 0))
        {
            // Filled only when the static data has no heights yet. It stores the height at the
            // start of each tile, multiplied by ten and rounded, so a height of 1.23 is stored as
            // 12.
            int[] raw = new int[LengthInTiles];
            for (int i = 0; i < LengthInTiles; i++)
                raw[i] = Mathf.RoundToInt(Road.GetRoadHeight(i * RoadElementWidthInSceneValues) * 10f);
            EtapeData.StaticData.RawData = raw;
        }
    }

    /// <summary>
    /// Places every gate of the stage's data on its tile. The stage's finish gate, or its last
    /// gate data, becomes the finishing line; a stage without one finishes on its last tile.
    /// </summary>
    void BuildGates()
    {
        EtapeGateData[] gatesData = EtapeData != null && EtapeData.EtapeGatesData != null ? EtapeData.EtapeGatesData : new EtapeGateData[0];
        // A gate marked as the finish, by flag or by type, is taken first.
        EtapeGateData finishData = Array.Find(gatesData, g => g.StaticData.IsFinishLine || g.StaticData.Type == EtapeGateType.GATE_TYPE_FINISH_LINE);
        if (finishData == null && EtapeData != null && EtapeData.StaticData != null && EtapeData.StaticData.LastGateStaticData != null)
            finishData = Array.Find(gatesData, g => g.StaticData == EtapeData.StaticData.LastGateStaticData) ?? new EtapeGateData(EtapeData.StaticData.LastGateStaticData);
        if (finishData == null)
        {
            // With neither, a finish is made two tiles before the road's end, and never before
            // tile 1. Example: a 100-tile road puts it on tile 98.
            EtapeGateStaticData finishStaticData = new EtapeGateStaticData();
            finishStaticData.Type = EtapeGateType.GATE_TYPE_FINISH_LINE;
            finishStaticData.IsFinishLine = true;
            finishStaticData.Name = EtapeData != null && EtapeData.StaticData != null ? EtapeData.StaticData.EndCity : string.Empty;
            finishStaticData.TilePosition = Math.Max(1, LengthInTiles - 2);
            finishStaticData.EtapeStaticDataReference = EtapeData != null ? EtapeData.StaticData : null;
            finishData = new EtapeGateData(finishStaticData);
        }

        List<EtapeGateData> ordered = new List<EtapeGateData>(gatesData);
        // A finish made here is not in the stage data, so it is added to be placed with the rest.
        if (!ordered.Contains(finishData))
            ordered.Add(finishData);
        // Sorted so that Gates runs along the road from start to finish.
        ordered.Sort((a, b) => a.StaticData.TilePosition.CompareTo(b.StaticData.TilePosition));

        foreach (EtapeGateData gateData in ordered)
        {
            EtapeGateType type = gateData.StaticData.Type;
            // These types get no gate object and are left out of every list.
            if (type == EtapeGateType.NONE || type == EtapeGateType.GATE_TYPE_START_LINE)
                continue;
            // Clamped so a tile beyond the road is placed on the road's last tile.
            int tile = Mathf.Clamp(gateData.StaticData.TilePosition, 0, LengthInTiles - 1);
            float x = tile * RoadElementWidthInSceneValues;
            Gate gate = new Gate(gateData, new Vector2(x, GetRoadHeight(x)), CreateGateObject(gateData, tile, x));
            Gates.Add(gate);
            // Checked before the type, so the finish is never also listed as a sprint or mountain
            // gate.
            if (gateData == finishData)
                FinishingLine = gate;
            else if (type == EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT)
                SprintGates.Add(gate);
            else if (gateData.StaticData.IsMountainGate())
                MountainGates.Add(gate);
        }
    }

    GameObject CreateGateObject(EtapeGateData gateData, int tile, float x)
    {
        GameObject prefab = null;
        GameplayController controller = GameplayController.Instance;
        if (controller != null)
        {
            // The slope averaged over nearby tiles picks the prefab variant. Only ascents have
            // variants; flat road and descents use the plain prefab.
            MapRoadType slope = Road.GetAverageRoadType(tile);
            bool hard = slope == MapRoadType.HARD_ASC;
            bool light = slope == MapRoadType.LIGHT_ASC;
            // Restock zones use their own prefab whatever the slope.
            if (gateData == null || gateData.StaticData.Type == EtapeGateType.GATE_TYPE_RESTOCK)
                prefab = controller.RestockZonePrefab;
            else if (gateData.StaticData.IsFinishLine || gateData.StaticData.Type == EtapeGateType.GATE_TYPE_FINISH_LINE)
                prefab = hard ? controller.TrackGateHardAscFinishPrefab : light ? controller.TrackGateLightAscFinishPrefab : controller.TrackGateFinishPrefab;
            else if (gateData.StaticData.IsMountainGate())
                prefab = hard ? controller.TrackGateHardAscMountainPrefab : light ? controller.TrackGateLightAscMountainPrefab : controller.TrackGateMountainPrefab;
            else
                prefab = hard ? controller.TrackGateHardAscIntermediateSprintPrefab : light ? controller.TrackGateLightAscIntermediateSprintPrefab : controller.TrackGateIntermediateSprintPrefab;
        }
        // Without a controller or a prefab, an empty object is created so the gate still has a
        // transform.
        GameObject gateObject = prefab != null ? UnityEngine.Object.Instantiate(prefab) : new GameObject("Gate");
        gateObject.name = "Gate_" + gateData.StaticData.Type + "_" + tile;
        // Parented with its local values kept, then placed at the tile's road height.
        gateObject.transform.SetParent(RoadParent.transform, false);
        gateObject.transform.localPosition = new Vector3(x, GetRoadHeight(x), 0f);
        return gateObject;
    }

    public int GetRoadTile(float positionX)
    {
        // Truncates, so x = 2.9 tile widths is tile 2. Unlike GetRoadTileForGameplay, the result
        // is not clamped.
        return (int)(positionX / RoadElementWidthInSceneValues);
    }

    /// <summary>
    /// Gameplay grids use half tiles, so this is twice as fine as GetRoadTile.
    /// </summary>
    public int GetRoadTileForGameplay(float positionX)
    {
        // Clamped to the last gameplay tile, so positions past the end still give a valid index.
        return Mathf.Clamp((int)(positionX * Globals.LOGICAL_TILES_TO_REAL_TILES_MULTIPLIER / RoadElementWidthInSceneValues), 0, LengthInTiles * Globals.LOGICAL_TILES_TO_REAL_TILES_MULTIPLIER - 1);
    }

    public float GetTileDistance(int tiles)
    {
        return tiles * RoadElementWidthInSceneValues;
    }

    public MapRoadType GetRoadType(int tile)
    {
        return Road.GetRoadType(tile);
    }

    public MapRoadType GetAverageRoadType(int tile)
    {
        return Road.GetAverageRoadType(tile);
    }

    public float GetRoadHeight(float positionX)
    {
        return Road.GetRoadHeight(positionX);
    }

    /// <summary>
    /// Road tilt in degrees under the position, positive uphill.
    /// </summary>
    public float GetRoadTilt(float positionX)
    {
        return Road.GetRoadTilt(positionX);
    }
}
