/*
 * Each public state method calls SetState with at most one flag set, so the highlight, lock icon
 * and unlock icon never show together. The label's visibility follows from the same flags.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A team-set slot button: normal, highlighted (selected), locked, or next to be unlocked.
/// </summary>
public class TeamsetButton : MonoBehaviour
{
    public Button button;
    public TextMeshProUGUI label;
    [SerializeField] private GameObject highlight;
    [SerializeField] private GameObject lockIcon;
    [SerializeField] private GameObject unlockIcon;

    public void toNormal()
    {
        SetState(false, false, false);
    }

    public void toHighlight()
    {
        SetState(true, false, false);
    }

    public void toLock()
    {
        SetState(false, true, false);
    }

    public void toPossibleUnlock()
    {
        SetState(false, false, true);
    }

    private void SetState(bool highlighted, bool locked, bool possibleUnlock)
    {
        if (highlight != null) highlight.SetActive(highlighted);
        if (lockIcon != null) lockIcon.SetActive(locked);
        if (unlockIcon != null) unlockIcon.SetActive(possibleUnlock);
        // The label is hidden whenever the lock or unlock icon shows, and visible in the normal
        // and highlighted states.
        if (label != null) label.gameObject.SetActive(!locked && !possibleUnlock);
    }
}
