using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Selrolor.CrossPromo;
using Selrolor.CrossPromo.CrossPromoInternal;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Social.Clans;
using Selrolor.TdF;
using Selrolor.WheelOfFortune;
using TdF.Player;
using TdF.ResourcesManagement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenject;
using static Game.Tests.Scene;
using static StartScene;

namespace Game.Tests
{
    /// <summary>
    /// Jobs that rest on the server's catalogue and the files it serves (data/Playlive, data/Resources,
    /// data/CrossPromo): shop packs, clan creation and its logo, the cross promo.
    /// </summary>
    [Collection("Engine")]
    public class ItemsDataTests : IDisposable
    {
        // The start logs in and loads the item database and the player.
        readonly string previousHome = Started("itemsdata");

        public void Dispose()
        {
            End(previousHome);
        }

        // The menu scene's screen manager with its top bar and shop screen, left inactive so that
        // only what the test calls runs, and the shop's modals.
        static TDFScreenManager MenuScene()
        {
            GameObject screens = Inactive("ScreenManager");
            var screenManager = screens.AddComponent<TDFScreenManager>();
            ScreenManager.Instance = screenManager;
            screenManager.ShopScreen = Fill(Child<ShopScreen>(screens, "ShopScreen"));
            Fill(screenManager);

            // The bike-parts packs' level rows (three levels above their labels) are left out; the
            // pack-open modal holds a card for each kind of reward.
            Modal<BuyShopPackModalController>("BuyShopPackModal").SpecificLevelOfBikePartsAmountLabels.Clear();
            PackOpenModalController opening = Modal<PackOpenModalController>("PackOpenModal");
            opening.RewardCards.RemoveRange(3, opening.RewardCards.Count - 3);
            return screenManager;
        }

        // The shop's packs page, its cards built from the shop's packs.
        static PacksController PacksPage(ShopScreen shop)
        {
            GameObject page = Inactive("Packs");
            var packs = page.AddComponent<PacksController>();
            packs.cardPrefab = Fill(Child<ShopPackCardView>(page, "PackCard"));
            packs.cardsContainer = Child<RectTransform>(page, "Cards");
            packs.cardsList = new List<ShopPackCardView>();
            packs.shopScreen = shop;
            shop.packsController = packs;
            page.SetActive(true);
            EngineLoop.RunFrames(2);
            return packs;
        }

