/*
 * Writes the string passed to ChangeText into a serialized TextMeshPro label, and does nothing
 * when no label is assigned.
 */
namespace TdF.Localization
{
  using UnityEngine;
  using TMPro;

  public class LocalizedTextMesh : LocalizedBase
  {
    [Header("Translating Object"), SerializeField]
    protected TextMeshProUGUI label;

    protected override void ChangeText(string text) {
      if (label != null) {
        label.text = text;

        label.rectTransform.anchorMax -= new Vector2(0.0001f, 0f);
      }
    }
  }
}
