/*
 * Loops a tutorial arrow animation. After an initial delay, each cycle of animationLength seconds
 * fades the arrow in and out, grows it, and slides it upward. The arrow then snaps back and the
 * next cycle starts with no delay. Unscaled time keeps it running while the game is paused.
 */
using UnityEngine;

public class TutorialAnimatedArrowWithReposition : MonoBehaviour
{
    [SerializeField] RectTransform container;

    [SerializeField] CanvasGroup canvasGroup;
    [SerializeField] Transform animatedArrow;
    [SerializeField] RectTransform arrowPositioner;
    [SerializeField] float delay;
    [SerializeField] float animationLength = 1.5f;
    [SerializeField] float animatedArrowScale = 1.2f;
    [SerializeField] float animatedPosFactor = 1.2f;
    private float animationTimer;
    float animationFactor;

    void OnEnable()
    {
        // A negative start makes the first cycle wait delay seconds with the arrow hidden.
        animationTimer = -delay;
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0;
        }
        if (animatedArrow != null)
        {
            animatedArrow.localScale = Vector3.zero;
        }
        arrowPositioner.anchoredPosition = Vector2.zero;
    }

    void Update()
    {

        animationTimer += Time.unscaledDeltaTime;
        if (animationTimer < animationLength)
        {
            if (animationTimer > 0)
            {
                animationFactor = animationTimer / animationLength;

                if (canvasGroup != null)
                {
                    // A parabola that peaks at 1 halfway through the cycle. For example, f 0.25
                    // gives 0.75, and f 0.5 gives 1.
                    canvasGroup.alpha = -4 * animationFactor * (animationFactor - 1);
                }
                if (animatedArrow != null)
                {
                    animatedArrow.localScale = Vector3.one * animatedArrowScale * animationFactor;
                }
                // Rises linearly to 35 percent of the container height, multiplied by
                // animatedPosFactor.
                arrowPositioner.anchoredPosition = Vector2.up * container.rect.size.y * 0.35f * animatedPosFactor * animationFactor;
            }
        }
        else
        {
            // Later cycles restart at 0, so the delay applies only after OnEnable.
            animationTimer = 0;
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 0;
            }
            if (animatedArrow != null)
            {
                animatedArrow.localScale = Vector3.zero;
            }
            arrowPositioner.anchoredPosition = Vector2.zero;
        }
    }
}
