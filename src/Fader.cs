/*
 * Static helpers that activate a CanvasGroup's object, set its alpha to a start value and return a
 * DOTween fade to the end value after an optional delay.
 */
using UnityEngine;
using DG.Tweening;

public class Fader : MonoBehaviour {

    public static Tweener Fade(CanvasGroup canvasGroup, float startValue, float endValue, float time = 0.5f, float delay = 0f) {
        canvasGroup.gameObject.SetActive(true);
        canvasGroup.alpha = startValue;
        return canvasGroup.DOFade(endValue, time).SetDelay(delay);
    }

    /// <summary>
    /// Unlike Fade, it deactivates the object when the fade ends at alpha zero or below.
    /// </summary>
    public static Tweener AutoFade(CanvasGroup canvasGroup, float startValue, float endValue, float time = 0.5f, float delay = 0f) {
        canvasGroup.gameObject.SetActive(true);
        canvasGroup.alpha = startValue;
        return canvasGroup.DOFade(endValue, time).SetDelay(delay).OnComplete(() => {
            if(endValue <= 0f) {
                canvasGroup.gameObject.SetActive(false);
            }
        });
    }
}
