/*
 * Shows one booster type as a card. It displays the owned quantity, whether the booster sits in
 * any of the three selection slots, and whether the type is active. The card registers with
 * BoostersManager as a listener and rebuilds through Refresh whenever boosters change. It
 * unregisters on destroy. Tapping opens the buy popup, and select does the same.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TdF.Localization;
using Selrolor.TdF;
using TdF.ResourcesManagement;
using TdF.Player;
using TdF.ResourcesManagement;

namespace Selrolor.FenvaLin
{
    public class BoosterCardView : MonoBehaviour, BoosterListener
    {
        [SerializeField] Image mainBackground;

        [SerializeField] Color disabledColor;
        [SerializeField] Color selectedColor;
        [SerializeField] Color possibleToSelectColor;
        [SerializeField] Color notSelectableColor;

        [SerializeField] Image buttonBackground;

        [SerializeField] Color disabledColorButton;
        [SerializeField] Color selectedColorButton;
        [SerializeField] Color possibleToSelectColorButton;
        [SerializeField] Color notSelectableColorButton;

        [SerializeField] Image icon;
        [SerializeField] Image iconBackground;
        [SerializeField] Color defaultColorIcon;
        [SerializeField] Color lockedColorIcon;

        [SerializeField] TextMeshProUGUI nameLabel;

        [SerializeField] TextMeshProUGUI quantityLabel;
        [SerializeField] TextMeshProUGUI quantityLabelShadow;
        [SerializeField] Image selectedIndicator;
        [SerializeField] TextMeshProUGUI buttonLabel;
        [SerializeField] GameObject lockIcon;

        public Image Icon
        {
            get
            {
                return icon;
            }
        }

        public BoosterStaticData Data;
        int quantity;

        /// <summary>
        /// Quantity is 0 when the player owns no booster of this type. Otherwise it is the
        /// inventory count of that booster's item.
        /// </summary>
        public void BuildCard(BoosterStaticData data)
        {
            Data = data;

            BoosterItem boosterData = PlayerInventory.Instance.OwnedBoosters.Find(b => { return b.BoosterType == data.BoosterType; });
            quantity = boosterData != null? PlayerInventory.Instance.GetAmountOfItemsPlayerHas(boosterData.Item) : 0;
            // The booster counts as taken when any of selection slots 1–3 holds this type.
            bool isTaken = PlayerProfile.Instance.GetSelectedBooster(1) == data.BoosterType ||
                            PlayerProfile.Instance.GetSelectedBooster(2) == data.BoosterType ||
                            PlayerProfile.Instance.GetSelectedBooster(3) == data.BoosterType;

            bool freeSlotExists = PlayerProfile.Instance.GetSelectedBooster(1) == 0 || PlayerProfile.Instance.GetSelectedBooster(2) == 0 || PlayerProfile.Instance.GetSelectedBooster(3) == BoosterType.NONE;


            BoosterStaticData.LoadCorrectIcon(icon, data.BoosterType);
            nameLabel.text = LocalizationManager.Instance.GetLocalizedString(data.TitleId);

            string quantityString = "x" + quantity.ToString();
            quantityLabelShadow.text = quantityLabel.text = quantityString;

            buttonLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BUY");
            // The selected marker needs the booster to be both taken and in stock.
            selectedIndicator.gameObject.SetActive(isTaken && quantity > 0);

            buttonBackground.color = disabledColorButton;

            lockIcon.SetActive(!data.Active);

            // With none in stock, the icon takes the locked tint and stops receiving raycasts.
            if (quantity > 0)
            {
                icon.color = iconBackground.color = defaultColorIcon;
                icon.raycastTarget = true;
            }
            else
            {
                icon.color = iconBackground.color = lockedColorIcon;
                icon.raycastTarget = false;
            }

            // Registration happens on every build, and that includes each Refresh triggered by
            // OnBoosterChange.
            BoostersManager.Instance.AddListener(this);
        }

        private void OnDestroy()
        {
            // The manager may already be gone during teardown, so removal is guarded.
            if(BoostersManager.Instance != null)
            {
                BoostersManager.Instance.RemoveListener(this);
            }
        }

        public void Refresh()
        {
            BuildCard(Data);
        }

        /// <summary>
        /// Nothing opens for an unset or inactive booster, or while a mandatory tutorial runs.
        /// </summary>
        public void BuyTapped()
        {
            if (Data == null) return;
            if (!Data.Active) return;
            if (TutorialController.IsMandatoryTutorialInProgress()) return;

            ScreenManager.Instance.BuyBoosterPopup.Setup(Data);
        }

        public void SelectTapped()
        {
            BuyTapped();
        }

        public void OnBoosterChange()
        {
            Refresh();
        }
    }
}
