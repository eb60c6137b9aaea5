using System;
using System.Linq;
using Selrolor.Playlive.Entities;
using Selrolor.Social;
using Selrolor.Social.Clans;
using Selrolor.TdF;
using TdF.Player;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scene;
using static StartScene;

namespace Game.Tests
{
    /// <summary>
    /// The shop's featured offers and the real-money promotions (the player's and the club's) bought
    /// through the billing stand-in; the clan logo chosen; the head-to-head result moving the league.
    /// </summary>
    [Collection("Engine")]
    public class ShopAndClanJobsTests : IDisposable
    {
        // The game launched afresh, its store connected to this launch's IAPManager.
        readonly string previousHome = Launch();

        static string Launch()
        {
            NoStore();
            return Started("shopandclan");
        }

        public void Dispose()
        {
            ClanSystem.myClansID = null;
            End(previousHome);
        }

        // The shop's featured page as the menu scene holds it, under the shop screen, switched on.
        static FeaturedController FeaturedPage(ShopScreen shop)
        {
            GameObject page = Inactive("FeaturedPage");
            FeaturedController featured = Fill(page.AddComponent<FeaturedController>());
            featured.featuredScroller.cardPrefab.AddComponent<RectTransform>();
            Fill(featured.featuredScroller.cardPrefab.AddComponent<FeaturedContentView>());
            featured.shopScreen = shop;
            page.SetActive(true);
            EngineLoop.RunFrames(2);
            return featured;
        }

        [Fact]
        public void TheFeaturedPageListsTheStoresOffersOnEachOpeningAndItsCardBuysTheOffer()
        {
            TDFScreenManager screens = Menu();
            ShopScreen shop = Fill(Child<ShopScreen>(Inactive("Shop"), "ShopScreen"));
            shop.screenManager = screens;
            shop.packsController.shopScreen = shop;
            var offers = new[] { "promo_starter", "promo_comeback", "club_promo_1", "spin_token_1", "spin_token_5", "upgrade_slot_2", "upgrade_slot_3", "upgrade_slot_4", "bolts_3", "starter_pack" };
            Assert.Equal(offers, FeaturedPage(shop).purchaseModelList.Select(m => m.storeId));
            // The menu scene loaded again (after a race) lists them once still.
            FeaturedController featured = FeaturedPage(shop);
            Assert.Equal(offers, featured.purchaseModelList.Select(m => m.storeId));

            // The bolts card, paid for, gives its bolts and the shop refreshes.
            int bolts = PlayerInventory.Instance.HardCurrencyAmount;
            FeaturedContentView card = featured.featuredScroller.lanes[0][8].GetComponent<FeaturedContentView>();
            Assert.Equal("bolts_3", card.purchaseModel.storeId);
            StandInStore.NextPurchaseSucceeds = true;
            card.confirmButton.onClick.Invoke();
            Assert.True(screens.LoadingScreen.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => !screens.LoadingScreen.activeSelf, 600));
            LoadInventory();
            Assert.Equal(bolts + 700, PlayerInventory.Instance.HardCurrencyAmount);
        }

