using System;
using System.Collections.Generic;
using System.Linq;
using Selrolor.TdF;
using TdF.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scene;
using static StartScene;

namespace Game.Tests
{
    // Team management as the menu scene holds it: the team screen with its tabs and upgrade
    // slots, the team panel's riders and team sets, the rider details, jerseys and the career team.
    [Collection("Engine")]
    public class TeamJobsTests
    {
        // A list of rider cards, its scroller filled with their prefab.
        static T Riders<T>(T list) where T : RiderSelectionFilters
        {
            Fill(list.scroller = list.scroller ?? Child<CardsScroller>(list.gameObject, "Scroller"));
            list.scroller.cardPrefab = Card();
            return list;
        }

        // The cards a list of riders shows.
        static List<CyclistCardView> Shown(RiderSelectionFilters list)
        {
            return list.scroller.cardPrefabList.Select(c => c.GetComponent<CyclistCardView>()).Where(c => c.gameObject.activeSelf).ToList();
        }

        // The team screen: its tabs (weather, training, bike, actions, staff), their cards' prefabs
        // and its upgrade slot's prefab.
        static TeamManagmentScreen TeamScreen(GameObject menu)
        {
            var screen = Screen<TeamManagmentScreen>(menu, "TeamManagement");
            GameObject holder = screen.gameObject;
            screen.TeamPageView = Child<PageView>(holder, "Tabs");
            screen.TeamPageView.contentList = new[] { "WEATHER", "TRAINING", "BIKE", "ACTIONS", "STAFF" }.Select(tab => new PageView.Content
            {
                label = tab,
                container = Child<RectTransform>(screen.TeamPageView.gameObject, tab),
                canvasGroup = Child<CanvasGroup>(screen.TeamPageView.gameObject, tab + "Fade"),
            }).ToList();
            GameObject slot = Inactive("UpgradeSlot");
            Fill(slot.AddComponent<UpgradeSlot>());
            SetField(screen, "upgradeSlotPrefab", slot);
            Fill(screen);
            SetField(screen.WeatherController, "weatherCardPrefab", Prefab<Selrolor.TdF.WeatherCardView>("WeatherCard"));
            SetField(screen.StaffLevelingController, "staffCardPrefab", Prefab<Selrolor.TdF.StaffCardView>("StaffCard"));
            SetField(screen.ActionsLevelingController, "actionCardPrefab", Prefab<Selrolor.FenvaLin.ActionCardView>("ActionCard"));
            Riders(screen.trainingController);
            Riders(screen.BikeScreen.bikeUpgradesManagementController);
            // The bike tab's list of the riders' bikes, whose cards open the rider's details.
            Riders(Child<BikeSelectionController>(screen.TeamPageView.contentList[2].container.gameObject, "BikeSelection"));
            return screen;
        }

        // A team panel as its prefab holds it: five rider cards, two team-set buttons, the list of
        // replacements, the flag selection and the jersey shop, each knowing the panel.
        static TeamController TeamPanel(GameObject parent, bool career)
        {
            TeamController team = Child(parent, "Team").AddComponent<TeamController>();
            team.isForCareer = career;
            team.PrefabCard = Card();
            team.buttonListPanel = Child(team.gameObject, "TeamSets");
            for (int i = 1; i <= 2; i++)
                Fill(Child<TeamsetButton>(Child(Child(team.buttonListPanel, "Row"), "Cell" + i), "TeamSet" + i));
            team.replacmentController = Riders(Child<ReplacementController>(team.gameObject, "Replacement"));
            team.replacmentController.teamController = team;
            var flags = Child(team.gameObject, "Flags").AddComponent<FlagSelectionScreen>();
            SetField(flags, "teamController", team);
            SetField(flags, "cardPrefab", Prefab<FlagCardView>("FlagCard").GetComponent<FlagCardView>());
            SetField(team, "flagSelectionScreen", flags);
            SetField(team, "flagSelectionScreenRectTransform", flags.GetComponent<RectTransform>());
            var jerseys = Child(team.gameObject, "Jerseys").AddComponent<JerseyShop>();
            jerseys.teamController = team;
            Fill(jerseys.scroller = Child<CardsScroller>(jerseys.gameObject, "Scroller"));
            jerseys.scroller.cardPrefab = Prefab<JerseyCardView>("JerseyCard");
            SetField(team, "jerseyShop", jerseys);
            SetField(team, "jerseyShopRectTransform", jerseys.GetComponent<RectTransform>());
            Fill(team);
            // Its cards are made by its build.
            team.cardList = new CyclistCardView[0];
            return team;
        }

