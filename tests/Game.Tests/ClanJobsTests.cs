using System;
using System.Linq;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Social;
using Selrolor.Social.Clans;
using Selrolor.TdF;
using Selrolor.UI;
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

        static IRequest<T> Send<T>(IRequest<T> request)
        {
            PlayliveCoroutineHandler.Instance.StartCoroutine(request.Send());
            Assert.True(EngineLoop.RunUntil(() => request.IsFinished, 300));
            Assert.True(request.IsSuccessful, request.Error?.ToString());
            return request;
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
                SetField(screen, "ClanEventTabController", Tab<ClanEventController>(screen, "ClanEventTab", clanEvent => SetField(clanEvent, "clanScreenReference", screen)));
                Tab<ClanMarketController>(screen, "ClanMarketTab");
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

        static string Text(object view, string field)
        {
            return ((TextMeshProUGUI)Get(view, field)).text;
        }

        // The clans the list shows, by name.
        static string[] Listed(ClanListController list)
        {
            return ((Transform)Get(list, "clansListParent")).GetComponentsInChildren<ClanBriefView>().Select(row => Text(row, "ClanNameView")).ToArray();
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
    }
}
