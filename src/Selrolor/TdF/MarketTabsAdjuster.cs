using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    /// <summary>
    /// A side tab of the clan market: the active tab shows its selected sprite and stands out by
    /// activeOffset; an inactive one goes back to its place.
    /// </summary>
    public class MarketTabsAdjuster : MonoBehaviour
    {
        [SerializeField] private Image background;
        [SerializeField] private Sprite activeSprite;
        [SerializeField] private Sprite inactiveSprite;
        [SerializeField] private Vector2 activeOffset;

        private RectTransform rect;
        private Vector2 restPosition;

        public bool IsActive { get; private set; }

        void Awake()
        {
            rect = GetComponent<RectTransform>();
            if (rect != null)
            {
                restPosition = rect.anchoredPosition;
            }
        }

        public void SetAsActive()
        {
            Set(true);
        }

        public void SetAsInactive()
        {
            Set(false);
        }

        private void Set(bool active)
        {
            IsActive = active;
            if (background != null)
            {
                background.sprite = active ? activeSprite : inactiveSprite;
            }
            if (rect != null)
            {
                rect.anchoredPosition = active ? restPosition + activeOffset : restPosition;
            }
        }
    }
}
