/*
 * Draws a highlight rectangle over a target RectTransform by anchoring it to the target's
 * on-screen bounds each frame, until an optional condition says the target is done. SetTarget sets
 * both the target and the condition. Update reshapes the rectangle while a target exists and
 * scales it to zero otherwise.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class IngameTutorialFrame : MonoBehaviour
{
    [SerializeField]
    private RectTransform Rectangle;
    private Func<bool> clearTargetCondition;

    /// <summary>
    /// Reused by every GetWorldCorners call, so no new array is allocated each frame.
    /// </summary>
    private Vector3[] corners = new Vector3[4];

    public RectTransform targetObject { get; private set; }

    void Update()
    {
        if (targetObject != null)
        {
            Rectangle.localScale = Vector3.one;
            SetRectangleShape();

            // check if target should be deactivated
            if (clearTargetCondition != null && clearTargetCondition())
            {
                targetObject = null;
            }
        }
        else
        {
            Rectangle.localScale = Vector3.zero;
        }
    }

    private void SetRectangleShape()
    {
        targetObject.GetWorldCorners(corners);

        Vector2 min = corners[0];
        Vector2 max = corners[0];
        for (int i = 1; i < corners.Length; ++i)
        {
            min = Vector2.Min(min, corners[i]);
            max = Vector2.Max(max, corners[i]);
        }

        // Corner coordinates are treated as screen pixels and divided into 0..1 anchors. For
        // example, x from 100 to 300 on a 1000-pixel-wide screen gives anchors 0.1 to 0.3.
        min = new Vector2(min.x / Screen.width, min.y / Screen.height);
        max = new Vector2(max.x / Screen.width, max.y / Screen.height);

        Rectangle.anchorMin = min;
        Rectangle.anchorMax = max;
    }

    public void SetTarget(RectTransform _target, Func<bool> _clearCondition)
    {
        targetObject = _target;
        clearTargetCondition = _clearCondition;
        if (targetObject == null)
        {
            Rectangle.localScale = Vector3.zero;
        }
    }
}
