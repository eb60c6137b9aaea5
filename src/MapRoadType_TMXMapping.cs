/*
 * Converts between road-type strings from TMX map data and MapRoadType values. Unmatched input
 * falls back to FLAT or its string "2".
 */
using UnityEngine;

public static class MapRoadType_TMXMapping
{
    public static string[] tmxValues = { "2", "4", "12", "6", "14", "40", "41" };

    public static MapRoadType GetMapRoadType(string tmx_value)
    {
        for (int i = 0; i < tmxValues.Length; i++)
        {
            // The array position is cast to the enum, e.g. "12" at index 2 becomes (MapRoadType)2.
            // Reordering tmxValues therefore changes which type each string produces.
            if (tmx_value.Equals(tmxValues[i]))
                return (MapRoadType)i;
        }
        return MapRoadType.FLAT;
    }
    public static string GetMapRoadString(MapRoadType type)
    {
        // Only five types map back to a string. Any other type returns "2", the same string FLAT
        // returns.
        switch(type)
        {
        case MapRoadType.FLAT:
            return "2";
        case MapRoadType.LIGHT_ASC:
            return "4";
        case MapRoadType.LIGHT_DESC:
            return "12";
        case MapRoadType.HARD_ASC:
            return "6";
        case MapRoadType.HARD_DESC:
            return "14";
        }
        return "2";
    }
}