        // The main menu on its main screen, with the team screen, the rider details, the shop, the
        // team panel and the stages screen's own, and the modals the team's jobs open.
        internal static TDFScreenManager TeamMenu()
        {
            // As on a launch, no race sends the menu to another screen.
            TDFScreenManager.SCREEN_TO_REDIRECT = TDFScreenManager.ScreenToRedirectType.NONE;
            Modal<AbstractModalController>("NoInternetModal");
            Modal<ChangeCardsModalController>("ChangeCardsModal").PrefabCard = Card();
            SetField(Modal<SellRiderConfirmationPopup>("SellRiderConfirmationPopupModal"), "cardPrefab", Card());
            Modal<GenericInformationPopup>("GenericInformationPopupModal");
            Modal<UpgradePopup>("UpgradePopupModal");
            Modal<NotEnoughCashModalController>("NotEnoughCashModal");
            var menu = Inactive("ScreenManager");
            var manager = MenuScreens(menu);
            Fill(manager.ShopScreen = Child<ShopScreen>(Inactive("ShopScreen"), "Shop"));
            Fill(manager.CyclistDetailScreen = Screen<CyclistDetailScreen>(menu, "CyclistDetailScreen"));
            SetField(manager.CyclistDetailScreen, "cyclistCardPrefab", Card());
            SetField(manager.CyclistDetailScreen, "competitionsStatsPrefab", Prefab<CyclistDetailsStatistisTableCell>("StatisticsRow"));
            manager.TeamManagment = TeamScreen(menu);
            Fill(manager.topUI = Screen<MainHUD>(menu, "TopUI"));
            manager.TutorialController = Fill(Screen<TutorialController>(menu, "Tutorial"));
            manager.TeamWidget = Screen<TeamSelectionWidget>(menu, "TeamWidget");
            SetField(manager.TeamWidget, "teamController", TeamPanel(manager.TeamWidget.gameObject, false));
            Fill(manager.TeamWidget);
            // The stages screen's own team panel, for the career.
            manager.StageScreen = Child<StagesScreen>(Inactive("StagesScreen"), "Stages");
            ((StagesScreen)manager.StageScreen).teamController = TeamPanel(Child(menu, "CareerTeam"), true);
            Fill(manager.BoostersWidget = Child<BoosterSelectionWidget>(Inactive("BoostersWidget"), "Boosters"));
            menu.SetActive(true);
            return manager;
        }

        static List<int> Team(int set)
        {
            return GameDataManager.Instance.PlayerStateData.TeamDataList[set].Cyclists.Select(c => c.StaticData.CyclistId).ToList();
        }

        // The replacement card of a rider, in the panel's list of the player's riders.
        static CyclistCardView Replacement(TeamController team, int cyclistId)
        {
            return Shown(team.replacmentController).Single(c => c.cyclistModel.StaticData.CyclistId == cyclistId);
        }

        // The team menu built, its team screen opened on the bike tab, where the card of the rider
        // in the list of the riders' bikes is tapped: his details open.
        internal static CyclistDetailScreen OpenDetails(int cyclistId)
        {
            TDFScreenManager menu = TeamMenu();
            EngineLoop.RunFrames(3);
            menu.ToTeam(2);
            EngineLoop.RunFrames(3);
            var list = menu.TeamManagment.GetComponentInChildren<BikeSelectionController>();
            Shown(list).Single(c => c.cyclistModel.StaticData.CyclistId == cyclistId).CardTapped();
            Assert.Same(menu.CyclistDetailScreen, menu.currentScreen);
            return (CyclistDetailScreen)menu.CyclistDetailScreen;
        }

