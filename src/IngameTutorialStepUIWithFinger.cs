/*
 * Loops a finger image between a start and an end point. Its color, eased position and size come
 * from serialized curves over animationTime, with a break between loops.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngameTutorialStepUIWithFinger : IngameTutorialStepUI
{
    [SerializeField]
    private Image Finger;
    [SerializeField]
    private Gradient colorGradient;
    [SerializeField]
    private AnimationCurve sizeCurve;
    [SerializeField]
    private AnimationCurve positionCurve;
    [SerializeField]
    private float animationTime = 1f;
    [SerializeField]
    private float breakBetweenAnimations = 0.25f;

    [SerializeField]
    private Vector2 offsetOfFinger = new Vector3(0, -.5f, 0);

    Vector3 startPosition;
    Vector3 endPosition;
    float timer;

    void Update()
    {
        GetStartAndEndPosition();

        // Unscaled time keeps the finger moving while Time.timeScale is zero.
        timer += Time.unscaledDeltaTime;

        float percent = timer / animationTime;
        Finger.color = colorGradient.Evaluate(percent);
        Finger.rectTransform.position = Vector3.Lerp(startPosition, endPosition, positionCurve.Evaluate(percent));
        // The offset is added after the lerp has set the position, so it applies once per frame
        // and does not build up.
        Finger.rectTransform.anchoredPosition += offsetOfFinger;
        Finger.rectTransform.localScale = Vector3.one * sizeCurve.Evaluate(percent);

        // Restarting at -breakBetweenAnimations holds back the next loop. With the defaults, one
        // loop takes 1 s plus a 0.25 s break.
        timer = timer > animationTime ? -breakBetweenAnimations : timer;
    }

    void GetStartAndEndPosition()
    {
    }
}
