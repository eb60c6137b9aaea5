using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// A stage's road as the riders see it: the tile row of road types read from the stage's TMX map
/// text (one tile is one road element), the heights and tilts derived from it, and the gates of
/// the stage's data placed along it, the last one being the finishing line.
/// </summary>
public class Map
{
    public const float LIGHT_SLOPE_DEGREES = 3f;
    public const float HARD_SLOPE_DEGREES = 6f;
    const int AVERAGE_ROAD_TYPE_RADIUS = 3;

    public EtapeData EtapeData;
    public MapSpritesReferences SpritesReferences;
    public GameObject RoadParent;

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

    MapRoadType[] roadTypes;
    MapRoadType[] averageRoadTypes;
    float[] tilts;
    float[] heights;

    public Map(EtapeData etapeData, string mapText, MapSpritesReferences spritesReferences = null)
    {
        EtapeData = etapeData;
        SpritesReferences = spritesReferences ?? new MapSpritesReferences();
        RoadElementWidthInSceneValues = MapHelpers.PixelValueToSceneValue(SpritesReferences.RoadElementWidth);
        RoadParent = new GameObject("Road");

        ReadRoad(mapText);
        BuildGates();

        LengthInSceneValue = FinishingLine.Position.x;
        float km = EtapeData != null && EtapeData.StaticData != null && EtapeData.StaticData.DistanceKM > 0f ? EtapeData.StaticData.DistanceKM : LengthInTiles / 3f;
        OneKmOfStageInSceneValues = LengthInSceneValue / km;

        // The minimap draws the stage profile from the static data's heights.
        if (EtapeData != null && EtapeData.StaticData != null && (EtapeData.StaticData.RawData == null || EtapeData.StaticData.RawData.Length == 0))
        {
            int[] raw = new int[LengthInTiles];
            for (int i = 0; i < LengthInTiles; i++)
                raw[i] = Mathf.RoundToInt(heights[i] * 10f);
            EtapeData.StaticData.RawData = raw;
        }
    }

    /// <summary>
    /// The first row of the CSV layer holds one road type per tile; the map's width gives the
    /// number of tiles.
    /// </summary>
    void ReadRoad(string mapText)
    {
        List<string> row = new List<string>();
        if (!string.IsNullOrEmpty(mapText))
        {
            Match data = Regex.Match(mapText, "<data[^>]*>(.*?)</data>", RegexOptions.Singleline);
            if (data.Success)
            {
                foreach (string line in data.Groups[1].Value.Split('\n'))
                {
                    string trimmed = line.Trim().TrimEnd(',');
                    if (trimmed.Length > 0)
                    {
                        row.AddRange(trimmed.Split(','));
                        break;
                    }
                }
            }
            Match width = Regex.Match(mapText, "<map[^>]*\\swidth=\"(\\d+)\"");
            if (width.Success)
            {
                int w = int.Parse(width.Groups[1].Value, CultureInfo.InvariantCulture);
                if (w > 0 && row.Count > w)
                    row.RemoveRange(w, row.Count - w);
            }
        }
        Helpers.AssertError(row.Count > 0, "Map::ReadRoad - no road found in the map text");
        if (row.Count == 0)
            row.Add(MapRoadType_TMXMapping.GetMapRoadString(MapRoadType.FLAT));

        LengthInTiles = row.Count;
        MapRoadType[] baseTypes = new MapRoadType[LengthInTiles];
        for (int i = 0; i < LengthInTiles; i++)
        {
            MapRoadType type = MapRoadType_TMXMapping.GetMapRoadType(row[i].Trim());
            baseTypes[i] = type == MapRoadType.SECOND_TYPE_OF_ROAD_BEGINING || type == MapRoadType.SECOND_TYPE_OF_ROAD_ENDING ? MapRoadType.FLAT : type;
        }

        roadTypes = new MapRoadType[LengthInTiles];
        tilts = new float[LengthInTiles];
        heights = new float[LengthInTiles + 1];
        for (int i = 0; i < LengthInTiles; i++)
        {
            MapRoadType type = baseTypes[i];
            bool begins = i == 0 || baseTypes[i - 1] != type;
            bool ends = i == LengthInTiles - 1 || baseTypes[i + 1] != type;
            roadTypes[i] = WithEdge(type, begins, ends);
            tilts[i] = TiltOf(type);
            heights[i + 1] = heights[i] + RoadElementWidthInSceneValues * Mathf.Tan(tilts[i] * Mathf.Deg2Rad);
        }

        averageRoadTypes = new MapRoadType[LengthInTiles];
        for (int i = 0; i < LengthInTiles; i++)
        {
            float sum = 0f;
            int count = 0;
            for (int j = Math.Max(0, i - AVERAGE_ROAD_TYPE_RADIUS); j <= Math.Min(LengthInTiles - 1, i + AVERAGE_ROAD_TYPE_RADIUS); j++)
            {
                sum += tilts[j];
                count++;
            }
            averageRoadTypes[i] = TypeOfTilt(sum / count);
        }
    }

