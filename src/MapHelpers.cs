using UnityEngine;

/// <summary>
/// Conversions between the map editor's pixels and scene units, and the width of the camera view.
/// </summary>
public static class MapHelpers
{
    public const float PIXELS_PER_SCENE_UNIT = 100f;

    public static float PixelValueToSceneValue(float pixels)
    {
        return pixels / PIXELS_PER_SCENE_UNIT;
    }

    /// <summary>
    /// Width of the orthographic view in scene units (twice the size times the aspect ratio).
    /// </summary>
    public static float GetCameraViewInSceneValue()
    {
        float orthographicSize = Globals.SCENE_ORTHOGRAPHIC_SIZE;
        if (GameplayController.Instance != null && GameplayController.Instance.MainCamera != null && GameplayController.Instance.MainCamera.orthographicSize > 0f)
            orthographicSize = GameplayController.Instance.MainCamera.orthographicSize;
        float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 16f / 9f;
        return orthographicSize * 2f * aspect;
    }
}
