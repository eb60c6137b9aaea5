/*
 * Displays a purchasable item from a PurchaseCardModel on a card whose optional pieces are grouped
 * in PurchaseContentView, and reports the chosen model back through confirmCallback. buildCard
 * fills each label that is present, sets the reduction badge from the reduction field, refreshes
 * the no-ads badge, loads the image, rebinds the button and finally unblocks the card. BlockCard
 * and UnblockCard only toggle the blocker overlay, so calling buildCard again also reopens a
 * blocked card.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;


using TdF.ResourcesManagement;
using Selrolor.TdF;
using Selrolor.FenvaLin;

public class PurchaseCardView : MonoBehaviour
{

    /// <summary>
    /// Serializable so the Inspector can assign these references per prefab; most members may be
    /// left empty because the code skips null ones, but confirmButton and image are used without a
    /// check.
    /// </summary>
    [System.Serializable]

    public class PurchaseContentView
    {
        public Text buttonLabel;

        public TextMeshProUGUI descriptionLabel;
        public TextMeshProUGUI titleLabel;

        public TextMeshProUGUI ReductionLabel;
        public TextMeshProUGUI SoftCurrencyLabel;
        public TextMeshProUGUI HardCurrencyLabel;
        public Button confirmButton;
        public Image image;

        public GameObject AdsModifierBackground;
        public GameObject ReductionBackground;

        public GameObject blocker;
    }

    public PurchaseContentView currentContent;

    public Action<PurchaseCardModel> confirmCallback;
    public PurchaseCardModel purchaseModel;

    /// <summary>
    /// Percentage shown in the badge; it must be set before buildCard, and only values above zero
    /// show the badge. For example, 25 gives the rich text "&lt;size=+40&gt;25%&lt;/size&gt; free".
    /// </summary>
    public int reduction = 0;

    void onConfirm()
    {
        SoundManager.Instance.PlaySound("MENU_SELECT");
        confirmCallback(purchaseModel);
    }

    internal void buildCard(PurchaseCardModel _purchaseModel)
    {
        purchaseModel = _purchaseModel;

        if (currentContent.buttonLabel != null)
        {
            currentContent.buttonLabel.text = purchaseModel.price;
        }

        if (currentContent.titleLabel != null)
        {
            currentContent.titleLabel.text = purchaseModel.title;
        }

        if (currentContent.descriptionLabel != null)
        {
            currentContent.descriptionLabel.text = purchaseModel.description;
        }

        // Without a reduction label the background is hidden too, so the badge does not appear as
        // an empty frame.
        if (currentContent.ReductionLabel != null)
        {
            if (reduction > 0)
            {
                if (currentContent.ReductionBackground != null)
                {
                    currentContent.ReductionBackground.SetActive(true);
                }

                currentContent.ReductionLabel.gameObject.SetActive(true);
                currentContent.ReductionLabel.text = "<size=+40>" + reduction + "%</size> free";
            }
            else
            {
                currentContent.ReductionLabel.gameObject.SetActive(false);
                if (currentContent.ReductionBackground != null)
                {
                    currentContent.ReductionBackground.SetActive(false);
                }
            }

        }
        else
        {
            if (currentContent.ReductionBackground != null)
            {
                currentContent.ReductionBackground.SetActive(false);
            }
        }

        // Runs after purchaseModel is assigned, because it reads the model's IAP entry.
        RefreshAdsModifier();

        if (currentContent.SoftCurrencyLabel != null)
        {
            currentContent.SoftCurrencyLabel.text = purchaseModel.GetSoftCurrencyValue().ToString();
        }

        if (currentContent.HardCurrencyLabel != null)
        {
            currentContent.HardCurrencyLabel.text = purchaseModel.GetHardCurrencyValue().ToString();
        }

        TdF.ResourcesManagement.Loading.SpriteLoader.LoadSprite(currentContent.image, purchaseModel.bundle, purchaseModel.image);

        // Clearing first keeps a rebuilt card from calling onConfirm once for every earlier
        // buildCard.
        currentContent.confirmButton.onClick.RemoveAllListeners();
        currentContent.confirmButton.onClick.AddListener(onConfirm);

        UnblockCard();
    }

    public void RefreshAdsModifier()
    {
        if (currentContent.AdsModifierBackground != null)
        {
            // The badge follows whatever AdsManager reports for this model's IAP; calling this
            // method again updates it without rebuilding the card.
            if (Singleton<AdsManager>.Instance.NoAdsAfterIAP(purchaseModel.IAP) == true)
            {
                currentContent.AdsModifierBackground.SetActive(true);
            }
            else
            {
                currentContent.AdsModifierBackground.SetActive(false);
            }

        }
    }

    public void BlockCard()
    {
        if (currentContent.blocker != null)
        {
            currentContent.blocker.SetActive(true);
        }
    }

    public void UnblockCard()
    {

        if (currentContent.blocker != null)
        {
            currentContent.blocker.SetActive(false);
        }
    }


}
