/*
 * Turns the first row of a TMX map's tile data into per-tile arrays, all computed once in the
 * constructor. These hold tile types with slope edges marked, tilts in degrees, heights at tile
 * boundaries and an averaged slope for each tile. The getters only index these arrays, clamping to
 * the road, so a query past either end answers with the first or last tile. Tilts and heights come
 * from the unmarked types, so marking edges never changes the profile.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// The road of a stage's TMX map text: the first row of its CSV layer holds one road type per tile
/// (see MapRoadType_TMXMapping). From it come each tile's type (with the first and last tile of a
/// slope marked as its begin and end), the average slope around a tile, and the road's tilt and
/// height along the way.
/// </summary>
public class MapRoad
{
    public const float LIGHT_SLOPE_DEGREES = 3f;
    public const float HARD_SLOPE_DEGREES = 6f;
    /// <summary>
    /// Number of tiles on each side that are averaged. The window is up to seven tiles, fewer near
    /// the road's ends.
    /// </summary>
    const int AVERAGE_ROAD_TYPE_RADIUS = 3;

    public int LengthInTiles { get; private set; }
    public float TileWidth { get; private set; }

    MapRoadType[] roadTypes;
    MapRoadType[] averageRoadTypes;
    float[] tilts;
    /// <summary>
    /// Has one more entry than there are tiles: heights[i] is the height at the start of tile i,
    /// and the last entry is the height at the road's end.
    /// </summary>
    float[] heights;

    public MapRoad(string mapText, float tileWidth)
    {
        TileWidth = tileWidth;
        List<string> row = ReadFirstRow(mapText);
        if (row.Count == 0)
        {
            Debug.LogError("MapRoad - no road found in the map text");
            // A single flat tile keeps every array non-empty, so the getters can still index them.
            row.Add(MapRoadType_TMXMapping.GetMapRoadString(MapRoadType.FLAT));
        }

        LengthInTiles = row.Count;
        MapRoadType[] baseTypes = new MapRoadType[LengthInTiles];
        for (int i = 0; i < LengthInTiles; i++)
        {
            MapRoadType type = MapRoadType_TMXMapping.GetMapRoadType(row[i].Trim());
            // Second-road-type markers are laid out as flat road.
            baseTypes[i] = type == MapRoadType.SECOND_TYPE_OF_ROAD_BEGINING || type == MapRoadType.SECOND_TYPE_OF_ROAD_ENDING ? MapRoadType.FLAT : type;
        }

        roadTypes = new MapRoadType[LengthInTiles];
        tilts = new float[LengthInTiles];
        heights = new float[LengthInTiles + 1];
        for (int i = 0; i < LengthInTiles; i++)
        {
            MapRoadType type = baseTypes[i];
            // A slope one tile long both begins and ends, and WithEdge gives the beginning
            // precedence.
            bool begins = i == 0 || baseTypes[i - 1] != type;
            bool ends = i == LengthInTiles - 1 || baseTypes[i + 1] != type;
            roadTypes[i] = WithEdge(type, begins, ends);
            tilts[i] = TiltOf(type);
            // Example: a tile width of 1 at 6 degrees rises by tan 6°, about 0.105.
            heights[i + 1] = heights[i] + TileWidth * Mathf.Tan(tilts[i] * Mathf.Deg2Rad);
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
            // Example: three hard ascent tiles (6 degrees each) and four flat ones average 18/7,
            // about 2.57 degrees, which is a light ascent.
            averageRoadTypes[i] = TypeOfTilt(sum / count);
        }
    }

    static List<string> ReadFirstRow(string mapText)
    {
        List<string> row = new List<string>();
        if (string.IsNullOrEmpty(mapText))
            return row;
        // Only the first data element is read. Singleline lets the match span several lines.
        Match data = Regex.Match(mapText, "<data[^>]*>(.*?)</data>", RegexOptions.Singleline);
        if (data.Success)
        {
            foreach (string line in data.Groups[1].Value.Split('\n'))
            {
                // A trailing comma is removed so the row has no empty last cell.
                string trimmed = line.Trim().TrimEnd(',');
                if (trimmed.Length > 0)
                {
                    row.AddRange(trimmed.Split(','));
                    // Only the first non-empty line, the road's row, is kept.
                    break;
                }
            }
        }
        Match width = Regex.Match(mapText, "<map[^>]*\\swidth=\"(\\d+)\"");
        if (width.Success)
        {
            int w = int.Parse(width.Groups[1].Value, CultureInfo.InvariantCulture);
            // A row longer than the map's declared width is cut to that width.
            if (w > 0 && row.Count > w)
                row.RemoveRange(w, row.Count - w);
        }
        return row;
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
        // The thresholds lie halfway between slope sizes: 4.5 degrees and above is hard, 1.5 and
        // above is light, and the same holds for descents.
        if (tilt >= (LIGHT_SLOPE_DEGREES + HARD_SLOPE_DEGREES) / 2f) return MapRoadType.HARD_ASC;
        if (tilt >= LIGHT_SLOPE_DEGREES / 2f) return MapRoadType.LIGHT_ASC;
        if (tilt <= -(LIGHT_SLOPE_DEGREES + HARD_SLOPE_DEGREES) / 2f) return MapRoadType.HARD_DESC;
        if (tilt <= -LIGHT_SLOPE_DEGREES / 2f) return MapRoadType.LIGHT_DESC;
        return MapRoadType.FLAT;
    }

    public int GetTile(float positionX)
    {
        return (int)(positionX / TileWidth);
    }

    public MapRoadType GetRoadType(int tile)
    {
        return roadTypes[Mathf.Clamp(tile, 0, LengthInTiles - 1)];
    }

    /// <summary>
    /// The slope over the tiles around, as FLAT or a plain ascent or descent.
    /// </summary>
    public MapRoadType GetAverageRoadType(int tile)
    {
        return averageRoadTypes[Mathf.Clamp(tile, 0, LengthInTiles - 1)];
    }

    public float GetRoadHeight(float positionX)
    {
        float tilePosition = positionX / TileWidth;
        // Positions before the start or past the end get the height at that end.
        if (tilePosition <= 0f)
            return heights[0];
        if (tilePosition >= LengthInTiles)
            return heights[LengthInTiles];
        int tile = (int)tilePosition;
        // Interpolates linearly between the tile's two boundary heights. Example: halfway across
        // tile 2 gives the mean of heights[2] and heights[3].
        return Mathf.Lerp(heights[tile], heights[tile + 1], tilePosition - tile);
    }

    /// <summary>
    /// Road tilt in degrees under the position, positive uphill.
    /// </summary>
    public float GetRoadTilt(float positionX)
    {
        return tilts[Mathf.Clamp(GetTile(positionX), 0, LengthInTiles - 1)];
    }
}
