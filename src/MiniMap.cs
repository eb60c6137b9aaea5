/*
 * Draws a stage elevation profile as a Vectrosity line. This happens once, on the first Update
 * while the object is active in the hierarchy, and it uses the raw heights of the current étape.
 * NormalizeData shifts and scales the heights so that the lowest sample sits at MIN_Y.
 * GeneratePoints then keeps every fifth sample, spaced evenly across the minimap's width. The
 * resulting points array is kept for the tile-based height lookups. All instances share one static
 * 4×4 white texture for the line.
 */
using UnityEngine;
using Vectrosity;
using System.Linq;

public class MiniMap : MonoBehaviour
{
    public Canvas TopologyCanvas;

    private Vector2[] points;
    const float LINE_WEIGHT = 10;
    const float MIN_Y = 20;
    const float RATIO_HEIGHT = 0.9f;
    const float MAX_RANGE = 1;

    private float minimapWidth;
    private float maxPointsY = 1;

    /// <summary>
    /// Steps holds how many raw samples each drawn point covers. Tile lookups divide by it.
    /// </summary>
    private float cameraMarkerOffset;
    int steps = 5;
    float ratioWidth = 1;

    /// <summary>
    /// This is the parent's RectTransform, which GetMinimapBounds reads. GenerateTopology uses the
    /// component on this object instead.
    /// </summary>
    private RectTransform rectTransform;
    private bool topologyGenerated;
    static float ratio = 1;

    /// <summary>
    /// Destroyed and set to null in OnDestroy. A later GenerateTopology call rebuilds it because of
    /// the null check.
    /// </summary>
    private static Texture2D topologyLineStaticTexture;

    void Awake()
    {
        rectTransform = transform.parent.GetComponent<RectTransform>();
    }

    void Update()
    {
        // The flag is set before generation, so generation is never attempted twice, even if it
        // throws.
        if (!topologyGenerated)
        {
            if (base.gameObject.activeInHierarchy)
            {
                topologyGenerated = true;

                EtapeData etapeData = GameplayController.Instance.GetCorrectEtapeData();
                GenerateTopology(etapeData.StaticData.RawData);
            }
        }
    }

    void OnDestroy()
    {
        Destroy(topologyLineStaticTexture);
        topologyLineStaticTexture = null;
    }

    private void GenerateTopology(int[] rawData)
    {
        if(topologyLineStaticTexture == null)
        {
            // A solid white texture lets SetColor below tint the whole line.
            topologyLineStaticTexture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
            for (int x = 0; x < topologyLineStaticTexture.width; x++)
            {
                for (int y = 0; y < topologyLineStaticTexture.height; y++)
                {
                    topologyLineStaticTexture.SetPixel(x, y, Color.white);
                }
            }

            topologyLineStaticTexture.Apply();
        }

        var rectTransform = GetComponent<RectTransform>();
        minimapWidth = rectTransform.rect.width;

        float[] normalizeData = NormalizeData(rawData, MIN_Y, RATIO_HEIGHT);
        // This is the horizontal distance per raw sample. For example, a 300-unit-wide minimap
        // with 600 samples gives 0.5.
        ratioWidth = minimapWidth / normalizeData.Length;

        points = GeneratePoints(normalizeData, steps, ratioWidth);
        maxPointsY = 1;
        for (int i = 0; i < points.Length; i++)
        {
            if (maxPointsY < points[i].y)
                maxPointsY = points[i].y;
        }

        VectorLine line = new VectorLine("Line", points.ToList(), topologyLineStaticTexture, LINE_WEIGHT,
            LineType.Continuous, Joins.Fill);
        line.Draw();
        var orange = new Color(0.94f, 0.78f, 0.22f); //F0C739
        line.SetColor(orange);

        // Zero anchors place the line at the parent's lower-left corner, so each point's x and y
        // are offsets from that corner.
        line.rectTransform.localScale = Vector3.one;
        line.rectTransform.localPosition = Vector3.zero;
        line.rectTransform.anchoredPosition = Vector3.zero;
        line.rectTransform.anchorMin = Vector2.zero;
        line.rectTransform.anchorMax = Vector2.zero;
    }