    static MapRoadType WithEdge(MapRoadType type, bool begins, bool ends)
    {
        switch (type)
        {
            case MapRoadType.LIGHT_ASC: return begins ? MapRoadType.LIGHT_ASC_BEGIN : ends ? MapRoadType.LIGHT_ASC_END : type;
            case MapRoadType.LIGHT_DESC: return begins ? MapRoadType.LIGHT_DESC_BEGIN : ends ? MapRoadType.LIGHT_DESC_END : type;
            case MapRoadType.HARD_ASC: return begins ? MapRoadType.HARD_ASC_BEGIN : ends ? MapRoadType.HARD_ASC_END : type;
            case MapRoadType.HARD_DESC: return begins ? MapRoadType.HARD_DESC_BEGIN : ends ? MapRoadType.HARD_DESC_END : type;
        }
        return type;
    }

    static float TiltOf(MapRoadType type)
    {
        switch (type)
        {
            case MapRoadType.LIGHT_ASC: return LIGHT_SLOPE_DEGREES;
            case MapRoadType.HARD_ASC: return HARD_SLOPE_DEGREES;
            case MapRoadType.LIGHT_DESC: return -LIGHT_SLOPE_DEGREES;
            case MapRoadType.HARD_DESC: return -HARD_SLOPE_DEGREES;
        }
        return 0f;
    }

    static MapRoadType TypeOfTilt(float tilt)
    {
        if (tilt >= (LIGHT_SLOPE_DEGREES + HARD_SLOPE_DEGREES) / 2f) return MapRoadType.HARD_ASC;
        if (tilt >= LIGHT_SLOPE_DEGREES / 2f) return MapRoadType.LIGHT_ASC;
        if (tilt <= -(LIGHT_SLOPE_DEGREES + HARD_SLOPE_DEGREES) / 2f) return MapRoadType.HARD_DESC;
        if (tilt <= -LIGHT_SLOPE_DEGREES / 2f) return MapRoadType.LIGHT_DESC;
        return MapRoadType.FLAT;
    }

