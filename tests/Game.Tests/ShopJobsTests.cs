using System;
using System.Linq;
using Selrolor.FenvaLin;
using Selrolor.Playlive.Entities;
using Selrolor.TdF;
using TdF.Player;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;
using static StartScene;

namespace Game.Tests
{
    /// <summary>
    /// Stamina bought in the shop, for cash or a watched ad.
    /// </summary>
    [Collection("Engine")]
    public class ShopJobsTests : IDisposable
    {
        readonly string previousHome = Started("shop-jobs");

        public void Dispose()
        {
            End(previousHome);
        }

        static int Stamina => GameDataManager.Instance.PlayerStateData.TourTickets;

        // The shop's stamina page builds its three offers from its item prefab; refill A, tapped
        // without the cash, opens the not-enough-cash popup; with it, adds its stamina for its price.
        // The free offer gives stamina only for an ad watched.
        [Fact]
        public void TheStaminaShopRefillsForCashAndForAWatchedAd()
        {
            Menu();
            NotEnoughCashModalController notEnough = Modal<NotEnoughCashModalController>("NotEnoughCashModal");
            GameObject page = Inactive("StaminaShop");
            StaminaShop shop = page.AddComponent<StaminaShop>();
            GameObject prefab = new GameObject("StaminaShopItem");
            Fill(prefab.AddComponent<StaminaShopItem>());
            SetField(shop, "itemPrefab", prefab);
            Fill(shop);
            page.SetActive(true);
            EngineLoop.RunFrames(2);
            StaminaShopItem[] offers = ((Transform)Get(shop, "contentParent")).GetComponentsInChildren<StaminaShopItem>();
            Assert.Equal(3, offers.Length);
            Assert.Equal(new[] { "2x", "5x", "10x" }, offers.Select(o => ((TextMeshProUGUI)Get(o, "titleLabel")).text));
            Assert.Equal("10", ((TextMeshProUGUI)Get(offers[1], "costLabel")).text);

            int stamina = Stamina;
            offers[1].Tapped();
            Assert.True(notEnough.gameObject.activeSelf);
            Assert.Equal(stamina, Stamina);

            int bolts = PlayerInventory.Instance.HardCurrencyAmount;
            Grant(new ItemsCollection { { "C_HARD", 12 } });
            offers[1].Tapped();
            Assert.Equal(stamina + 5, Stamina);
            EngineLoop.RunFrames(30);
            LoadInventory();
            Assert.Equal(bolts + 2, PlayerInventory.Instance.HardCurrencyAmount);

            offers[0].Tapped();
            Assert.Equal(stamina + 5, Stamina);
            AdinCube.Rewarded.MakeReady();
            offers[0].Tapped();
            Assert.Equal(stamina + 7, Stamina);
        }

        // The stamina offer popup: its watch button without an ad ready closes it with nothing;
        // with an ad watched, gives the offer's stamina.
        [Fact]
        public void TheStaminaOfferGivesItsStaminaForAWatchedAd()
        {
            Menu();
            StaminaOfferModalController offer = Modal<StaminaOfferModalController>("StaminaOfferModal");
            int stamina = Stamina;
            ScreenManager.Instance.StaminaOfferModal.Setup();
            Assert.True(offer.gameObject.activeSelf);
            Assert.Contains("4", offer.descriptionLabel.text);
            offer.OnWatchRewardedVideoClicked();
            EngineLoop.RunFrames(30);
            Assert.False(offer.gameObject.activeSelf);
            Assert.Equal(stamina, Stamina);

            AdinCube.Rewarded.MakeReady();
            ScreenManager.Instance.StaminaOfferModal.Setup();
            offer.OnWatchRewardedVideoClicked();
            Assert.Equal(stamina + 4, Stamina);
        }
    }
}
