using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TdF.Player;
using TdF.ResourcesManagement;
using TdF.Shop;
using UnityEngine;
using UnityEngine.Purchasing;
using Selrolor.Social.Clans;
using Selrolor.UI;
using Xunit;

namespace Game.Tests
{
    // Jobs that stopped on the stand-ins rather than on the game's code.
    [Collection("Engine")]
    public class StandInJobsTests
    {
        // A fresh player started to the main menu, as the start scene does.
        static void StartFresh()
        {
            Environment.SetEnvironmentVariable("GAME_STANDIN_HOME", Path.Combine(Path.GetTempPath(), "standin-jobs-" + Guid.NewGuid().ToString("N")));
            Restart();
        }

        // The program started again: no session, no store yet.
        static void Restart()
        {
            EngineLoop.Reset();
            typeof(IAPManager).GetField("m_StoreController", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(Selrolor.Playlive.Services.SessionProvider).GetProperty("Session").SetValue(Selrolor.Playlive.Registry.SessionProvider, null);
            Assert.True(StartScene.Run(StartScene.Build(), () => { }));
        }

        // Another device: its own device id and preferences, the same server.
        static void NewDevice()
        {
            File.Delete(Path.Combine(Application.HomeFolder, "device-id"));
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
            Restart();
        }

        static void SetField(object target, string name, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) { field.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        static int ServerAmount(string label)
        {
            string outcome = null;
            PlayerInventory.Instance.LoadPlayerInventory(() => outcome = "loaded", ex => outcome = ex.ToString());
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 300));
            Assert.Equal("loaded", outcome);
            return PlayerInventory.Instance.GetAmountOfItemsPlayerHas(label);
        }

        // A modal of the scene, under its ModalManager and inactive until opened.
        static T Modal<T>(string name) where T : AbstractModalController
        {
            if (ModalManager.Instance == null) new GameObject("Modals").AddComponent<ModalManager>();
            var modal = new GameObject(name);
            modal.transform.SetParent(ModalManager.Instance.transform);
            modal.SetActive(false);
            T controller = modal.AddComponent<T>();
            ModalManager.Instance.modals.Add(controller);
            return controller;
        }

