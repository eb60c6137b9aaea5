/*
 * Fills a promo popup from static data and a localized string, then lets the player either open
 * the store or close it, and both paths run the close callback and destroy the popup. Both buttons
 * act on what SetupPopup stored, so without it they only destroy the popup.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.CrossPromo.CrossPromoInternal
{
	public class SelrolorCrossPromoPopup : MonoBehaviour
    {
		[SerializeField] private CanvasScaler canvasScaler;
        [SerializeField] private Text promoText;
        [SerializeField] private Image promoImage;
        [SerializeField] private AspectRatioFitter aspectRatioFitter;
        private SelrolorCrossPromoStaticData promoStaticData;
        private Action closeCallback;

        public void SetupPopup(SelrolorCrossPromoStaticData _promoStaticData, string localizedText, Action _closeCallback)
        {
            promoStaticData = _promoStaticData;

            closeCallback = _closeCallback;
            
            promoText.text = localizedText;
            // TextAnchors packs the text rectangle as (minX, minY, maxX, maxY), so the default
            // (0.1, 0.1, 0.9, 0.9) places the anchors 10% in from each edge. The zero
            // anchoredPosition below drops any offset left over from the prefab.
            promoText.rectTransform.anchorMin = new Vector2(promoStaticData.TextAnchors.x, promoStaticData.TextAnchors.y);
			promoText.rectTransform.anchorMax = new Vector2(promoStaticData.TextAnchors.z, promoStaticData.TextAnchors.w);
            promoText.rectTransform.anchoredPosition = Vector2.zero;
            promoText.color = promoStaticData.TextColor;

            Texture2D tex = PNGHandler.LoadPNG(promoStaticData.GetImageFilePath());
            promoImage.sprite = PNGHandler.SpriteFromTex2d(tex);
			promoImage.preserveAspect = true;
            // Gives the fitter the sprite's width-to-height ratio, e.g. a 1024×512 image gives 2.
            aspectRatioFitter.aspectRatio = promoImage.sprite.rect.width / promoImage.sprite.rect.height;
            canvasScaler.matchWidthOrHeight = Screen.width / (float)Screen.height > 1f ? 1 : 0;

		}
        public void OpenStore()
        {
            if (promoStaticData != null)
            {
                promoStaticData.OpenStore();
            }
            ClosePopup();
        }

        public void ClosePopup()
        {
            if (closeCallback != null)
            {
                closeCallback();
            }
            // The callback runs first; the popup is then deactivated and destroyed immediately,
            // within this same call.
            gameObject.SetActive(false);
            DestroyImmediate(gameObject);
        }

    }
}
