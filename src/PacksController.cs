/*
 * Builds the pack cards of the shop and drives pack purchases. Start creates a card for each
 * visible pack, sorted by OrderOnScreen. Per-league and per-type flags, recomputed from unbought
 * shop cyclists by CheckCyclistsAvailabilitySlow, decide whether each card is blocked or shown. A
 * card's confirm goes to openModal, which either buys through an IAP package or spends in-game
 * currency. Both purchase paths end in GiveCyclistPack, which rolls a reward, adds it to the
 * inventory, fills PackOpenModal and sends analytics. UpdateNotificationIconState marks a pack
 * unseen when the count of available packs grows.
 */
using GameAnalyticsSDK;
using Selrolor.Playlive.Entities;
using Selrolor.TdF;
using System;
using System.Collections.Generic;
using System.Linq;
using TdF;
using TdF.Player;
using TdF.ResourcesManagement;
using TdF.Shop;
using UnityEngine;
using Selrolor.CrossPromo.CrossPromoInternal;
using Selrolor.FenvaLin;

public class PacksController : MonoBehaviour
{
    /// <summary>
    /// Passed as the multiplier argument of every ShopPackReward built by
    /// GetRandomRewardForSelectedCard.
    /// </summary>
    public const uint SOFT_CURRENCY_MULTIPLIER = 2;

    public ShopPackCardView cardPrefab;
    public RectTransform cardsContainer;
    public ShopScreen shopScreen;
    public List<ShopPackCardView> cardsList;
    /// <summary>
    /// Each rarity flag is true when at least one unbought, shop-available cyclist has that league.
    /// The flags are valid only after CheckCyclistsAvailabilitySlow has run.
    /// </summary>
    private bool bronzeRarityExists;
    private bool silverRarityExists;
    private bool goldRarityExists;
    private bool platinumRarityExists;
    private bool diamondRarityExists;
    private bool masterRarityExists;

    /// <summary>
    /// Each type flag is true when at least one unbought, shop-available cyclist has that type.
    /// These flags are filled in the same pass as the rarity flags.
    /// </summary>
    private bool sprinterExists;
    private bool climberExists;
    private bool roulerExists;
    private bool baroudeurExists;
    private bool puncherExists;
    private bool domestiqueExists;
    private bool timeTrialistExists;
    private bool leadOutManExists;

    /// <summary>
    /// Guards against a second confirm click starting another purchase while one is still running.
    /// Both openModal paths share this flag.
    /// </summary>
    private bool isBuyingPackInProgress;
    /// <summary>
    /// Stored in fields so the IAP confirm closure reads the most recently opened pack. Opening
    /// another pack's modal overwrites them.
    /// </summary>
    private IAPPackage iAPPackageToOpen;
    private ShopPackItem shopPackToOpen;

    [SerializeField]
    private GameObject notificationIcon;

    /// <summary>
    /// -1 means "not counted yet". Only a previous count above zero can trigger the unseen mark, so
    /// the first count never raises a notification.
    /// </summary>
    private int availablePacksCount = -1;

    private void Start()
    {
        cardsList = new List<ShopPackCardView>();
        List<ShopPackItem> shopPackItemList = ItemDatabase.Instance.GetShopPacksList();
        // Sorts ascending by OrderOnScreen, so cards are instantiated in on-screen order.
        shopPackItemList.Sort(delegate (ShopPackItem pack1, ShopPackItem pack2) { return pack1.OrderOnScreen.CompareTo(pack2.OrderOnScreen); });
        // The availability flags must be fresh before UpdateCardState reads them in the loop
        // below.
        CheckCyclistsAvailabilitySlow();

        for (int i = 0; i < shopPackItemList.Count; i++)
        {
            if (shopPackItemList[i].VisibleInShop)
            {
                ShopPackCardView currentCard = Instantiate(cardPrefab, cardsContainer.position, Quaternion.identity);
                // Passing false for worldPositionStays lets the container's layout place the card
                // instead of keeping its spawn position.
                currentCard.transform.SetParent(cardsContainer, false);
                currentCard.buildCard(shopPackItemList[i]);
                UpdateCardState(currentCard);

                currentCard.confirmCallback = (ShopPackItem model) =>
                {
                    openModal(model);
                };

                cardsList.Add(currentCard);
            }
        }

        // Called once after building to set the initial available-pack count.
        UpdateNotificationIconState();
    }

