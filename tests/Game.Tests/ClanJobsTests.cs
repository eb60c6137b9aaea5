using System;
using System.Linq;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Social;
using Selrolor.Social.Clans;
using Selrolor.TdF;
using Selrolor.UI;
using TdF.Player;
using TdF.ResourcesManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scene;
using static StartScene;

namespace Game.Tests
{
    /// <summary>
    /// The clan screen and its tabs as the menu scene holds them: the clan list and its searches,
    /// a clan's details and a member's profile, joining and leaving, the market, the progress and
    /// the club event.
    /// </summary>
    [Collection("Engine")]
    public class ClanJobsTests : IDisposable
    {
        readonly string previousHome = Started("clanjobs");

        public ClanJobsTests()
        {
            ClanSystem.Reset();
            ClanSystem.ClearCurrentView();
        }

        public void Dispose()
        {
            End(previousHome);
            ClanSystem.Reset();
            ClanSystem.ClearCurrentView();
        }

        // Another player, with a clan of his own made as the game's clan creation makes it.
        static string OthersClan(string owner, string name, int requiredTrophies = 0, string location = "fr")
        {
            string ownerId = Send(Registry.ProfileRequestFactory.PrepareCreateProfileRequest(new Profile { Name = owner })).Result.Id;
            string clanId = null;
            PlayliveCoroutineHandler.Instance.StartCoroutine(PlayliveCoroutineHandler.Instance.CreateClan(ownerId,
                new ClanBasicInfo(name, 0, "Riders of " + owner, requiredTrophies, location), (id, ok, error) => clanId = ok ? id : "failed: " + error));
            Assert.True(EngineLoop.RunUntil(() => clanId != null, 300));
            Assert.DoesNotContain("failed", clanId);
            return clanId;
        }

        // The player reaches the level the clubs need.
        static void ClubLevel()
        {
            GameDataManager.Instance.PlayerStateData.XP = GameDataManager.Instance.LevelStaticData.ExpRequiredForNextLevel[PlayerInventory.RequiredXPLevelForClubs() - 2];
        }

        // The clan screen as the menu scene holds it, each tab closed until its view opens it, in
        // the clan scene whose context injects them; the menu's screen manager holds it.
        static ClanScreenController ClanScreen()
        {
            TDFScreenManager menu = Menu();
            ClanScreenController screen = null;
            ClanCreation(scene =>
            {
                screen = Child<ClanScreenController>(scene, "ClanScreen");
                Tab<ClanListController>(screen, "ClanListTab", list => SetField(list, "clansViewPrefab", Part<ClanBriefView>(list, "ClanRow").gameObject));
                Tab<ClanAdvancedSearchController>(screen, "ClanAdvancedSearchTab");
                Tab<ClanDetailController>(screen, "ClanDetailTab", detail =>
                {
                    SetField(detail, "memberList", MemberList(detail));
                    var join = Child<Button>(detail.gameObject, "Join");
                    var activator = Child<ConditionalOnPlayerInAClanActivation>(detail.gameObject, "JoinActivator");
                    activator.enabled = false;
                    SetField(activator, "gameObjectToHandle", join.gameObject);
                    SetField(detail, "JoinButton", join);
                    SetField(detail, "joinButtonActivator", activator);
                });
                Tab<ClanMemberProfileController>(screen, "ClanMemberProfileTab");
                SetField(screen, "ClanChatController", Tab<ClanChatController>(screen, "ClanChatTab",
                    chat => SetField(chat, "messagePrefab", Part<ClanChatMessageView>(chat, "MessageRow").gameObject)));
                SetField(screen, "ClanCreateTab", scene.GetComponentInChildren<CreateClan>(true).gameObject);
                Tab<ClanProgress>(screen, "ClanProgressTab", progress => SetField(progress, "memberList", MemberList(progress)));
                Tab<ClanLogoSelection>(screen, "ClanLogoSelectionTab");
                Tab<ClanLocationSelection>(screen, "ClanLocationSelectionTab");
                SetField(screen, "ClanEventTabController", Tab<ClanEventController>(screen, "ClanEventTab", clanEvent => EventParts(clanEvent, screen)));
                Tab<ClanMarketController>(screen, "ClanMarketTab", market => MarketParts(market));
                Fill(screen);
            });
            menu.ClanScreen = screen;
            return screen;
        }

        // A tab of the clan screen, closed, its parts as the prefab holds them.
        static T Tab<T>(ClanScreenController screen, string field, Action<T> parts = null) where T : Component
        {
            GameObject tab = Child(screen.gameObject, field);
            tab.SetActive(false);
            T view = tab.AddComponent<T>();
            parts?.Invoke(view);
            Fill(view);
            SetField(screen, field, tab);
            return view;
        }

