using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Selrolor.FenvaLin;
using TMPro;
using FenvaLin;
using Selrolor.Playlive.Entities;
using FenvaLin.ResourcesManagement;
using TdF.Localization;
using TdF.Shop;
using TdF.ResourcesManagement;

/// <summary>
/// Creates purchase cards in a container, one for each store product of the hard currency shop
/// </summary>
public class PurchasePageController : MonoBehaviour
{	
    public GameObject cardPrefab;
    public RectTransform cardsContainer;
    public ShopScreen shopScreen;
    public List<PurchaseCardView> cardsList;

	public GameObject ShopNotInitializedCorrectlyInfoParent;
	public TextMeshProUGUI ShopNotInitializedLabel;
	
    private void Start()
    {
		bool shopInitializedProperly = false;
        string localization =  "ID_SHOP_NOT_INITIALIZED_LOGIN_ITUNES";
        #if UNITY_ANDROID
            localization =  "ID_SHOP_NOT_INITIALIZED_LOGIN_GOOGLE_PLAY";
        #endif
        ShopNotInitializedLabel.text = LocalizationManager.Instance.GetLocalizedString(localization);
        cardsList = new List<PurchaseCardView>();
        GameObject newCard;
        PurchaseCardModel purchaseModel;
        List<IAPPackage> ListIAPPackages = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.HardCurrency);
        int minAmountPerItem = (int)ListIAPPackages.Min(iap => iap.Content.AddedValue.Find(v => v.ItemLabel == "C_HARD").Quantity / Mathf.RoundToInt(float.Parse(iap.Properties["Proposed_Prize"].ToString())));
        for (int i = 0; i < ListIAPPackages.Count; i++)
        {
            purchaseModel = new PurchaseCardModel();
			Product prod =  IAPManager.Instance.GetStoreProduct( ListIAPPackages[i].Content.StoreId);
			
			if(prod != null)
			{
                string[] imageBundle = ListIAPPackages[i].Properties["Image"].ToString().Split(':');
				purchaseModel.price = prod.metadata.localizedPriceString;
				purchaseModel.description = prod.metadata.localizedDescription;
				purchaseModel.title = prod.metadata.localizedTitle;
                purchaseModel.image = imageBundle[1];
                purchaseModel.bundle = imageBundle[0];
				purchaseModel.storeId = ListIAPPackages[i].Content.StoreId;
				purchaseModel.isNonConsumable = prod.definition.type == ProductType.NonConsumable;
                purchaseModel.IAP = ListIAPPackages[i];

                newCard = Instantiate(cardPrefab, cardsContainer.position, Quaternion.identity);
                newCard.transform.SetParent(cardsContainer, false); //Add new card to container
                PurchaseCardView card = newCard.GetComponentInChildren<PurchaseCardView>();
                int valueIfBoughtInDifferentGold =  minAmountPerItem * Mathf.RoundToInt(float.Parse(ListIAPPackages[i].Properties["Proposed_Prize"].ToString()));
                int value = (int)ListIAPPackages[i].Content.AddedValue.Find(v => v.ItemLabel == "C_HARD").Quantity;
                card.reduction = (100*(value - valueIfBoughtInDifferentGold))/ valueIfBoughtInDifferentGold; 
                card.buildCard(purchaseModel);
                UpdateCardState(card);
                card.confirmCallback = (PurchaseCardModel model) => { openModal(model); };
                cardsList.Add(card);
				shopInitializedProperly = true;
			}
		}

		ShopNotInitializedCorrectlyInfoParent.SetActive(!shopInitializedProperly);
    }

    private void UpdateCardState( PurchaseCardView card)
    {
        card.RefreshAdsModifier();
    }

    private void openModal( PurchaseCardModel purchaseModel)
    {
        shopScreen.SetLoading(true);

        ShopManager.Instance.BuyIAPPackage(purchaseModel.IAP, () =>
        {
            SoundManager.Instance.PlaySound("BUY");
            Selrolor.FenvaLin.AdsManager.Instance.RefreshPlayerConfiguration();
            shopScreen.RefreshShop();

            var itemLabel = purchaseModel.IAP.Label.Replace("IAP_", string.Empty);

            if (shopScreen.directEnter) {
                var design = "Shop:CashDirect:" + itemLabel;
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(design);
            } else {
                var design = "Shop:CashByPopup:" + itemLabel;
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(design);
            }
        }, (ex) => {
            shopScreen.SetLoading(false);
        });
    }

    public void Refresh()
    {
        shopScreen.SetLoading(false);
        for (int i = 0; i < cardsList.Count; i++)
        {
            UpdateCardState(cardsList[i]);
        }

        (shopScreen.screenManager as TDFScreenManager).refreshUI();
    }
}

[System.Serializable]
public class PurchaseCardModel
{

    public bool isNonConsumable;
    public string title = string.Empty;
    public string price = string.Empty;
    public string description = string.Empty;
    public string image = string.Empty;
    public string bundle = string.Empty;
    public string storeId = string.Empty;
    public IAPPackage IAP;

    public int GetSoftCurrencyValue() { return GetItemQuantity ("C_SOFT"); }
    public int GetHardCurrencyValue() { return GetItemQuantity ("C_HARD"); }

    private int GetItemQuantity(string label)
    {
        foreach (AddedValue addedValue in IAP.Content.AddedValue)
        {
            if (addedValue.ItemLabel == label)
            {
                return (int)addedValue.Quantity;
            }
        }
        return 0;
    }
}
