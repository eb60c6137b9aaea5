using System.Linq;
using Selrolor.FenvaLin;
using Selrolor.TdF;
using TdF.Localization;
using TdF.Player;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    /// <summary>
    /// The packs that rewards give by their label: each is opened in the pack-open modal and what
    /// it drew lands in the inventory.
    /// </summary>
    [Collection("Engine")]
    public class PackJobsTests
    {
        // What a pack adds to: the riders owned, the coins, the bike parts.
        static (int riders, int soft, int parts) Holdings()
        {
            return (PlayerInventory.Instance.BoughtCyclistsIds.Count, PlayerInventory.Instance.SoftCurrencyAmount, BikeManager.Instance.GetTotalAmountOfBikeParts());
        }

        // The named pack is shown opened, and its rider, coins and bike parts are the player's.
        static PackOpenModalController Opened(string pack, (int riders, int soft, int parts) before)
        {
            PackOpenModalController modal = ScreenManager.Instance.PackOpenModal;
            Assert.True(EngineLoop.RunUntil(() => modal.gameObject.activeSelf, 300));
            Assert.Equal(LocalizationManager.Instance.GetLocalizedString(pack), modal.Title.text);
            var reward = (ShopPackReward)Get(modal, "packReward");
            Assert.True(EngineLoop.RunUntil(() => PlayerInventory.Instance.BoughtCyclistsIds.Contains(reward.cyclistData.CyclistId), 300));
            Assert.Equal(before.riders + 1, PlayerInventory.Instance.BoughtCyclistsIds.Count);
            Assert.True(PlayerInventory.Instance.SoftCurrencyAmount >= before.soft + reward.GeneratedSoftCurrencySum());
            Assert.True(BikeManager.Instance.GetTotalAmountOfBikeParts() >= before.parts + reward.bikeParts.Sum(p => p.Quantity));
            return modal;
        }

        // With 250 points (the silver tier) the window's claim opens the silver pack; once it is
        // seen, the event is finished and the window joins the running event anew.
        [Fact]
        public void APackEventsClaimOpensTheWonPackAndFinishesTheEvent()
        {
            string previousHome = Started("packevent");
            Menu();
            Modal<PackOpenModalController>("PackOpenModal");
            PackEventController window = Race.Screen<PackEventController>(("packsView", Race.Screen<PackEventPacksView>()));
            window.Setup();
            PackEventData claimed = GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData;
            claimed.AchievedScore(1, 250 - claimed.StaticData.GetPointsForRank(1), 0);
            Assert.Equal(250, claimed.CurrentScore);
            var before = Holdings();

            window.ClaimRewards();
            PackOpenModalController modal = Opened("I_ShopPack_Silver", before);
            Assert.Same(claimed, GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData);
            modal.onConfirm();
            PackEventData current = GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData;
            Assert.NotSame(claimed, current);
            Assert.Equal(0, current.CurrentScore);
            End(previousHome);
        }

        // With fewer points than the first tier needs no pack is won: the window's claim closes
        // its waiting popup again, and the event stays the player's.
        [Fact]
        public void APackEventsClaimWithNoPackWonClosesItsWaitingPopup()
        {
            string previousHome = Started("packeventnopack");
            Menu();
            AbstractModalController waiting = Modal<AbstractModalController>("WaitingModal");
            PackEventController window = Race.Screen<PackEventController>(("packsView", Race.Screen<PackEventPacksView>()));
            window.Setup();
            EngineLoop.RunFrames(1);
            PackEventData current = GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData;
            Assert.True(current.CurrentScore < current.StaticData.RewardLevel1.PointsNeededToGetReward);

            window.ClaimRewards();
            EngineLoop.RunFrames(30);
            Assert.False(waiting.gameObject.activeSelf);
            Assert.Same(current, GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData);
            End(previousHome);
        }

        // The comeback promotion's pack: the promotion bought through the store from its popup,
        // the pack is opened with the rest of its contents.
        [Fact]
        public void ABoughtPromotionOpensItsPack()
        {
            NoStore();
            string previousHome = Started("promotionpack");
            CombinedPromotionPopup popup = Modal<CombinedPromotionPopup>("CombinedPromotionPopupModal");
            Modal<PackOpenModalController>("PackOpenModal");
            Menu();
            var promotion = new PromotionData();
            Assert.True(promotion.StartPromotion(2));
            popup.Setup(promotion, false, false);
            var before = Holdings();

            UnityEngine.Purchasing.StandInStore.NextPurchaseSucceeds = true;
            popup.ConfirmTapped();
            Opened("I_ShopPack_Gold", before);
            End(previousHome);
        }
    }
}
