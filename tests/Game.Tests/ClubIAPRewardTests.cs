using System.IO;
using Selrolor.Social.Clans;
using Selrolor.TdF;
using TdF.Localization;
using TdF.Player;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scene;
using static StartScene;

namespace Game.Tests
{
    // A clubmate's purchase of the club promotion, told to the other members, rewards them.
    [Collection("Engine")]
    public class ClubIAPRewardTests
    {
        // The menu's leaderboard updater finds the player's clan.
        static void FindClan(string clanId)
        {
            new GameObject("ClanLeaderboardUpdater").AddComponent<ClanLeaderboardUpdater>();
            Assert.True(EngineLoop.RunUntil(() => ClanSystem.myClansID == clanId, 300));
        }

        // The clan scene with its screen, the menu's clan screen, and its chat tab, closed.
        static ClanChatController ClanScene()
        {
            ClanChatController chat = null;
            ClanCreation(scene =>
            {
                chat = Child<ClanChatController>(scene, "ClanChat");
                SetField(chat, "clanRewardForIAPChatView", Fill(Child<ClanRewardForIAPChatView>(chat.gameObject, "ClanRewardForIAP")));
                Fill(chat);
                SetField(chat, "messagePrefab", Fill(Child<ClanChatMessageView>(scene, "MessageRow")).gameObject);
                chat.gameObject.SetActive(false);
                ClanScreenController screen = Screen<ClanScreenController>(scene, "ClanScreen");
                SetField(screen, "ClanChatTab", chat.gameObject);
                SetField(screen, "ClanChatController", chat);
                // Its event tab, closed, refers back to it.
                ClanEventController events = Child<ClanEventController>(scene, "ClanEvent");
                events.gameObject.SetActive(false);
                SetField(events, "clanScreenReference", screen);
                SetField(screen, "ClanEventTab", events.gameObject);
                SetField(screen, "ClanEventTabController", events);
                Fill(screen);
                ((TDFScreenManager)ScreenManager.Instance).ClanScreen = screen;
            });
            return chat;
        }

        // The player, at the clubs' level and with the coins a clan costs, creates one from its form;
        // returns its id once the clan's data (the join date) is saved and the waiting popup closed.
        static string ClanCreatedFromItsForm(string name)
        {
            Menu();
            AbstractModalController waiting = Modal<AbstractModalController>("WaitingModal");
            LevelStaticData levels = GameDataManager.Instance.LevelStaticData;
            bool levelled = false;
            GameDataManager.Instance.PlayerStateData.GrantXP(levels.ExpRequiredForNextLevel[levels.LevelRequiredForClubs - 2], () => levelled = true);
            Assert.True(EngineLoop.RunUntil(() => levelled, 300));
            Grant(new Selrolor.Playlive.Entities.ItemsCollection { { "C_SOFT", 10000 } });
            CreateClan form = ClanScene().transform.parent.GetComponentInChildren<CreateClan>(true);
            form.gameObject.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => ((Image)Get(form, "clanLogoImage")).sprite != null, 300));
            ((InputField)Get(form, "clanNameInput")).text = name;
            ((InputField)Get(form, "clanDescriptionInput")).text = "Riders";
            ((Button)Get(form, "clanCreationButton")).onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => (string)Get(form, "createdClanID") != "" && !waiting.gameObject.activeSelf, 300));
            return (string)Get(form, "createdClanID");
        }

        // A clubmate buys the club promotion: the player, on his next start, is told by a popup
        // naming the buyer, which leads to the chat, whose claim gives him the clubmates' rewards once.
        [Fact]
        public void AClubmatesPurchaseOfTheClubPromotionRewardsThePlayerOnce()
        {
            NoStore();
            string previousHome = Started("clubiap");
            string deviceIdFile = Path.Combine(Application.HomeFolder, "device-id");
            string playersDevice = File.ReadAllText(deviceIdFile);
            string clanId = ClanCreatedFromItsForm("LES BAROUDEURS");

            // The clubmate, on his own device, joins the clan and buys the promotion.
            NewDevice();
            NameTeam("LES PEDALES");
            Menu();
            var player = Service<ICurrentPlayerInfoGetterAndSetter>(ClanCreation().transform.parent.gameObject);
            player.LoadPlayerProfile(() => { });
            bool? joined = null;
            player.SetCurrentPlayerClanID(clanId, ok => joined = ok);
            Assert.True(EngineLoop.RunUntil(() => joined == true, 300));
            FindClan(clanId);
            var promotion = new ClanIAPPromotionData();
            Assert.True(promotion.StartPromotion(101, save: false));
            bool bought = false;
            StandInStore.NextPurchaseSucceeds = true;
            promotion.PurchaseConfirmed(() => bought = true, false);
            Assert.True(EngineLoop.RunUntil(() => bought, 600));
            // The clan's members fetched and the message sent, a few frames on.
            EngineLoop.RunFrames(30);

            // The player's device again, started afresh.
            File.WriteAllText(deviceIdFile, playersDevice);
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
            ClanSystem.Reset();
            Restart();
            ClanRewardForIAPPopup popup = Modal<ClanRewardForIAPPopup>("ClanRewardForIAPPopupModal");
            Modal<PackOpenModalController>("PackOpenModal");
            TDFScreenManager screens = Menu();
            FindClan(clanId);
            // The menu's club refresh fetches the clubmates' messages.
            screens.topUI.CheckClanMembership(null);
            Assert.True(EngineLoop.RunUntil(() => Locator<IClubIAPRewardInfoService>("ClubIAPInfo").AnyInfoPending(), 300));
            int soft = PlayerInventory.Instance.SoftCurrencyAmount, hard = PlayerInventory.Instance.HardCurrencyAmount;

            // The clan screen, opened, shows the popup naming the buyer; it leads to the chat's claim.
            ClanChatController chat = ClanScene();
            Assert.True(EngineLoop.RunUntil(() => popup.gameObject.activeSelf, 300));
            Assert.Contains("LES PEDALES", ((TextMeshProUGUI)Get(popup, "description")).text);
            popup.ConfirmTapped();
            var view = (ClanRewardForIAPChatView)Get(chat, "clanRewardForIAPChatView");
            Assert.True(EngineLoop.RunUntil(() => view.gameObject.activeInHierarchy, 300));
            view.ConfirmTapped();
            Assert.True(EngineLoop.RunUntil(() => !view.gameObject.activeSelf, 600));
            // The small shop pack opened, its coins and the clubmates' coins and bolts given.
            PackOpenModalController pack = ScreenManager.Instance.PackOpenModal;
            Assert.True(pack.gameObject.activeSelf);
            Assert.Equal(LocalizationManager.Instance.GetLocalizedString("ID_SMALL_SHOP_PACK"), pack.Title.text);
            LoadInventory();
            Assert.Equal(soft + 500 + ((ShopPackReward)Get(pack, "packReward")).GeneratedSoftCurrencySum(), PlayerInventory.Instance.SoftCurrencyAmount);
            Assert.Equal(hard + 5, PlayerInventory.Instance.HardCurrencyAmount);

            // The message is gone: a refresh finds nothing more to claim.
            bool refreshed = false;
            Locator<IClubIAPRewardInfoService>("ClubIAPInfo").Refresh(() => refreshed = true);
            Assert.True(EngineLoop.RunUntil(() => refreshed, 300));
            Assert.False(Locator<IClubIAPRewardInfoService>("ClubIAPInfo").AnyInfoPending());
            ClanSystem.Reset();
            End(previousHome);
        }
    }
}
