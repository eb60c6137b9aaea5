/*
 * Pulses an arrow in a loop of animationLength unscaled seconds. In each loop it grows from zero
 * to animatedArrowScale while its canvas group fades in and out, then it resets.
 */
using UnityEngine;

public class TutorialAnimatedArrow : MonoBehaviour
{
    [SerializeField]
    private RectTransform container;
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private Transform animatedArrow;
    [SerializeField]
    private RectTransform arrowPositioner;

    private float animationTimer;
    private float animationFactor;
    [SerializeField]
    private float animationLength = 1.5f;
    [SerializeField]
    private float animatedArrowScale = 1.2f;

    void Awake()
    {
        animationTimer = 0;
        canvasGroup.alpha = 0f;
        animatedArrow.localScale = Vector3.zero;
        // Tilts the arrow by the arcsine of the container's width over height; for example, 50 by
        // 100 gives -30 degrees. This needs a container no wider than it is tall, since Asin of a
        // ratio above 1 is NaN.
        animatedArrow.rotation = Quaternion.Euler(0, 0, -Mathf.Asin(container.rect.size.x / container.rect.size.y) * Mathf.Rad2Deg);
    }

    void Update()
    {
        animationTimer += Time.unscaledDeltaTime;
        if (animationTimer < animationLength)
        {
            animationFactor = animationTimer / animationLength;
            // A parabola that peaks mid-loop: factor 0.25 gives 0.75, 0.5 gives 1, and both ends
            // give 0.
            canvasGroup.alpha = -4 * animationFactor * (animationFactor - 1);
            animatedArrow.localScale = Vector3.one * animatedArrowScale * animationFactor;
        }
        else
        {
            animationTimer = 0;
            canvasGroup.alpha = 0f;
            animatedArrow.localScale = Vector3.zero;
        }
    }
}