        // The hub's team button opens the team screen on the tab asked for, with its upgrade slots,
        // its tabs' cards; the team panel shows the team.
        [Fact]
        public void TheTeamScreenOpensOnItsTabWithItsUpgradeSlotsAndThePanelShowsTheTeam()
        {
            Started("team");
            TDFScreenManager menu = TeamMenu();
            EngineLoop.RunFrames(3);

            menu.ToTeam(2);
            EngineLoop.RunFrames(3);
            var screen = (TeamManagmentScreen)menu.TeamManagment;
            Assert.Same(screen, menu.currentScreen);
            Assert.Equal(2, screen.TeamPageView.GetCurrentContentId());
            Assert.True(screen.TeamPageView.contentList[2].container.gameObject.activeSelf);
            Assert.False(screen.TeamPageView.contentList[1].container.gameObject.activeSelf);

            // Five upgrade slots: those the player has unlocked free, the next one to buy.
            var slots = ((Transform)Get(screen, "upgradeSlotsParent")).GetComponentsInChildren<UpgradeSlot>(true);
            int unlocked = PlayerInventory.Instance.GetAmountOfUnlockedUpgradeSlots();
            Assert.Equal(5, slots.Length);
            Assert.Equal(Enumerable.Range(0, 5).Select(i => i < unlocked), slots.Select(s => ((GameObject)Get(s, "freeInfoParent")).activeSelf));
            Assert.True(((GameObject)Get(slots[unlocked], "toUnlockInfoParent")).activeSelf);
            // The tabs list the riders, the weathers, the actions and the staff.
            Assert.Equal(PlayerInventory.Instance.BoughtCyclistsIds.Count, Shown(screen.trainingController).Count);
            Assert.NotEmpty(screen.WeatherController.GetComponentsInChildren<WeatherCardView>(true));
            Assert.NotEmpty(screen.ActionsLevelingController.GetComponentsInChildren<Selrolor.FenvaLin.ActionCardView>(true));
            Assert.NotEmpty(screen.StaffLevelingController.GetComponentsInChildren<StaffCardView>(true));

            // The team panel shows the selected team's five riders.
            TeamController team = TeamOf(menu);
            Assert.Equal(GameDataManager.Instance.PlayerStateData.TeamDataList[0].Cyclists.Select(c => c.Name), team.cardList.Select(c => c.labelName.text));
            EngineLoop.Reset();
        }

        // A rider on the bench (bought, not in the team) takes the third place of the team: his
        // card is tapped in the list of the player's riders, and the change is confirmed.
        [Fact]
        public void ABenchRiderTakesTheTappedPlaceInTheTeamAndKeepsItOnTheNextStart()
        {
            Started("team");
            Grant(new Selrolor.Playlive.Entities.ItemsCollection { { "I_Cyclist_7", 1 } });
            TDFScreenManager menu = TeamMenu();
            EngineLoop.RunFrames(3);
            TeamController team = TeamOf(menu);
            List<int> before = Team(0);
            Assert.DoesNotContain(7, before);

            menu.TeamWidget.OpenClicked();
            team.cardList[2].actionButton.onClick.Invoke();
            Assert.True(team.replacePanel.gameObject.activeSelf);
            // The list shows the player's riders, the bench rider among them, and hides its spare cards.
            List<CyclistCardView> riders = Shown(team.replacmentController);
            Assert.Equal(PlayerInventory.Instance.BoughtCyclistsIds.OrderBy(id => id), riders.Select(c => c.cyclistModel.StaticData.CyclistId).OrderBy(id => id));
            Replacement(team, 7).actionButton.onClick.Invoke();
            ChangeCardsModalController change = menu.ChangeCardsModal;
            Assert.True(change.IsStillOpen());
            Assert.Equal(7, change.toChange.cyclistModel.StaticData.CyclistId);
            EngineLoop.RunFrames(1);
            change.confirmButton.onClick.Invoke();

            List<int> after = before.ToList();
            after[2] = 7;
            Assert.Equal(after, Team(0));
            Assert.False(team.replacePanel.gameObject.activeSelf);
            Assert.Equal(GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == 7).Name, team.cardList[2].labelName.text);

