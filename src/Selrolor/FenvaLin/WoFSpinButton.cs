/*
 * Animates the spin button. Each frame, while the button is interactable, it pulses the size and
 * glow; otherwise it holds the pressed size with no glow. SetState drives the loader animator and
 * interactability. SetVisibleLabel shows either the price text or the token label, never both.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Selrolor.FenvaLin
{
    public class WoFSpinButton : MonoBehaviour
    {
        [SerializeField]
        private Text SpinTokenPrice;
        [SerializeField]
        private TextMeshProUGUI SpinTokenLabel;
        [SerializeField]
        private Animator Loader;
        [SerializeField]
        private Button SpinButton;
        [SerializeField]
        private Image Glow;

        [SerializeField]
        private float minButtonSize = 0.93f;
        [SerializeField]
        private float maxButtonSize = 1.02f;
        [SerializeField]
        private float pressedButtonSize = 0.9f;
        [SerializeField]
        private float animationOffset = 0.5f;
        [SerializeField]
        private float animationSpeed = 2f;
        [SerializeField]
        private float loaderAnimSpeed = 0.2f;

        private void Update()
        {
            if (SpinButton.interactable)
            {
                // abs(sin) runs from 0 to 1 twice per sine period, so with animationSpeed 2 the
                // pulse repeats about every 1.57 seconds. With the defaults the scale moves
                // between 0.93 and 1.02, and the glow alpha follows the same value.
                float animValue = Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup * animationSpeed + animationOffset));
                SpinButton.transform.localScale = Vector3.one * Mathf.Lerp(minButtonSize, maxButtonSize, animValue);
                Glow.color = new Color(Glow.color.r, Glow.color.g, Glow.color.b, animValue);
            }
            else
            {
                SpinButton.transform.localScale = Vector3.one * pressedButtonSize;
                Glow.color = new Color(Glow.color.r, Glow.color.g, Glow.color.b, 0f);
            }
        }

        public void SetPriceLabel(string text)
        {
            SpinTokenPrice.text = text;
        }

        public void SetState(bool isLoading, bool isInteractable)
        {
            // The speed is set on every call. Disabling the Animator stops it updating, which
            // freezes the loader where it is.
            Loader.speed = loaderAnimSpeed;
            Loader.enabled = isLoading;
            SpinButton.interactable = isInteractable;
        }

        public void SetVisibleLabel(bool spinLabelVisible)
        {
            SpinTokenPrice.gameObject.SetActive(!spinLabelVisible);
            SpinTokenLabel.gameObject.SetActive(spinLabelVisible);
        }
    }
}