        // The club event tab's views, each knowing the tab; the rider lists with their card
        // scrollers; the no-event timer in a block of its own, which the tab hides.
        static void EventParts(ClanEventController clanEvent, ClanScreenController screen)
        {
            SetField(clanEvent, "clanScreenReference", screen);
            SetField(clanEvent, "clanEventPackPrefab", Part<ClanEventPackView>(clanEvent, "Pack").gameObject);
            SetField(clanEvent, "assignRidersTab", Riders<ClanEventRidersList>(clanEvent, "AssignRiders"));
            SetField(clanEvent, "selectRidersForGameplayTab", Riders<ClanEventSelectRidersForGameplay>(clanEvent, "SelectRiders"));
            var before = Child<ClanEventBeforeGameplay>(clanEvent.gameObject, "BeforeGameplay");
            SetField(before, "clanEventController", clanEvent);
            SetField(before, "selectedRiderPrefab", Part<ClanEventSelectedCyclistView>(before, "SelectedRider").gameObject);
            SetField(clanEvent, "beforeGameplayView", Fill(before));
            var contributors = Child<ClanEventContributorsView>(clanEvent.gameObject, "Contributors");
            SetField(contributors, "controller", clanEvent);
            SetField(clanEvent, "contributorsView", Fill(contributors));
            SetField(clanEvent, "noEventTimerLabel", Child<TextMeshProUGUI>(Child(Child(clanEvent.gameObject, "NoEventTimer"), "Panel"), "Timer"));
        }

        // The market tab's request list (its rows made from a prefab the scene shows) and the
        // request maker with its confirmation popup and row prefabs.
        static void MarketParts(ClanMarketController market)
        {
            var list = Child<ClanMarketListController>(market.gameObject, "Requests");
            list.GetComponent<ScrollRect>().content = Child<RectTransform>(list.gameObject, "Content");
            SetField(list, "marketController", market);
            SetField(list, "elementListPrefab", Fill(Child<ClanMarketElementView>(list.gameObject, "RequestRow")));
            SetField(market, "listController", list);
            var maker = Child<ClanMarketMakingRequestsController>(market.gameObject, "MakeRequest");
            SetField(maker, "marketController", market);
            SetField(maker, "makeRequestViewPrefab", Part<MarketRequestElementView>(maker, "PartRow"));
            SetField(maker, "lockedRequestVievPrefab", Part<LockedMarketRequestPanelView>(maker, "LockedRow"));
            SetField(market, "requestController", Fill(maker));
        }

        static T Riders<T>(ClanEventController clanEvent, string name) where T : RiderSelectionFilters
        {
            T riders = Child<T>(clanEvent.gameObject, name);
            SetField(riders, "clanEventController", clanEvent);
            riders.scroller = Fill(Child<CardsScroller>(riders.gameObject, "Scroller"));
            riders.scroller.cardPrefab = new GameObject("CyclistCard", typeof(RectTransform));
            riders.scroller.cardPrefab.SetActive(false);
            Fill(riders.scroller.cardPrefab.AddComponent<CyclistCardView>());
            return Fill(riders);
        }

        // A prefab a view copies its rows from, kept closed.
        static T Part<T>(Component view, string name) where T : Component
        {
            T part = Fill(Child<T>(view.gameObject, name));
            part.gameObject.SetActive(false);
            return part;
        }

        // A member list: its scroll view's content and the row prefab.
        static ClanMemberListController MemberList(Component view)
        {
            var list = Child<ClanMemberListController>(view.gameObject, "Members");
            list.GetComponent<ScrollRect>().content = Child<RectTransform>(list.gameObject, "Content");
            SetField(list, "memberListElementPrefab", Part<ClanMemberListElementView>(list, "MemberRow"));
            return list;
        }

        static T View<T>(ClanScreenController screen, string field) where T : Component
        {
            return ((GameObject)Get(screen, field)).GetComponent<T>();
        }

        // The clans the list shows, by name.
        static string[] Listed(ClanListController list)
        {
            return Rows(list).Select(row => Text(row, "ClanNameView")).ToArray();
        }

        static ClanBriefView[] Rows(ClanListController list)
        {
            return ((Transform)Get(list, "clansListParent")).GetComponentsInChildren<ClanBriefView>();
        }

        // The message the clan scene's popup shows last.
        static string Shown(ClanScreenController screen)
        {
            return ((PopupFadingAnimation)Get(screen.transform.parent.GetComponentInChildren<ClansMainInstaller>(true), "popup")).LastMessage;
        }

        // The player joins the clan, as its join button does.
        static void Join(string clanId)
        {
            bool? joined = null;
            PlayliveCoroutineHandler.Instance.StartCoroutine(PlayliveCoroutineHandler.Instance.SetPlayerClanID(PlayerProfile.Instance.GetProfile().Id, clanId, ok => joined = ok));
            Assert.True(EngineLoop.RunUntil(() => joined != null, 300));
            Assert.True(joined);
        }