        [Fact]
        public void ThePackCardsAreBuiltAndAPackBoughtWithCoinsLandsInTheInventory()
        {
            Grant(new ItemsCollection { { "C_SOFT", 1000 } });
            PacksController packs = PacksPage((ShopScreen)MenuScene().ShopScreen);

            // The four packs shown in the shop, each with its coin reward.
            Assert.Equal(4, packs.cardsList.Count);
            ShopPackCardView bronze = packs.cardsList.Find(c => c.ShopPackItem.NameLocId == "ID_SMALL_SHOP_PACK");
            Assert.Equal("200", bronze.CoinsReward.text);

            bronze.onConfirm();
            ScreenManager.Instance.BuyShopPackModal.onConfirm();
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.BoughtCyclistsIds.Count == 6, 300));
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.SoftCurrencyAmount >= 100 && PlayerInventory.Instance.SoftCurrencyAmount <= 400, 300));
        }

        // A pack for cash: tapped without the cash it opens the not-enough-cash popup; bought, the
        // pack-open modal shows its cards face down, and its confirm comes only once each card is
        // revealed; the rider drawn is the player's.
        [Fact]
        public void ABoughtPackIsRevealedCardByCardThenConfirmed()
        {
            NotEnoughCashModalController notEnough = Modal<NotEnoughCashModalController>("NotEnoughCashModal");
            PacksController packs = PacksPage((ShopScreen)MenuScene().ShopScreen);
            PackOpenModalController opening = ScreenManager.Instance.PackOpenModal;
            ShopPackCardView silver = packs.cardsList.Find(c => c.ShopPackItem.NameLocId == "I_ShopPack_Silver");

            silver.onConfirm();
            Assert.True(notEnough.gameObject.activeSelf);
            Assert.False(ScreenManager.Instance.BuyShopPackModal.gameObject.activeSelf);

            int bolts = PlayerInventory.Instance.HardCurrencyAmount;
            Grant(new ItemsCollection { { "C_HARD", 30 } });
            int riders = PlayerInventory.Instance.BoughtCyclistsIds.Count;
            silver.onConfirm();
            ScreenManager.Instance.BuyShopPackModal.onConfirm();
            Assert.True(EngineLoop.RunUntil(() => opening.gameObject.activeSelf, 300));
            Assert.Equal("Silver pack", opening.Title.text);
            var shown = opening.RewardCards.Where(c => c.GameObject.activeSelf).ToList();
            foreach (ShopPackRewardCardView card in shown)
            {
                Assert.False(opening.confirmButton.gameObject.activeSelf);
                card.OnCardClick();
            }
            Assert.True(opening.confirmButton.gameObject.activeSelf);
            ShopPackRewardCardView rider = opening.RewardCards[(int)ShopPackRewardCardView.RewardCardViewType.Cyclist];
            Assert.True(EngineLoop.RunUntil(() => rider.CyclistCardParent.activeSelf, 120));
            Assert.Equal(riders + 1, PlayerInventory.Instance.BoughtCyclistsIds.Count);
            Assert.Contains(rider.cardView.cyclistModel.StaticData.CyclistId, PlayerInventory.Instance.BoughtCyclistsIds);
            LoadInventory();
            Assert.Equal(bolts, PlayerInventory.Instance.HardCurrencyAmount);
            opening.onConfirm();
            Assert.True(EngineLoop.RunUntil(() => !opening.gameObject.activeSelf, 120));
        }

        // The day's free spin lands on the pack's slice (its draw set so); the claim gives the pack.
        [Fact]
        public void TheWheelsPackSliceGivesThePack()
        {
            WheelOfFortuneScreen screen = EventScreens.Wheel(MenuScene());
            var wheel = screen.GetComponent<Selrolor.WheelOfFortune.WheelOfFortune>();
            WoFConfiguration free = wheel.GetCurrentConfiguration();
            Assert.Equal(0, free.PriceInTokens);
            WoFRewardTdF packSlice = free.RewardsList.OfType<WoFRewardTdF>().First(r => r.IsPack);
            Assert.Equal("ID_SMALL_SHOP_PACK", packSlice.Name);

            EventScreens.NextDrawOn(free, packSlice);
            screen.OnSpinButtonPressed();
            Assert.True(EngineLoop.RunUntil(wheel.IsRotationFinished, 2000));
            Assert.Equal(packSlice.Order, wheel.GetWonReward().Order);
            screen.OnClaimRewardPressed();
            // The pack's rider is the player's; the next spin is a paid one.
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.BoughtCyclistsIds.Count == 6, 300));
            Assert.True(EngineLoop.RunUntil(() => wheel.GetWonReward() == null, 300));
            Assert.Equal(1, wheel.GetCurrentConfiguration().PriceInTokens);
        }

        [Fact]
        public void TheCrossPromoFetchesItsConfigAndShowsItsPopupOnLaunchOnce()
        {
            // The menu scene's cross-promo config with its handler and popup prefabs, and the
            // screen manager's HandleCrossPromo on the first entry to the menu after the launch.
            SelrolorCrossPromoPopup popupPrefab = null;
            Func<SelrolorCrossPromoPopup> shown = () => UnityEngine.Object.FindObjectsOfType<SelrolorCrossPromoPopup>().FirstOrDefault(p => p != popupPrefab);
            Action launch = () =>
            {
                GameObject configObject = Inactive("SelrolorCrossPromoConfig");
                var config = configObject.AddComponent<SelrolorCrossPromoConfig>();
                var handler = Child<SelrolorCrossPromo>(configObject, "Handler").gameObject;
                popupPrefab = Fill(Child<SelrolorCrossPromoPopup>(configObject, "Popup"));
                SetField(config, "handlerPrefab", handler);
                SetField(config, "popupPrefab", popupPrefab.gameObject);
                configObject.SetActive(true);
                typeof(TDFScreenManager).GetMethod("HandleCrossPromo", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(MenuScene(), new object[] { true, true });
                // Once the config is in, the launch is counted.
                Assert.True(EngineLoop.RunUntil(() => (bool)Get(Get(SelrolorCrossPromo.Instance, "logicHandler"), "initialized"), 300));
            };
            launch();
            Assert.True(EngineLoop.RunUntil(() => shown() != null, 300));
            // The promo's image, downloaded from the config's link, and its text in the config's
            // colour, given in 0-255 channels.
            Assert.Equal(256, shown().GetComponentInChildren<Image>().sprite.rect.width);
            Color color = ((Text)Get(shown(), "promoText")).color;
            Assert.Equal(1f, color.r, 3);
            Assert.Equal(170 / 255f, color.g, 3);
            Assert.Equal(187 / 255f, color.b, 3);

            // Closed, it shows no more: once on launch is all the config allows.
            shown().ClosePopup();
            Restart();
            launch();
            EngineLoop.RunFrames(30);
            Assert.Null(shown());
        }

        // A new player's clan form refuses without the price in coins, and without a name; with
        // both it creates the clan, owned by the player, and takes the price.
        [Fact]
        public void AClanIsCreatedWithItsDefaultLogo()
        {
            var form = ClanCreation();
            var popup = Service<Selrolor.UI.IPopup>(form.transform.parent.gameObject) as Selrolor.UI.PopupFadingAnimation;
            Func<int, string> message = key => TdF.Localization.LocalizationManager.Instance.GetLocalizedString("ID_" + (LocKey)key);
            Button create = (Button)Get(form, "clanCreationButton");

            // A new player's form is ready once the coins and the logos are in, with the default logo.
            form.gameObject.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => (float)Get(form, "playerCurrencyAmount") == 0, 300));
            Image logo = (Image)Get(form, "clanLogoImage");
            Assert.True(EngineLoop.RunUntil(() => logo.sprite != null, 300));
            form.GetComponentsInChildren<InputField>()[0].text = "Riders";
            form.GetComponentsInChildren<InputField>()[1].text = "A clan";
            create.onClick.Invoke();
            Assert.Equal(message(3), popup.LastMessage);

            // With the clan's price in coins, the form opened again refuses an empty name, then
            // creates the clan.
            Grant(new ItemsCollection { { "C_SOFT", (uint)ClanCreationInfo.Default.ClanPrice } });
            form.gameObject.SetActive(false);
            form.gameObject.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => (float)Get(form, "playerCurrencyAmount") == ClanCreationInfo.Default.ClanPrice, 300));
            form.GetComponentsInChildren<InputField>()[0].text = " ";
            create.onClick.Invoke();
            Assert.Equal(message(0), popup.LastMessage);
            Assert.True(string.IsNullOrEmpty((string)Get(form, "createdClanID")));
            form.GetComponentsInChildren<InputField>()[0].text = "Riders";
            create.onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => !string.IsNullOrEmpty((string)Get(form, "createdClanID")), 300));
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.SoftCurrencyAmount == 0, 300));
            LoadInventory();
            Assert.Equal(0, PlayerInventory.Instance.SoftCurrencyAmount);
            var members = Service<IClanInfoGetter>(form.transform.parent.gameObject);
            List<ClanMemberInfo> listed = null;
            members.GetClanMembers((string)Get(form, "createdClanID"), (list, ok) => listed = list);
            Assert.True(EngineLoop.RunUntil(() => listed != null, 300));
            Assert.True(Assert.Single(listed).IsOwner);
            Assert.Equal(PlayerProfile.Instance.GetProfile().Id, listed[0].MemberID);
        }
    }
}
