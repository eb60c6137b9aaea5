/*
 * Displays one purchasable card with price, title, image, a selection highlight and an acquired
 * marker. buildCard stores the model, hides the acquired marker, fills the labels and image, then
 * shows the price reduction label only when the package grants both soft and hard currency.
 */
using Selrolor.Playlive.Entities;
using Selrolor.FenvaLin;
using FenvaLin.ResourcesManagement.Loading;
using TdF.Localization;
using FenvaLin.ResourcesManagement;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TdF.ResourcesManagement.Loading;


public class FeaturedCardView : MonoBehaviour
{
    public Button contentButton;
    public CanvasGroup canvasGroup;
    public Text labelPrice;
    public TextMeshProUGUI labelDescription;
    public TextMeshProUGUI labelPriceReduction;
    public PurchaseCardModel purchaseModel;
    public Image SelectedImage;
    public Image IAPImage;
    public GameObject AquiredButton;

	public void selected() {
		SelectedImage.gameObject.SetActive(true);
	}

	public void unselected()
	{
		SelectedImage.gameObject.SetActive(false);
	}
    public void setAquired()
    {
        AquiredButton.SetActive(true);
    }

    internal void buildCard(PurchaseCardModel _purchaseModel)
    {
        // Hiding the marker here means setAquired must be called after buildCard, or its effect is
        // undone.
        AquiredButton.SetActive(false);
        purchaseModel = _purchaseModel;
        labelPrice.text = purchaseModel.price;
        labelDescription.text = purchaseModel.title;

        SpriteLoader.LoadSprite(IAPImage, purchaseModel.bundle, purchaseModel.image);
        var softCurrencyValue = purchaseModel.GetSoftCurrencyValue();
        var hardCurrencyValue = purchaseModel.GetHardCurrencyValue();

        if (softCurrencyValue > 0 && hardCurrencyValue > 0)
        {
            labelPriceReduction.gameObject.SetActive(true);
            // The localized format string always receives 100 as its argument, whatever currency
            // amounts the package contains.
            labelPriceReduction.text = String.Format (LocalizationManager.Instance.GetLocalizedString("ID_PRICE_REDUCTION"), 100);
        }
        else
        {
            labelPriceReduction.gameObject.SetActive(false);
        }
    }
}
