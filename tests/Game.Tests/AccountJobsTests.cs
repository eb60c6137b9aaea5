using System;
using System.Linq;
using Selrolor.Playlive.Entities;
using Selrolor.TdF;
using Selrolor.WheelOfFortune;
using TdF.Player;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scene;
using static StartScene;

namespace Game.Tests
{
    /// <summary>
    /// The player's account and the menu's frame: the top bar and its currencies, the options
    /// (sounds, notifications, Facebook), consent, local notifications, the team's flag, the
    /// server's messages, the rate-app question; the shop's cash page a lack of cash leads to.
    /// </summary>
    [Collection("Engine")]
    public class AccountJobsTests : IDisposable
    {
        readonly string previousHome = FirstLaunch();

        // What lasts one launch of the program (its statics) starts afresh with each launch.
        static void LaunchStatics()
        {
            typeof(CustomMessageController).GetField("doneThisGameLaunch", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            typeof(PlayerStateData).GetField("sessionNumberIncreased", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        }

        static string FirstLaunch()
        {
            LaunchStatics();
            return Started("account");
        }

        internal static void NextLaunch()
        {
            LaunchStatics();
            Restart();
        }

        public void Dispose()
        {
            Facebook.Unity.FB.SetStandInUser(null, null);
            End(previousHome);
        }

        // The menu scene's screen manager on its main screen, with its top bar running and its
        // options screen, closed until the burger opens it, back to the main screen.
        static TDFScreenManager MenuWithTopBar()
        {
            TDFScreenManager screens = Menu();
            screens.MainScreen = screens.currentScreen;
            screens.MainScreen.setScreenManager(screens);
            screens.topUI = Fill(Child<OutgameTopUIController>(new GameObject("TopCanvas"), "TopUI"));
            GameObject canvas = Inactive("OptionsCanvas");
            OptionsScreen options = Screen<OptionsScreen>(canvas, "SettingsScreen");
            // Each switch is a slider button on its own button.
            foreach (string name in new[] { "ButtonMusic", "ButtonNotifications", "ButtonSFX" })
            {
                Button button = Child<Button>(options.gameObject, name);
                button.gameObject.AddComponent<Image>();
                SliderButton slider = Fill(button.gameObject.AddComponent<SliderButton>());
                slider.button = button;
                SetField(options, name, slider);
            }
            Fill(options);
            options.gameObject.SetActive(false);
            options.screenManager = screens;
            options.customPrevScreen = screens.MainScreen;
            screens.SettingsScreen = options;
            canvas.SetActive(true);
            EngineLoop.RunFrames(2);
            return screens;
        }

        // The top bar shows both currencies, shortened past 10000; its burger opens the options
        // and, as a back button there, returns to the main screen; a screen change's callbacks run.
        [Fact]
        public void TheTopBarShowsBothCurrenciesAndItsBurgerOpensTheOptionsAndReturns()
        {
            int bolts = PlayerInventory.Instance.HardCurrencyAmount + 42;
            Grant(new ItemsCollection { { "C_SOFT", 12345 }, { "C_HARD", 42 } });
            TDFScreenManager screens = MenuWithTopBar();
            var currencies = (CurrencyController)Get(screens.topUI, "currencyController");
            screens.updateUI();
            Assert.Equal("12.3 K", Label(currencies, "softCurrencyLabel").text);
            Assert.Equal(bolts.ToString(), Label(currencies, "hardCurrencyLabel").text);
            Assert.True(((GameObject)Get(screens.topUI, "defaultBurgerIcon")).activeSelf);

            screens.topUI.BurgerTapped();
            EngineLoop.RunFrames(2);
            Assert.Same(screens.SettingsScreen, screens.currentScreen);
            Assert.True(screens.SettingsScreen.gameObject.activeSelf);
            Assert.True(((GameObject)Get(screens.topUI, "backButtonBurgerIcon")).activeSelf);

            // Bolts gained meanwhile show on the next screen.
            Grant(new ItemsCollection { { "C_HARD", 8 } });
            screens.topUI.BurgerTapped();
            Assert.True(EngineLoop.RunUntil(() => screens.MainScreen.gameObject.activeSelf && !screens.SettingsScreen.gameObject.activeSelf, 100));
            Assert.Same(screens.MainScreen, screens.currentScreen);
            Assert.Equal((bolts + 8).ToString(), Label(currencies, "hardCurrencyLabel").text);
            Assert.True(((GameObject)Get(screens.topUI, "defaultBurgerIcon")).activeSelf);

            // A screen change handed callbacks runs them once the switch is done.
            bool called = false;
            screens.Change(screens.SettingsScreen, new System.Collections.Generic.List<Action> { () => called = true });
            Assert.True(EngineLoop.RunUntil(() => called, 100));
        }

        // A screen without an animator is left at once: the options, opened by the burger and left
        // by it, hand back to the main screen.
        [Fact]
        public void TheOptionsWithoutAnAnimatorAreLeftByTheBurger()
        {
            TDFScreenManager screens = MenuWithTopBar();
            UnityEngine.Object.DestroyImmediate(screens.SettingsScreen.GetComponent<Animator>());
            screens.topUI.BurgerTapped();
            EngineLoop.RunFrames(2);
            Assert.Same(screens.SettingsScreen, screens.currentScreen);

            screens.topUI.BurgerTapped();
            Assert.True(EngineLoop.RunUntil(() => screens.MainScreen.gameObject.activeSelf && !screens.SettingsScreen.gameObject.activeSelf, 100));
            Assert.Same(screens.MainScreen, screens.currentScreen);
        }

        // The profile's changes, sent to the server within ten seconds, and its answer in.
        internal static void ProfileSaved()
        {
            Assert.True(EngineLoop.RunUntil(() => !(bool)Get(PlayerProfile.Instance, "playerProfileUpdateNeeded") && (float)Get(PlayerProfile.Instance, "profileUpdateTimer") > 0, 1000));
            EngineLoop.RunFrames(10);
        }

        static OptionsScreen OpenOptions(TDFScreenManager screens)
        {
            screens.topUI.BurgerTapped();
            EngineLoop.RunFrames(2);
            return (OptionsScreen)screens.SettingsScreen;
        }

        // The three switches of the options show on, and each tap turns its setting off: no sound
        // plays; the next launch keeps them off.
        [Fact]
        public void TheOptionsSwitchesTurnSoundMusicAndNotificationsOffUntilTheNextLaunch()
        {
            OptionsScreen options = OpenOptions(MenuWithTopBar());
            SliderButton[] switches = { options.ButtonSFX, options.ButtonMusic, options.ButtonNotifications };
            Assert.All(switches, s => Assert.True(s.imgActive.gameObject.activeSelf));
            Assert.NotNull(SoundManager.Instance.PlaySound("MENU_SELECT"));

            foreach (SliderButton s in switches)
                s.button.onClick.Invoke();
            Assert.All(switches, s => Assert.False(s.imgActive.gameObject.activeSelf));
            Assert.Null(SoundManager.Instance.PlaySound("MENU_SELECT"));
            Assert.False(SoundManager.Instance.MusicOn);
            Assert.True(EngineLoop.RunUntil(() => !GameDataManager.Instance.PlayerStateData.ShouldBeSaved, 600));

            Restart();
            options = OpenOptions(MenuWithTopBar());
            switches = new[] { options.ButtonSFX, options.ButtonMusic, options.ButtonNotifications };
            Assert.All(switches, s => Assert.False(s.imgActive.gameObject.activeSelf));
            Assert.False(GameDataManager.Instance.PlayerStateData.PushNotificationsOn);
        }

        // A bike upgrade started schedules the notice of its end, naming the rider; once it is
        // sped up nothing is left to tell and the notices are cancelled.
        [Fact]
        public void ABikeUpgradeSchedulesTheNoticeOfItsEndAndItsSpeedUpCancelsIt()
        {
            // The start found nothing under way, so nothing is scheduled.
            Assert.Empty(LocalNotification.Pending);
            Grant(new ItemsCollection { { "C_SOFT", 300 }, { "I_BikePart_Frame_2", 4 }, { "C_HARD", 1000 } });
            // The team screen, where the upgrades are made, and its waiting sign.
            TDFScreenManager screens = MenuWithTopBar();
            screens.TeamManagment = Inactive("TeamManagement").AddComponent<TeamManagmentScreen>();
            SetField(screens.TeamManagment, "waitingForServer", new GameObject("WaitingForServer"));
            bool started = false;
            BikeManager.Instance.UpgradeBikeForCyclist("I_Cyclist_2", BikeManager.FindBikePartItemFromLabel("I_BikePart_Frame_1"), () => started = true);
            Assert.True(EngineLoop.RunUntil(() => started, 300));

            BikeUpgradeData upgrade = BikeManager.Instance.GetCyclistBikeUpgradeData("I_Cyclist_2");
            LocalNotification.Scheduled notice = Assert.Single(LocalNotification.Pending);
            string rider = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == 2).Name;
            Assert.Equal("The upgrade of " + rider + "'s bike is finished!", notice.Message);
            Assert.InRange((notice.FireTime - DateTime.Now).TotalSeconds, upgrade.RemainingTimeInSeconds - 5, upgrade.RemainingTimeInSeconds + 5);

            bool spedUp = false;
            BikeManager.Instance.SpeedUpBikeUpgrade(upgrade, () => spedUp = true);
            Assert.True(EngineLoop.RunUntil(() => spedUp, 300));
            Assert.Empty(LocalNotification.Pending);
        }

        // A modal of the scene whose links to other objects of the scene are set before the rest
        // is filled.
        static T LinkedModal<T>(string name, Action<T> links) where T : AbstractModalController
        {
            GameObject modal = Inactive(name);
            modal.transform.SetParent(Modals().transform);
            T controller = modal.AddComponent<T>();
            links(controller);
            ModalManager.Instance.modals.Add(Fill(controller));
            return controller;
        }

        // The start scene's gate with its consent popup: consent, then the server's maintenance
        // check, then the game, held until then; returns the game.
        static GameObject ConsentGate()
        {
            GameObject gate = Inactive("PlayliveControllerAttacher");
            var attacher = gate.AddComponent<Playlive.PlayliveControllerAttacher>();
            // The SDK's prefab (the start has configured the SDK already).
            attacher.NewPlayliveSDKPrefab = Inactive("NewPlayliveSDK");
            attacher.NewPlayliveSDKPrefab.AddComponent<PlayliveSDK>();
            attacher.GameObjectToEnable = Inactive("Game");
            LinkedModal<GDPRPopup>("GDPRPopupModal", consent => SetField(consent, "playliveControllerAttacherReference", attacher));
            gate.SetActive(true);
            EngineLoop.RunFrames(2);
            return attacher.GameObjectToEnable;
        }

        // The options' list of consents, a row for each provider, opened from the options.
        static GDPRProvidersPopup ConsentList(TDFScreenManager screens)
        {
            var providers = Modal<GDPRProvidersPopup>("GDPRProvidersPopupModal");
            foreach (string rows in new[] { "checkboxesButtons", "checkboxesAccepted", "checkboxesDeclined", "checkboxesLabels" })
                while (((System.Collections.IList)Get(providers, rows)).Count > 5)
                    ((System.Collections.IList)Get(providers, rows)).RemoveAt(5);
            OpenOptions(screens).OpenInfoModal(providers);
            return providers;
        }

        // True for each provider the list shows accepted.
        static bool[] Consents(GDPRProvidersPopup providers)
        {
            return Enumerable.Range(0, 5).Select(i => ((System.Collections.Generic.List<Image>)Get(providers, "checkboxesAccepted"))[i].gameObject.activeSelf).ToArray();
        }

        // Consent is asked at the first launch before the game goes on and not again; the options'
        // list shows each provider's consent and switches it; on another device it is declined.
        [Fact]
        public void ConsentIsAskedOnceBeforeTheGameGoesOnAndEachProviderIsSwitchedInTheOptions()
        {
            GameObject game = ConsentGate();
            GDPRPopup consent = ModalManager.Instance.GetModal<GDPRPopup>("GDPRPopupModal");
            Assert.True(consent.gameObject.activeSelf);
            EngineLoop.RunFrames(30);
            Assert.False(game.activeSelf);
            consent.AcceptTapped();
            Assert.False(consent.gameObject.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => game.activeSelf, 300));

            GDPRProvidersPopup providers = ConsentList(MenuWithTopBar());
            Assert.Equal(new[] { true, true, true, true, true }, Consents(providers));
            Assert.Equal("Facebook (sign-in and friends)", ((System.Collections.Generic.List<TextMeshProUGUI>)Get(providers, "checkboxesLabels"))[1].text);
            providers.CheckboxTapped((int)GDPRDependantServices.OGURY);
            Assert.Equal(new[] { false, true, true, true, true }, Consents(providers));

            // The next launch asks nothing and keeps the choices.
            Restart();
            game = ConsentGate();
            Assert.True(EngineLoop.RunUntil(() => game.activeSelf, 300));
            Assert.False(ModalManager.Instance.GetModal<GDPRPopup>("GDPRPopupModal").gameObject.activeSelf);
            providers = ConsentList(MenuWithTopBar());
            Assert.Equal(new[] { false, true, true, true, true }, Consents(providers));

            NewDevice();
            game = ConsentGate();
            ModalManager.Instance.GetModal<GDPRPopup>("GDPRPopupModal").DeclineTapped();
            Assert.True(EngineLoop.RunUntil(() => game.activeSelf, 300));
            Assert.All(Consents(ConsentList(MenuWithTopBar())), Assert.False);
        }

