/*
 * Runs whole game jobs end to end: each test starts a new player through StartFresh, builds the
 * screens and modals a scene would hold, calls their tap handlers directly and pumps EngineLoop
 * until the asynchronous reply has landed. Balances are read through ServerAmount, which reloads
 * the inventory first, so the checks see what the server kept. Restart and NewDevice check what
 * survives a new start or a move to another device. The game's singletons are shared by the whole
 * process, and the Engine collection keeps these tests from running in parallel with the others in
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TdF.Player;
using TdF.ResourcesManagement;
using TdF.Shop;
using UnityEngine;
using UnityEngine.Purchasing;
using Selrolor.Social.Clans;
using Selrolor.UI;
using Xunit;
using static Game.Tests.Scene;
using static StartScene;

namespace Game.Tests
{
    // Jobs that stopped on the stand-ins rather than on the game's code.
    [Collection("Engine")]
    public class StandInJobsTests
    {
        // A fresh player started to the main menu, as the start scene does.
        static void StartFresh()
        {
            // Fresh comes before Restart, so the start runs on the state just reset rather than on
            // one left behind by an earlier test.
            Fresh("standin-jobs");
            Restart();
        }

        /// <summary>
        /// LoadInventory runs first, so the amount is the one held after the last job and not an
        /// earlier count; in these tests C_SOFT counts coins and C_HARD counts bolts.
        /// </summary>
        static int ServerAmount(string label)
        {
            LoadInventory();
            return PlayerInventory.Instance.GetAmountOfItemsPlayerHas(label);
        }

        /// <summary>
        /// Turns a call that reports through a success action and a failure action into a blocking
        /// check. Success sets outcome to done; failure sets it to failed for a null exception, or
        /// else to the exception's text, so the final Equal shows the error. RunUntil pumps the
        /// engine until either action fires, with a bound of 600.
        /// </summary>
        static void Await(Action<Action, Action<Exception>> call)
        {
            string outcome = null;
            call(() => outcome = "done", ex => outcome = ex == null ? "failed" : ex.ToString());
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 600));
            Assert.Equal("done", outcome);
        }

        // A screen as the scene holds it, inactive until shown.
        static T Hidden<T>(string name, GameObject parent = null) where T : Component
        {
            // The object is created inactive, so the component's enable-time setup waits for the
            // test's SetActive(true), by which time Fill has supplied its references.
            GameObject holder = Inactive(name);
            if (parent != null) holder.transform.SetParent(parent.transform);
            return Fill(holder.AddComponent<T>());
        }

        [Fact]
        public void TheLoginScreenRefusesAnEmptyOrTakenTeamNameAndKeepsAFreeOne()
        {
            StartFresh();
            var login = Hidden<LoginScreen>("LoginScreen");
            login.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);

            // An empty name is not sent: nothing to confirm.
            login.InputField.text = "";
            login.ValidateTeamName();
            Assert.False(login.Loading.activeSelf);
            Assert.False(login.ConfirmButton.interactable);
            Assert.False(login.GreenTick.activeSelf || login.RedTick.activeSelf);

            login.InputField.text = "Les Echappes";
            login.ValidateTeamName();
            // A non-empty name starts a server check: Loading is on right after the call and goes
            // off when the reply lands, which the wait below relies on.
            Assert.True(login.Loading.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => !login.Loading.activeSelf, 300));
            Assert.True(login.GreenTick.activeSelf);
            Assert.True(login.ConfirmButton.interactable);

            // Going on without Facebook keeps the name and reloads the game.
            login.ContinueWithoutFacebookScreen();
            // ContinueWithoutFacebookScreen reloads the start scene, and Restart then starts
            // again, so the name checked is the one kept across a start.
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "StartScene", 300));
            Restart();
            // The name was typed in mixed case and comes back upper-cased.
            Assert.Equal("LES ECHAPPES", PlayerProfile.Instance.UniqueTeamName);

            // Another player's name is taken.
            NewDevice();
            // After NewDevice the test is another player, and the same name typed in lower case
            // must still be refused, so the check ignores case.
            login = Hidden<LoginScreen>("LoginScreen");
            login.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);
            login.InputField.text = "les echappes";
            login.ValidateTeamName();
            Assert.True(EngineLoop.RunUntil(() => !login.Loading.activeSelf, 300));
            Assert.True(login.RedTick.activeSelf);
            Assert.False(login.ConfirmButton.interactable);
        }

        // The main menu's screen manager with its first screen, the wheel of fortune, a transition
        // screen and a panel, as the menu scene holds them.
        static TDFScreenManager MainMenu()
        {
            // The menu's root stays inactive while every screen and reference is assigned;
            // SetActive(true) at the end starts them all together, so no screen starts with an
            // unassigned field.
            Modal<AbstractModalController>("NoInternetModal");
            var menu = new GameObject("ScreenManager");
            menu.SetActive(false);
            var manager = MenuScreens(menu);
            Screen<TransitionScreen>(menu, "Transition");
            Screen<InteractiveElement>(menu, "Panel");
            Fill(manager.ShopScreen = Screen<ShopScreen>(menu, "ShopScreen"));
            Fill(manager.CyclistDetailScreen = Screen<CyclistDetailScreen>(menu, "CyclistDetailScreen"));
            manager.TeamManagment = Screen<AbstractScreen>(menu, "TeamManagement");
            Fill(manager.topUI = Screen<MainHUD>(menu, "TopUI"));
            manager.TutorialController = Screen<TutorialController>(menu, "Tutorial");
            Fill(manager.TeamWidget = Screen<TeamSelectionWidget>(menu, "TeamWidget"));
            CardsScroller riders = TeamOf(manager).replacmentController.scroller;
            Fill(riders);
            riders.cardPrefab = Card();
            Fill(manager.BoostersWidget = Screen<Selrolor.TdF.BoosterSelectionWidget>(menu, "BoostersWidget"));
            menu.SetActive(true);
            return manager;
        }

        [Fact]
        public void TheMainMenuStartsWithItsFirstScreenInAndTheWheelOfFortuneReady()
        {
            StartFresh();
            // Cleared first, so the final NotNull proves that this menu set the session-expiry
            // handler and not an earlier start.
            PlayliveManager.Instance.OnSessionExpiredException = null;
            TDFScreenManager menu = MainMenu();
            EngineLoop.RunFrames(3);

            Assert.True(menu.MainScreen.gameObject.activeSelf);
            Assert.False(menu.GetComponentInChildren<TransitionScreen>(true).gameObject.activeSelf);
            Assert.False(menu.transform.Find("Panel").gameObject.activeSelf);
            Assert.NotNull(menu.WheelOfFortuneScreen.GetComponent<Selrolor.WheelOfFortune.WheelOfFortune>().GetCurrentConfiguration());
            // The server-error, no-internet and session-expiry popups are wired.
            Assert.NotNull(PlayliveManager.Instance.OnSessionExpiredException);
        }

        [Fact]
        public void SellingARiderPaysTheRewardAndTheRiderLeavesTheTeam()
        {
            StartFresh();
            // Rider 7 is granted before the coins are read, so only the sale's reward changes the
            // count.
            Grant(new Selrolor.Playlive.Entities.ItemsCollection { { "I_Cyclist_7", 1 } });
            int coins = ServerAmount("C_SOFT");
            Assert.Contains(7, PlayerInventory.Instance.BoughtCyclistsIds);

            var popup = Modal<Selrolor.TdF.SellRiderConfirmationPopup>("SellRiderConfirmationPopupModal");
            SetField(popup, "cardPrefab", Card());
            var claim = Modal<Selrolor.TdF.BikePartsEventClaimPopup>("BikePartsEventClaimModal");
            // One reward view per kind of bike part.
            var views = (System.Collections.IList)Get(claim, "bikeRewards");
            while (views.Count > Enum.GetValues(typeof(BikePartType)).Length) views.RemoveAt(views.Count - 1);
            var refusal = Modal<GenericInformationPopup>("GenericInformationPopupModal");
            TDFScreenManager menu = MainMenu();
            EngineLoop.RunFrames(3);

            var detail = (CyclistDetailScreen)menu.CyclistDetailScreen;
            // Builds a rider's data from the static entry with that CyclistId; the detail screen
            // sells whichever rider its private cyclistData field holds.
            Func<int, CyclistData> rider = id => new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == id), null);
            // A rider of the team can't be sold: the refusal says why, and he stays.
            int inTeam = GameDataManager.Instance.PlayerStateData.TeamDataList[0].Cyclists[0].StaticData.CyclistId;
            SetField(detail, "cyclistData", rider(inTeam));
            detail.SellCyclistTapped();
            popup.ConfirmTapped();
            Assert.True(refusal.IsStillOpen());
            Assert.Equal("This rider is in one of your team line-ups.", refusal.Description.text);
            Assert.Contains(inTeam, PlayerInventory.Instance.BoughtCyclistsIds);

            SetField(detail, "cyclistData", rider(7));
            // Read before the sale: with 1000 coins and a reward of 150, the balance must end at
            // 1150.
            int reward = PlayliveManager.Instance.GetSellingCyclistReward(7).SoftReward;
            detail.SellCyclistTapped();
            popup.ConfirmTapped();
            // The sale shows as done only when rider 7 leaves the bought riders, so the wait is on
            // that.
            Assert.True(EngineLoop.RunUntil(() => !PlayerInventory.Instance.BoughtCyclistsIds.Contains(7), 600));
            Assert.Equal(coins + reward, ServerAmount("C_SOFT"));
            // The rewards popup shows the coins paid.
            Assert.True(EngineLoop.RunUntil(claim.IsStillOpen, 600));
            Assert.Equal(reward.ToString(), ((TMPro.TextMeshProUGUI)Get(claim, "softRewardLabel")).text);
        }

        [Fact]
        public void TheCashPageListsTheLightningBoltPacksOfTheStoreAndItsCardBuysThem()
        {
            StartFresh();
            TDFScreenManager screens = Menu();
            ShopScreen shop = AccountJobsTests.Shop(screens);
            var page = Inactive("CashPage").AddComponent<PurchasePageController>();
            page.shopScreen = shop;
            Fill(page);
            // Cards the page makes from this prefab carry a PurchaseCardView whose confirm button
            // is the prefab's Buy child, which the test presses.
            page.cardPrefab.AddComponent<PurchaseCardView>().currentContent = new PurchaseCardView.PurchaseContentView
            {
                confirmButton = Child<UnityEngine.UI.Button>(page.cardPrefab, "Buy"),
                blocker = new GameObject("Blocker")
            };
            page.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);

            Assert.Equal(new[] { "bolts_1", "bolts_2", "bolts_3", "bolts_4" }, page.cardsList.Select(card => card.purchaseModel.storeId));
            Assert.False(page.ShopNotInitializedCorrectlyInfoParent.activeSelf);

            // The first card, paid for in the store, gives its bolts.
            int bolts = ServerAmount("C_HARD");
            StandInStore.NextPurchaseSucceeds = true;
            page.cardsList[0].currentContent.confirmButton.onClick.Invoke();
            // The loading screen is on once Buy is pressed and off when the purchase ends, which
            // the wait below watches.
            Assert.True(screens.LoadingScreen.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => !screens.LoadingScreen.activeSelf, 600));
            // The first pack adds 100 bolts, so a balance of 40 becomes 140.
            Assert.Equal(bolts + 100, ServerAmount("C_HARD"));
        }

        [Fact]
        public void FacebookSignInOnASecondDeviceKeepingTheOnlineProgressOpensTheFirstDevicesProfile()
        {
            StartFresh();
            string online = PlayerProfile.Instance.GetProfile().Id;
            Facebook.Unity.FB.SetStandInUser("fb-ann", "Ann");
            var loading = new GameObject("Loading");
            Await((ok, fail) => TdF.Account.AccountFlowManager.Instance.AttachFacebook(loading, ok, fail));

            // Cleared before NewDevice, so the second device starts with nobody signed in and with
            // a profile of its own.
            Facebook.Unity.FB.SetStandInUser(null, null);
            NewDevice();
            Assert.NotEqual(online, PlayerProfile.Instance.GetProfile().Id);

            var merge = Modal<AbstractModalController>("MergeModal");
            Facebook.Unity.FB.SetStandInUser("fb-ann", "Ann");
            string outcome = null;
            // Not through Await, because the merge modal has to be confirmed while the attach is
            // still running, and Await would keep pumping until the attach ended.
            TdF.Account.AccountFlowManager.Instance.AttachFacebook(loading, () => outcome = "done", ex => outcome = ex.ToString());
            Assert.True(EngineLoop.RunUntil(() => merge.gameObject.activeSelf, 300));
            merge.onConfirm();
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 600));
            Assert.Equal("done", outcome);

            // The game reloads: the online profile opens, and the sign-in is recorded as Facebook's.
            Restart();
            Assert.Equal(online, PlayerProfile.Instance.GetProfile().Id);
            Assert.Equal((int)TdF.Account.LoginMethodType.Facebook, PlayerPrefs.GetInt("USER_LOGIN_METHOD_KEY"));
            // Cleared again so that later tests start with nobody signed in.
            Facebook.Unity.FB.SetStandInUser(null, null);
        }
    }
}
