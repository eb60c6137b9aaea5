/*
 * Draws one bike-part row in the clan market request list. Setup fills in the sprite, level,
 * request size, owned count and per-unit price, then wires the request button according to the
 * provider's CanMakeNewRequest and the player's soft currency. A tap either forwards the item name
 * to the provider's MakeRequest or opens the not-enough-coins modal.
 */
using TMPro;
using TdF;
using TdF.Player;
using TdF.ResourcesManagement;
using TdF.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.TdF;
using Selrolor.Social.Clans;

namespace Selrolor.TdF
{
    public class MarketRequestElementView : MonoBehaviour
    {
        [SerializeField]
        Image bikePartImage;
        [SerializeField]
        TextMeshProUGUI itemsLevel;
        [SerializeField]
        TextMeshProUGUI itemsInRequest;
        [SerializeField]
        TextMeshProUGUI itemsInInventory;
        [SerializeField]
        TextMeshProUGUI price;
        [SerializeField]
        Button requestButton;
        [SerializeField]
        RectTransform levelsPanel;
        [SerializeField]
        Color notEnoughCoinsTextColor;

        [SerializeField]
        GameObject highlightGameObject;
        

        /// <summary>
        /// Set in Setup and used both for the button state and for MakeRequest on tap.
        /// </summary>
        ClanMarketMakingRequestsController provider;
        BikePartItem providedItem;
    
        public void Setup(ClanMarketMakingRequestsController _provider, BikePartItem item, BikePartMarketData marketData, bool highlight)
        {
            gameObject.SetActive(true);
            // Moving the row to the end keeps rows in the order Setup is called.
            transform.SetAsLastSibling();

            provider = _provider;
            providedItem = item;

            SpriteLoader.LoadSprite(bikePartImage, item.BundleName, item.ImageName);
            // Uses TextMeshPro rich text to put a smaller "lvl" line under the level number.
            itemsLevel.text = item.Level.ToString() + "<line-height=70%><size=80%> \nlvl";

            itemsInRequest.text = marketData.ammountOfElementsInRequest.ToString();
            itemsInInventory.text = Singleton<PlayerInventory>.Instance.GetAmountOfBikeParts(item.Type, item.Level).ToString();

            // Integer division gives the price per element, so a cost of 100 for 3 elements shows
            // 33. A request size of zero would throw DivideByZeroException.
            price.text = (marketData.costOfRequest / marketData.ammountOfElementsInRequest).ToString();

            // Wheel sprites are moved 15 units to the right; other part types stay at zero.
            bikePartImage.rectTransform.anchoredPosition =
                new Vector2(item.Type == BikePartType.WHEEL ? 15 : 0, 0);

            SetStateOfButtonAndDescription(marketData.costOfRequest);

            highlightGameObject.SetActive(highlight);
        }

        /// <summary>
        /// Three outcomes: requests blocked makes the button inert, enough coins lets a tap make
        /// the request, and too few coins tints the price and lets a tap explain why.
        /// </summary>
        void SetStateOfButtonAndDescription(int costOfRequest)
        {
            if (provider.CanMakeNewRequest)
            {
                if (Singleton<PlayerInventory>.Instance.SoftCurrencyAmount >= costOfRequest)
                {
                    requestButton.interactable = true;
                    requestButton.onClick.RemoveAllListeners();
                    requestButton.onClick.AddListener(OnRequestAvailableButtonClick);
                }
                else
                {
                    price.color = notEnoughCoinsTextColor;
                    // The button stays interactable so a tap can open the coin modal.
                    requestButton.interactable = true;
                    requestButton.onClick.RemoveAllListeners();
                    requestButton.onClick.AddListener(OnNotEnoughCoinsClick);
                }
            }
            else
                requestButton.interactable = false;
        }

        void OnNotEnoughCoinsClick()
        {
            // Opens the shared not-enough-cash modal set to the coin type.
            ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN, true);
            ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
        }

        void OnRequestAvailableButtonClick()
        {
            provider.MakeRequest(providedItem.ItemName);
        }
    }
}