        // The options with the modals their Facebook buttons open: the consent asked first, the
        // server-error popup.
        static OptionsScreen FacebookOptions()
        {
            Modal<ConsentPopup>("FacebookConsentPopupModal");
            Modal<GenericInformationPopup>("ServerError");
            return OpenOptions(MenuWithTopBar());
        }

        // Linking Facebook from the options asks consent first; with nobody signed in it fails
        // with the error popup; signed in, the game reloads on the linked account, which the
        // options show. Logging out reloads the game signed out.
        [Fact]
        public void FacebookIsLinkedFromTheOptionsAfterConsentAndLoggedOutThere()
        {
            string profile = PlayerProfile.Instance.GetProfile().Id;
            OptionsScreen options = FacebookOptions();
            Assert.True(options.FBLogInContainer.activeSelf);
            Assert.False(options.FBLoggedContainer.activeSelf);
            ConsentPopup consent = ModalManager.Instance.GetModal<ConsentPopup>("FacebookConsentPopupModal");
            var error = ModalManager.Instance.GetModal<GenericInformationPopup>("ServerError");

            options.ButtonLogin.onClick.Invoke();
            Assert.True(consent.gameObject.activeSelf);
            consent.AgreeTapped();
            Assert.True(EngineLoop.RunUntil(() => error.gameObject.activeSelf, 300));
            Assert.False(options.screenManager.LoadingScreen.activeSelf);
            Assert.True(options.FBLogInContainer.activeSelf);
            Assert.Equal(Globals.OUTGAME_SCENE_NAME, SceneManager.GetActiveScene().name);

            Facebook.Unity.FB.SetStandInUser("fb-ann", "Ann");
            options.ButtonLogin.onClick.Invoke();
            consent.AgreeTapped();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "StartScene", 300));
            Restart();
            options = FacebookOptions();
            Assert.True(options.FBLoggedContainer.activeSelf);
            Assert.Equal("Ann", options.LabelName.text);
            Assert.Equal("ID: " + profile, options.LabelProfileId.text);

