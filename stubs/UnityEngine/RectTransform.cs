// Stand-in for UnityEngine.RectTransform: anchors, pivot and size of a UI rectangle, with Unity's layout arithmetic.
using System;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        Vector2 anchorMinValue = new Vector2(0.5f, 0.5f), anchorMaxValue = new Vector2(0.5f, 0.5f), pivotValue = new Vector2(0.5f, 0.5f);
        Vector2 sizeDeltaValue = new Vector2(100f, 100f);

        public delegate void ReapplyDrivenProperties(RectTransform driven);
        /// <summary>
        /// This stub never raises the event, while Unity raises it when driven properties are
        /// reapplied.
        /// </summary>
        public static event ReapplyDrivenProperties reapplyDrivenProperties;

        RectTransform ParentRect { get { return parentValue as RectTransform; } }

        // The point of the parent rect that anchoredPosition is measured from.
        Vector2 AnchorReference
        {
            get
            {
                RectTransform p = ParentRect;
                if (p == null) return Vector2.zero;
                Rect r = p.rect;
                Vector2 a = anchorMinValue + Vector2.Scale(anchorMaxValue - anchorMinValue, pivotValue);
                return r.min + Vector2.Scale(r.size, a);
            }
        }

        public Vector2 anchorMin { get { return anchorMinValue; } set { Keep(() => anchorMinValue = value); } }
        public Vector2 anchorMax { get { return anchorMaxValue; } set { Keep(() => anchorMaxValue = value); } }
        public Vector2 pivot { get { return pivotValue; } set { pivotValue = value; } }
        public Vector2 sizeDelta { get { return sizeDeltaValue; } set { sizeDeltaValue = value; } }

        void Keep(Action change)
        {
            Vector2 ap = anchoredPosition;
            change();
            anchoredPosition = ap;
        }

        public Vector2 anchoredPosition
        {
            // Only localPosition is stored here, and anchoredPosition is derived from the parent's
            // rect. So resizing the parent keeps a child's localPosition and shifts its
            // anchoredPosition, while Unity keeps anchoredPosition and moves the child.
            get { Vector3 lp = localPosition; return new Vector2(lp.x, lp.y) - AnchorReference; }
            set { Vector2 v = value + AnchorReference; localPosition = new Vector3(v.x, v.y, localPosition.z); }
        }
        public Vector3 anchoredPosition3D
        {
            get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y); localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDeltaValue;
                RectTransform p = ParentRect;
                if (p != null) size += Vector2.Scale(p.rect.size, anchorMaxValue - anchorMinValue);
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDeltaValue, pivotValue); }
            set
            {
                Vector2 d = value - offsetMin;
                sizeDeltaValue -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivotValue);
            }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue); }
            set
            {
                Vector2 d = value - offsetMax;
                sizeDeltaValue += d;
                anchoredPosition += Vector2.Scale(d, pivotValue);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            RectTransform p = ParentRect;
            float parentSize = p == null ? 0 : p.rect.size[i];
            Vector2 sd = sizeDeltaValue;
            sd[i] = size - parentSize * (anchorMaxValue[i] - anchorMinValue[i]);
            sizeDeltaValue = sd;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float a = end ? 1 : 0;
            Vector2 min = anchorMinValue, max = anchorMaxValue, sd = sizeDeltaValue, ap = anchoredPosition;
            min[axis] = a; max[axis] = a;
            anchorMinValue = min; anchorMaxValue = max;
            sd[axis] = size;
            sizeDeltaValue = sd;
            ap[axis] = end ? -inset - size * (1 - pivotValue[axis]) : inset + size * pivotValue[axis];
            anchoredPosition = ap;
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin);
            corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax);
            corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
        /// <summary>
        /// Does nothing here, since rect is computed on every read.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }
}

namespace UnityEngine
{
    // Stand-in for UnityEngine.RectTransformUtility: screen points map one to one onto the overlay canvas plane.
    public static class RectTransformUtility
    {
        /// <summary>
        /// Always returns true here, and with a camera it uses that camera's screen mapping without
        /// meeting the rect's plane, whereas Unity returns false when the screen ray misses that
        /// plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = cam != null ? cam.ScreenToWorldPoint(screenPoint) : (Vector3)screenPoint;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = cam != null ? cam.ScreenToWorldPoint(screenPoint) : (Vector3)screenPoint;
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local);
            return rect.rect.Contains(local);
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : (Vector2)worldPoint; }
    }
}
