using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Button with an on/off flag; subclasses hook the virtual tab and touch methods to show each
/// state.
/// </summary>
public class TwoStatesButton : MonoBehaviour
{
    public Button button;
    public bool active;

    RectTransform rectTransform = null;

    public virtual void Enable()
    {
        active = true;
    }

    public virtual void Disable()
    {
        active = false;
    }

    public virtual void Toggle()
    {
        if (active)
            Disable();
        else
            Enable();
    }
    public  virtual void OnTouch()
    {

    }
    public virtual void OnPress()
    {

    }
    public virtual void Reset()
    {
        active = true;
    }
    public virtual void ActiveTab()
    {
        active = true;
    }
    public virtual void InactiveTab()
    {

    }
    public virtual void DeactiveTab()
    {
        active = false;
    }

    public Vector3 GetButtonPosition(out float widthOfRectangle)
    {
        // This button is under mask so we can't just check position of the button
        // We need to check it thought rect transform

        var corners = new Vector3[4];

        if (rectTransform == null)
            rectTransform = GetComponent<RectTransform>();

        rectTransform.GetWorldCorners(corners);

        Vector3 sum = Vector3.zero;
        float leftestPoint = float.MaxValue;
        float rightestPoint = float.MinValue;

        // Corners come back in world space, so for a screen-space canvas x is in pixels and can be
        // compared with Screen.width.
        for (int i = 0; i < corners.Length; ++i)
        {
            sum += corners[i];

            if (corners[i].x < leftestPoint)
                leftestPoint = corners[i].x;

            if (corners[i].x > rightestPoint)
                rightestPoint = corners[i].x;
        }

        // width of rectangle is important because we need to zoom the button as wide as camera cuts off the content
        widthOfRectangle = (rightestPoint < Screen.width && leftestPoint > 0) ? (rightestPoint - leftestPoint) / Screen.width : 0;

        // Return mid point of multiple points (4 points - corners of the rect transform)
        return sum / corners.Length;
    }
}
