namespace Selrolor.TdF
{
  using global::TdF.Localization;

  /// <summary>
  /// LocalizedText mesh which takes text and replaces all spaces with new lines.
  /// </summary>
  public class LocalizedTextMeshWordSplit : LocalizedTextMesh
  {
    protected override void ChangeText(string text)
    {
      if (label != null)
      {
        // Only plain spaces are replaced, so tabs and other whitespace keep words on one line.
        label.text = text.Replace(" ", "\n");

        label.rectTransform.anchorMax -= new UnityEngine.Vector2(0.0001f, 0f);
      }
    }
  }
}
