using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Selrolor.TdF
{
    /// <summary>
    /// Drags a marker object under the finger: it shows on begin, follows each drag event and
    /// hides on end. IsDragging tells everyone that a drag is going on (one at a time).
    /// </summary>
    public class UIObjectDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private RectTransform dragObject;

        public static bool IsDragging { get; private set; }

        public Action<PointerEventData> DragCallback;
        public Action<PointerEventData> EndDragCallback;

        private bool draggingThis;

        public void OnBeginDrag(PointerEventData eventData)
        {
            IsDragging = true;
            draggingThis = true;
            if (dragObject != null)
            {
                dragObject.gameObject.SetActive(true);
            }
            MoveTo(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!draggingThis)
            {
                return;
            }
            MoveTo(eventData);
            if (DragCallback != null)
            {
                DragCallback(eventData);
            }
        }

        /// <summary>
        /// A null event ends the drag where it is.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            if (!draggingThis)
            {
                return;
            }
            draggingThis = false;
            IsDragging = false;
            if (dragObject != null)
            {
                dragObject.gameObject.SetActive(false);
            }
            if (EndDragCallback != null)
            {
                EndDragCallback(eventData);
            }
        }

        private void OnDisable()
        {
            if (draggingThis)
            {
                OnEndDrag(null);
            }
        }

        private void MoveTo(PointerEventData eventData)
        {
            if (dragObject != null && eventData != null)
            {
                dragObject.position = new Vector3(eventData.position.x, eventData.position.y, dragObject.position.z);
            }
        }
    }
}
