/*
 * Confirms a bike-part market request with a fading popup. SetupDataAndOpen stores the request and
 * callback, fills the text, price and sprite, wires the confirm button and fades the popup in.
 * While the popup is open it registers StartClosing in ClanSystem.CloseAdditionalPopup, so other
 * code can close it. Confirming calls the callback at most once per opening, and the fade-out
 * deactivates the object when it finishes.
 */
using TMPro;
using TdF.ResourcesManagement;
using TdF.ResourcesManagement.Loading;
using UnityEngine;
using System;
using TdF.Localization;
using Selrolor.Social.Clans;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    /// <summary>
    ///     Popup asking the player to confirm a market request for bike parts
    /// </summary>
    public class MarketRequestConfirmationPopup : MonoBehaviour
    {
        /// <summary>
        /// Cleared after the first confirm and again at the end of the fade-out, so a stale
        /// callback never fires on a later opening.
        /// </summary>
        Action<BikePartRequest> onConfirmClick;
        BikePartRequest requestedBikePart;

        [SerializeField] CanvasGroup canvasGroup;
        [SerializeField] TextMeshProUGUI bodyText;
        [SerializeField] TextMeshProUGUI priceOfRequest;
        [SerializeField] Image bikePartImage;
        [SerializeField] Button confirmationButton;
        [SerializeField] Button cancelButton;
        [SerializeField] float fadeSpeed = 3;
        #region public members
        /// <summary>
        ///     Sets the request to display and the callback invoked on confirmation, then opens the popup
        /// </summary>
        /// <param name="request"> Bike part request to confirm </param>
        /// <param name="onConfirmCallback"> Callback invoked when the player confirms </param>
        public void SetupDataAndOpen(BikePartRequest request, Action<BikePartRequest> onConfirmCallback)
        {
            requestedBikePart = request;
            onConfirmClick = onConfirmCallback;
            
            BikePartItem item = Singleton<ItemDatabase>.Instance.GetItem(request.bikePartName) as BikePartItem;
            // For example, a request for 3 elements produces the localized prefix followed by " 3
            // <name> lvl <level>?".
            bodyText.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_MARKET_REQUEST_CONFIRM_BODY") + 
                " " + request.ammountOfElementsRequested + " " + item.Name + " lvl " + item.Level + "?";
            priceOfRequest.text = request.costInSoftCurrency.ToString();
            SpriteLoader.LoadSprite(bikePartImage, item.BundleName, item.ImageName);

            // Removing the old listener before adding keeps listeners from stacking when the popup
            // is opened several times.
            confirmationButton.onClick.RemoveAllListeners();
            confirmationButton.onClick.AddListener(OnConfirmButtonClick);

            Open();
        }
        #endregion

        /// <summary>
        /// After confirming, cancel is made inert and confirm is hidden, so the popup can only be
        /// closed through StartClosing.
        /// </summary>
        void OnConfirmButtonClick()
        {
            if (onConfirmClick != null)
            {
                onConfirmClick(requestedBikePart);
            }
            onConfirmClick = null;
            cancelButton.interactable = false;
            confirmationButton.gameObject.SetActive(false);
        }

        void Open()
        {
            // Undoes the state left by a previous confirm before the popup shows again.
            confirmationButton.gameObject.SetActive(true);
            gameObject.SetActive(true);
            cancelButton.interactable = true;
            StartCoroutine(FadeIn());
            ClanSystem.PopupOpened = true;
            ClanSystem.CloseAdditionalPopup = StartClosing;
        }

        public void StartClosing()
        {
            // The ClanSystem flags are cleared immediately, while the fade-out is still running.
            StartCoroutine(FadeOutAndContiunueOnClose());
            ClanSystem.PopupOpened = false;
            ClanSystem.CloseAdditionalPopup = null;
        }

        System.Collections.IEnumerator FadeIn()
        {
            // With fadeSpeed 3, alpha goes from 0 to 1 in about a third of a second.
            float t = 0;
            while (t < 1)
            {
                t += Time.deltaTime * fadeSpeed;
                //Set opacity for fade in effect
                canvasGroup.alpha = t;
                yield return null;
            }
        }
        
        private System.Collections.IEnumerator FadeOutAndContiunueOnClose()
        {
            float t = 1;
            while (t > 0)
            {
                t -= Time.deltaTime * fadeSpeed;
                //Set opacity for fade out effect
                canvasGroup.alpha = t;
                yield return null;
            }
            confirmationButton.onClick.RemoveListener(OnConfirmButtonClick);
            onConfirmClick = null;
            // Deactivating the object is the last step, because it also stops this coroutine.
            gameObject.SetActive(false);
        }
    }
}
