/*
 * Builds one label text from an ordered list of serialized parts, each either a localization key
 * looked up through the LocalizationManager singleton or a literal string, and writes the result
 * to a TextMeshPro label when UpdateText runs.
 */
namespace TdF.Localization
{
  using System.Collections.Generic;
  using System.Text;
  using UnityEngine;
  using TMPro;

  public class LocalizedTextMeshCombiner : LocalizedBase
  {
    [SerializeField]
    protected List<LocalizedString> stringsToCombine;


    [Header("Translating Object"), SerializeField]
    protected TextMeshProUGUI label;

    protected override void UpdateText() {
      if (label != null)
      {
        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < stringsToCombine.Count; i++)
        {
          if (stringsToCombine[i].isLocalizationId)
          {
            builder.Append(Singleton<LocalizationManager>.Instance.GetLocalizedString(stringsToCombine[i].StringKey));
          }
          else
          {
            // Literal parts turn the two-character text backslash-n into a real line break;
            // looked-up strings are appended unchanged.
            builder.Append(stringsToCombine[i].StringKey.Replace("\\n", "\n"));
          }
        }
        label.text = builder.ToString();

        label.rectTransform.anchorMax -= new Vector2(0.0001f, 0f);
      }
    }

    [System.Serializable]
    protected class LocalizedString
    {
      public string StringKey;
      public bool isLocalizationId;
    }
  }
}
