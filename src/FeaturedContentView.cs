/*
 * Fills a featured purchase card from a PurchaseCardModel and forwards button clicks to a
 * caller-supplied callback. Start wires the button once, and buildCard may be called again to
 * refill the same card. setAquired has to come after buildCard, because buildCard hides the
 * acquired button.
 */
using UnityEngine;
using UnityEngine.UI;
using TdF.Localization;
using TMPro;
using System;
using TdF.ResourcesManagement.Loading;

public class FeaturedContentView : MonoBehaviour
{
    public TextMeshProUGUI labelDescription;
    public TextMeshProUGUI labelPriceReduction;
    public TextMeshProUGUI labelGold;
    public TextMeshProUGUI labelCash;
    public Text labelPrice;
    public Button confirmButton;
    /// <summary>
    /// Invoked with no null check on each confirm click, so it must be assigned before the button
    /// can be pressed.
    /// </summary>
    public Action confirmCallback;
    public PurchaseCardModel purchaseModel;

    public Image IAPImage;

    public GameObject AquiredButton;

    // Use this for initialization
    void Start()
    {
        confirmButton.onClick.AddListener(onConfirm);
    }

    void onConfirm()
    {
        SoundManager.Instance.PlaySound("MENU_SELECT");
        confirmCallback();
    }

    public void setAquired()
    {
        AquiredButton.SetActive(true);
    }

    public void buildCard(PurchaseCardModel _purchaseModel)
    {
        AquiredButton.SetActive(false);
        purchaseModel = _purchaseModel;
        labelDescription.text = purchaseModel.title;
        labelPrice.text = purchaseModel.price;

        SpriteLoader.LoadSprite(IAPImage, purchaseModel.bundle, purchaseModel.image);

        int gold = purchaseModel.GetSoftCurrencyValue();
        int cash = purchaseModel.GetHardCurrencyValue();

        // Each currency row is toggled through the label's parent object, so a zero value hides
        // the row's icon and frame along with the number.
        if (gold > 0)
        {
            labelGold.transform.parent.gameObject.SetActive(true);
            labelGold.text = gold.ToString();
        }
        else
        {
            labelGold.transform.parent.gameObject.SetActive(false);
        }

        if (cash > 0)
        {
            labelCash.transform.parent.gameObject.SetActive(true);
            labelCash.text = cash.ToString();
        }
        else
        {
            labelCash.transform.parent.gameObject.SetActive(false);
        }

        // The reduction label appears only when the model has both currencies; its format string
        // is given the fixed value 100.
        if (gold > 0 && cash > 0)
        {
            labelPriceReduction.gameObject.SetActive(true);
            labelPriceReduction.text = string.Format(LocalizationManager.Instance.GetLocalizedString("ID_PRICE_REDUCTION"), 100);
        }
        else
        {
            labelPriceReduction.gameObject.SetActive(false);
        }
    }
}
