/*
 * Places a highlight rectangle horizontally around an object's screen x, with left and right fades
 * meeting its edges. It lays them out again whenever that position changes.
 */
using UnityEngine;

public class IngameTutorialStepUIWithMovingRectangle : IngameTutorialStepUI
{
    [SerializeField]
    private RectTransform TopFade;
    [SerializeField]
    private RectTransform BottomFade;
    [SerializeField]
    private RectTransform LeftFade;
    [SerializeField]
    private RectTransform RightFade;
    [SerializeField]
    private RectTransform Rectangle;
    [SerializeField]
    private float rectangleWidth;
    private int tutorialStep;
    private Cyclist sprinter;
    private float halfWidth;

    private Vector3 lastPositionOfObject = Vector3.zero;

    void Update()
    {
        // Layout reruns only when the position differs from the one stored by the last
        // SetRectangleAndFades.
        if(lastPositionOfObject != GetPositionOfObject())
        {
            SetRectangleAndFades(tutorialStep);
        }
    }

    public void SetRectangleAndFades(int _tutorialStep)
    {
        tutorialStep = _tutorialStep;

        Vector3 position = GetPositionOfObject();

        // Only the x anchors change; the y anchors keep their current values.
        Vector2 realPosition = new Vector2(position.x / Screen.width, position.y / Screen.height);

        Rectangle.anchorMin = new Vector2(realPosition.x - halfWidth, Rectangle.anchorMin.y);
        Rectangle.anchorMax = new Vector2(realPosition.x + halfWidth, Rectangle.anchorMax.y);

        if (LeftFade != null)
        {
            LeftFade.anchorMax = new Vector2(realPosition.x - halfWidth, LeftFade.anchorMax.y);
        }
        if (RightFade != null)
        {
            RightFade.anchorMin = new Vector2(realPosition.x + halfWidth, RightFade.anchorMin.y);
        }

        lastPositionOfObject = position;
    }

    Vector3 GetPositionOfObject()
    {
        return Vector3.zero;
    }
}
