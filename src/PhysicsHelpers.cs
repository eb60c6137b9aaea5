using UnityEngine;

/// <summary>
/// Sine and cosine tables by whole degree and the lane choices the riders' physics make from the
/// road grids (flat arrays indexed tile + lane * tiles per lane).
/// </summary>
public static class PhysicsHelpers
{
    public static float[] TrigonometrySineCache;
    public static float[] TrigonometryCosineCache;

    public static void LoadTrigonometryCaches()
    {
        if (TrigonometrySineCache != null)
            return;
        TrigonometrySineCache = new float[360];
        TrigonometryCosineCache = new float[360];
        for (int i = 0; i < 360; i++)
        {
            TrigonometrySineCache[i] = Mathf.Sin(i * Mathf.Deg2Rad);
            TrigonometryCosineCache[i] = Mathf.Cos(i * Mathf.Deg2Rad);
        }
    }

    /// <summary>
    /// Lane within reach (one to each side) with the fewest riders on this tile and the next
    /// ones; the current lane wins ties.
    /// </summary>
    public static int WhichRoadLaneIsLessCrowded(int currentLane, int currentTile, int tilesPerLane, int[] roadBlockage, int tilesAhead)
    {
        return BestLane(currentLane, currentTile, tilesPerLane, roadBlockage, tilesAhead, 1, false);
    }

    /// <summary>
    /// Lane within reach with the strongest slipstream (highest bubble) over the next tiles.
    /// </summary>
    public static int WhichRoadLaneHasLowestAirResistance(int currentLane, int currentTile, int tilesPerLane, int[] airResistanceBubble, int tilesAhead)
    {
        return BestLane(currentLane, currentTile, tilesPerLane, airResistanceBubble, tilesAhead, 1, true);
    }

    static int BestLane(int currentLane, int currentTile, int tilesPerLane, int[] grid, int tilesAhead, int reach, bool highestWins)
    {
        int best = currentLane;
        int bestValue = SumAhead(currentLane, currentTile, tilesPerLane, grid, tilesAhead);
        for (int lane = currentLane - reach; lane <= currentLane + reach; lane++)
        {
            if (lane < 0 || lane >= Globals.ROAD_LANES_NUMBER || lane == currentLane)
                continue;
            int value = SumAhead(lane, currentTile, tilesPerLane, grid, tilesAhead);
            if (highestWins ? value > bestValue : value < bestValue)
            {
                best = lane;
                bestValue = value;
            }
        }
        return best;
    }

    static int SumAhead(int lane, int tile, int tilesPerLane, int[] grid, int tilesAhead)
    {
        int sum = 0;
        for (int t = tile; t <= tile + tilesAhead && t < tilesPerLane; t++)
        {
            int index = t + lane * tilesPerLane;
            if (t >= 0 && index < grid.Length)
                sum += grid[index];
        }
        return sum;
    }
}
