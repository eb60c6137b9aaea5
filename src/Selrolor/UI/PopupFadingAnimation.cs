/*
 * Shows a text message by activating the popup and tweening its CanvasGroup alpha from 0 to 1,
 * holding it for displayTime seconds, fading it back to 0 and deactivating it. The shown text is
 * also kept in LastMessage, and ShowAndLogError does the same after logging the message as an
 * error.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Selrolor.UI
{
    /// <summary>
    /// A message popup that fades in, stays displayTime seconds and fades out again.
    /// </summary>
    public class PopupFadingAnimation : MonoBehaviour, IPopup
    {
        [SerializeField] private TextMeshProUGUI messageLabel;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private float fadeTime = 0.3f;
        [SerializeField] private float displayTime = 2f;

        public string LastMessage { get; private set; }

        public void Show(string _message)
        {
            LastMessage = _message;
            if (messageLabel != null)
            {
                messageLabel.text = _message;
            }
            gameObject.SetActive(true);
            // Without a CanvasGroup the popup stays active, because only the fade-out callback
            // deactivates it.
            if (canvasGroup == null)
            {
                return;
            }
            // Killing running tweens first makes a second Show restart the cycle, so an earlier
            // fade-out cannot hide the new message partway through.
            canvasGroup.DOKill();
            canvasGroup.alpha = 0f;
            canvasGroup.DOFade(1f, fadeTime).OnComplete(() =>
                canvasGroup.DOFade(0f, fadeTime).SetDelay(displayTime).OnComplete(() => gameObject.SetActive(false)));
        }

        public void ShowAndLogError(string _errorMessage)
        {
            Debug.LogError(_errorMessage);
            Show(_errorMessage);
        }
    }
}