        // A member's clan screen opens on his clan's chat, which knows his clan once loaded.
        static void OpenedOnTheChat(string clanId)
        {
            ClanSystem.LoadView(ClanView.Chat);
            Assert.True(EngineLoop.RunUntil(() => ClanSystem.myClansID == clanId, 300));
        }

        static int MembersOnServer(string clanId)
        {
            return Send(Registry.ClanRequestFactory.PrepareGetClanMembersRequest(clanId)).Result.Count;
        }

        // The player opens the clan screen below the clubs' level: only the level lock shows. At the
        // level, it opens on the clan list, which a search by name narrows.
        [Fact]
        public void TheClanScreenOpensLockedBelowTheClubLevelThenOnTheClanListThatASearchNarrows()
        {
            OthersClan("Ann", "LES GRIMPEURS");
            OthersClan("Bob", "LES ROULEURS");
            ClanScreenController screen = ClanScreen();
            var list = View<ClanListController>(screen, "ClanListTab");

            ((TDFScreenManager)ScreenManager.Instance).topUI.ContinueOnOpeningClansView(false, false);
            Assert.True(((GameObject)Get(screen, "OverlayLockedBecauseXPLevel")).activeSelf);
            Assert.False(list.gameObject.activeSelf);

            ClubLevel();
            ((TDFScreenManager)ScreenManager.Instance).topUI.ContinueOnOpeningClansView(false, false);
            Assert.False(((GameObject)Get(screen, "OverlayLockedBecauseXPLevel")).activeSelf);
            Assert.True(list.gameObject.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => Listed(list).Length == 2, 300));
            Assert.Equal(new[] { "LES GRIMPEURS", "LES ROULEURS" }, Listed(list).OrderBy(n => n));

