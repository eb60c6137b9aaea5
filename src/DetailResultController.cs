/*
 * Fills a results row's text labels. The sprint and mountain labels are optional and are skipped
 * when not assigned, so rows without those columns can use the same component.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DetailResultController : MonoBehaviour
{
  public TextMeshProUGUI label;
  public TextMeshProUGUI pos;
  public TextMeshProUGUI sprintPoints;
  public TextMeshProUGUI mountainPoints;

  public void Build(string _label, string _pos, string _sprint, string _mountain)
  {
    label.text = _label;
    pos.text = _pos;

    if (sprintPoints != null)
    {
      sprintPoints.text = _sprint;
    }

    if (mountainPoints != null)
    {
      mountainPoints.text = _mountain;
    }
  }
}
