/*
 * Drives the team-management jobs through the menu a scene would hold. Each test builds the menu
 * with MenuScene, opens a tab with ToTeam, taps a card or slot, confirms the popup and waits on
 * EngineLoop for the reply. It then checks the upgrade slot, the inventory and, after Restart,
 * what a second start keeps. xUnit makes a new instance for every test, so the field initializers
 * start a new player and save the time zone each time, and Dispose puts both back. PassTime shifts
 * the server's clock and the game's clock together, so a finished upgrade looks finished to both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Selrolor.FenvaLin;
using Selrolor.Playlive.Entities;
using Selrolor.TdF;
using TdF.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scene;
using static StartScene;

namespace Game.Tests
{
    /// <summary>
    /// The player's level and the team-management screen's jobs: training riders, upgrading their
    /// bikes, staff, weather and actions in the shared upgrade slots, buying a slot and boosters.
    /// </summary>
    [Collection("Engine")]
    public class TrainingAndUpgradeTests : IDisposable
    {
        /// <summary>
        /// Started's return value is kept only to be handed back to End in Dispose.
        /// </summary>
        readonly string previousHome = Started("training");
        /// <summary>
        /// Saved because one test switches the process to Tokyo time; it is null when TZ was never
        /// set, and setting null removes the variable again.
        /// </summary>
        readonly string previousZone = Environment.GetEnvironmentVariable("TZ");

        public void Dispose()
        {
            // TZ is restored before the cached zones are cleared, so .NET rereads the restored
            // zone; the server time is invalidated because PassTime has moved its private synced
            // clock.
            Environment.SetEnvironmentVariable("TZ", previousZone);
            TimeZoneInfo.ClearCachedData();
            ServerTime.InvalidateServerTime();
            End(previousHome);
        }

        // The team screen as the (inactive) menu scene holds it: its five upgrade slots, its tabs
        // (weather, training, bike, actions, staff) with their card prefabs.
        static TeamManagmentScreen TeamManagement(GameObject menu)
        {
            var team = Screen<TeamManagmentScreen>(menu, "TeamManagement");
            SetField(team, "upgradeSlotPrefab", Prefab<UpgradeSlot>("UpgradeSlot"));
            team.TeamPageView = Child<PageView>(team.gameObject, "TeamPageView");
            // The page view gets five pages, Page0 to Page4, each with its own container.
            team.TeamPageView.contentList = Enumerable.Range(0, 5).Select(i => new PageView.Content { container = Child<RectTransform>(team.gameObject, "Page" + i) }).ToList();
            Fill(team);
            // The tab controllers are reached through the filled screen, so their card prefabs are
            // set after Fill.
            SetField(team.WeatherController, "weatherCardPrefab", Prefab<WeatherCardView>("WeatherCard"));
            SetField(team.StaffLevelingController, "staffCardPrefab", Prefab<StaffCardView>("StaffCard"));
            SetField(team.ActionsLevelingController, "actionCardPrefab", Prefab<ActionCardView>("ActionCard"));
            // Both rider tabs, training and bike upgrades, use the same rider card prefab.
            foreach (RiderSelectionFilters riders in new RiderSelectionFilters[] { team.trainingController, team.BikeScreen.bikeUpgradesManagementController })
                riders.scroller.cardPrefab = Prefab<CyclistCardView>("CyclistCard");
            return team;
        }

        // The menu scene's screen manager, its top bar and team widget, the team screen, and the
        // modals its jobs open; the menu started on its main screen.
        static TDFScreenManager MenuScene()
        {
            // Every modal the team jobs open is registered before the menu is built; the upgrade
            // popup gets a card prefab for each kind of upgrade it can show.
            var popup = Modal<UpgradePopup>("UpgradePopupModal");
            SetField(popup, "cyclistCardPrefab", Prefab<CyclistCardView>("CyclistCard"));
            SetField(popup, "staffCardPrefab", Prefab<StaffCardView>("StaffCard"));
            SetField(popup, "weatherCardPrefab", Prefab<WeatherCardView>("WeatherCard"));
            SetField(popup, "actionCardPrefab", Prefab<ActionCardView>("ActionCard"));
            Modal<NotEnoughUpgradeSlotsPopup>("NotEnoughSlotsInfoPopupModal");
            Modal<BuyBoosterPopup>("BuyBoosterPopupModal");
            Modal<NotEnoughCashModalController>("NotEnoughCashModal");
            Modal<AbstractModalController>("ServerErrorModal");
            Modal<AbstractModalController>("NoInternetModal");
            Modal<FenvaLin.UI.LevelUpModalController>("LevelUpModal");

            // The modals stand under the screen manager, which switches them on once and off again.
            var menu = Inactive("ScreenManager");
            // The modals go under the menu root while it is still inactive, so they stay inactive
            // until the menu is switched on.
            Modals().transform.SetParent(menu.transform);
            var manager = MenuScreens(menu);
            Screen<TransitionScreen>(menu, "Transition");
            Screen<InteractiveElement>(menu, "Panel");
            manager.TeamManagment = TeamManagement(menu);
            Fill(manager.topUI = Screen<OutgameTopUIController>(menu, "TopUI"));
            manager.TutorialController = Screen<TutorialController>(menu, "Tutorial");
            Fill(manager.TeamWidget = Screen<TeamSelectionWidget>(menu, "TeamWidget"));
            ((TeamController)Get(manager.TeamWidget, "teamController")).replacmentController.scroller.cardPrefab = Prefab<CyclistCardView>("CyclistCard");
            Fill(manager.BoostersWidget = Screen<BoosterSelectionWidget>(menu, "BoostersWidget"));
            // The booster controller is private to the widget, so it is read by Get and its card
            // prefab is set by SetField.
            SetField(Get(manager.BoostersWidget, "boostersController"), "boosterCardPrefab", Prefab<BoosterCardView>("BoosterCard"));
            menu.SetActive(true);
            // Three frames let the menu start and reach its main screen before the test taps
            // anything.
            EngineLoop.RunFrames(3);
            return manager;
        }

        // The hub's team button: the team screen on the given tab.
        static TeamManagmentScreen ToTeam(TDFScreenManager menu, int tab)
        {
            // The tab index picks the page; the tests use 0 for weather, 1 for training, 2 for
            // bike and 3 for actions.
            menu.ToTeam(tab);
            EngineLoop.RunFrames(3);
            return (TeamManagmentScreen)menu.TeamManagment;
        }

        // The player brought to the level with the XP a race would give.
        static void ReachLevel(int level)
        {
            // Index level - 2 holds the XP for reaching that level from the one below, so
            // ReachLevel(2) grants ExpRequiredForNextLevel[0]. The assert guards the arrival, and
            // a level below 2 would index out of range.
            GameDataManager.Instance.PlayerStateData.GrantXP(GameDataManager.Instance.LevelStaticData.ExpRequiredForNextLevel[level - 2], null);
            Assert.Equal(level, GameDataManager.Instance.PlayerStateData.Level);
        }

        static UpgradeSlot[] Slots(TeamManagmentScreen team)
        {
            // Inactive slots are included, so locked slots are found too; the array follows
            // hierarchy order, which makes [0] the first slot and [1] the second.
            return team.GetComponentsInChildren<UpgradeSlot>(true);
        }

        // Time passes: on the server's clock, and on the game's, which runs on from the time it took.
        static void PassTime(TimeSpan time)
        {
            Selrolor.Playlive.Server.PlayliveServer.Current.PassTime(time);
            // syncedUtc is a private static field, so reflection reads and writes it with a null
            // target; moving it by the same span as the server keeps the two clocks the same
            // distance apart.
            FieldInfo synced = typeof(ServerTime).GetField("syncedUtc", BindingFlags.NonPublic | BindingFlags.Static);
            synced.SetValue(null, (DateTime)synced.GetValue(null) + time);
        }

        static T Card<T>(Component tab, Func<T, bool> which) where T : Component
        {
            return tab.GetComponentsInChildren<T>(true).First(which);
        }

        static CyclistCardView Rider(RiderSelectionFilters tab, int cyclistId)
        {
            // Only cards currently shown count, so a hidden card with the same rider id is
            // skipped.
            return Card<CyclistCardView>(tab, c => c.Shown && c.cyclistModel.StaticData.CyclistId == cyclistId);
        }

        static bool Shown(Component modal)
        {
            // This reads activeSelf, the modal's own flag, not whether its parents are active.
            return modal.gameObject.activeSelf;
        }

        // The slot's tap once the game's clock has run past its upgrade's time.
        static void ClaimAfterItsTime(UpgradeSlot slot)
        {
            // Passes one second beyond the remaining time: with 60 seconds left, 61 pass before
            // the tap.
            PassTime(TimeSpan.FromSeconds(slot.GetReminingUpgradeTimeInSeconds() + 1));
            slot.SlotTapped();
            Assert.True(EngineLoop.RunUntil(() => !slot.IsSomethingUpgrading(), 300));
        }

        [Fact]
        public void GainingXPOpensTheLevelUpPopupWhoseClaimGivesItsRewards()
        {
            MenuScene();
            int bolts = PlayerInventory.Instance.HardCurrencyAmount;
            var levelUp = ModalManager.Instance.GetModal<FenvaLin.UI.LevelUpModalController>("LevelUpModal");
            // The table's first XP entry takes a new player from level 1 to 2, which opens the
            // level-up popup at once.
            GameDataManager.Instance.PlayerStateData.GrantXP(GameDataManager.Instance.LevelStaticData.ExpRequiredForNextLevel[0], null);
            Assert.True(Shown(levelUp));
            Assert.Equal("2", levelUp.levelReachedLabel.text);
            Assert.Equal("200", Label(levelUp, "softRewardLabel").text);

            // A second tap while the claim runs gives nothing more.
            levelUp.ClaimedClicked();
            levelUp.ClaimedClicked();
            Assert.True(EngineLoop.RunUntil(() => !Shown(levelUp), 300));
            LoadInventory();
            // The values are exact because the player starts with no coins, so a reward paid twice
            // would show 400 here and bolts + 10 below.
            Assert.Equal(200, PlayerInventory.Instance.SoftCurrencyAmount);
            Assert.Equal(bolts + 5, PlayerInventory.Instance.HardCurrencyAmount);
            // Restart shows the level was kept across a start and not only held by this run.
            Restart();
            Assert.Equal(2, GameDataManager.Instance.PlayerStateData.Level);
        }

        [Fact]
        public void ATrainingStartedFromARidersCardIsClaimedWhenItsSlotShowsDoneInTokyoTime()
        {
            // The new TZ takes effect only after ClearCachedData, because .NET caches the local
            // zone; Dispose puts the old zone back.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            ReachLevel(2);
            TDFScreenManager menu = MenuScene();
            TeamManagmentScreen team = ToTeam(menu, 1);
            CyclistCardView card = Rider(team.trainingController, 4);

            // Without the training's 200 coins the popup's confirm offers coins.
            card.CardTapped();
            // The training costs 200 coins and the new player has none, so the confirm opens the
            // not-enough-cash modal.
            Assert.Equal("200", Label(menu.UpgradePopup, "softLabel").text);
            menu.UpgradePopup.onConfirm();
            Assert.True(Shown(menu.NotEnoughCashModal));
            menu.NotEnoughCashModal.Close();

            // Exactly the cost is granted, so paying leaves 0, as checked once the slot is busy.
            Grant(new ItemsCollection { { "C_SOFT", 200 } });
            card.CardTapped();
            menu.UpgradePopup.onConfirm();
            UpgradeSlot slot = Slots(team)[0];
            Assert.True(EngineLoop.RunUntil(() => slot.IsSomethingUpgrading(), 300));
            Assert.Equal(0, PlayerInventory.Instance.SoftCurrencyAmount);

            // Up to the training's last second, which the slot's countdown shows as done.
            PassTime(TrainingManager.Instance.GetCurrentTrainingOfCyclist(4).EndTime - ServerTime.Now - TimeSpan.FromSeconds(0.9));
            // PassTime left 0.9 seconds of the training, yet the countdown must already read Done,
            // and the tap must then claim it without opening the server error modal.
            Assert.True(EngineLoop.RunUntil(() => Label(slot, "timerLabel").text == "Done", 60));
            slot.SlotTapped();
            Assert.True(EngineLoop.RunUntil(() => !slot.IsSomethingUpgrading(), 300));
            Assert.Equal(2, TrainingManager.Instance.GetCurrentBenefitsForCyclist(4).CardLevel);
            Assert.False(Shown(ModalManager.Instance.GetModal<AbstractModalController>("ServerErrorModal")));
        }

        [Fact]
        public void ATrainingIsSpedUpFromItsSlotWithBolts()
        {
            ReachLevel(2);
            Grant(new ItemsCollection { { "C_SOFT", 200 } });
            TDFScreenManager menu = MenuScene();
            TeamManagmentScreen team = ToTeam(menu, 1);
            Rider(team.trainingController, 4).CardTapped();
            menu.UpgradePopup.onConfirm();
            UpgradeSlot slot = Slots(team)[0];
            Assert.True(EngineLoop.RunUntil(() => slot.IsSomethingUpgrading(), 300));

            // Without the speed-up's bolts the tap offers bolts.
            slot.SlotTapped();
            Assert.True(Shown(menu.NotEnoughCashModal));
            menu.NotEnoughCashModal.Close();

            // The expected balance after the grant of 50 is computed first: 10 bolts before makes
            // 60, and a price of 30 must then leave 30.
            int bolts = PlayerInventory.Instance.HardCurrencyAmount + 50;
            Grant(new ItemsCollection { { "C_HARD", 50 } });
            // The price is read before the tap, while the slot is still upgrading.
            int price = slot.GetUpgradeSpeedUpCost();
            slot.SlotTapped();
            Assert.True(EngineLoop.RunUntil(() => !slot.IsSomethingUpgrading(), 300));
            Assert.Equal(bolts - price, PlayerInventory.Instance.HardCurrencyAmount);
            Assert.Equal(2, TrainingManager.Instance.GetCurrentBenefitsForCyclist(4).CardLevel);
            // After a speed-up the upgrade popup reopens to report the new level.
            Assert.True(EngineLoop.RunUntil(() => Shown(menu.UpgradePopup), 10));
            Assert.EndsWith(" reached training level 2", Label(menu.UpgradePopup, "topLabel").text);
        }

        [Fact]
        public void ABikeFrameUpgradedAndSpedUpKeepsItsLevelOnASecondStart()
        {
            ReachLevel(2);
            TDFScreenManager menu = MenuScene();
            TeamManagmentScreen team = ToTeam(menu, 2);
            // The popup's private bike controller and its upgrade button, through which the frame
            // upgrade is started.
            var parts = (BikeManagementController)Get(menu.UpgradePopup, "bikeManagement");
            var upgrade = (Button)Get(parts, "upgradeButton");
            CyclistCardView card = Rider(team.BikeScreen.bikeUpgradesManagementController, 2);

            // Without the frame's coins and parts the upgrade offers them.
            card.CardTapped();
            ((List<Button>)Get(parts, "partTypeButtons"))[(int)BikePartType.FRAME].onClick.Invoke();
            // Nothing has been granted yet, so the upgrade opens the not-enough-cash modal.
            upgrade.onClick.Invoke();
            Assert.True(Shown(menu.NotEnoughCashModal));
            menu.NotEnoughCashModal.Close();

            int bolts = PlayerInventory.Instance.HardCurrencyAmount + 50;
            // The 300 coins and four level-2 frame parts pay for the upgrade, and both fall to 0
            // below; the 50 bolts are for the speed-up.
            Grant(new ItemsCollection { { "C_SOFT", 300 }, { "I_BikePart_Frame_2", 4 }, { "C_HARD", 50 } });
            card.CardTapped();
            ((List<Button>)Get(parts, "partTypeButtons"))[(int)BikePartType.FRAME].onClick.Invoke();
            upgrade.onClick.Invoke();
            UpgradeSlot slot = Slots(team)[0];
            Assert.True(EngineLoop.RunUntil(() => slot.IsSomethingUpgrading(), 300));
            Assert.Equal(0, PlayerInventory.Instance.SoftCurrencyAmount);
            Assert.Equal(0, PlayerInventory.Instance.GetAmountOfBikeParts(BikePartType.FRAME, 2));

            // The slot's speed-up: bolts paid, the frame at level 2, the slot drawn free.
            int price = slot.GetUpgradeSpeedUpCost();
            // A tap on the busy slot spends bolts to finish the upgrade at once, and the popup
            // appearing marks the end.
            slot.SlotTapped();
            Assert.True(EngineLoop.RunUntil(() => Shown(menu.UpgradePopup), 300));
            Assert.Equal(bolts - price, PlayerInventory.Instance.HardCurrencyAmount);
            Assert.Equal(2, BikeManager.Instance.GetCurrentBikeForCyclist(2).GetCurrentLevel(BikePartType.FRAME));
            // freeInfoParent being active means the slot is free for the next upgrade.
            Assert.True(((GameObject)Get(slot, "freeInfoParent")).activeSelf);

            // Back on the team screen, its team widget opens.
            menu.UpgradePopup.Close();
            menu.ToMainHub();
            ToTeam(menu, 2);
            Assert.Same(team, menu.currentScreen);
            menu.TeamWidget.OpenClicked();
            Assert.True(menu.TeamWidget.IsOpened);

            Restart();
            Assert.Equal(2, BikeManager.Instance.GetCurrentBikeForCyclist(2).GetCurrentLevel(BikePartType.FRAME));
        }

        [Fact]
        public void TheManagerIsLevelledUpInTheStaffTutorialAndKeepsHisLevelOnASecondStart()
        {
            ReachLevel(5);
            TDFScreenManager menu = MenuScene();
            // The staff tab opens on its tutorial.
            TeamManagmentScreen team = ToTeam(menu, 1);
            // ToTeam asked for tab 1, yet at level 5 the screen must be on the staff tab, which
            // its tutorial opens.
            Assert.True(team.IsOnStaffTab());
            StaffCardView manager = Card<StaffCardView>(team.StaffLevelingController, c => c.Data.StaticData.StaffType == StaffType.MANAGER);
            manager.CardTapped();
            // No coins are granted before this confirm.
            menu.UpgradePopup.onConfirm();
            UpgradeSlot slot = Slots(team)[0];
            Assert.True(EngineLoop.RunUntil(() => slot.IsSomethingUpgrading(), 300));

            // The slot is tapped right away with no time passed, yet it must still end up free
            // with the popup shown.
            slot.SlotTapped();
            Assert.True(EngineLoop.RunUntil(() => !slot.IsSomethingUpgrading() && Shown(menu.UpgradePopup), 300));
            Assert.Equal(2, manager.Data.Level);
            Restart();
            // After Restart the card objects are gone, so the level is read through the staff
            // service from the locator.
            Assert.Equal(2, Locator<IStaffUpgradeService>("Staff").GetStaffLevelingDataList().First(d => d.StaticData.StaffType == StaffType.MANAGER).Level);
        }

        [Fact]
        public void TheSunIsLevelledUpOnceItsCoinsArePaid()
        {
            ReachLevel(6);
            TDFScreenManager menu = MenuScene();
            TeamManagmentScreen team = ToTeam(menu, 0);
            // GoTo(0) moves the page view to its first page before the cards are searched.
            team.TeamPageView.GoTo(0);
            WeatherCardView sun = Card<WeatherCardView>(team.WeatherController, c => c.Data.StaticData.WeatherType == WeatherType.SUN);

            // Without the 500 coins the popup's confirm offers coins.
            sun.CardTapped();
            menu.UpgradePopup.onConfirm();
            Assert.True(Shown(menu.NotEnoughCashModal));
            menu.NotEnoughCashModal.Close();

            // Exactly the 500 coins the sun's level-up costs, so 0 remain once it starts.
            Grant(new ItemsCollection { { "C_SOFT", 500 } });
            sun.CardTapped();
            menu.UpgradePopup.onConfirm();
            UpgradeSlot slot = Slots(team)[0];
            Assert.True(EngineLoop.RunUntil(() => slot.IsSomethingUpgrading(), 300));
            Assert.Equal(0, PlayerInventory.Instance.SoftCurrencyAmount);
            // Time is moved past the upgrade's end before the claim, unlike the tap in the staff
            // test.
            ClaimAfterItsTime(slot);
            Assert.Equal(2, sun.Data.Level);
        }

        [Fact]
        public void TheGroupSlipstreamIsLevelledUpOnceThePlayerReachesItsLevel()
        {
            ReachLevel(2);
            Grant(new ItemsCollection { { "C_SOFT", 800 } });
            TDFScreenManager menu = MenuScene();
            TeamManagmentScreen team = ToTeam(menu, 3);
            ActionCardView slipstream = Card<ActionCardView>(team.ActionsLevelingController, c => c.Data.StaticData.ActionType == CyclistActionType.GROUP_SLIPSTREAM);

            // Below the player level 3 it requires, the popup's confirm does nothing.
            slipstream.CardTapped();
            // At level 2 the confirm is refused and the popup stays open; the later drop from 800
            // coins to 0 shows that nothing was taken here.
            menu.UpgradePopup.onConfirm();
            Assert.True(Shown(menu.UpgradePopup));
            menu.UpgradePopup.Close();

            // From level 2, the table's second entry brings the player to level 3.
            ReachLevel(3);
            slipstream.CardTapped();
            menu.UpgradePopup.onConfirm();
            UpgradeSlot slot = Slots(team)[0];
            Assert.True(EngineLoop.RunUntil(() => slot.IsSomethingUpgrading(), 300));
            Assert.Equal(0, PlayerInventory.Instance.SoftCurrencyAmount);
            ClaimAfterItsTime(slot);
            Assert.Equal(2, slipstream.Data.Level);
        }

        [Fact]
        public void TheSecondUpgradeSlotIsBoughtOnceItsRequirementsAreMet()
        {
            ReachLevel(2);
            Grant(new ItemsCollection { { "C_SOFT", 5000 } });
            TDFScreenManager menu = MenuScene();
            TeamManagmentScreen team = ToTeam(menu, 1);
            UpgradeSlot second = Slots(team)[1];
            // toUnlockInfoParent being active marks the second slot as locked, since a new player
            // has one slot unlocked.
            Assert.True(((GameObject)Get(second, "toUnlockInfoParent")).activeSelf);

            // Below the player level 4 it requires, the unlock does nothing.
            second.SlotTapped();
            Assert.True(Shown(menu.NotEnoughUpgradeSlotsPopup));
            // The player is still at level 2, so the unlock is refused; five frames give any reply
            // time to land before the count is checked.
            menu.NotEnoughUpgradeSlotsPopup.UnlockWithRequirementsTapped();
            EngineLoop.RunFrames(5);
            Assert.Equal(1, PlayerInventory.Instance.GetAmountOfUnlockedUpgradeSlots());

            ReachLevel(4);
            // At level 4, the same popup's unlock, still open, goes through, takes all 5000 coins
            // and closes the popup.
            menu.NotEnoughUpgradeSlotsPopup.UnlockWithRequirementsTapped();
            Assert.True(EngineLoop.RunUntil(() => !Shown(menu.NotEnoughUpgradeSlotsPopup), 300));
            Assert.Equal(2, PlayerInventory.Instance.GetAmountOfUnlockedUpgradeSlots());
            Assert.Equal(0, PlayerInventory.Instance.SoftCurrencyAmount);
            Assert.True(((GameObject)Get(second, "freeInfoParent")).activeSelf);
        }

        [Fact]
        public void BoostersAreBoughtWithBoltsInTheBoosterPopup()
        {
            TDFScreenManager menu = MenuScene();
            var boosters = (BoostersController)Get(menu.BoostersWidget, "boostersController");
            menu.BoostersWidget.OpenClicked();
            EngineLoop.RunFrames(3);
            BoosterCardView cannonball = Card<BoosterCardView>(boosters, c => c.Data.BoosterType == BoosterType.BOOSTER_TYPE_1_CANNONBALL);

            // Without the pack's 45 bolts the popup offers bolts.
            cannonball.BuyTapped();
            Assert.True(Shown(menu.BuyBoosterPopup));
            Assert.Equal("Buy <color=#606060FF>Cannonball</color>", Text(menu.BuyBoosterPopup, "topLabel"));
            // The argument picks the pack; the price asked is 45 bolts, which the player doesn't
            // have yet.
            menu.BuyBoosterPopup.BuyTapped(2);
            Assert.True(Shown(menu.NotEnoughCashModal));
            menu.NotEnoughCashModal.Close();

            // Read before the grant of 45: buying must spend exactly those 45, leaving the balance
            // where it started.
            int bolts = PlayerInventory.Instance.HardCurrencyAmount;
            Grant(new ItemsCollection { { "C_HARD", 45 } });
            cannonball.BuyTapped();
            menu.BuyBoosterPopup.BuyTapped(2);
            Assert.True(EngineLoop.RunUntil(() => !Shown(menu.BuyBoosterPopup), 300));
            Assert.Equal(bolts, PlayerInventory.Instance.HardCurrencyAmount);
            Assert.Equal("x5", Label(cannonball, "quantityLabel").text);
        }
    }
}