        // The starter pack bought from its featured card gives its coins once: Restore, tapped after,
        // gives nothing more, and the card shows it bought on the next opening.
        [Fact]
        public void RestoreAfterTheStarterPackGivesNothingMoreAndItsCardShowsItBought()
        {
            TDFScreenManager screens = Menu();
            ShopScreen shop = Fill(Child<ShopScreen>(Inactive("Shop"), "ShopScreen"));
            shop.screenManager = screens;
            shop.packsController.shopScreen = shop;
            shop.packsController.cardsList.Clear();
            FeaturedContentView card = FeaturedPage(shop).featuredScroller.lanes[0][9].GetComponent<FeaturedContentView>();
            Assert.Equal("starter_pack", card.purchaseModel.storeId);
            int coins = PlayerInventory.Instance.SoftCurrencyAmount;
            StandInStore.NextPurchaseSucceeds = true;
            card.confirmButton.onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => !screens.LoadingScreen.activeSelf, 600));
            LoadInventory();
            Assert.Equal(coins + 5000, PlayerInventory.Instance.SoftCurrencyAmount);

            shop.Restore();
            Assert.True(EngineLoop.RunUntil(() => !screens.LoadingScreen.activeSelf, 600));
            LoadInventory();
            Assert.Equal(coins + 5000, PlayerInventory.Instance.SoftCurrencyAmount);
            card = FeaturedPage(shop).featuredScroller.lanes[0][9].GetComponent<FeaturedContentView>();
            Assert.True(card.AquiredButton.activeSelf);
        }

        // A club member buys the club promotion from the chat's offer: paid in the store, the buyer
        // gets its contents.
        [Fact]
        public void AClubMemberBuysTheClubPromotionAndGetsItsContents()
        {
            Menu();
            string clanId = null;
            PlayliveCoroutineHandler.Instance.StartCoroutine(PlayliveCoroutineHandler.Instance.CreateClan(PlayerProfile.Instance.GetProfile().Id, new ClanBasicInfo("LES GRIMPEURS", 0, "Riders", 0, "FR"), (id, ok, error) => clanId = id));
            Assert.True(EngineLoop.RunUntil(() => clanId != null, 300));
            ClanSystem.myClansID = clanId;
            var promotion = new ClanIAPPromotionData();
            Assert.True(promotion.StartPromotion(101, save: false));
            var offer = Fill(Child<ClanIAPPromotionViewChat>(Inactive("ClanChat"), "ClanIAPPromotion"));
            offer.Setup(promotion);
            int hard = PlayerInventory.Instance.HardCurrencyAmount;

            StandInStore.NextPurchaseSucceeds = true;
            offer.PurchaseTapped();
            Assert.True(EngineLoop.RunUntil(() => GameDataManager.Instance.PromotionHistory.GetAmountOfBoughtPromotion(ClanIAPPromotionData.CLUB_IAP_PROMOTION_TYPE) == 1, 600));
            LoadInventory();
            Assert.Equal(hard + promotion.StaticData.HardCurrencyToGive, PlayerInventory.Instance.HardCurrencyAmount);
        }

        // The logo selection, opened from the clan form, shows a button per logo of the atlas; the
        // one tapped is the form's logo, which the clan is created with. The location selection
        // likewise sets the form's location.
        [Fact]
        public void ALogoChosenInTheSelectionIsTheClanFormsLogo()
        {
            ClanLogoSelection selection = null;
            ClanLocationSelection locations = null;
            CreateClan form = ClanCreation(scene =>
            {
                // The clan screen holds the logo and location selections as tabs, closed until
                // their views open.
                selection = Fill(Child<ClanLogoSelection>(scene, "ClanLogoSelection"));
                selection.gameObject.SetActive(false);
                locations = Fill(Child<ClanLocationSelection>(scene, "ClanLocationSelection"));
                locations.gameObject.SetActive(false);
                ClanScreenController screen = Child<ClanScreenController>(scene, "ClanScreen");
                SetField(screen, "ClanLogoSelectionTab", selection.gameObject);
                SetField(screen, "ClanDetailTab", Child(scene, "ClanDetail"));
                SetField(screen, "ClanLocationSelectionTab", locations.gameObject);
                SetField(screen, "ClanMemberProfileTab", Child(scene, "ClanMemberProfile"));
            });
            form.gameObject.SetActive(true);
            Image logo = (Image)Get(form, "clanLogoImage");
            Assert.True(EngineLoop.RunUntil(() => logo.sprite != null, 300));

            // The form's browse button opens the selection.
            ClanSystem.LoadView(ClanView.LogoSelection, true);
            // A button for each logo of the atlas (the placeholder has one cell), the prefab aside.
            Func<ClanLogoButton[]> buttons = () => selection.GetComponentsInChildren<ClanLogoButton>().Where(b => Get(b, "logoInfo") != null).ToArray();
            Assert.True(EngineLoop.RunUntil(() => buttons().Length == 1, 300));
            ClanLogoButton chosen = buttons()[0];
            Assert.NotNull(((Image)Get(chosen, "image")).sprite);

            // The form shows the logo tapped (its image cleared first, as the placeholder's one logo
            // is also the default), and the selection closes.
            logo.sprite = null;
            ((Button)Get(chosen, "button")).onClick.Invoke();
            Assert.Same(((Image)Get(chosen, "image")).sprite, logo.sprite);
            Assert.False(selection.gameObject.activeSelf);
            Assert.Same(Get(chosen, "logoInfo"), Get(form, "clanLogoInfo"));

            // A button for each location; Germany tapped is the form's location.
            ClanSystem.LoadView(ClanView.LocationSelection, true);
            ClanLocationButton germany = locations.GetComponentsInChildren<ClanLocationButton>().Single(b => (string)Get(b, "locationID") == "de");
            ((Button)Get(germany, "button")).onClick.Invoke();
            Assert.False(locations.gameObject.activeSelf);
            Assert.Equal("de", ((LocationCarousel)Get(form, "clanLocationCarousel")).CurrentElement.id);
        }

        // A head-to-head match won: its result popup, continued, adds the match's fans to the
        // league score, and the leagues place the player by that score.
        [Fact]
        public void AWonHeadToHeadMatchsResultPopupRaisesTheLeagueScoreAndThePlayersPlace()
        {
            int score = HeadToHeadMatchShown(true);
            int fans = HeadToHeadLeaguesScreen.GetPlayerLeagueStaticData().HeadToHeadMatchFansReward;
            Assert.Equal(score + fans, PlayerProfile.Instance.GetLeagueScore());
            // The leagues, read again, rank the player by the new score.
            PlayliveManager.Instance.ResetLeagues();
            PlayliveManager.Instance.SetupLeagues();
            Assert.True(EngineLoop.RunUntil(PlayliveManager.Instance.AllLeaguesDataInitialized, 300));
            Assert.Equal(score + fans, PlayliveManager.Instance.GetBestLeaguePlayersScores().Single(s => s.ProfileId == PlayerProfile.Instance.GetProfile().Id).Value);
        }

        // A head-to-head match lost under 200 fans: the loss is capped at 200, so a new player
        // keeps his score.
        [Fact]
        public void ALostHeadToHeadMatchTakesNoFansFromAPlayerUnder200()
        {
            int score = HeadToHeadMatchShown(false);
            Assert.True(score < 200);
            Assert.Equal(score, PlayerProfile.Instance.GetLeagueScore());
        }

        // A rival's match ends as won or lost, and its result popup, shown on the leagues screen,
        // is continued. Gives the league score before it.
        static int HeadToHeadMatchShown(bool won)
        {
            Menu();
            ResultPopup popup = Modal<ResultPopup>("ResultPopupModal");
            PlayliveManager.Instance.SetupLeagues();
            Assert.True(EngineLoop.RunUntil(PlayliveManager.Instance.AllLeaguesDataInitialized, 300));
            HeadToHeadRivalData rival = null;
            PlayliveManager.Instance.SelectNewRival(r => rival = r, null, true);
            Assert.True(EngineLoop.RunUntil(() => rival != null, 300));
            int score = PlayerProfile.Instance.GetLeagueScore();
            // The leagues screen, where the result shows, selects the team when it opens.
            MultiplayerStateData multiplayer = GameDataManager.Instance.MultiplayerStateData;
            multiplayer.SetSelectedTeam(multiplayer.SelectedTeamNumber);

            // The race's end, then the leagues screen polling for results each frame.
            PlayliveManager.Instance.PlayRivalFinished(rival, won);
            Assert.True(EngineLoop.RunUntil(() => { PlayliveManager.Instance.SetupHeadToHeadResultPopupIfNeeded(); return popup.gameObject.activeSelf; }, 600));
            popup.CustomClose();
            Assert.True(EngineLoop.RunUntil(() => !popup.gameObject.activeSelf, 600));
            return score;
        }
    }
}
