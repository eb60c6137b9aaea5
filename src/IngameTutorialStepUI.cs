/*
 * Base tutorial step whose tap is forwarded to TutorialUI.Instance. Subclasses override Tapped.
 */
using TMPro;
using UnityEngine;

public class IngameTutorialStepUI : MonoBehaviour
{
    public TextMeshProUGUI tutorialText;

    public virtual void Tapped()
    {
        TutorialUI.Instance.Tapped();
    }
}
