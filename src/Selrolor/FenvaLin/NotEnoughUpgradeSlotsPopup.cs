/*
 * Runs the popup for unlocking an upgrade slot, either by in-app purchase or by meeting listed
 * requirements and paying soft currency. Setup must be called before the unlock buttons are used.
 * It finds the slot's static data and fills the requirement rows, price labels and button sprite.
 * It also toggles the slot icons and the next-slot or max-slots section. Both unlock paths show a
 * waiting popup and run asynchronous inventory calls. On success they send analytics and end in
 * SlotGiven. Server-side failures close the popup and show the server error popup. A failed or
 * cancelled purchase only closes it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Selrolor.Playlive.Entities;
using UnityEngine.Purchasing;
using GameAnalyticsSDK;
using Selrolor.FenvaLin;
using TdF.Shop;
using Zenject;

namespace Selrolor.FenvaLin
{
    public class NotEnoughUpgradeSlotsPopup : AbstractModalController
    {
        /// <summary>
        /// After Setup exactly one of these two sections is active. The max-slots section is the
        /// one shown once five or more slots are unlocked.
        /// </summary>
        [SerializeField] private GameObject nextSlotAvailableParent;
        [SerializeField] private GameObject maxSlotsReachedParent;

        [SerializeField] private TextMeshProUGUI mainTextLabel;
        [SerializeField] private Text instantUnlockCostPriceLabel;

        /// <summary>
        /// Setup turns these on when at least 2, 3 and 4 slots are unlocked, respectively.
        /// </summary>
        [SerializeField] private GameObject secondSlot;
        [SerializeField] private GameObject thirdSlot;
        [SerializeField] private GameObject fourthSlot;

        /// <summary>
        /// A fixed set of UI rows. SetRequirements fills them in order and hides the rows it does
        /// not use.
        /// </summary>
        [SerializeField] private List<RequirementsDataRow> requirementsDataRows;
        [SerializeField] private TextMeshProUGUI softLabel;
        [SerializeField] private Image buttonBackgroudImage;
        [SerializeField] private Sprite defaultButtonSprite;
        [SerializeField] private Sprite lockedButtonSprite;

        /// <summary>
        /// Set by Setup. It is null when no static entry matches the slot number, and then both
        /// unlock buttons do nothing.
        /// </summary>
        private UpgradeSlotRequirementsStaticData slotStaticData;

        public override void Open(UnityEngine.Object param = null)
        {
            base.Open(param);
        }

        /// <summary>
        /// The opened check makes a second Close return early. Several callback paths below call
        /// Close, and SlotGiven calls it too.
        /// </summary>
        public override void Close(UnityEngine.Object param = null)
        {
            if (!opened)
                return;

            base.Close(param);
        }

        public void UnlockByIAPTapped()
        {
            if(slotStaticData != null)
            {
                // Passing true selects the package of the slot numbered one above the unlocked
                // count; for example, 3 unlocked gives slot 4. slotNumber below is read from
                // slotStaticData and is used for analytics and SlotGiven.
                var iapPackage = GetIAPPackage_AllowNull(true);

                Helpers.ShowWaitingPopup(true);
                int slotNumber = slotStaticData.SlotNumber;
                if (iapPackage != null)
                {
                    // The price sent to analytics is the package's Proposed_Prize property, or 0
                    // if that property is absent. itemId falls back to "undefined" when the label
                    // is null.
                    float iapPrice = iapPackage != null && iapPackage.Properties != null && iapPackage.Properties.ContainsKey("Proposed_Prize") ? System.Convert.ToSingle(iapPackage.Properties["Proposed_Prize"]) : 0;

                    string itemId = iapPackage != null && iapPackage.Label != null ? iapPackage.Label : "undefined";

                    ShopManager.Instance.BuyIAPPackage(iapPackage, 
                        () =>
                        {
                            // After a successful purchase the player inventory is reloaded before
                            // the slot counts as given. The refresh in SlotGiven therefore runs on
                            // the reloaded inventory.
                            Singleton<global::TdF.Player.PlayerInventory>.Instance.LoadPlayerInventory(
                                () =>
                                {
                                    Singleton<AdsManager>.Instance.RefreshPlayerConfiguration();
                                    GameAnalytics.NewDesignEvent("UpgradeSlots:IAP:" + slotNumber);
                                    IAPManager.Instance.SendIAPAnalytics("UpgradeSlot_" + slotNumber + "_ByIAP", iapPrice, itemId);
                                    Helpers.ShowWaitingPopup(false);
                                    SlotGiven(slotNumber);
                                },
                                (ex) =>
                                {
                                    Debug.LogError("UnlockWithRequirementsTapped - error when giving slot item");
                            
                                    Helpers.ShowWaitingPopup(false);
                                    Close();

                                    (ScreenManager.Instance as TDFScreenManager).topUI.refresh();
                                    PlayliveManager.Instance.HandleErrors(ex);
                                    (ScreenManager.Instance as TDFScreenManager).ShowServerErrorPopup();
                                });
                        },                    
                        (ex) =>
                        {
                            Debug.LogError("UnlockByIAPTapped - error when making purchase - maybe just canceled");
                            
                            Helpers.ShowWaitingPopup(false);
                            Close();
                        });
                }
            }
        }

        public void UnlockWithRequirementsTapped()
        {
            if (slotStaticData != null)
            {
                // If requirements are unmet, the rows blink and nothing is charged. If
                // requirements are met but soft currency is too low, the cash modal opens with the
                // COIN type and this popup closes.
                if(slotStaticData.AreAllRequirementsMet())
                {
                    // A price equal to the balance is enough; for example, a price of 500 passes
                    // with exactly 500 soft currency.
                    if (slotStaticData.SoftPriceToUnlockWithRequirements <= Singleton<global::TdF.Player.PlayerInventory>.Instance.SoftCurrencyAmount)
                    {
                        SoundManager.Instance.PlaySound("BUY");

                        // Copied into locals so the callbacks keep this tap's values even if Setup
                        // later replaces slotStaticData.
                        var slotNumber = slotStaticData.SlotNumber;
                        var softPrice = slotStaticData.SoftPriceToUnlockWithRequirements;

                        Helpers.ShowWaitingPopup(true);

                        // Soft currency is removed first, with a hard amount of 0. The slot item
                        // is added only if that removal reports success.
                        Singleton<global::TdF.Player.PlayerInventory>.Instance.RemoveCurrencies(softPrice, 0, (success) =>
                        {
                            if (success)
                            {
                                var itemsToAdd = new Selrolor.Playlive.Entities.ItemsCollection();
                                // The slot is granted as one item named "UpgradeSlot_" followed by
                                // the slot number, for example UpgradeSlot_3.
                                itemsToAdd.Add("UpgradeSlot_" + slotNumber, 1);
                                Singleton<global::TdF.Player.PlayerInventory>.Instance.AddItems(itemsToAdd, (successGiving) =>
                                {
                                    Helpers.ShowWaitingPopup(false);
                                    GameAnalytics.NewDesignEvent("UpgradeSlots:Requirements:" + slotNumber);
                                    IAPManager.Instance.SendIAPAnalytics("UpgradeSlot_" + slotNumber + "_ByReq", 0, null);

                                    SlotGiven(slotNumber);
                                }, 
                                (ex) =>
                                {
                                    Debug.LogError("UnlockWithRequirementsTapped - error when giving slot item");
                            
                                    Helpers.ShowWaitingPopup(false);
                                    Close();

                                    (ScreenManager.Instance as TDFScreenManager).topUI.refresh();
                                    (ScreenManager.Instance as TDFScreenManager).ShowServerErrorPopup();
                                });

                                // Sent as soon as the currency removal succeeds, without waiting
                                // for AddItems to finish. The currency name passed is CSOFT, since
                                // the underscore is removed.
                                GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "C_SOFT".Replace("_",string.Empty), softPrice, "UpgradeSlot", "Unlock");
                            }
                            else
                            {
                                Debug.LogError("UnlockWithRequirementsTapped - error when paying soft currency");
                            
                                Helpers.ShowWaitingPopup(false);
                                Close();

                                (ScreenManager.Instance as TDFScreenManager).topUI.refresh();
                                (ScreenManager.Instance as TDFScreenManager).ShowServerErrorPopup();
                            }
                        });
                    }
                    else
                    {
                        ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN);
                        ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
                        Close();
                    }
                }
                else
                {
                    if(requirementsDataRows != null)
                    {
                        for (int i = 0; i < requirementsDataRows.Count; i++)
                        {
                            requirementsDataRows[i].BlinkIfRequirementNotMet();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The shared success end of both unlock paths. It hides the waiting popup and refreshes
        /// the top UI and the team management screen so the new slot shows, then closes the popup.
        /// </summary>
        private void SlotGiven(int slotNumber)
        {
            Helpers.ShowWaitingPopup(false);

            (ScreenManager.Instance as TDFScreenManager).topUI.refresh();
            ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
            Close();
        }

        public void Setup(int upgradeSlotNumber)
        {
            // Finds the static requirements entry by slot number. When none matches, the price and
            // requirement UI keeps its previous content, but the slot icons and sections below are
            // still updated.
            slotStaticData = GameDataManager.Instance.UpgradeSlotsRequirements.Find(u => u.SlotNumber == upgradeSlotNumber);

            if (slotStaticData != null)
            {
                SetRequirements(slotStaticData.GetRequirements());

                var iapPackage = GetIAPPackage_AllowNull();
                if (iapPackage != null && iapPackage.Content != null)
                {
                    // Shows the store product's localized price. If the package, its content, the
                    // product or its metadata is missing, the label shows the literal bracketed
                    // text instead.
                    Product product = IAPManager.Instance.GetStoreProduct(iapPackage.Content.StoreId);
                    instantUnlockCostPriceLabel.text = (product != null && product.metadata != null) ? product.metadata.localizedPriceString : "[LOGIN]";
                }
                else
                {
                    instantUnlockCostPriceLabel.text = "[LOGIN]";
                }

                softLabel.text = slotStaticData.SoftPriceToUnlockWithRequirements.ToString();
                // The soft price turns reddish when the player's soft currency is below it; an
                // equal amount stays white.
                softLabel.color = slotStaticData.SoftPriceToUnlockWithRequirements <= Singleton<global::TdF.Player.PlayerInventory>.Instance.SoftCurrencyAmount ? Color.white : new Color(1, 0.3f, 0.3f);
                // The locked sprite only changes the button's look. UnlockWithRequirementsTapped
                // checks the requirements again when tapped.
                buttonBackgroudImage.sprite = slotStaticData.AreAllRequirementsMet() ? defaultButtonSprite : lockedButtonSprite;
            }

            int currentUnlockedSlots = Singleton<global::TdF.Player.PlayerInventory>.Instance.GetAmountOfUnlockedUpgradeSlots();
            // Five is the cap. With 5 unlocked, the max-slots section shows and the next-slot
            // section hides. With 4 unlocked, the next-slot section shows and icons 2 to 4 are
            // active.
            int absoluteUpgradeSlotsAmount = 5;

            bool showMaxSlotReachedText = currentUnlockedSlots >= absoluteUpgradeSlotsAmount; 

            nextSlotAvailableParent.SetActive(!showMaxSlotReachedText);
            maxSlotsReachedParent.SetActive(showMaxSlotReachedText);

            secondSlot.SetActive(currentUnlockedSlots >= 2);
            thirdSlot.SetActive(currentUnlockedSlots >= 3);
            fourthSlot.SetActive(currentUnlockedSlots >= 4);
        }

        /// <summary>
        /// Pairs rows with requirements up to the shorter list, so requirements beyond the number
        /// of rows are dropped. The remaining rows are hidden; for example, 4 rows and 2
        /// requirements set rows 0 and 1 and hide rows 2 and 3. A null list hides every row.
        /// </summary>
        private void SetRequirements(List<UpgradeRequirementsData> requirementsList)
        {
            int requirementsSet = 0;

            if(requirementsList != null)
            {
                for (int i = 0; i < requirementsDataRows.Count && i < requirementsList.Count; i++)
                {
                    requirementsDataRows[i].SetData(requirementsList[i]);
                    requirementsSet++;
                }
            }

            for (int i = requirementsSet; i < requirementsDataRows.Count; i++)
            {
                requirementsDataRows[i].Show(false);
            }
        }

        /// <summary>
        /// With takeCheapest, the package is chosen by the next locked slot, at the unlocked count
        /// plus one; otherwise it comes from the slot set in Setup. Returns null when no matching
        /// static data or package is found.
        /// </summary>
        private IAPPackage GetIAPPackage_AllowNull(bool takeCheapest = false)
        {
            if(takeCheapest)
            {
                int lastUnlockedSlot = Singleton<global::TdF.Player.PlayerInventory>.Instance.GetAmountOfUnlockedUpgradeSlots();
                UpgradeSlotRequirementsStaticData cheapestFromLocked = GameDataManager.Instance.UpgradeSlotsRequirements.Find(u => (u.SlotNumber == lastUnlockedSlot + 1));
                if(cheapestFromLocked != null)
                {
                    return GetIAPPackageByString_AllowNull(cheapestFromLocked.IAPLabel);
                }
            }
            else
            {
                if (slotStaticData != null)
                {
                    return GetIAPPackageByString_AllowNull(slotStaticData.IAPLabel);
                }
            }

            return null;
        }

        /// <summary>
        /// Searches the Feature IAP shop list in order and returns the first package whose Label
        /// equals label exactly, or null when none matches.
        /// </summary>
        private IAPPackage GetIAPPackageByString_AllowNull(string label)
        {
            List<IAPPackage> iapList = Singleton<global::TdF.ResourcesManagement.ItemDatabase>.Instance.GetIAPShopList(global::TdF.ResourcesManagement.IAPShopViewEnum.Feature);
            for (int i = 0; i < iapList.Count; ++i)
            {
                if (iapList[i].Label.Equals(label))
                {
                    Debug.Log("selected slot to buy: " + label);
                    return iapList[i];
                }
            }

            return null;
        }

        private void CalculateOngoingUpgrades()
        {
        }
    }
}
