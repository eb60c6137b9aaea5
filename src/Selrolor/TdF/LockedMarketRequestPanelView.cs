/*
 * Shows a locked bike part slot: it turns the panel on, moves it to the end of its parent, loads
 * the part sprite and shows or hides the highlight.
 */
using TdF.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    public class LockedMarketRequestPanelView : MonoBehaviour
    {
        [SerializeField] Image bikePartImage;
        [SerializeField] GameObject highlightGameObject;

        public void Setup(string bikePartBundleName, string bikePartImageName, bool highlight)
        {
            gameObject.SetActive(true);
            // Moving to last sibling keeps locked panels after the request views in the shared
            // container.
            transform.SetAsLastSibling();
            SpriteLoader.LoadSprite(bikePartImage, bikePartBundleName, bikePartImageName, false, false);
            highlightGameObject.SetActive(highlight);
        }
    }
}