            ((InputField)Get(list, "SearchBox")).text = "rouleurs";
            ((Button)Get(list, "Search")).onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => Listed(list).Length == 1, 300));
            Assert.Equal("LES ROULEURS", Listed(list)[0]);
        }

        // With no clan on the server yet, the clan list opens empty and its search, widened to all
        // clans, ends: the waiting popup closes and stays closed.
        [Fact]
        public void TheClanListOpensEmptyAndStopsWaitingWhenNoClanExists()
        {
            ClubLevel();
            ClanScreenController screen = ClanScreen();
            AbstractModalController waiting = Modal<AbstractModalController>("WaitingModal");
            var list = View<ClanListController>(screen, "ClanListTab");

            ((TDFScreenManager)ScreenManager.Instance).topUI.ContinueOnOpeningClansView(false, false);
            Assert.True(list.gameObject.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => !waiting.gameObject.activeSelf, 300));
            EngineLoop.RunFrames(30);
            Assert.False(waiting.gameObject.activeSelf);
            Assert.Empty(Listed(list));
        }
        // The advanced search, its location set to Germany, opens the clan list on the clans there.
        [Fact]
        public void TheAdvancedSearchByLocationListsTheClansThere()
        {
            OthersClan("Ann", "LES GRIMPEURS", location: "fr");
            OthersClan("Bob", "DIE KLETTERER", location: "de");
            ClubLevel();
            ClanScreenController screen = ClanScreen();
            ClanSystem.LoadView(ClanView.List);
            ClanSystem.LoadView(ClanView.AdvancedSearch);
            var search = View<ClanAdvancedSearchController>(screen, "ClanAdvancedSearchTab");
            Assert.True(search.gameObject.activeSelf);

            var location = (LocationCarousel)Get(search, "locationCarousel");
            for (int i = 0; location.CurrentElement.id != "de" && i < 100; i++)
                ((Button)Get(location, "nextElement")).onClick.Invoke();
            ((Button)Get(search, "searchButton")).onClick.Invoke();
            var list = View<ClanListController>(screen, "ClanListTab");
            Assert.True(list.gameObject.activeSelf);
            Assert.False(search.gameObject.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => Listed(list).Length > 0, 300));
            Assert.Equal(new[] { "DIE KLETTERER" }, Listed(list));
        }

        // A member opens his clan's details from the chat: the clan and its members. Tapping a
        // clubmate's row shows his profile, and back gives the details again.
        [Fact]
        public void AClansDetailsListItsMembersAndAMembersRowShowsHisProfile()
        {
            string clanId = OthersClan("Ann", "LES GRIMPEURS");
            Join(clanId);
            ClubLevel();
            ClanScreenController screen = ClanScreen();
            ClanSystem.LoadView(ClanView.Chat);
            var chat = View<ClanChatController>(screen, "ClanChatTab");
            Assert.True(EngineLoop.RunUntil(() => Text(chat, "ClanName") == "LES GRIMPEURS", 300));

            ((Button)Get(chat, "ClanEfficiencyButton")).onClick.Invoke();
            var detail = View<ClanDetailController>(screen, "ClanDetailTab");
            Assert.True(detail.gameObject.activeSelf);
            Func<ClanMemberListElementView[]> rows = () => ((ClanMemberListController)Get(detail, "memberList")).GetComponent<ScrollRect>().content.GetComponentsInChildren<ClanMemberListElementView>();
            Assert.True(EngineLoop.RunUntil(() => rows().Length == 2, 300));
            Assert.Equal("LES GRIMPEURS", Text(detail, "ClanName"));
            Assert.Equal("2", Text(detail, "ClanMembersCount"));
            Assert.Equal(new[] { "Ann", PlayerProfile.Instance.GetProfile().Name }.OrderBy(n => n), rows().Select(r => Text(r, "memberName")).OrderBy(n => n));

            rows().Single(r => Text(r, "memberName") == "Ann").GetComponent<Button>().onClick.Invoke();
            var profile = View<ClanMemberProfileController>(screen, "ClanMemberProfileTab");
            Assert.True(profile.gameObject.activeSelf);
            Assert.False(detail.gameObject.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => Text(profile, "memberName") == "Ann", 300));
            Assert.Equal("LES GRIMPEURS", Text(profile, "clanName"));

            // The device's back, on the clan screen.
            Assert.True(screen.HandleBackButton());
            Assert.False(profile.gameObject.activeSelf);
            Assert.True(detail.gameObject.activeSelf);
            Assert.Equal(ClanView.Detail, ClanSystem.CurrentView);
        }

        // A clan's details, opened from the list, refuse a player with fewer trophies than the clan
        // asks; with them he joins, and the screen opens on the clan's chat. Leaving there takes
        // him out of the clan and back to the list.
        [Fact]
        public void APlayerJoinsAClanOnceHeHasItsTrophiesAndLeavesItFromTheChat()
        {
            string clanId = OthersClan("Ann", "LES GRIMPEURS", requiredTrophies: 100);
            ClubLevel();
            ClanScreenController screen = ClanScreen();
            ClanSystem.LoadView(ClanView.List);
            var list = View<ClanListController>(screen, "ClanListTab");
            Assert.True(EngineLoop.RunUntil(() => Listed(list).Length == 1, 300));
            ((Button)Get(Rows(list)[0], "ClanInfo")).onClick.Invoke();
            var detail = View<ClanDetailController>(screen, "ClanDetailTab");
            Assert.True(EngineLoop.RunUntil(() => detail.gameObject.activeSelf && Text(detail, "ClanMembersCount") == "1", 300));

            Button join = (Button)Get(detail, "JoinButton");
            join.onClick.Invoke();
            string refusal = TdF.Localization.LocalizationManager.Instance.GetLocalizedString("ID_" + (LocKey)41);
            Assert.True(EngineLoop.RunUntil(() => Shown(screen) == refusal, 300));
            Assert.Equal("You don't have enough trophies to join this club.", Shown(screen));
            Assert.Equal(1, MembersOnServer(clanId));

            // The player wins the trophies (league points) the clan asks; the profile's timed save
            // sends them.
            PlayerProfile.Instance.AddLeagueScore(100);
            bool saved = false;
            PlayerProfile.Instance.UpdateProfile(() => saved = true);
            Assert.True(EngineLoop.RunUntil(() => saved, 300));
            join.onClick.Invoke();
            var chat = View<ClanChatController>(screen, "ClanChatTab");
            Assert.True(EngineLoop.RunUntil(() => chat.gameObject.activeSelf && Text(chat, "ClanName") == "LES GRIMPEURS", 300));
            Assert.Equal(2, MembersOnServer(clanId));
            Assert.True(ClanSystem.IsInClan);

            ((Button)Get(chat, "LeaveButton")).onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => list.gameObject.activeSelf, 300));
            Assert.False(chat.gameObject.activeSelf);
            Assert.False(ClanSystem.IsInClan);
            Assert.Equal(1, MembersOnServer(clanId));
        }
        // The player, at the clubs' level, a member of a club for eight days, since before this
        // week's event started; returns the club.
        static string EightDaysMember()
        {
            string clanId = OthersClan("Ann", "LES GRIMPEURS");
            Join(clanId);
            PlayerProfile.Instance.SetClanJoinDate(ServerTime.Now.AddDays(-8));
            ClubLevel();
            return clanId;
        }

        // The member's club event tab, opened from his clan's chat, with the stamina refill offer.
        static ClanEventController EventTab(string clanId)
        {
            Modal<NotEnoughStaminaModalController>("NotEnoughStaminaModal");
            ClanScreenController screen = ClanScreen();
            OpenedOnTheChat(clanId);
            ClanSystem.LoadView(ClanView.Event);
            return View<ClanEventController>(screen, "ClanEventTab");
        }

        static bool EventShown(ClanEventController clanEvent)
        {
            return EngineLoop.RunUntil(() => Get(clanEvent, "currentEventData") != null, 300);
        }

        // The race's end leads to the menus on the club event tab, over which the screen manager
        // opens the race's results popup (its rider cards and rewards made from their prefabs).
        static ClanEventResultsPopup EventResults(string clanId, out ClanEventController clanEvent)
        {
            ClanEventResultsPopup results = Modal<ClanEventResultsPopup>("ClanEventResultsPopupModal");
            SetField(results, "cyclistCardPrefab", Card());
            SetField(results, "rewardObjectPrefab", Prefab<ResultScreenRewardObject>("Reward"));
            SetField(results, "tutorialTextBox", Fill(Child(results.gameObject, "TutorialTextBox").AddComponent<TutorialTextBox>()));
            // Woken as the menu's start wakes every modal; the modals' manager then closes it.
            results.gameObject.SetActive(true);
            clanEvent = EventTab(clanId);
            TDFScreenManager menu = (TDFScreenManager)ScreenManager.Instance;
            menu.StageScreen = Screen<StagesScreen>(menu.gameObject, "StagesScreen");
            ScreenManager.Instance.ClanEventResultsPopup.Setup();
            Assert.True(EventShown(clanEvent));
            return results;
        }

        // The tutorial's box shows the text of the step.
        static void Shows(TutorialTextBox box, string text)
        {
            Assert.True(EngineLoop.RunUntil(() => box.gameObject.activeSelf && Text(box, "textLabel") == TdF.Localization.LocalizationManager.Instance.GetLocalizedString(text), 300));
        }

        // A club member for eight days opens the event tab on this week's event, which started
        // since; new to the club events, the tutorial walks him through it: he assigns his riders
        // (their power is the event's points) and picks five for the race, which the tutorial
        // makes free: it starts without the stamina it costs and takes none. The race counts for
        // the event, and its results end the tutorial.
        [Fact]
        public void AMemberWhoJoinedBeforeTheEventsStartAssignsRidersAndRidesTheClubEventsRace()
        {
            string clanId = EightDaysMember();
            ClanEventStaticData week = GameDataManager.Instance.ClanEventsStaticDataList.Single(e => e.StartTime < ServerTime.Now && e.EndTime >= ServerTime.Now);
            ClanEventController clanEvent = EventTab(clanId);
            Button assign = (Button)Get(clanEvent, "assignButton");
            Assert.True(EventShown(clanEvent));
            Assert.False(((GameObject)Get(clanEvent, "lockedContainer")).activeSelf);
            Assert.True(assign.gameObject.activeSelf);
            TutorialData tutorial = Tutorial.TutorialController.Instance.CurrentTutorialData;
            Assert.Equal(TutorialType.CLAN_EVENT_WIN, tutorial.StaticData.TutorialType);
            var box = (TutorialTextBox)Get(clanEvent, "tutorialTextBox");
            Shows(box, "ID_TUTORIAL_3_STEP_1");
            box.BoxTapped();
            Shows(box, "ID_TUTORIAL_3_STEP_2");

            clanEvent.AssignCyclistsButtonTapped();
            var assigning = (ClanEventRidersList)Get(clanEvent, "assignRidersTab");
            Assert.True(assigning.gameObject.activeSelf);
            Assert.Equal(2, tutorial.CurrentStep);
            Shows(box, "ID_TUTORIAL_3_STEP_3");
            box.BoxTapped();
            Shows(box, "ID_TUTORIAL_3_STEP_4");
            assigning.AssignAllButtonTapped();
            Button play = (Button)Get(clanEvent, "playButton");
            Assert.True(EngineLoop.RunUntil(() => play.gameObject.activeSelf && play.interactable, 300));
            Assert.Equal(4, tutorial.CurrentStep);
            Shows(box, "ID_TUTORIAL_3_STEP_5");
            ClanEventData current = GameDataManager.Instance.MultiplayerStateData.GetCurrentClanEvent(false);
            Assert.Same(week, current.StaticDataReference);
            Assert.Equal(PlayerInventory.Instance.BoughtCyclistsIds.OrderBy(id => id), current.PlayerDataReference.AssignedCyclistsIds.OrderBy(id => id));
            Assert.Equal(current.PlayerDataReference.AssignedCyclistsIds.Sum(id => new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == id), null).GetOverallValueAsInt()), current.PointsAcquiredThisEvent);

            // The riders picked one by one, as a player taps them.
            clanEvent.PlayButtonTapped();
            var selecting = (ClanEventSelectRidersForGameplay)Get(clanEvent, "selectRidersForGameplayTab");
            Assert.True(selecting.gameObject.activeSelf);
            Assert.Equal(5, tutorial.CurrentStep);
            Shows(box, "ID_TUTORIAL_3_STEP_6");
            CyclistCardView[] cards = selecting.scroller.cardPrefabList.Select(c => c.GetComponent<CyclistCardView>()).Where(c => c.gameObject.activeSelf).ToArray();
            cards[0].actionButton.onClick.Invoke();
            Shows(box, "ID_TUTORIAL_3_STEP_7");
            foreach (CyclistCardView card in cards.Skip(1))
                card.actionButton.onClick.Invoke();
            Shows(box, "ID_TUTORIAL_3_STEP_8");
            ((Button)Get(selecting, "confirmButton")).onClick.Invoke();
            var before = (ClanEventBeforeGameplay)Get(clanEvent, "beforeGameplayView");
            Assert.True(before.gameObject.activeSelf);

            // Short of the stamina the race costs, the tutorial's race starts and takes none.
            PlayerStateData player = GameDataManager.Instance.PlayerStateData;
            player.ConsumeTourTicket(player.TourTickets - week.StaminaCost + 1, false);
            int stamina = player.TourTickets;
            before.PlayTapped();
            Assert.False(ScreenManager.Instance.NotEnoughStaminaModal.gameObject.activeSelf);
            Assert.Equal(8, tutorial.CurrentStep);
            // The race loads: the box's call to resume racing at normal speed, a second after it
            // showed the step, passes before the race is sped up.
            EngineLoop.RunFrames(45);
            GameplayController race = Race.Run();
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.CLAN_EVENT);

            ClanEventDataPlayer result = PlayerProfile.Instance.CurrentClanEventPlayerData;
            bool won = Race.BestPlace(race) == 1;
            Assert.Equal(won, result.LastRaceWon);
            Assert.Equal(won ? 1 : 0, result.Wins);
            Assert.Equal(1, result.Attempts);
            Assert.Equal(stamina, player.TourTickets);
            EventResults(clanId, out clanEvent);
            Assert.Equal(10, tutorial.CurrentStep);
            Assert.True(tutorial.IsFinished());
            Assert.Null(Tutorial.TutorialController.Instance.CurrentTutorialData);
            EngineLoop.Reset();
        }

        // A member who has been through the club event tutorial, with ten riders, assigns them and
        // picks five not in his main team for the race: short of the stamina it costs he is offered
        // a refill, buys it with bolts, and the five ride, and lose. Its results start the fail
        // tutorial, which their close moves on; on the event tab it asks for a new team, the
        // riders' selection shows its last step, and a tap on its box ends it.
        [Fact]
        public void AMemberWhoLosesAClubEventsRaceIsToldToChooseANewTeam()
        {
            string clanId = EightDaysMember();
            ClanEventStaticData week = GameDataManager.Instance.ClanEventsStaticDataList.Single(e => e.StartTime < ServerTime.Now && e.EndTime >= ServerTime.Now);
            // The saved profile: the win tutorial done, five more riders, less stamina than the race
            // costs and the bolts of a refill.
            int price = GameDataManager.Instance.TourTicketStaticData.RefillPriceForB;
            Grant(new ItemsCollection { { "I_Cyclist_6", 1 }, { "I_Cyclist_7", 1 }, { "I_Cyclist_8", 1 }, { "I_Cyclist_9", 1 }, { "I_Cyclist_10", 1 }, { "C_HARD", (uint)price } });
            GameDataManager.Instance.TutorialState.GetTutorialOfType(TutorialType.CLAN_EVENT_WIN).LoadFromJSON("{\"F\":\"1\"}");
            PlayerProfile.Instance.SaveTutorialStateData(null, true);
            PlayerStateData player = GameDataManager.Instance.PlayerStateData;
            player.ConsumeTourTicket(player.TourTickets - week.StaminaCost + 1, false);
            int bolts = PlayerInventory.Instance.HardCurrencyAmount;
            ClanEventController clanEvent = EventTab(clanId);
            Assert.True(EventShown(clanEvent));
            Assert.Null(Tutorial.TutorialController.Instance.CurrentTutorialData);
            clanEvent.AssignCyclistsButtonTapped();
            EngineLoop.RunFrames(2);
            ((ClanEventRidersList)Get(clanEvent, "assignRidersTab")).AssignAllButtonTapped();
            Button play = (Button)Get(clanEvent, "playButton");
            Assert.True(EngineLoop.RunUntil(() => play.gameObject.activeSelf && play.interactable, 300));
            clanEvent.PlayButtonTapped();
            var selecting = (ClanEventSelectRidersForGameplay)Get(clanEvent, "selectRidersForGameplayTab");
            EngineLoop.RunFrames(2);
            // He picks the five riders that are not in his main team.
            int[] picked = { 6, 7, 8, 9, 10 };
            foreach (CyclistCardView card in selecting.scroller.cardPrefabList.Select(c => c.GetComponent<CyclistCardView>()).Where(c => c.gameObject.activeSelf && picked.Contains(c.cyclistModel.StaticData.CyclistId)))
                card.actionButton.onClick.Invoke();
            ((Button)Get(selecting, "confirmButton")).onClick.Invoke();
            var before = (ClanEventBeforeGameplay)Get(clanEvent, "beforeGameplayView");
            Assert.True(before.gameObject.activeSelf);

            before.PlayTapped();
            NotEnoughStaminaModalController refill = ScreenManager.Instance.NotEnoughStaminaModal;
            Assert.True(refill.gameObject.activeSelf);
            refill.onConfirm();
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.HardCurrencyAmount == bolts - price, 300));
            before.PlayTapped();
            // The race's random draws set as those of a race his riders lose.
            UnityEngine.Random.InitState(1);
            GameplayController race = Race.Run();
            Assert.Equal(picked, race.PlayerCyclists.Select(c => c.Data.StaticData.CyclistId).OrderBy(id => id));
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.CLAN_EVENT);
            Assert.Equal(GameDataManager.Instance.TourTicketStaticData.MaxTickets - week.StaminaCost, player.TourTickets);
            Assert.False(PlayerProfile.Instance.CurrentClanEventPlayerData.LastRaceWon);

            ClanEventResultsPopup results = EventResults(clanId, out clanEvent);
            TutorialData tutorial = Tutorial.TutorialController.Instance.CurrentTutorialData;
            Assert.Equal(TutorialType.CLAN_EVENT_FAIL, tutorial.StaticData.TutorialType);
            Shows((TutorialTextBox)Get(results, "tutorialTextBox"), "ID_TUTORIAL_4_STEP_1");
            results.CustomClose();
            Assert.True(EngineLoop.RunUntil(() => !results.gameObject.activeSelf, 600));
            Assert.Equal(1, tutorial.CurrentStep);
            var box = (TutorialTextBox)Get(clanEvent, "tutorialTextBox");
            Shows(box, "ID_TUTORIAL_4_STEP_2");
            clanEvent.PlayButtonTapped();
            Assert.True(((ClanEventSelectRidersForGameplay)Get(clanEvent, "selectRidersForGameplayTab")).gameObject.activeSelf);
            Assert.Equal(2, tutorial.CurrentStep);
            Shows(box, "ID_TUTORIAL_4_STEP_3");
            box.BoxTapped();
            Assert.True(tutorial.IsFinished());
            Assert.Null(Tutorial.TutorialController.Instance.CurrentTutorialData);
            EngineLoop.Reset();
        }
        // A club member's progress tab shows the club's and his own fans goal of the week and the
        // club's members; fans he wins count for both goals.
        [Fact]
        public void TheClubProgressShowsTheClubsAndThePlayersFansGoalsAndTheMembers()
        {
            string clanId = OthersClan("Ann", "LES GRIMPEURS");
            Join(clanId);
            PlayerProfile.Instance.SetClanJoinDate(ServerTime.Now.AddDays(-8));
            ClubLevel();
            ClanScreenController screen = ClanScreen();
            OpenedOnTheChat(clanId);
            ClanSystem.LoadView(ClanView.Progress);
            var progress = View<ClanProgress>(screen, "ClanProgressTab");
            Func<ClanMemberListElementView[]> rows = () => ((ClanMemberListController)Get(progress, "memberList")).GetComponent<ScrollRect>().content.GetComponentsInChildren<ClanMemberListElementView>();
            Assert.True(EngineLoop.RunUntil(() => rows().Length == 2, 300));
            ClanGoalData goal = Assert.Single(PlayerProfile.Instance.ClanGoalHistory.History);
            Assert.True(goal.GoalFansToReachWholeClan > 0 && goal.GoalFansToReachPersonal > 0);
            Assert.EndsWith(" 0 / " + goal.GoalFansToReachWholeClan, Text(progress, "clanGoalBarText"));
            Assert.EndsWith(" 0 / " + goal.GoalFansToReachPersonal, Text(progress, "PersonalGoalBarText"));
            Assert.True(((GameObject)Get(progress, "contributionContainer")).activeSelf);

            // Fans won in head-to-head matches (league points); the tab opened again.
            int fans = goal.GoalFansToReachPersonal;
            PlayerProfile.Instance.AddLeagueScore(fans);
            ClanSystem.LoadView(ClanView.Chat);
            ClanSystem.LoadView(ClanView.Progress);
            Assert.True(EngineLoop.RunUntil(() => Text(progress, "PersonalGoalBarText").EndsWith(" " + fans + " / " + fans), 300));
            Assert.EndsWith(" " + fans + " / " + goal.GoalFansToReachWholeClan, Text(progress, "clanGoalBarText"));
        }

        // In the club market a player asks, on its handlebar tab, for ten level-2 handlebars: without
        // the coins it costs he is sent to get coins; with them the request costs them and lists as
        // his. A clubmate who owns such a handlebar donates one: he gets its share of the price, and
        // the request counts it.
        [Fact]
        public void AMarketRequestForBikePartsCostsItsCoinsAndAClubmatesDonationCountsForIt()
        {
            string clanId = OthersClan("Ann", "LES GRIMPEURS");
            NameTeam("LES ROUES");
            Join(clanId);
            ClubLevel();
            Modal<NotEnoughCashModalController>("NotEnoughCashModal");
            ClanScreenController screen = ClanScreen();
            OpenedOnTheChat(clanId);
            ClanSystem.LoadView(ClanView.Market);
            var market = View<ClanMarketController>(screen, "ClanMarketTab");
            var maker = (ClanMarketMakingRequestsController)Get(market, "requestController");
            Func<MarketRequestElementView> handlebars = () => ((Transform)Get(maker, "container")).GetComponentsInChildren<MarketRequestElementView>()
                .Single(r => ((BikePartItem)Get(r, "providedItem")).ItemName == "I_BikePart_Handlebar_2");
            Assert.True(EngineLoop.RunUntil(() => ((Transform)Get(maker, "container")).GetComponentsInChildren<MarketRequestElementView>().Length > 0, 300));
            maker.SelectTab(1);
            ((Button)Get(handlebars(), "requestButton")).onClick.Invoke();
            Assert.True(ScreenManager.Instance.NotEnoughCashModal.gameObject.activeSelf);

            // With the coins, the tab opened again loads its clan's data anew.
            Grant(new ItemsCollection { { "C_SOFT", 100 } });
            ClanSystem.LoadView(ClanView.Chat);
            ClanSystem.LoadView(ClanView.Market);
            var confirmation = (MarketRequestConfirmationPopup)Get(maker, "requestConfirmationPopup");
            EngineLoop.RunFrames(30);
            Assert.False(confirmation.gameObject.activeSelf);
            maker.SelectTab(1);
            ((Button)Get(handlebars(), "requestButton")).onClick.Invoke();
            Assert.True(confirmation.gameObject.activeSelf);
            ((Button)Get(confirmation, "confirmationButton")).onClick.Invoke();
            var list = (ClanMarketListController)Get(market, "listController");
            Func<ClanMarketElementView[]> requests = () => list.GetComponent<ScrollRect>().content.GetComponentsInChildren<ClanMarketElementView>();
            Assert.True(EngineLoop.RunUntil(() => requests().Length == 1, 300));
            Assert.Equal("0/10", Text(requests()[0], "donatedAndRequestedPartsCount"));
            Assert.Equal(0, PlayerInventory.Instance.SoftCurrencyAmount);

            // The request reaches the server with the profile's save; a clubmate on his own
            // device, with a level-2 frame, opens the market.
            EngineLoop.RunFrames(5);
            Assert.True(Send(Registry.ProfileRequestFactory.PrepareGetProfileRequest(PlayerProfile.Instance.GetProfile().Id)).Result.Properties.ContainsKey("BikePartRequest"));
            NewDevice();
            NameTeam("LES PEDALES");
            Join(clanId);
            ClubLevel();
            Grant(new ItemsCollection { { "I_BikePart_Handlebar_2", 1 } });
            screen = ClanScreen();
            OpenedOnTheChat(clanId);
            ClanSystem.LoadView(ClanView.Market);
            market = View<ClanMarketController>(screen, "ClanMarketTab");
            list = (ClanMarketListController)Get(market, "listController");
            Assert.True(EngineLoop.RunUntil(() => requests().Length == 1, 300));
            ClanMarketElementView request = requests()[0];
            Assert.Equal("LES ROUES", Text(request, "membersName"));
            Button donate = (Button)Get(request, "donateButton");
            Assert.True(donate.interactable);
            donate.onClick.Invoke();
            Assert.Equal("1/10", Text(request, "donatedAndRequestedPartsCount"));
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.GetAmountOfBikeParts(BikePartType.HANDLEBAR, 2) == 0, 300));
            LoadInventory();
            Assert.Equal(10, PlayerInventory.Instance.SoftCurrencyAmount);
            Assert.Equal(0, PlayerInventory.Instance.GetAmountOfBikeParts(BikePartType.HANDLEBAR, 2));
        }
    }
}
