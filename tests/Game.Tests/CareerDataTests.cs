using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
    /// <summary>
    /// The career, jerseys, promotions and daily rewards as data/ numbers and fills them: the
    /// game loaded by the start scene, then the screens' own handlers.
    /// </summary>
    [Collection("Engine")]
    public class CareerDataTests
    {
        // The career screen opens on the season's first competition, 1001, unlocked, and its card
        // leads to that competition with its stages.
        [Fact]
        public void TheCareerScreenOpensOnCompetition1001AndItsStages()
        {
            Started("career");

            GameObject card = new GameObject("CompetitionStepCard");
            card.AddComponent<RectTransform>();
            card.AddComponent<LayoutElement>();
            CompetitionStepCardView view = card.AddComponent<CompetitionStepCardView>();
            view.careerLabel = Child<TextMeshProUGUI>(card, "CareerLabel");
            view.competitionStepLabel = Child<TextMeshProUGUI>(card, "CompetitionStepLabel");
            view.progressLabel = Child<TextMeshProUGUI>(Child(card, "Progress"), "ProgressLabel");
            view.warningLabel = Child<TextMeshProUGUI>(card, "WarningLabel");
            view.finishToUnlockLabel = Child<TextMeshProUGUI>(card, "FinishToUnlockLabel");
            view.mainButton = Child<Button>(card, "MainButton");
            view.warningContainer = Child(card, "Warning");
            view.lockPanel = Child(card, "Lock");
            view.commingSoonPanel = Child(card, "ComingSoon");
            view.LetsGoParent = Child(card, "LetsGo");
            view.Logo = Child<Image>(card, "Logo");
            view.ImageCompetition = Child<Image>(card, "ImageCompetition");
            view.LockImage = Child<Image>(card, "LockImage");
            SetField(view, "performanceStars", new List<StarView>());
            SetField(view, "rewardsAwaitingButton", Child(card, "RewardsAwaiting"));

            // The menu's screen manager, the career screen with its card list and the stages screen.
            GameObject menu = Inactive("ScreenManager");
            ScreenManager screens = menu.AddComponent<ScreenManager>();
            CareerScreen screen = Screen<CareerScreen>(menu, "CareerScreen");
            GameObject scroll = Child(screen.gameObject, "Scroll");
            DraggedPanel panel = Child(scroll, "Content").AddComponent<DraggedPanel>();
            panel.scroll = scroll.AddComponent<ScrollRect>();
            panel.contents = new List<RectTransform>();
            CareersCardsList cards = panel.gameObject.AddComponent<CareersCardsList>();
            cards.spacingPrefab = new GameObject("Spacing");
            cards.spacingPrefab.AddComponent<RectTransform>();
            cards.cardPrefab = card;
            cards.contentPanel = panel.GetComponent<RectTransform>();
            cards.parentTransform = cards.contentPanel;
            cards.draggedPanel = panel;
            screen.DraggedPanel = panel;
            screen.CareerCardList = cards;
            screen.LeftArrow = Child(screen.gameObject, "LeftArrow");
            screen.RightArrow = Child(screen.gameObject, "RightArrow");
            AbstractScreen stagesPage = Screen<AbstractScreen>(menu, "StagesScreen");
            cards.targetScreen = stagesPage;
            screens.screenList = new[] { screen, stagesPage };
            screens.currentScreen = screen;
            menu.SetActive(true);
            EngineLoop.RunFrames(2);

            screen.TransitionIn();
            EngineLoop.RunFrames(2);

            // The season's competition, 1001, is the open card; the next is locked.
            Assert.Equal(1001, PlayerProfile.Instance.GetSeasonCurrentCompetitionId());
            Assert.Equal(3, cards.CareerStepsCards.Count);
            CompetitionStepCardView first = cards.CareerStepsCards[0];
            Assert.False(first.lockPanel.activeSelf);
            Assert.True(first.LetsGoParent.activeSelf);
            Assert.True(cards.CareerStepsCards[1].lockPanel.activeSelf);

            // A tap on its card selects it and opens its stages.
            first.mainButton.onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => screens.currentScreen == stagesPage, 300));
            CompetitionStateData competition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
            Assert.Equal(1001, competition.StaticData.CompetitionId);
            Assert.Equal(new long[] { 100101, 100102, 100103, 100104 }, competition.EtapesDataList.Select(e => e.StaticData.EtapeId));

            // The first stage recommends sprinters: the team's one sprinter scores two points.
            List<CyclistData> riders = GameDataManager.Instance.PlayerStateData.TeamDataList[0].Cyclists;
            Assert.Equal(1, riders.Count(c => c.StaticData.Type == CyclistType.SPRINTER));
            Assert.Equal(2, CareerTeamController.SetupCompatibilityBar(null, riders));

            // Choosing the first stage starts its race.
            StagesScreen stages = stagesPage.gameObject.AddComponent<StagesScreen>();
            int tickets = GameDataManager.Instance.PlayerStateData.TourTickets;
            stages.toGame(1);
            Assert.Equal(100101, competition.SelectedEtapeId);
            Assert.Equal(tickets - competition.EtapesDataList[0].StaticData.StaminaCost, GameDataManager.Instance.PlayerStateData.TourTickets);
            EngineLoop.Reset();
        }

        // The objectives of competition 1001, as its stages screen shows them: its four stages by
        // kind, its objective; it is the season's competition, so no button leads to the next.
        [Fact]
        public void TheObjectivesOfCompetition1001AreShown()
        {
            Started("objectives");
            Menu();
            GameObject root = Inactive("StagesScreen");
            ObjectivesController objectives = Fill(Child<ObjectivesController>(root, "Objectives"));
            CompetitionThumbView listing = Fill(Child<CompetitionThumbView>(root, "StageTypeListing"));
            listing.type = EtapeSubType.NORMAL_FLAT;
            listing.iconList = Enumerable.Range(1, 7).Select(i => Child(listing.gameObject, "Icon" + i)).ToList();
            SetField(objectives, "typeOfStageListingPrefab", listing.gameObject);
            SetField(objectives, "bikePartsRewardPrefab", Fill(Child<BikePartRewardUI>(root, "BikePartReward")).gameObject);
            root.SetActive(true);

            CompetitionStateData competition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
            Assert.Equal(1001, competition.StaticData.CompetitionId);
            typeof(ObjectivesController).GetMethod("setStateData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(objectives, new object[] { competition });
            Assert.Equal("4", ((TextMeshProUGUI)Get(objectives, "etapesCountLabel")).text);
            Assert.Equal(competition.StaticData.Name, ((TextMeshProUGUI)Get(objectives, "objectiveLabel")).text);
            Assert.Equal("Win stages", Text(Get(objectives, "objective"), "description"));
            Assert.False(((GameObject)Get(objectives, "continueToNextCompetitionButton")).activeSelf);
            EngineLoop.Reset();
        }

        // Leaving the season's competition from its objectives moves the season on to the next
        // one, each in turn: 1001 to 1002, then 1002 to the last, 1003.
        [Fact]
        public void LeavingACompetitionMovesTheSeasonToTheNextOne()
        {
            Started("leave");
            Menu();
            ObjectivesController objectives = Fill(Child<ObjectivesController>(Inactive("StagesScreen"), "Objectives"));
            Assert.Equal(1001, PlayerProfile.Instance.GetSeasonCurrentCompetitionId());
            foreach (int next in new[] { 1002, 1003 })
            {
                objectives.LeaveCompetition();
                Assert.Equal(next, PlayerProfile.Instance.GetSeasonCurrentCompetitionId());
                Assert.Equal(next, GameDataManager.Instance.CareerStateData.GetSelectedCompetition().StaticData.CompetitionId);
            }
            EngineLoop.Reset();
        }

        // The team wears the default jersey, 23, free and so owned; another is chosen in the
        // jersey shop (its card's tap handler) and bought with hard currency. Every rival gets a
        // jersey.
        [Fact]
        public void AJerseyIsChosenInTheShopAndBought()
        {
            Started("jersey");
            Assert.Equal(23, GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId);
            Assert.Contains(23, PlayerProfile.Instance.GetBoughtJerseysIds());
            foreach (char c in "@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]")
                Assert.NotNull(GameDataManager.Instance.JerseysStaticDataList.Find(j => j.JerseyDataId == JerseyStaticData.GetJerseyIdForMultiplayerPlayerWithName(c + "Rival")));
            int bolts = PlayerInventory.Instance.HardCurrencyAmount + 1000;
            Grant(new Selrolor.Playlive.Entities.ItemsCollection { { "C_HARD", 1000 } });

            BuyJerseyModal buy = Modal<BuyJerseyModal>("BuyJerseyModal");
            buy.PrefabCard = new GameObject("JerseyCard");
            buy.PrefabCard.AddComponent<RectTransform>();
            Fill(buy.PrefabCard.AddComponent<JerseyCardView>(), 1);
            Menu();
            GameObject root = Inactive("JerseyShop");
            JerseyShop shop = root.AddComponent<JerseyShop>();

            // A tap on a jersey card not owned opens the buy modal; confirming buys it.
            JerseyStaticData chosen = GameDataManager.Instance.JerseysStaticDataList.Find(j => j.JerseyDataId == 11);
            typeof(JerseyShop).GetMethod("CardSelected", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(shop, new object[] { chosen });
            Assert.True(buy.gameObject.activeSelf);
            buy.onConfirm();
            Assert.True(EngineLoop.RunUntil(() => PlayerProfile.Instance.GetBoughtJerseysIds().Contains(11), 300));
            Assert.Equal(bolts - chosen.Cost, PlayerInventory.Instance.HardCurrencyAmount);
            EngineLoop.Reset();
        }
    
        // At launch the starter promotion is offered at the new player's tier (5) and shown; the
        // store refusing, nothing is given; bought, its contents are given without taking any cash,
        // and the purchase stays in its history.
        [Fact]
        public void APromotionIsTriggeredShownBoughtAndKeptInHistory()
        {
            NoStore();
            Started("promotion");
            CombinedPromotionPopup popup = Modal<CombinedPromotionPopup>("CombinedPromotionPopupModal");
            Menu();

            // The player, still at the new player's tier, last saw a starter promotion four days ago.
            GameDataManager.Instance.PromotionHistory.SetLastPromotionDate(1, ServerTime.Now.AddDays(-4));
            GameDataManager.Instance.PlayerStateData.CheckForPromotions(null, PromotionWhenToStart.GAME_LAUNCH);
            PromotionData offered = Assert.Single(GameDataManager.Instance.PlayerStateData.CurrentPlayerPromotions);
            Assert.Equal(1, offered.StaticData.Id);
            Assert.True(popup.gameObject.activeSelf);

            // Refused by the store, it gives nothing; paid, its contents once (its package adds
            // nothing of its own).
            int soft = PlayerInventory.Instance.SoftCurrencyAmount;
            int hard = PlayerInventory.Instance.HardCurrencyAmount;
            popup.ConfirmTapped();
            EngineLoop.RunFrames(30);
            LoadInventory();
            Assert.Equal(0, GameDataManager.Instance.PromotionHistory.GetAmountOfBoughtPromotion(offered.StaticData.Type));
            Assert.Equal(soft, PlayerInventory.Instance.SoftCurrencyAmount);
            Assert.Equal(hard, PlayerInventory.Instance.HardCurrencyAmount);
            UnityEngine.Purchasing.StandInStore.NextPurchaseSucceeds = true;
            popup.ConfirmTapped();
            Assert.True(EngineLoop.RunUntil(() => GameDataManager.Instance.PromotionHistory.GetAmountOfBoughtPromotion(offered.StaticData.Type) == 1, 600));
            LoadInventory();
            Assert.Equal(soft + offered.StaticData.SoftCurrencyToGive, PlayerInventory.Instance.SoftCurrencyAmount);
            Assert.Equal(hard + offered.StaticData.HardCurrencyToGive, PlayerInventory.Instance.HardCurrencyAmount);

            // The history is saved in the profile: a new load finds the purchase.
            PlayerProfile.Instance.LoadPromotionHistoryData();
            Assert.Equal(1, PlayerProfile.Instance.PromotionHistory.GetAmountOfBoughtPromotion(offered.StaticData.Type));
            EngineLoop.Reset();
        }
    
        // Day 2's reward taken today: a second claim the same day gives nothing, and the bonus
        // slot tapped (slot 3) is kept. The next day the claim gives day 3's one reward, its bike
        // parts, and the bonus picked.
        [Fact]
        public void ADailyRewardClaimGivesTheDaysRewardAndTheBonusPicked()
        {
            Started("dailyreward");
            int today = DailyRewardsContainer.GetCurrentDay();
            PlayerProfile.Instance.SetDaysInRow_DailyReward(3);
            PlayerProfile.Instance.SetDayOfLastDailyReward(today);
            IDailyRewardService service = Locator<IDailyRewardService>("DailyReward");

            DailyRewardsContainer rewards = DailyRewards();
            ClaimDailyRewardModal modal = ScreenManager.Instance.DailyRewardModal;
            var days = (List<DailyRewardEntry>)Get(rewards, "dailyRewardEntries");
            Assert.False(rewards.Setup());
            int soft = PlayerInventory.Instance.SoftCurrencyAmount;
            int parts = Singleton<BikeManager>.Instance.GetTotalAmountOfBikeParts();
            rewards.OnDailyRewardPressed();
            modal.Slot3Clicked();
            Assert.True(((List<GameObject>)Get(modal, "selectedStates"))[2].activeSelf);
            modal.onConfirm();
            EngineLoop.RunFrames(30);
            Assert.Equal(3, PlayerProfile.Instance.GetDaysInRow_DailyReward());
            Assert.Equal(soft, PlayerInventory.Instance.SoftCurrencyAmount);
            Assert.Equal(parts, Singleton<BikeManager>.Instance.GetTotalAmountOfBikeParts());

            // The next day: the rewards' day is counted in the time zone kept in the profile.
            PlayerProfile.Instance.SetTimeZoneModifier(PlayerProfile.Instance.GetTimeZoneModifier() + 24);
            Assert.True(rewards.Setup());
            // Day 3 shows the reward its claim gives.
            Assert.Equal("+ 2", ((TextMeshProUGUI)Get(days[2], "RewardValue")).text);

            DailyRewardData day3 = GameDataManager.Instance.DailyRewardsList.Find(r => r.DayInRow == 3);
            int bonus = service.GetExtraRewardForDay(today);
            string bonusItem = day3.GetExtraRewardItemLabel(bonus, service.GetExtraRewardDataForDay(today).SelectedBikePartLevel);
            Assert.NotNull(bonusItem);
            int bonusAmount = day3.GetExtraRewardAmount(bonus);
            int had = PlayerInventory.Instance.GetAmountOfItemsPlayerHas(bonusItem);

            rewards.OnDailyRewardPressed();
            Assert.True(modal.gameObject.activeSelf);
            modal.onConfirm();
            Assert.True(EngineLoop.RunUntil(() => PlayerProfile.Instance.GetDaysInRow_DailyReward() == 4, 600));
            EngineLoop.RunFrames(10);
            Assert.Equal(today + 1, PlayerProfile.Instance.GetDayOfLastDailyReward());
            Assert.True(PlayerInventory.Instance.GetAmountOfItemsPlayerHas(bonusItem) >= had + bonusAmount);
            Assert.True(Singleton<BikeManager>.Instance.GetTotalAmountOfBikeParts() >= parts + day3.bikePartsAmount);
            Assert.Equal(soft + (bonusItem == "C_SOFT" ? bonusAmount : 0), PlayerInventory.Instance.SoftCurrencyAmount);
            EngineLoop.Reset();
        }
    }
}