            // The team is saved: the next start finds it.
            EngineLoop.RunFrames(200);
            Restart();
            Assert.Equal(after, Team(0));
            EngineLoop.Reset();
        }

        // A rider of the team tapped in the list takes the selected place at once, and the rider
        // who held it takes his: no confirmation.
        [Fact]
        public void TwoRidersOfTheTeamSwapPlaces()
        {
            Started("team");
            TDFScreenManager menu = TeamMenu();
            EngineLoop.RunFrames(3);
            TeamController team = TeamOf(menu);
            List<int> before = Team(0);

            menu.TeamWidget.OpenClicked();
            team.cardList[0].actionButton.onClick.Invoke();
            Replacement(team, before[3]).actionButton.onClick.Invoke();

            Assert.False(menu.ChangeCardsModal.IsStillOpen());
            Assert.Equal(new[] { before[3], before[1], before[2], before[0], before[4] }, Team(0));
            Assert.Equal(new[] { before[3], before[0] }.Select(id => GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == id).Name),
                new[] { team.cardList[0].labelName.text, team.cardList[3].labelName.text });
            EngineLoop.Reset();
        }

        // The panel's second team set is locked: tapped, it shows its price; bought (refused first
        // without the currency), it becomes the team chosen, and the race launched next takes it.
        [Fact]
        public void TheTeamPanelBuysASecondTeamSetAndTheRaceTakesTheTeamChosen()
        {
            Started("team");
            TDFScreenManager menu = TeamMenu();
            EngineLoop.RunFrames(3);
            TeamController team = TeamOf(menu);
            var sets = team.buttonListPanel.GetComponentsInChildren<TeamsetButton>();
            menu.TeamWidget.OpenClicked();

            sets[1].button.onClick.Invoke();
            Assert.True(team.unlockPanel.activeSelf);
            Assert.False(team.teamListPanel.activeSelf);
            team.purchaseUnlockButton.onClick.Invoke();
            Assert.True(menu.NotEnoughCashModal.IsStillOpen());
            menu.NotEnoughCashModal.Close();

            Grant(new Selrolor.Playlive.Entities.ItemsCollection { { "C_SOFT", 2000 }, { "C_HARD", 20 } });
            team.purchaseUnlockButton.onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.LastUnlockedTeamSlot() == 2, 300));
            Assert.True(EngineLoop.RunUntil(() => team.teamListPanel.activeSelf, 30));
            Assert.False(team.unlockPanel.activeSelf);
            Assert.Equal(1, GameDataManager.Instance.MultiplayerStateData.SelectedTeamNumber);

            sets[0].button.onClick.Invoke();
            Assert.Equal(0, GameDataManager.Instance.MultiplayerStateData.SelectedTeamNumber);
            sets[1].button.onClick.Invoke();
            GameDataManager.Instance.MultiplayerStateData.StartEvent(TournamentType.STANDARD);
            Race.Screen<WeeklyEventLaunchStage>(("TournamentType", TournamentType.STANDARD), ("weeklyScreen", Race.Screen<WeeklyScreen>()), ("multiplayerData", GameDataManager.Instance.MultiplayerStateData)).OnLaunchStage();
            Assert.Same(GameDataManager.Instance.PlayerStateData.TeamDataList[1], GameDataManager.Instance.MultiplayerStateData.SelectedTeam);
            EngineLoop.Reset();
        }

        // A rider's card in the bike tab's list opens his details: his name, training and bike
        // levels, skill, and no statistics yet; back returns to the team screen.
        [Fact]
        public void ARidersCardOpensHisDetailsAndBackReturnsToTheTeamScreen()
        {
            Started("team");
            CyclistData rider = GameDataManager.Instance.PlayerStateData.TeamDataList[0].Cyclists[1];
            CyclistDetailScreen details = OpenDetails(rider.StaticData.CyclistId);
            Assert.Equal(rider.StaticData.Name, Text(details, "cyclistNameTitleLabel"));
            Assert.Equal("1/" + TrainingManager.Instance.MaxLevelOfTrainingForLeague(rider.StaticData.LeagueLevel), Text(details, "levelLabel"));
            Assert.Equal(rider.BikeData.GetOverallUpgradesLevel() + "/" + BikeManager.Instance.BikeMaxLevel(), Text(details, "bikeMainLabel"));
            Assert.Equal(rider.GetOverallValueAsInt().ToString(), Text(details, "riderSkillValue"));
            Assert.Equal("Victories: 0", Text(details, "victoriesLabel"));
            Assert.True(((TextMeshProUGUI)Get(details, "statisticsNoDataLabel")).gameObject.activeSelf);

            ScreenManager.Instance.CustomPrevScreen();
            Assert.Same(((TDFScreenManager)ScreenManager.Instance).TeamManagment, ScreenManager.Instance.currentScreen);
            EngineLoop.Reset();
        }

        // The jersey shop of the team panel: a jersey the player owns, tapped, becomes the team's
        // at once (no purchase) and is found again on the next start.
        [Fact]
        public void AnOwnedJerseyTappedInTheShopBecomesTheTeamsAndIsKept()
        {
            Started("team");
            Modal<BuyJerseyModal>("BuyJerseyModal");
            TDFScreenManager menu = TeamMenu();
            EngineLoop.RunFrames(3);
            TeamController team = TeamOf(menu);
            menu.TeamWidget.OpenClicked();
            team.ToJerseyShop();
            EngineLoop.RunFrames(2);
            JerseyShop shop = team.GetComponentInChildren<JerseyShop>();
            JerseyCardView card = shop.scroller.cardPrefabList.Select(c => c.GetComponent<JerseyCardView>()).First(c => c.Shown && c.JerseyData.JerseyDataId != 23);
            int chosen = card.JerseyData.JerseyDataId;
            // The player bought it before.
            PlayerProfile.Instance.SetBoughtJerseysIds(new List<int> { 23, chosen });

            card.ActionButton.onClick.Invoke();
            Assert.Equal(chosen, GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId);
            Assert.False(menu.BuyJerseyModal.IsStillOpen());
            Assert.False(shop.gameObject.activeSelf);
            Assert.True(((GameObject)Get(card, "alreadySelectedParent")).activeSelf);

            EngineLoop.RunFrames(400);
            Restart();
            Assert.Equal(chosen, GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId);
            EngineLoop.Reset();
        }

        // The career's team creation on the stages screen: five of the player's riders picked in
        // turn make the competition's team (a sixth pick is ignored), the start button comes on
        // with the fifth.
        [Fact]
        public void FiveRidersPickedMakeTheCareerTeam()
        {
            Started("team");
            Grant(new Selrolor.Playlive.Entities.ItemsCollection { { "I_Cyclist_7", 1 } });
            TDFScreenManager menu = TeamMenu();
            EngineLoop.RunFrames(3);
            CompetitionStateData competition = Race.StartCompetition(GameDataManager.Instance.PlayerStateData.TeamDataList[0]);
            GameObject panel = Inactive("CareerTeamCreation");
            var creation = Riders(Child(panel, "Creation").AddComponent<CareerTeamCreationController>());
            SetField(creation, "stageScreenReference", menu.StageScreen);
            SetField(creation, "selectedRiderPrefab", Prefab<ClanEventSelectedCyclistView>("SelectedRider"));
            Fill(creation);
            panel.SetActive(true);
            EngineLoop.RunFrames(2);

            var start = (Button)Get(creation, "startButton");
            List<CyclistCardView> riders = Shown(creation);
            Assert.Equal(6, riders.Count);
            foreach (CyclistCardView card in riders.Take(4)) card.actionButton.onClick.Invoke();
            Assert.False(start.interactable);
            riders[4].actionButton.onClick.Invoke();
            riders[5].actionButton.onClick.Invoke();
            Assert.True(start.interactable);
            Assert.Equal(new[] { true, false }, new[] { riders[4].IsClanEventSelected, riders[5].IsClanEventSelected });
            List<int> picked = riders.Take(5).Select(c => c.cyclistModel.StaticData.CyclistId).ToList();
            Assert.Equal(picked, competition.PlayerTeam.Cyclists.Select(c => c.StaticData.CyclistId));
            EngineLoop.Reset();
        }
    }
}