        static void Await(Action<Action, Action<Exception>> call)
        {
            string outcome = null;
            call(() => outcome = "done", ex => outcome = ex == null ? "failed" : ex.ToString());
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 600));
            Assert.Equal("done", outcome);
        }

        // The clan scene: its context with the installers it holds, the bridge to the player's profile,
        // and its screens (inactive until opened).
        static GameObject ClanScene()
        {
            new GameObject("ClanDataBridge").AddComponent<ClanDataBrigde>();
            var scene = new GameObject("Clans");
            scene.SetActive(false);
            var main = scene.AddComponent<ClansMainInstaller>();
            SetField(main, "popup", scene.AddComponent<PopupFadingAnimation>());
            SetField(main, "clanChatServiceProvider", scene.AddComponent<ClanChatPlayliveAndPhoton>());
            var context = scene.AddComponent<Zenject.SceneContext>();
            context.Installers.Add(main);
            context.Installers.Add(scene.AddComponent<ClanCreateInstaller>());
            Hidden<CreateClan>("CreateClan", scene);
            Hidden<ClanChatController>("ClanChat", scene);
            scene.SetActive(true);
            EngineLoop.RunFrames(1);
            return scene;
        }

        // A screen as the scene holds it, inactive until shown.
        static T Hidden<T>(string name, GameObject parent = null) where T : Component
        {
            var holder = new GameObject(name);
            if (parent != null) holder.transform.SetParent(parent.transform);
            holder.SetActive(false);
            T screen = holder.AddComponent<T>();
            Fill(screen);
            return screen;
        }

        // Gives each unset field of a screen that holds scene objects (lists too) fresh ones, as the
        // scene would, and fills the components made so, a few levels down.
        static void Fill(Component screen, int depth = 3)
        {
            // The fields of the screen's own classes, not those its bases hold for the screen manager.
            var fields = new List<FieldInfo>();
            for (Type t = screen.GetType(); t.Assembly == typeof(AbstractScreen).Assembly && t != typeof(AbstractScreen) && t != typeof(InteractiveElement); t = t.BaseType)
                fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            foreach (FieldInfo field in fields)
            {
                object value = field.GetValue(screen);
                bool list = field.FieldType.IsArray || field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>);
                Type type = field.FieldType.IsArray ? field.FieldType.GetElementType() : list ? field.FieldType.GetGenericArguments()[0] : field.FieldType;
                bool scene = typeof(UnityEngine.Object).IsAssignableFrom(type) && !type.IsAbstract;
                if (!(scene || list && value == null) || (list ? value != null && ((System.Collections.IList)value).Count > 0 : !(value == null || value is UnityEngine.Object o && o == null))) continue;
                var made = Enumerable.Range(0, !list ? 1 : scene || type.IsValueType ? 10 : 0).Select(i => scene ? Made(screen, field.Name, type, depth) : Activator.CreateInstance(type)).ToArray();
                if (!list) field.SetValue(screen, made[0]);
                else
                {
                    var items = (System.Collections.IList)Activator.CreateInstance(field.FieldType.IsArray ? type.MakeArrayType() : field.FieldType, field.FieldType.IsArray ? new object[] { made.Length } : new object[0]);
                    for (int i = 0; i < made.Length; i++) if (field.FieldType.IsArray) items[i] = made[i]; else items.Add(made[i]);
                    field.SetValue(screen, items);
                }
            }
        }

        static object Made(Component screen, string name, Type type, int depth)
        {
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
                return type == typeof(Material) ? new Material((Shader)null) : Activator.CreateInstance(type, true);
            // Each in a holder of its own, as a prefab nests its parts.
            var holder = new GameObject(name);
            holder.transform.SetParent(screen.transform);
            var child = new GameObject(name);
            child.transform.SetParent(holder.transform);
            if (type == typeof(GameObject)) return child;
            if (typeof(UnityEngine.UI.Selectable).IsAssignableFrom(type)) child.AddComponent<UnityEngine.UI.Image>();
            Component made = child.GetComponent(type) ?? child.AddComponent(type);
            if (depth > 0) Fill(made, depth - 1);
            return made;
        }

        // A service as the scene's clan-creation screen has it injected.
        static T Service<T>(GameObject clans)
        {
            CreateClan screen = clans.GetComponentInChildren<CreateClan>(true);
            return (T)typeof(CreateClan).GetProperties(BindingFlags.Instance | BindingFlags.NonPublic).First(p => p.PropertyType == typeof(T)).GetValue(screen);
        }

        static string NewClan(GameObject clans, string name)
        {
            string clanId = null;
            Service<IClanCreateService>(clans).TryToCreateAClan(new ClanBasicInfo(name, 1, "Riders", 0, "FR"), id => clanId = id);
            Assert.True(EngineLoop.RunUntil(() => clanId != null, 300));
            return clanId;
        }

        static List<ClanMemberInfo> Members(GameObject clans, string clanId)
        {
            List<ClanMemberInfo> members = null;
            Service<IClanInfoGetter>(clans).GetClanMembers(clanId, (list, ok) => members = list);
            Assert.True(EngineLoop.RunUntil(() => members != null, 300));
            return members;
        }

        [Fact]
        public void CreatingAClanReadsThePlayersCoinsAndMakesThePlayerItsOwner()
        {
            StartFresh();
            GameObject clans = ClanScene();
            var player = Service<ICurrentPlayerInfoGetterAndSetter>(clans);
            bool loaded = false;
            player.LoadPlayerProfile(() => loaded = true);
            Assert.True(loaded);

            bool? given = null;
            PlayerInventory.Instance.AddItems(new Selrolor.Playlive.Entities.ItemsCollection { { "C_SOFT", 12000 } }, ok => given = ok);
            Assert.True(EngineLoop.RunUntil(() => given != null, 300));
            int coins = -1;
            player.GetCurrentPlayerCurrency(amount => coins = amount);
            Assert.True(EngineLoop.RunUntil(() => coins >= 0, 300));
            Assert.Equal(12000, coins);

            string clanId = NewClan(clans, "LES GRIMPEURS");
            Assert.NotEmpty(clanId);
            Assert.Equal(PlayerProfile.Instance.GetProfile().Id, Assert.Single(Members(clans, clanId)).MemberID);
        }

        [Fact]
        public void APlayerJoinsAnotherPlayersClanAndLeavesIt()
        {
            StartFresh();
            string clanId = NewClan(ClanScene(), "LES ROULEURS");
            NewDevice();
            GameObject clans = ClanScene();
            var player = Service<ICurrentPlayerInfoGetterAndSetter>(clans);
            player.LoadPlayerProfile(() => { });

            bool? joined = null;
            player.SetCurrentPlayerClanID(clanId, ok => joined = ok);
            Assert.True(EngineLoop.RunUntil(() => joined != null, 300));
            Assert.True(joined);
            Assert.Equal(2, Members(clans, clanId).Count);

            bool? left = null;
            player.CurrentPlayerLeavesClan(clanId, ok => left = ok);
            Assert.True(EngineLoop.RunUntil(() => left != null, 300));
            Assert.True(left);
            Assert.Single(Members(clans, clanId));
        }

        [Fact]
        public void OpeningTheClanChatShowsTheClanOnFirstOpening()
        {
            StartFresh();
            GameObject clans = ClanScene();
            NewClan(clans, "LES SPRINTEURS");
            ClanChatController chat = clans.GetComponentInChildren<ClanChatController>(true);
            chat.gameObject.SetActive(true);
            var name = (TMPro.TextMeshProUGUI)typeof(ClanChatController).GetField("ClanName", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(chat);
            Assert.True(EngineLoop.RunUntil(() => name.text == "LES SPRINTEURS", 300));
        }

        [Fact]
        public void TheLoginScreenChecksATypedTeamNameAndHidesItsLoadingOverlay()
        {
            StartFresh();
            var login = Hidden<LoginScreen>("LoginScreen");
            login.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);

            login.InputField.text = "Les Echappes";
            login.ValidateTeamName();
            Assert.True(login.Loading.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => !login.Loading.activeSelf, 300));
            Assert.True(login.GreenTick.activeSelf);
            Assert.True(login.ConfirmButton.interactable);
        }

        static T Child<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            // Screens and panels are drawn on their own canvas.
            child.AddComponent<Canvas>();
            return child.AddComponent<T>();
        }

        // A rider card as its prefab holds it.
        static GameObject Card()
        {
            var card = new GameObject("CyclistCard", typeof(RectTransform));
            card.SetActive(false);
            Fill(card.AddComponent<CyclistCardView>());
            return card;
        }

        static TeamController TeamOf(TDFScreenManager menu)
        {
            return (TeamController)typeof(TeamSelectionWidget).GetField("teamController", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu.TeamWidget);
        }

        // The main menu's screen manager with its first screen, the wheel of fortune, a transition
        // screen and a panel, as the menu scene holds them.
        static TDFScreenManager MainMenu()
        {
            Modal<AbstractModalController>("NoInternetModal");
            var menu = new GameObject("ScreenManager");
            menu.SetActive(false);
            var manager = menu.AddComponent<TDFScreenManager>();
            manager.screenList = new AbstractScreen[0];
            manager.currentScreen = manager.MainScreen = Child<AbstractScreen>(menu, "MainScreen");
            var wheel = new GameObject("WheelOfFortuneScreen");
            wheel.transform.SetParent(menu.transform);
            wheel.AddComponent<Selrolor.WheelOfFortune.WheelOfFortune>();
            Fill(manager.WheelOfFortuneScreen = wheel.AddComponent<Selrolor.TdF.WheelOfFortuneScreen>());
            Child<TransitionScreen>(menu, "Transition");
            Child<InteractiveElement>(menu, "Panel");
            Fill(manager.ShopScreen = Child<ShopScreen>(menu, "ShopScreen"));
            Fill(manager.CyclistDetailScreen = Child<CyclistDetailScreen>(menu, "CyclistDetailScreen"));
            manager.TeamManagment = Child<AbstractScreen>(menu, "TeamManagement");
            Fill(manager.topUI = Child<MainHUD>(menu, "TopUI"));
            manager.TutorialController = Child<TutorialController>(menu, "Tutorial");
            manager.LoadingScreen = new GameObject("Loading");
            manager.AnimatorFade = menu.AddComponent<Animator>();
            Fill(manager.TeamWidget = Child<TeamSelectionWidget>(menu, "TeamWidget"));
            CardsScroller riders = TeamOf(manager).replacmentController.scroller;
            Fill(riders);
            riders.cardPrefab = Card();
            Fill(manager.BoostersWidget = Child<Selrolor.TdF.BoosterSelectionWidget>(menu, "BoostersWidget"));
            menu.SetActive(true);
            return manager;
        }

        [Fact]
        public void TheMainMenuStartsWithItsFirstScreenInAndTheWheelOfFortuneReady()
        {
            StartFresh();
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
        public void ChoosingTheTeamListsThePlayersRidersAndHidesTheSpareCards()
        {
            StartFresh();
            TDFScreenManager menu = MainMenu();
            EngineLoop.RunFrames(3);

            TeamController team = TeamOf(menu);
            team.ToReplaceCards();
            var cards = team.replacmentController.scroller.cardPrefabList.Select(c => c.GetComponent<CyclistCardView>()).ToList();
            var shown = cards.Where(c => c.gameObject.activeSelf).Select(c => c.cyclistModel.StaticData.CyclistId);
            Assert.Equal(PlayerInventory.Instance.BoughtCyclistsIds.OrderBy(id => id), shown.OrderBy(id => id));
            Assert.Equal(cards.Count - 5, cards.Count(c => !c.gameObject.activeSelf));
        }

        [Fact]
        public void SellingARiderPaysTheRewardAndTheRiderLeavesTheTeam()
        {
            StartFresh();
            bool? given = null;
            PlayerInventory.Instance.AddItems(new Selrolor.Playlive.Entities.ItemsCollection { { "I_Cyclist_7", 1 } }, ok => given = ok);
            Assert.True(EngineLoop.RunUntil(() => given != null, 300));
            int coins = ServerAmount("C_SOFT");
            Assert.Contains(7, PlayerInventory.Instance.BoughtCyclistsIds);

            var popup = Modal<Selrolor.TdF.SellRiderConfirmationPopup>("SellRiderConfirmationPopupModal");
            Fill(popup);
            SetField(popup, "cardPrefab", Card());
            var claim = Modal<Selrolor.TdF.BikePartsEventClaimPopup>("BikePartsEventClaimModal");
            Fill(claim);
            // One reward view per kind of bike part.
            var views = (System.Collections.IList)typeof(Selrolor.TdF.BikePartsEventClaimPopup).GetField("bikeRewards", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(claim);
            while (views.Count > Enum.GetValues(typeof(BikePartType)).Length) views.RemoveAt(views.Count - 1);
            TDFScreenManager menu = MainMenu();
            EngineLoop.RunFrames(3);

            var detail = (CyclistDetailScreen)menu.CyclistDetailScreen;
            SetField(detail, "cyclistData", new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == 7), null));
            int reward = PlayliveManager.Instance.GetSellingCyclistReward(7).SoftReward;
            detail.SellCyclistTapped();
            popup.ConfirmTapped();
            Assert.True(EngineLoop.RunUntil(() => !PlayerInventory.Instance.BoughtCyclistsIds.Contains(7), 600));
            Assert.Equal(coins + reward, ServerAmount("C_SOFT"));
        }

        [Fact]
        public void TheCashPageListsTheLightningBoltPacksOfTheStore()
        {
            StartFresh();
            var page = Hidden<PurchasePageController>("CashPage");
            page.cardPrefab.AddComponent<PurchaseCardView>().currentContent = new PurchaseCardView.PurchaseContentView
            {
                confirmButton = Child<UnityEngine.UI.Button>(page.cardPrefab, "Buy"),
                blocker = new GameObject("Blocker")
            };
            page.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);

            Assert.Equal(new[] { "bolts_1", "bolts_2", "bolts_3", "bolts_4" }, page.cardsList.Select(card => card.purchaseModel.storeId));
            Assert.False(page.ShopNotInitializedCorrectlyInfoParent.activeSelf);
        }

        [Fact]
        public void FacebookSignInOnASecondDeviceKeepingTheOnlineProgressOpensTheFirstDevicesProfile()
        {
            StartFresh();
            string online = PlayerProfile.Instance.GetProfile().Id;
            Facebook.Unity.FB.SetStandInUser("fb-ann", "Ann");
            var loading = new GameObject("Loading");
            Await((ok, fail) => TdF.Account.AccountFlowManager.Instance.AttachFacebook(loading, ok, fail));

            Facebook.Unity.FB.SetStandInUser(null, null);
            NewDevice();
            Assert.NotEqual(online, PlayerProfile.Instance.GetProfile().Id);

            var merge = Modal<AbstractModalController>("MergeModal");
            Facebook.Unity.FB.SetStandInUser("fb-ann", "Ann");
            string outcome = null;
            TdF.Account.AccountFlowManager.Instance.AttachFacebook(loading, () => outcome = "done", ex => outcome = ex.ToString());
            Assert.True(EngineLoop.RunUntil(() => merge.gameObject.activeSelf, 300));
            merge.onConfirm();
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 600));
            Assert.Equal("done", outcome);

            // The game reloads: the online profile opens, and the sign-in is recorded as Facebook's.
            Restart();
            Assert.Equal(online, PlayerProfile.Instance.GetProfile().Id);
            Assert.Equal((int)TdF.Account.LoginMethodType.Facebook, PlayerPrefs.GetInt("USER_LOGIN_METHOD_KEY"));
            Facebook.Unity.FB.SetStandInUser(null, null);
        }

        [Fact]
        public void ARealMoneyPackIsGrantedOnlyWhenTheStorePaidForIt()
        {
            StartFresh();
            var package = ItemDatabase.Instance.GetIAP("IAP_Bolts_1");
            int bolts = ServerAmount("C_HARD");

            string outcome = null;
            ShopManager.Instance.BuyIAPPackage(package, () => outcome = "paid", ex => outcome = "refused");
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 300));
            Assert.Equal("refused", outcome);
            Assert.Equal(bolts, ServerAmount("C_HARD"));

            outcome = null;
            StandInStore.NextPurchaseSucceeds = true;
            ShopManager.Instance.BuyIAPPackage(package, () => outcome = "paid", ex => outcome = "refused");
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 300));
            Assert.Equal("paid", outcome);
            Assert.Equal(bolts + 100, ServerAmount("C_HARD"));
        }

        [Fact]
        public void AReceiptTheStoreDidNotIssueIsRefusedAndGrantsNothing()
        {
            StartFresh();
            var package = ItemDatabase.Instance.GetIAP("IAP_Bolts_1");
            int bolts = ServerAmount("C_HARD");
            Selrolor.Playlive.Entities.IAPTransaction started = null;
            PlayliveManager.Instance.StartIAPTransaction(package, t => started = t, (ex, prepared) => { });
            Assert.True(EngineLoop.RunUntil(() => started != null, 300));

            string outcome = null;
            var forged = new System.Collections.Hashtable { { "json", "{\"orderId\":\"forged\",\"productId\":\"bolts_1\"}" }, { "signature", "" } };
            PlayliveManager.Instance.IAPBuy(started.Id, forged, "1.99 USD", t => outcome = "paid", (ex, prepared) => outcome = "refused");
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 300));
            Assert.Equal("refused", outcome);
            Assert.Equal(bolts, ServerAmount("C_HARD"));
        }
    }
}
