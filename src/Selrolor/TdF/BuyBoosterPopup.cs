/*
 * Offers three packs of one booster type for purchase. Setup stores the static data and finds the
 * matching BoosterItem. It then fills the title, description, icons, quantities, prices and bonus
 * texts, applies tutorial changes and opens the popup through ScreenManager. BuyTapped turns the
 * tapped pack index into a quantity and price, shows the waiting popup and asks BoostersManager to
 * give the boosters. BuyTapped does nothing unless Setup found both data and item.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using TdF.Localization;
using TdF.ResourcesManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    public class BuyBoosterPopup : AbstractModalController
    {
        [SerializeField]
        private GameObject closeButton;
        [SerializeField]
        private TextMeshProUGUI topLabel;
        [SerializeField]
        private TextMeshProUGUI descriptionLabel;
        [SerializeField]
        private List<Image> boosterIcons;
        [SerializeField]
        private List<TextMeshProUGUI> bonusQuantityLabels;
        [SerializeField]
        private List<TextMeshProUGUI> quantityLabels;
        [SerializeField]
        private List<TextMeshProUGUI> quantityLabelsShadows;
        [SerializeField]
        private List<TextMeshProUGUI> costLabels;
        [SerializeField]
        private Color bonusColor;
        [SerializeField]
        private Color defaultColor;
        [SerializeField]
        private GameObject tutorialGlow;

        private BoosterStaticData data;
        private BoosterItem item;

        public void Setup(BoosterStaticData _data)
        {
            data = _data;
            // Setup goes no further unless both data and a booster item of the same type are
            // found.
            item = ItemDatabase.Instance.GetBoosterItemsList().Find(b => b.BoosterType == data.BoosterType);
            if (data != null && item != null)
            {
                // The {1} in the localized title is replaced by the booster's localized title,
                // wrapped in a fixed rich-text color tag.
                this.topLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BUY_BOOSTER_POPUP_TITLE")
                    .Replace("{1}", "<color=#606060FF>" + LocalizationManager.Instance.GetLocalizedString(data.TitleId)+ "</color>");
                this.descriptionLabel.text = LocalizationManager.Instance.GetLocalizedString(data.DescriptionId);

                for (int i = 0; i < boosterIcons.Count; i++)
                {
                    BoosterStaticData.LoadCorrectIcon(boosterIcons[i], data.BoosterType);
                }

                // Indexes 0 to 2 map to packs 1 to 3, and each quantity is written to a label and
                // its shadow; for example, Pack2Quantity 5 shows x5 at index 1. If either list has
                // fewer than three labels, the whole block is skipped.
                if (quantityLabels.Count >= 3 && quantityLabelsShadows.Count >= 3)
                {
                    string quantity = "x" + data.Pack1Quantity.ToString();
                    quantityLabels[0].text = quantityLabelsShadows[0].text = quantity;

                    quantity = "x" + data.Pack2Quantity.ToString();
                    quantityLabels[1].text = quantityLabelsShadows[1].text = quantity;

                    quantity = "x" + data.Pack3Quantity.ToString();
                    quantityLabels[2].text = quantityLabelsShadows[2].text = quantity;
                }

                if (costLabels != null && costLabels.Count >= 3)
                {
                    costLabels[0].text = data.Pack1Price.ToString();
                    costLabels[1].text = data.Pack2Price.ToString();
                    costLabels[2].text = data.Pack3Price.ToString();
                }

                if (bonusQuantityLabels != null && bonusQuantityLabels.Count >= 3)
                {
                    // A positive bonus selects the bonus text, with {1} set to the bonus, and
                    // bonusColor; zero or less selects the default price text and defaultColor.
                    // For example, Pack3Bonus 2 puts the bonus string with 2 in the third label.
                    bonusQuantityLabels[0].text = LocalizationManager.Instance.GetLocalizedString(data.Pack1Bonus > 0 ? "ID_BOOSTERS_BONUS" : "ID_BOOSTERS_DEFAULT_PRICE")
                    .Replace("{1}", data.Pack1Bonus.ToString());
                    bonusQuantityLabels[0].color = data.Pack1Bonus > 0 ? bonusColor : defaultColor;
                    bonusQuantityLabels[1].text = LocalizationManager.Instance.GetLocalizedString(data.Pack2Bonus > 0 ? "ID_BOOSTERS_BONUS" : "ID_BOOSTERS_DEFAULT_PRICE")
                    .Replace("{1}", data.Pack2Bonus.ToString());
                    bonusQuantityLabels[1].color = data.Pack2Bonus > 0 ? bonusColor : defaultColor;
                    bonusQuantityLabels[2].text = LocalizationManager.Instance.GetLocalizedString(data.Pack3Bonus > 0 ? "ID_BOOSTERS_BONUS" : "ID_BOOSTERS_DEFAULT_PRICE")
                    .Replace("{1}", data.Pack3Bonus.ToString());
                    bonusQuantityLabels[2].color = data.Pack3Bonus > 0 ? bonusColor : defaultColor;
                }

                // This runs after the prices are written, so during the mandatory tutorial the
                // first pack's price label shows the localized free text instead.
                if(TutorialController.IsMandatoryTutorialInProgress() && costLabels.Count > 0)
                {
                    // tutorial
                    this.costLabels[0].text = LocalizationManager.Instance.GetLocalizedString("ID_FREE");
                }

                if (tutorialGlow != null)
                {
                    tutorialGlow.SetActive(TutorialController.IsMandatoryTutorialInProgress());
                }

                // During the mandatory tutorial the popup shows no close button.
                closeButton.SetActive(!TutorialController.IsMandatoryTutorialInProgress());

                ScreenManager.Instance.OpenInteractiveElement(this);
            }
        }

        public void BuyTapped(int index)
        {
            if(data != null && item != null)
            {
                Helpers.ShowWaitingPopup(true);

                // Index 2 or 3 picks pack 2 or 3, and any other value, 1 included, falls back to
                // pack 1; for example, index 3 gives Pack3Quantity and Pack3Price.
                int boostersToGive = data.Pack1Quantity;
                if (index == 2)
                {
                    boostersToGive = data.Pack2Quantity;
                }
                else
                    if (index == 3)
                    {
                        boostersToGive = data.Pack3Quantity;
                    }

                int boostersToSpend = data.Pack1Price;
                if (index == 2)
                {
                    boostersToSpend = data.Pack2Price;
                }
                else
                    if (index == 3)
                    {
                        boostersToSpend = data.Pack3Price;
                    }

                // Both success and error close the popup; the exception passed to the error
                // callback is not used.
                BoostersManager.Instance.GiveBoosters(data.BoosterType, boostersToGive, boostersToSpend,
                    () => { Close(); },
                    (ex) => { Close(); });
            }
        }
    }
}
