/*
 * Shows a message that resets its container to full size and opacity each time it is enabled.
 * After timeOfVisibility seconds it fades out over animationTime and then closes itself.
 */
using UnityEngine;
using UIManager;
using DG.Tweening;
using TMPro;

public class DisappearingMessageModal : AbstractModalController
{
    [SerializeField]
    TextMeshProUGUI Message;
    [SerializeField]
    CanvasGroup Container;

    [SerializeField]
    float timeOfVisibility;

    [SerializeField]
    float animationTime;

	private void OnEnable()
    {
        Container.transform.localScale = Vector3.one;
        Container.alpha = 1f;
        // Invoke looks the method up by name, so renaming HideModal stops the hide from happening
        // without any compile error.
        Invoke("HideModal", timeOfVisibility);
    }

	private void HideModal()
    {
        // If the modal was deactivated before the delay ran out, no fade or Close happens.
        if (gameObject.activeInHierarchy)
        {
            var test = Container.DOFade(0f, animationTime);
            test.OnComplete(() => Close(null));
        }
    }

    public void Setup(string message)
    {
        Message.text = message;
        Open();
    }
}