    private void OnEnable()
    {
        Refresh();
        // When any pack is unseen, the container's x is moved to -10000 after 0.25 seconds, and
        // every pack is then marked seen.
        if (ServiceLocator.Instance.Info.AnyCyclistPackUnseen())
        {
            //opening anim
            Coroutiner.CallMethodWithDelay(() =>
            {
                cardsContainer.position = new Vector3(-10000, cardsContainer.position.y, cardsContainer.position.z);
            }, 0.25f);

            ServiceLocator.Instance.Info.SetAllCyclistPacksSeen();
        }
        // Passing true keeps the icon hidden while the player is on this screen.
        ShowNotificationIfNeeded(true);
    }

    public void Refresh()
    {
        shopScreen.SetLoading(false);
        // Inventory or purchases may have changed, so the flags are rebuilt before every card is
        // re-evaluated.
        CheckCyclistsAvailabilitySlow();

        for (int i = 0; i < cardsList.Count; i++)
        {
            UpdateCardState(cardsList[i]);
        }
        (shopScreen.screenManager as TDFScreenManager).refreshUI();
    }

    /// <summary>
    /// Counts visible packs that are currently available and compares the result with the previous
    /// count. For example, going from 3 to 4 marks a pack unseen. Going from -1 or 0 to any number
    /// does not.
    /// </summary>
    public void UpdateNotificationIconState()
    {
        List<ShopPackItem> shopPackItemList = ItemDatabase.Instance.GetShopPacksList();
        CheckCyclistsAvailabilitySlow();
        int currentAvailablePacksCount = 0;

        for (int i = 0; i < shopPackItemList.Count; i++)
        {
            if (shopPackItemList[i].VisibleInShop)
            {
                if (IsShopPackAvailable(shopPackItemList[i]))
                {
                    currentAvailablePacksCount++;
                }
            }
        }

        if (availablePacksCount > 0)
        {
            if (currentAvailablePacksCount > availablePacksCount)
            {
                ServiceLocator.Instance.Info.SetCyclistPackUnseen();
            }
        }

        availablePacksCount = currentAvailablePacksCount;
    }

    public void ShopRefreshed()
    {
        ShowNotificationIfNeeded();
    }

    void ShowNotificationIfNeeded(bool enteringScreen = false)
    {
        if (notificationIcon != null)
        {
            // The icon shows only outside screen entry and only while some pack is unseen.
            notificationIcon.SetActive(!enteringScreen && ServiceLocator.Instance.Info.AnyCyclistPackUnseen());
        }
    }

