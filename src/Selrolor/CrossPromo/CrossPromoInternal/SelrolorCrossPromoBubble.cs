/*
 * Shows a promo bubble whose sprite is loaded from the bubble image file of the static data passed
 * to SetupBubble, and a tap forwards to that data's OpenStore.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.CrossPromo.CrossPromoInternal
{
    public class SelrolorCrossPromoBubble : MonoBehaviour
    {
        [SerializeField] private CanvasScaler canvasScaler;
        [SerializeField] private Image promoImage;
        private SelrolorCrossPromoStaticData promoStaticData;

        public void SetupBubble(SelrolorCrossPromoStaticData _promoStaticData)
        {
            promoStaticData = _promoStaticData;

            Texture2D tex = PNGHandler.LoadPNG(promoStaticData.GetBubbleImageFilePath());
            promoImage.sprite = PNGHandler.SpriteFromTex2d(tex);
            promoImage.preserveAspect = true;
            // Landscape screens, e.g. 1920/1080 ≈ 1.78 > 1, match height with 1, while portrait
            // and exactly square screens match width with 0.
            canvasScaler.matchWidthOrHeight = Screen.width / (float)Screen.height > 1f ? 1 : 0;
        }

        public void Tapped()
        {
            // Until SetupBubble has run, taps do nothing.
            if (promoStaticData != null)
            {
                promoStaticData.OpenStore();
            }
        }
    }
}
