/// <summary>
/// Sizes of the environment's road art that the map and the camera depend on.
/// </summary>
public class MapSpritesReferences
{
    /// <summary>
    /// Width of one road element sprite in pixels; one map tile is one road element.
    /// </summary>
    public float RoadElementWidth = 1024f;

    /// <summary>
    /// Above zero, the environment asks for a closer default camera zoom.
    /// </summary>
    public int DescreasedCameraZoom;
}