    /// <summary>
    /// Places every gate of the stage's data on its tile. The stage's finish gate, or its last
    /// gate data, becomes the finishing line; a stage without one finishes on its last tile.
    /// </summary>
    void BuildGates()
    {
        EtapeGateData[] gatesData = EtapeData != null && EtapeData.EtapeGatesData != null ? EtapeData.EtapeGatesData : new EtapeGateData[0];
        EtapeGateData finishData = Array.Find(gatesData, g => g.StaticData.IsFinishLine || g.StaticData.Type == EtapeGateType.GATE_TYPE_FINISH_LINE);
        if (finishData == null && EtapeData != null && EtapeData.StaticData != null && EtapeData.StaticData.LastGateStaticData != null)
            finishData = Array.Find(gatesData, g => g.StaticData == EtapeData.StaticData.LastGateStaticData) ?? new EtapeGateData(EtapeData.StaticData.LastGateStaticData);
        if (finishData == null)
        {
            EtapeGateStaticData finishStaticData = new EtapeGateStaticData();
            finishStaticData.Type = EtapeGateType.GATE_TYPE_FINISH_LINE;
            finishStaticData.IsFinishLine = true;
            finishStaticData.Name = EtapeData != null && EtapeData.StaticData != null ? EtapeData.StaticData.EndCity : string.Empty;
            finishStaticData.TilePosition = Math.Max(1, LengthInTiles - 2);
            finishStaticData.EtapeStaticDataReference = EtapeData != null ? EtapeData.StaticData : null;
            finishData = new EtapeGateData(finishStaticData);
        }

        List<EtapeGateData> ordered = new List<EtapeGateData>(gatesData);
        if (!ordered.Contains(finishData))
            ordered.Add(finishData);
        ordered.Sort((a, b) => a.StaticData.TilePosition.CompareTo(b.StaticData.TilePosition));

        foreach (EtapeGateData gateData in ordered)
        {
            EtapeGateType type = gateData.StaticData.Type;
            if (type == EtapeGateType.NONE || type == EtapeGateType.GATE_TYPE_START_LINE)
                continue;
            int tile = Mathf.Clamp(gateData.StaticData.TilePosition, 0, LengthInTiles - 1);
            float x = tile * RoadElementWidthInSceneValues;
            Gate gate = new Gate(gateData, new Vector2(x, GetRoadHeight(x)), CreateGateObject(gateData, tile, x));
            Gates.Add(gate);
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
            MapRoadType slope = averageRoadTypes[tile];
            bool hard = slope == MapRoadType.HARD_ASC;
            bool light = slope == MapRoadType.LIGHT_ASC;
            if (gateData == null || gateData.StaticData.Type == EtapeGateType.GATE_TYPE_RESTOCK)
                prefab = controller.RestockZonePrefab;
            else if (gateData.StaticData.IsFinishLine || gateData.StaticData.Type == EtapeGateType.GATE_TYPE_FINISH_LINE)
                prefab = hard ? controller.TrackGateHardAscFinishPrefab : light ? controller.TrackGateLightAscFinishPrefab : controller.TrackGateFinishPrefab;
            else if (gateData.StaticData.IsMountainGate())
                prefab = hard ? controller.TrackGateHardAscMountainPrefab : light ? controller.TrackGateLightAscMountainPrefab : controller.TrackGateMountainPrefab;
            else
                prefab = hard ? controller.TrackGateHardAscIntermediateSprintPrefab : light ? controller.TrackGateLightAscIntermediateSprintPrefab : controller.TrackGateIntermediateSprintPrefab;
        }
        GameObject gateObject = prefab != null ? UnityEngine.Object.Instantiate(prefab) : new GameObject("Gate");
        gateObject.name = "Gate_" + gateData.StaticData.Type + "_" + tile;
        gateObject.transform.SetParent(RoadParent.transform, false);
        gateObject.transform.localPosition = new Vector3(x, GetRoadHeight(x), 0f);
        return gateObject;
    }

    public int GetRoadTile(float positionX)
    {
        return (int)(positionX / RoadElementWidthInSceneValues);
    }

    /// <summary>
    /// Gameplay grids use half tiles, so this is twice as fine as GetRoadTile.
    /// </summary>
    public int GetRoadTileForGameplay(float positionX)
    {
        return Mathf.Clamp((int)(positionX * Globals.LOGICAL_TILES_TO_REAL_TILES_MULTIPLIER / RoadElementWidthInSceneValues), 0, LengthInTiles * Globals.LOGICAL_TILES_TO_REAL_TILES_MULTIPLIER - 1);
    }

    public float GetTileDistance(int tiles)
    {
        return tiles * RoadElementWidthInSceneValues;
    }

    public MapRoadType GetRoadType(int tile)
    {
        return roadTypes[Mathf.Clamp(tile, 0, LengthInTiles - 1)];
    }

    public MapRoadType GetAverageRoadType(int tile)
    {
        return averageRoadTypes[Mathf.Clamp(tile, 0, LengthInTiles - 1)];
    }

    public float GetRoadHeight(float positionX)
    {
        float tilePosition = positionX / RoadElementWidthInSceneValues;
        if (tilePosition <= 0f)
            return heights[0];
        if (tilePosition >= LengthInTiles)
            return heights[LengthInTiles];
        int tile = (int)tilePosition;
        return Mathf.Lerp(heights[tile], heights[tile + 1], tilePosition - tile);
    }

    /// <summary>
    /// Road tilt in degrees under the position, positive uphill.
    /// </summary>
    public float GetRoadTilt(float positionX)
    {
        return tilts[Mathf.Clamp(GetRoadTile(positionX), 0, LengthInTiles - 1)];
    }
}