            options.ButtonLogOut.onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "StartScene", 300));
            Restart();
            options = FacebookOptions();
            Assert.True(options.FBLogInContainer.activeSelf);
            Assert.Equal("ID: " + profile, options.LabelProfileId.text);
        }

        // The team screen's flag button opens the flags with the team's own marked; a tap on
        // another makes it the team's, kept on the server, and returns to the team.
        [Fact]
        public void AFlagTappedInTheFlagsBecomesTheTeamsAndIsKept()
        {
            Menu();
            // The team screen's team panel (built by the team screen, not here), its flag button's
            // image and its flags, a card each.
            GameObject screen = Inactive("TeamManagement");
            TeamController team = Child<TeamController>(screen, "TeamController");
            team.AutoBuild = false;
            team.parentCanvasGroup = Child<CanvasGroup>(screen, "Team");
            team.replacmentController = Child<ReplacementController>(screen, "Replacement");
            team.averageFill = Child<RectTransform>(screen, "RatingFill");
            SetField(team, "currentNationalityFlag", Child<Image>(screen, "FlagButton"));
            FlagSelectionScreen flags = Child(screen, "FlagSelection").AddComponent<FlagSelectionScreen>();
            SetField(flags, "teamController", team);
            SetField(flags, "nationalities", new System.Collections.Generic.List<string> { "FRANCE", "SPAIN", "ITALY" });
            GameObject prefab = new GameObject("FlagCardPrefab", typeof(RectTransform));
            prefab.SetActive(false);
            SetField(flags, "cardPrefab", Fill(Child<FlagCardView>(prefab, "FlagCard")));
            SetField(flags, "cardsParent", Child<RectTransform>(flags.gameObject, "Cards"));
            SetField(team, "flagSelectionScreenRectTransform", flags.GetComponent<RectTransform>());
            flags.gameObject.SetActive(false);
            screen.SetActive(true);
            // The team screen set the team's default flag when it was built.
            GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality = "FRANCE";
            team.ToFlagSelection();
            Assert.True(flags.gameObject.activeSelf);
            var cards = (System.Collections.Generic.List<FlagCardView>)Get(flags, "cards");
            Assert.Equal(new[] { true, false, false }, cards.Select(c => ((GameObject)Get(c, "alreadySelectedParent")).activeSelf));
            Assert.False(cards[0].ActionButton.enabled);

            cards[1].ActionButton.onClick.Invoke();
            Assert.Equal("SPAIN", GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality);
            Assert.False(flags.gameObject.activeSelf);
            Assert.False(team.FlagSelectionOpened);
            ProfileSaved();
            Restart();
            Assert.Equal("SPAIN", GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality);
        }

        // The main menu's check of the server's messages, with its message popup.
        static CustomMessageModal ServerMessages()
        {
            var modal = Modal<CustomMessageModal>("CustomMessageModal");
            GameObject messages = Inactive("CustomMessages");
            SetField(messages.AddComponent<CustomMessageController>(), "customMessageModal", modal);
            messages.SetActive(true);
            EngineLoop.RunFrames(2);
            return modal;
        }

        // The server's message shows at launch with its rewards; claimed, they are the player's,
        // once however often tapped; the next launch doesn't show it again.
        [Fact]
        public void TheServersMessageShowsOnceAndItsClaimGivesItsRewards()
        {
            GameDataManager.Instance.PlayerStateData.ConsumeTourTicket(5);
            int coins = PlayerInventory.Instance.SoftCurrencyAmount, bolts = PlayerInventory.Instance.HardCurrencyAmount;
            MenuWithTopBar();
            CustomMessageModal message = ServerMessages();
            Assert.True(message.gameObject.activeSelf);
            Assert.Equal("Welcome to the team!", Label(message, "titleText").text);
            Assert.Equal("500", Label(message, "softCurrencyReward").text);
            Assert.Equal("10", Label(message, "hardCurrencyReward").text);
            Assert.True(((GameObject)Get(message, "staminaRefillContainer")).activeSelf);

            var claim = (Button)Get(message, "bottomButton");
            claim.onClick.Invoke();
            claim.onClick.Invoke();
            Assert.False(message.gameObject.activeSelf);
            ProfileSaved();
            LoadInventory();
            Assert.Equal(coins + 500, PlayerInventory.Instance.SoftCurrencyAmount);
            Assert.Equal(bolts + 10, PlayerInventory.Instance.HardCurrencyAmount);
            Assert.Equal(GameDataManager.Instance.TourTicketStaticData.MaxTickets, GameDataManager.Instance.PlayerStateData.TourTickets);

            NextLaunch();
            MenuWithTopBar();
            Assert.False(ServerMessages().gameObject.activeSelf);
        }

        // The menu with its rate-app question, closed.
        static RateAppModalController RateQuestion()
        {
            var question = Modal<RateAppModalController>("RateAppModal");
            Menu();
            return question;
        }

        // Bolts won on the wheel of fortune, given as its claim gives them.
        static void BoltsWon()
        {
            WoFConfiguration wheel = GameDataManager.Instance.WheelOfFortuneConfigs[0];
            WoFRewardTdF bolts = wheel.RewardsList.OfType<WoFRewardTdF>().First(r => r.IsHardCurrency);
            string outcome = null;
            new WoFRewardSolver().GiveRewardToPlayer(bolts, wheel, () => outcome = "given", () => outcome = "failed");
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 300));
            Assert.Equal("given", outcome);
        }

        // Bolts won twice ask the player to rate the game, not before his third session; "not
        // now" holds the question back for sessions to come, and a player who rates the game is
        // never asked again (both kept in his profile).
        [Fact]
        public void TheRateQuestionComesFromTheThirdSessionAndEachAnswerIsKept()
        {
            RateAppModalController question = RateQuestion();
            BoltsWon();
            BoltsWon();
            Assert.False(question.gameObject.activeSelf);
            ProfileSaved();
            NextLaunch();
            NextLaunch();
            NextLaunch();
            Assert.Equal(3, GameDataManager.Instance.PlayerStateData.SessionNumber);
            question = RateQuestion();
            BoltsWon();
            Assert.True(question.gameObject.activeSelf);
            question.onCancel();
            Assert.False(question.gameObject.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => !GameDataManager.Instance.PlayerStateData.ShouldBeSaved, 600));
            ProfileSaved();
            NextLaunch();
            Assert.Equal(1, GameDataManager.Instance.PlayerStateData.SessionNumberFromNotLiked);
            Assert.False(RateAppHelper.Instance.AppRatedDontShowAnymore);

            LaunchStatics();
            NewDevice();
            NextLaunch();
            NextLaunch();
            NextLaunch();
            question = RateQuestion();
            BoltsWon();
            BoltsWon();
            question.onConfirm();
            Assert.False(question.gameObject.activeSelf);
            ProfileSaved();
            NextLaunch();
            Assert.True(RateAppHelper.Instance.AppRatedDontShowAnymore);
        }

        // The menu scene's shop screen (its own start is the shop's, not the tests'): its pages,
        // the cash page first; its packs page builds its cards when it opens.
        internal static ShopScreen Shop(TDFScreenManager screens)
        {
            ShopScreen shop = Fill(Screen<ShopScreen>(Inactive("ShopCanvas"), "ShopScreen"));
            shop.screenManager = screens;
            shop.packsController.shopScreen = shop;
            shop.packsController.cardsList.Clear();
            shop.pageView.contentList = new[] { "Cash", "Packs", "Coins", "Featured", "Stamina" }.Select(name => new PageView.Content
            {
                label = name,
                container = Child<RectTransform>(shop.pageView.gameObject, name + "Page"),
            }).ToList();
            shop.pageView.currentContent = shop.pageView.contentList[0];
            shop.gameObject.SetActive(false);
            screens.ShopScreen = shop;
            return shop;
        }

        // A jersey bought without enough cash: the popup saying so leads to the shop's cash page.
        [Fact]
        public void AJerseyWithoutTheCashForItLeadsToTheShopsCashPage()
        {
            BuyJerseyModal buy = Modal<BuyJerseyModal>("BuyJerseyModal");
            buy.PrefabCard = new GameObject("JerseyCard", typeof(RectTransform));
            Fill(buy.PrefabCard.AddComponent<JerseyCardView>(), 1);
            TDFScreenManager screens = MenuWithTopBar();
            ShopScreen shop = Shop(screens);
            var notEnough = LinkedModal<NotEnoughCashModalController>("NotEnoughCashModal", m => m.shopScreen = shop);
            JerseyShop jerseys = Inactive("JerseyShop").AddComponent<JerseyShop>();

            // A tap on a jersey card not owned, confirmed in the buy modal.
            JerseyStaticData jersey = GameDataManager.Instance.JerseysStaticDataList.Find(j => j.JerseyDataId == 11);
            typeof(JerseyShop).GetMethod("CardSelected", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(jerseys, new object[] { jersey });
            buy.onConfirm();
            Assert.False(buy.gameObject.activeSelf);
            Assert.True(notEnough.gameObject.activeSelf);
            Assert.Equal("Not enough lightning bolts", notEnough.titleLabel.text);
            Assert.DoesNotContain(11, PlayerProfile.Instance.GetBoughtJerseysIds());

            notEnough.onConfirm();
            Assert.False(notEnough.gameObject.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => shop.gameObject.activeSelf, 100));
            Assert.Same(shop, screens.currentScreen);
            Assert.Same(shop.pageView.contentList[0], shop.pageView.currentContent);
            Assert.True(shop.pageView.contentList[0].container.gameObject.activeSelf);
        }
    }
}