    /// <summary>
    /// Maps a tile to its drawn point, tile divided by steps; for example, tile 12 gives point 2.
    /// The value is scaled by 270. Out-of-range tiles return 0 rather than being clamped.
    /// </summary>
    public float GetMinimapHeight(int tile)
    {
        if (points != null)
        {
            int index = tile / steps;
            if(index >= 0 && index < points.Length)
            {
                return points[index].y / 270.0f;
            }
        }
        return 0;
        
    }

    /// <summary>
    /// The min and max found here fix the offset and scale. The static ratio is overwritten on each
    /// call. During OUTGAME_TUTORIAL_II, samples read in both loops are replaced by 20, which
    /// flattens the profile.
    /// </summary>
    public static float[] NormalizeData(int[] data, float _minY, float _ratioHeight)
    {
        int dataMin = data[0];
        int dataMax = data[0];
        for (int i = 1; i < data.Length; i++)
        {
            var value = data[i];
            if(TutorialController.OUTGAME_TUTORIAL_II)
            {
                value = 20;
            }
            
            if (value < dataMin)
                dataMin = value;
            if (value > dataMax)
                dataMax = value;
        }

        ratio = 1;
        // When the height range exceeds MAX_TOPOLOGY_HEIGHT / MAX_RANGE, ratio shrinks the range
        // to fit that limit. Otherwise the scale stays at 1.
        if ((dataMax - dataMin) > Globals.MAX_TOPOLOGY_HEIGHT / MAX_RANGE)
        {
            ratio = Globals.MAX_TOPOLOGY_HEIGHT / MAX_RANGE / (dataMax - dataMin);
        }

        // This offset maps dataMin to exactly _minY. For example, with data 100..200, _minY 20,
        // _ratioHeight 0.9 and ratio 1, the step is -70. The values 100, 150 and 200 then become
        // 20, 65 and 110.
        var step = _minY - dataMin * _ratioHeight * ratio;
        var normData = new float[data.Length];
        for (int i = data.Length - 1; i >= 0; i--)
        {
            var value = data[i];
            if (TutorialController.OUTGAME_TUTORIAL_II)
            {
                value = 20;
            }
            normData[i] = value * _ratioHeight * ratio + step;
        }
        return normData;
    }

    /// <summary>
    /// Takes one point every _steps samples, and the array has two extra slots. Both extra slots
    /// sit at the full width and copy the y of the last sampled point, so the line ends flat at the
    /// right edge. For example, 12 heights with steps 5 give points 0 and 1 from samples 0 and 5,
    /// plus the two end points. Heights must hold at least _steps values so that Length - 3 is a
    /// valid index.
    /// </summary>
    public static Vector2[] GeneratePoints(float[] heights, int _steps, float _ratioWidth)
    {
        var points = new Vector2[heights.Length / _steps + 2];
        for (int i = 0; i <= heights.Length - _steps; i += _steps)
        {
            points[i / _steps] = new Vector2(i * _ratioWidth, heights[i]);
        }

        points[points.Length - 2] = new Vector2(heights.Length * _ratioWidth, points[points.Length - 3].y);
        points[points.Length - 1] = new Vector2(heights.Length * _ratioWidth, points[points.Length - 3].y);

        return points;
    }

    /// <summary>
    /// Unlike GetMinimapHeight, this clamps the index into range and returns the raw y without
    /// scaling.
    /// </summary>
    float GetHeightByTile(int tileNumber)
    {
        if (points == null)
            return 0;

        int index = tileNumber / steps;

        if(index > points.Length - 1)
        {
            index = points.Length - 1;
        }
        else if(index < 0)
        {
            index = 0;
        }
        return points[index].y;
    }

    public float GetRatioWidth()
    {
        return ratioWidth;
    }

    public float GetMinimapWidth()
    {
        return minimapWidth;
    }

    public Vector2 GetMinimapBounds()
    {
        return new Vector2(rectTransform.anchorMin.x, rectTransform.anchorMax.x);
    }
}