    /// <summary>
    /// Finds the card whose NameLocId matches and returns its position, with widthOfRectangle from
    /// the card. When no card matches, it returns Vector3.zero and a width of 0.
    /// </summary>
    public Vector3 GetPositionOfCardAndCenterIfNecessary(string packLocalizationID, out float widthOfRectangle)
    {
        widthOfRectangle = 0;
        for (int c = 0; c < cardsList.Count; c++)
        {
            if (cardsList[c].ShopPackItem.NameLocId.Equals(packLocalizationID))
            {
                UnityEngine.Vector3[] corners = new UnityEngine.Vector3[4];
                cardsList[c].RectTransform.GetWorldCorners(corners);
                // corners[0] is the card's bottom-left world corner. If it lies left of x = 0, the
                // container is shifted right by that amount; for example, an x of -120 adds 120 to
                // anchoredPosition.x.
                if (corners[0].x < 0)
                {
                    cardsContainer.anchoredPosition += new UnityEngine.Vector2(-corners[0].x, 0);
                }
                return cardsList[c].GetCardPosition(out widthOfRectangle);
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Blocks or unblocks the card by cyclist availability, then shows it only if its conditions
    /// are also met. Returns whether the card ended up active.
    /// </summary>
    bool UpdateCardState(ShopPackCardView card)
    {
        bool isAvailable = IsShopPackItemCardAvailable(card.ShopPackItem);
        if (!isAvailable)
        {
            card.BlockCard();
        }
        else
        {
            card.UnblockCard();
        }

        card.gameObject.SetActive(IsShopPackAvailable(card.ShopPackItem));
        return card.gameObject.activeSelf;
    }

    bool IsShopPackAvailable(ShopPackItem packItem)
    {
        return IsShopPackItemCardAvailable(packItem) && packItem.ConditionsMet();
    }

    /// <summary>
    /// A pack qualifies when at least one type with positive probability has an unbought cyclist
    /// and at least one rarity with positive probability does too. The two checks are independent:
    /// a pack with only sprinter and gold odds passes if a bronze sprinter and a gold climber
    /// exist, even with no gold sprinter.
    /// </summary>
    bool IsShopPackItemCardAvailable(ShopPackItem packItem)
    {
        return ((packItem.SprinterCardProbability > 0 && sprinterExists) ||
                (packItem.ClimberCardProbability > 0 && climberExists) ||
                (packItem.RoulerCardProbability > 0 && roulerExists) ||
                (packItem.BarouderCardProbability > 0 && baroudeurExists) ||
                (packItem.PuncherCardProbability > 0 && puncherExists) ||
                (packItem.DomestiqueCardProbability > 0 && domestiqueExists) ||
                (packItem.TimeTrialistCardProbability > 0 && timeTrialistExists) ||
                (packItem.LeadOutManCardProbability > 0 && leadOutManExists)) &&

                (((packItem.BronzeCardProbability > 0 && bronzeRarityExists) ||
                (packItem.SilverCardProbability > 0 && silverRarityExists) ||
                (packItem.GoldCardProbability > 0 && goldRarityExists) ||
                (packItem.PlatinumCardProbability > 0 && platinumRarityExists) ||
                (packItem.DiamondCardProbability > 0 && diamondRarityExists) ||
                (packItem.MasterCardProbability > 0 && masterRarityExists)));
    }

    void CheckCyclistsAvailabilitySlow()
    {
        // Candidates are shop-available cyclists minus those whose ids are in the player's bought
        // list.
        List<CyclistStaticData> availableCyclistList = GameDataManager.Instance.CyclistsStaticDataList.FindAll(cyclist => cyclist.AvailableInShop);

        List<int> boughtCyclistsIds = PlayerInventory.Instance.BoughtCyclistsIds;
        availableCyclistList.RemoveAll(cyclist => boughtCyclistsIds.Contains(cyclist.CyclistId));

        // All flags are cleared first, so an empty candidate list leaves every flag false and
        // every card unavailable.
        bronzeRarityExists = silverRarityExists = goldRarityExists = platinumRarityExists = diamondRarityExists = masterRarityExists = false;
        sprinterExists = climberExists = roulerExists = baroudeurExists = puncherExists = domestiqueExists = timeTrialistExists = leadOutManExists = false;

        for (int i = 0; i < availableCyclistList.Count; i++)
        {
            bronzeRarityExists = bronzeRarityExists || availableCyclistList[i].LeagueLevel == LeagueCategory.BRONZE;
            silverRarityExists = silverRarityExists || availableCyclistList[i].LeagueLevel == LeagueCategory.SILVER;
            goldRarityExists = goldRarityExists || availableCyclistList[i].LeagueLevel == LeagueCategory.GOLD;
            platinumRarityExists = platinumRarityExists || availableCyclistList[i].LeagueLevel == LeagueCategory.PLATINUM;
            diamondRarityExists = diamondRarityExists || availableCyclistList[i].LeagueLevel == LeagueCategory.DIAMOND;
            masterRarityExists = masterRarityExists || availableCyclistList[i].LeagueLevel == LeagueCategory.MASTER;

            sprinterExists = sprinterExists || availableCyclistList[i].Type == CyclistType.SPRINTER;
            climberExists = climberExists || availableCyclistList[i].Type == CyclistType.CLIMBER;
            roulerExists = roulerExists || availableCyclistList[i].Type == CyclistType.ROULEUR;
            baroudeurExists = baroudeurExists || availableCyclistList[i].Type == CyclistType.BAROUDEUR;
            puncherExists = puncherExists || availableCyclistList[i].Type == CyclistType.PUNCHER;
            domestiqueExists = domestiqueExists || availableCyclistList[i].Type == CyclistType.DOMESTIQUE;
            timeTrialistExists = timeTrialistExists || availableCyclistList[i].Type == CyclistType.TIME_TRIALIST;
            leadOutManExists = leadOutManExists || availableCyclistList[i].Type == CyclistType.THE_LEAD_OUT_MAN;
        }
    }

    /// <summary>
    /// Linear search of the Packs IAP list by exact label. Logs an error and returns null when
    /// nothing matches.
    /// </summary>
    IAPPackage GetIAPPackegeFromLabel(string iAPLabel)
    {
        List<IAPPackage> packagesList = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Packs);

        for (int i = 0; i < packagesList.Count; i++)
        {
            if (iAPLabel.Equals(packagesList[i].Label))
            {
                return packagesList[i];
            }
        }
        Debug.LogError("ShopPackCardView::GetIAPPackage: pack that you are looking for is not in list of pack!");
        return null;
    }

    bool PackHasIAPLabel(string iAPLabel)
    {
        // Null, empty and "-" all mean the pack has no IAP and is paid with in-game currency.
        return !string.IsNullOrEmpty(iAPLabel) && !iAPLabel.Equals("-");
    }

    private static ShopPackReward GetRandomRewardForSelectedCard(ShopPackItem shopPackItem)
    {
        // Rolls the cyclist, the bike parts and the soft currency separately, then bundles them
        // with the fixed multiplier.
        return new ShopPackReward(
            shopPackItem.GenerateCyclistRewardedSlow(),
            shopPackItem.GenerateBikePartsReward(),
            shopPackItem.GenerateSoftCurrencyReward(),
            SOFT_CURRENCY_MULTIPLIER
        );
    }

    void openModal(ShopPackItem shopPackItem)
    {
        // Packs with an IAP label go through the store purchase overload. All others are priced
        // from Prices[0], which therefore must exist.
        if (PackHasIAPLabel(shopPackItem.IAPLabel))
        {
            IAPPackage iAPPackage = GetIAPPackegeFromLabel(shopPackItem.IAPLabel);
            openModal(shopPackItem, iAPPackage);
        }
        else
        {
            // The mandatory tutorial opens the buy modal even when the player cannot afford the
            // pack.
            if (PlayerInventory.Instance.HasEnoughResourcesForPrice(shopPackItem.Prices[0])
                || TutorialController.IsMandatoryTutorialInProgress()
                )
            {
                ScreenManager.Instance.BuyShopPackModal.setData(shopPackItem, false);
                ScreenManager.Instance.BuyShopPackModal.Open();

                // Reset each time the modal opens so a previous purchase cannot leave the confirm
                // button locked.
                isBuyingPackInProgress = false;
                ScreenManager.Instance.BuyShopPackModal.confirmCallback = () =>
                {
                    if (!isBuyingPackInProgress)
                    {
                        isBuyingPackInProgress = true;
                        Helpers.ShowWaitingPopup(true);

                        ((ScreenManager.Instance as TDFScreenManager).ShopScreen as ShopScreen).packsController.UpdateNotificationIconState();

                        // Deducts the soft and hard prices. On a false result the same removal is
                        // requested once more, with only a top bar refresh as its callback, and
                        // GiveCyclistPack runs in either case.
                        PlayerInventory.Instance.RemoveCurrencies(
                            shopPackItem.GetSoftCurrencyPrice(),
                            shopPackItem.GetHardCurrencyPrice(),
                            (bool currencyRemoved) =>
                            {
                                if (!currencyRemoved)
                                {
                                    PlayerInventory.Instance.RemoveCurrencies(
                                        shopPackItem.GetSoftCurrencyPrice(),
                                        shopPackItem.GetHardCurrencyPrice(),
                                        (bool b) =>
                                        {
                                            (ScreenManager.Instance as TDFScreenManager ).topUI.refresh();
                                        }
                                    );
                                }
                                // When the pack is granted, this callback hides the waiting popup,
                                // unlocks the confirm, closes the buy modal, refreshes the cards
                                // and records the purchase.
                                GiveCyclistPack(shopPackItem.NameLocId, true, null, (bool success) => {
                                    Helpers.ShowWaitingPopup(false);
                                    isBuyingPackInProgress = false;

                                    ScreenManager.Instance.BuyShopPackModal.Close();

                                    Refresh();

                                    ServiceLocator.Instance.PlayerBehaviour.PackPurchased(shopPackItem.NameLocId);

                                    ((ScreenManager.Instance as TDFScreenManager).ShopScreen as ShopScreen).packsController.UpdateNotificationIconState();
                                    (ScreenManager.Instance as TDFScreenManager).topUI.ShowShopNotificationIfNeeded(false);
                                });
                            });
                    }
                };
            }
            else
            {
                // Shows the coin variant when the first price has a C_SOFT entry and the cash
                // variant otherwise, including for a missing price list.
                ScreenManager.Instance.NotEnoughCashModal.SetModalType(shopPackItem != null && shopPackItem.Prices != null && shopPackItem.Prices.Count > 0 && shopPackItem.Prices[0].ContainsKey("C_SOFT") ? NotEnoughCashModalController.CashModalType.COIN : NotEnoughCashModalController.CashModalType.CASH);
                ScreenManager.Instance.NotEnoughCashModal.Open();
            }
        }
    }

    void openModal(ShopPackItem shopPackItem, IAPPackage package)
    {
        iAPPackageToOpen = package;
        shopPackToOpen = shopPackItem;
        ScreenManager.Instance.BuyShopPackModal.setData(shopPackItem, false);
        ScreenManager.Instance.BuyShopPackModal.Open();

        isBuyingPackInProgress = false;
        ScreenManager.Instance.BuyShopPackModal.confirmCallback = () =>
        {
            if (!isBuyingPackInProgress)
            {
                shopScreen.SetLoading(true);
                isBuyingPackInProgress = true;

                // The success callback plays a sound, sends analytics and grants the pack. The
                // failure callback only unlocks the confirm, clears loading and closes the modal.
                ShopManager.Instance.BuyIAPPackage(
                    iAPPackageToOpen,
                    () =>
                    {
                        SoundManager.Instance.PlaySound("BUY");

                        // Strips the IAP_ prefix, so a label IAP_X is reported as X in a
                        // Shop:CashDirect or Shop:CashByPopup event.
                        string packName = iAPPackageToOpen.Label.Replace("IAP_", string.Empty);
                        GameAnalytics.NewDesignEvent("Shop:" + (shopScreen.directEnter ? "CashDirect" : "CashByPopup") + ":" + packName);

                        isBuyingPackInProgress = true;
                        GiveCyclistPack(shopPackToOpen.NameLocId, true, null, (bool success) => {
                            isBuyingPackInProgress = false;
                            shopScreen.SetLoading(false);
                            ScreenManager.Instance.BuyShopPackModal.Close();
                            // The player configuration for ads is refreshed after a paid pack,
                            // then the whole shop is refreshed.
                            AdsManager.Instance.RefreshPlayerConfiguration();
                            ((ScreenManager.Instance as TDFScreenManager).ShopScreen as ShopScreen).RefreshShop();
                        });
                    },
                   (ex) =>
                   {
                       isBuyingPackInProgress = false;
                       shopScreen.SetLoading(false);
                       ScreenManager.Instance.BuyShopPackModal.Close();
                   });
            }
        };
    }

    /// <summary>
    /// Looks the pack up by NameLocId, rolls a reward and adds its items to the inventory. On
    /// success it fills PackOpenModal and either opens it now or leaves it for the caller to open
    /// later. The callback gets false when the pack is missing, the items are not added or the add
    /// fails.
    /// </summary>
    public static void GiveCyclistPack(string packNameId, bool sendDefaultAnalytics, string multiplayerModeName, Action<bool> callback, bool callCallbackOnlyAfterFinishingOpening = false, string rewardSourceAnalyticEvent = null, bool packOpeningPopupWillBeOpenedLater = false)
    {
        var shopPackItem = ItemDatabase.Instance.GetShopPacksList().Find(item => item.NameLocId.Equals(packNameId));
        if (shopPackItem != null)
        {
            // The reward is rolled before the inventory call. If adding fails, this roll is
            // discarded.
            var reward = GetRandomRewardForSelectedCard(shopPackItem);
            Helpers.ShowWaitingPopup(true);

            PlayerInventory.Instance.AddItems(reward.GenerateItemCollection(),
                itemsAdded =>
                {
                    if (itemsAdded)
                    {
                        ScreenManager.Instance.PackOpenModal.setData(shopPackItem.NameLocId, shopPackItem.RarityId, reward);

                        if (!packOpeningPopupWillBeOpenedLater)
                        {
                            ScreenManager.Instance.PackOpenModal.Open();
                        }

                        // When deferred, the callback fires from the modal's confirm button, which
                        // appears only after every card is pressed. Otherwise the confirm is set
                        // to a no-op, which replaces any callback left from an earlier opening.
                        if (callCallbackOnlyAfterFinishingOpening)
                        {
                            ScreenManager.Instance.PackOpenModal.confirmCallback = () =>
                            {
                                if (callback != null)
                                {
                                    callback(true);
                                }
                            };
                        }
                        else
                        {
                            ScreenManager.Instance.PackOpenModal.confirmCallback = () => { };
                        }

                        Helpers.ShowWaitingPopup(false);

                        if (ScreenManager.Instance != null)
                        {
                            (ScreenManager.Instance as TDFScreenManager).refreshUI();
                        }

                        // The non-deferred callback fires right after the modal is filled, before
                        // the analytics calls below.
                        if (!callCallbackOnlyAfterFinishingOpening && callback != null)
                        {
                            callback(true);
                        }

                        if (sendDefaultAnalytics)
                        {
                            // Without a reward source, analytics use Shop/Pack and also report the
                            // shop purchase and its price sinks. With a source, they use Reward
                            // plus the source name and skip the shop part.
                            SendPackRewardAnalytics(shopPackItem, reward, rewardSourceAnalyticEvent != null ? "Reward" : "Shop", rewardSourceAnalyticEvent != null ? rewardSourceAnalyticEvent : "Pack", rewardSourceAnalyticEvent == null);
                        }

                        if (multiplayerModeName != null)
                        {
                            // Multiplayer rewards log the pack name, plus the soft currency amount
                            // as CSOFT when the roll included soft currency.
                            GameAnalytics.NewDesignEvent(multiplayerModeName + ":Rewards:" + shopPackItem.NameLocId, 1);
                            if (reward.softCurrency > 0)
                            {
                                GameAnalytics.NewDesignEvent(multiplayerModeName + ":Rewards:" + "C_SOFT".Replace("_", string.Empty), reward.GeneratedSoftCurrencySum());
                            }
                        }
                    }
                    else
                    {
                        Helpers.ShowWaitingPopup(false);
                        if (callback != null)
                        {
                            callback(false);
                        }
                    }
                },
                ex =>
                {
                    Helpers.ShowWaitingPopup(false);
                    if (callback != null)
                    {
                        callback(false);
                    }
                }, null);
        }
        else
        {
            Debug.LogError("PacksController::GiveCyclistPack - shopPackItem is null for pack with name: " + (packNameId != null ? packNameId : "NULL"));
            Helpers.ShowWaitingPopup(false);
            if (callback != null)
            {
                callback(false);
            }
        }
    }

    public static void SendPackRewardAnalytics(ShopPackItem shopPackItem, ShopPackReward reward, string eventName = "Shop", string eventSubType = "Pack", bool isPackFromShop = true)
    {
        // Strips the ID_ prefix from the pack name used in every event below.
        var packName = shopPackItem.NameLocId.Replace("ID_", string.Empty);
        if (reward.cyclistData != null)
        {
            string levelPart = reward.cyclistData.LeagueLevel.ToString();
            // Maps the type to a label, and any type not listed falls through to TheLeadOutMan. A
            // GOLD climber gives "GOLDClimber", reported per pack, in the ReceivedCyclists events
            // and as "GOLDTotal" per league.
            string typePart = reward.cyclistData.Type == CyclistType.SPRINTER ? "Sprinter" : reward.cyclistData.Type == CyclistType.CLIMBER ? "Climber" : (reward.cyclistData.Type == CyclistType.ROULEUR ? "Rouler" : (reward.cyclistData.Type == CyclistType.BAROUDEUR ? "Baroudeur" : (reward.cyclistData.Type == CyclistType.PUNCHER ? "Puncher" : (reward.cyclistData.Type == CyclistType.DOMESTIQUE ? "Domestique" : (reward.cyclistData.Type == CyclistType.TIME_TRIALIST ? "TimeTrialist" : "TheLeadOutMan")))));
            GameAnalytics.NewDesignEvent("Packs:" + packName + ":" + levelPart + typePart);
            GameAnalytics.NewDesignEvent("Packs:ReceivedCyclists:" + levelPart + typePart);
            GameAnalytics.NewDesignEvent("Packs:ReceivedCyclists:" + levelPart + "Total");
        }
        if (reward.GeneratedSoftCurrencySum() > 0)
        {
            // Soft currency from the pack is reported as a source resource flow named CSOFT.
            GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "C_SOFT".Replace("_", string.Empty), reward.GeneratedSoftCurrencySum(), eventName, eventSubType);
        }

        if (reward != null && reward.bikeParts != null)
        {
            foreach (BikePartItemReward bikePart in reward.bikeParts)
            {
                // Reports the player's current total of each received part type and level. Called
                // from GiveCyclistPack, this runs after the items have been added.
                int bikePartQuantity = PlayerInventory.Instance.GetAmountOfBikeParts(bikePart.Item.Type, bikePart.Item.Level);
                GameAnalytics.NewDesignEvent("BikeParts:Quantity:" + bikePart.Item.Type.ToString() + bikePart.Item.Level, bikePartQuantity);
            }
        }

        // Only shop purchases log the pack purchase and sink events for whichever of the soft and
        // hard prices is above zero.
        if (isPackFromShop)
        {
            GameAnalytics.NewDesignEvent("Shop:Packs:" + packName);
            if (shopPackItem.GetSoftCurrencyPrice() > 0)
            {
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "C_SOFT".Replace("_", string.Empty), shopPackItem.GetSoftCurrencyPrice(), eventName, eventSubType);
            }
            if (shopPackItem.GetHardCurrencyPrice() > 0)
            {
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), shopPackItem.GetHardCurrencyPrice(), eventName, eventSubType);
            }
        }
    }
}
