using System;
using UnityEngine;

/// <summary>
/// A sprite together with the colour shown with it.
/// </summary>
[Serializable]
public class SpriteWithData
{
    public Sprite Sprite;
    public Color Color = Color.white;
}
