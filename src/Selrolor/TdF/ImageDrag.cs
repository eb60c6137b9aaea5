using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    /// <summary>
    /// Lets an image be dragged: a copy of it follows the finger and disappears on release, when
    /// EndDrag is told where the finger let go. The image itself stays in place.
    /// </summary>
    public class ImageDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public event Action<PointerEventData> EndDrag;

        private Image source;
        private GameObject dragged;

        /// <summary>
        /// The drag handler of the image, added to it the first time.
        /// </summary>
        public static ImageDrag Provide(Image image)
        {
            ImageDrag drag = image.GetComponent<ImageDrag>();
            if (drag == null)
            {
                drag = image.gameObject.AddComponent<ImageDrag>();
            }
            drag.source = image;
            return drag;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!enabled || source == null)
            {
                return;
            }
            dragged = new GameObject(name + " (dragged)", typeof(RectTransform));
            dragged.transform.SetParent(transform.parent, false);
            Image copy = dragged.AddComponent<Image>();
            copy.sprite = source.sprite;
            copy.color = source.color;
            Follow(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            Follow(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (dragged == null)
            {
                return;
            }
            Destroy(dragged);
            dragged = null;
            if (EndDrag != null)
            {
                EndDrag(eventData);
            }
        }

        private void Follow(PointerEventData eventData)
        {
            if (dragged != null && eventData != null)
            {
                dragged.transform.position = new Vector3(eventData.position.x, eventData.position.y, 0f);
            }
        }
    }
}
