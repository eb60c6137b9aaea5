/*
 * Covers three features against a fresh home directory. An owner kicks a member through the detail
 * screen's confirmation popup, and the server's member list is then checked. The club-vs-club
 * leaderboard must show its rows in score order. A GameCenter sign-in must be kept, and scores and
 * achievements reported under it. The value Fresh("clans") returns is handed back to End in
 * Dispose, and ClanSystem's static state is reset on both sides of every test because the tests
 * write its static fields directly. Every wait goes through EngineLoop.RunUntil with its result
 * asserted, so a wait that gives up fails the test instead of letting it read half-finished state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Social.Clans;
using Selrolor.TdF;
using Selrolor.UI;
using TdF.Player;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.UI;
using Xunit;
using Zenject;
using static Game.Tests.Scene;
using static StartScene;

namespace Game.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, never in parallel, so these
    /// tests cannot race other "Engine" tests over the static ClanSystem fields and the singletons.
    /// </summary>
    [Collection("Engine")]
    public class ClanAndSocialTests : IDisposable
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so Fresh("clans") has already run
        /// when ClanSystem.Reset is called.
        /// </summary>
        readonly string previousHome = Fresh("clans");

        public ClanAndSocialTests()
        {
            // The reset is done here as well as in Dispose, so a test starts clean even when an
            // earlier class left ClanSystem state behind.
            ClanSystem.Reset();
            ClanSystem.ClearCurrentView();
        }

        public void Dispose()
        {
            End(previousHome);
            ClanSystem.Reset();
            ClanSystem.ClearCurrentView();
            // Clears the GameCenter user the last test sets, so a later test's first IsLoggedIn
            // check still finds nobody signed in.
            GameCenterPlatform.SetStandInUser(null, null);
        }

        // The start logs the player in and loads his profile.
        static string StartedPlayer()
        {
            // Run is given an empty callback, and its result must be true before the profile id is
            // read, so a failed start stops the test here.
            Assert.True(StartScene.Run(StartScene.Build(), () => { }));
            return PlayerProfile.Instance.GetProfile().Id;
        }

        // A second player: another profile on the stand-in server.
        static string OtherPlayer(string name)
        {
            // Creates the profile through the request factory and returns the new profile's id,
            // which the tests use as a clan member or as a second clan owner.
            return Send(Registry.ProfileRequestFactory.PrepareCreateProfileRequest(new Profile { Name = name })).Result.Id;
        }

        // The clan is made as the game's clan creation makes it, through PlayliveCoroutineHandler.
        static string CreateClan(string ownerId, string name)
        {
            // Null means no answer yet. The callback stores either the id or "failed: " plus the
            // error, so the wait ends in both cases and DoesNotContain shows the server's error
            // text in its failure message.
            string clanId = null;
            PlayliveCoroutineHandler.Instance.StartCoroutine(PlayliveCoroutineHandler.Instance.CreateClan(ownerId,
                new ClanBasicInfo(name, 0, "", 0, "FR"), (id, ok, error) => clanId = ok ? id : "failed: " + error));
            Assert.True(EngineLoop.RunUntil(() => clanId != null, 300));
            Assert.DoesNotContain("failed", clanId);
            return clanId;
        }

        [Fact]
        public void OwnerKicksAMemberAndTheClanLosesHim()
        {
            string ownerId = StartedPlayer();
            string clanId = CreateClan(ownerId, "Owners");
            string memberId = OtherPlayer("Member");
            // A nullable bool tells "no answer yet" (null) apart from a refused join (false).
            bool? joined = null;
            PlayliveCoroutineHandler.Instance.StartCoroutine(PlayliveCoroutineHandler.Instance.SetPlayerClanID(memberId, clanId, ok => joined = ok));
            Assert.True(EngineLoop.RunUntil(() => joined != null, 300));
            Assert.True(joined);
            // The kick is made as the owner: these static fields are written by hand because the
            // started player has not gone through the game's own clan joining.
            ClanSystem.myID = ownerId;
            ClanSystem.myClansID = clanId;
            ClanSystem.clanOwner = true;

            // The main scene's bridge, and the screens with the detail screen's kick popup. The screens
            // stay disabled: their own loading (modals, clan info, logos, members) is not this job.
            new GameObject("ClanDataBrigde").AddComponent<ClanDataBrigde>();
            GameObject screens = Inactive("Screens");
            TDFScreenManager screenManager = Child<TDFScreenManager>(screens, "ScreenManager");
            // Assigned so that code reaching the screen manager through the static instance finds
            // this one.
            ScreenManager.Instance = screenManager;
            screenManager.ClanScreen = Child<ClanScreenController>(screens, "ClanScreen");
            ClanDetailController detail = Child<ClanDetailController>(screens, "ClanDetail");
            ClanKickOutConfirmationPopup popup = Child<ClanKickOutConfirmationPopup>(detail.gameObject, "KickOutPopup");
            // The popup's text fields and buttons are wired by hand because no scene asset
            // supplies them.
            SetField(popup, "playersName", Child<TextMeshProUGUI>(popup.gameObject, "Name"));
            SetField(popup, "playersFans", Child<TextMeshProUGUI>(popup.gameObject, "Fans"));
            Button confirm = Child<Button>(popup.gameObject, "Confirm");
            SetField(detail, "kickOutPanel", popup);
            SetField(detail, "confirmKickoutButton", confirm);
            SetField(detail, "cancelKickoutButton", Child<Button>(popup.gameObject, "Cancel"));

            // The member's row, given the detail screen's popup opener as OnReceivedClanMembers gives it.
            ClanMemberListElementView row = new GameObject("MemberRow").AddComponent<ClanMemberListElementView>();
            foreach (string text in new[] { "memberRank", "memberName", "memberTrophyCount" })
                SetField(row, text, Child<TextMeshProUGUI>(row.gameObject, text));
            SetField(row, "myImage", Child<Image>(row.gameObject, "Panel"));
            Button kick = Child<Button>(row.gameObject, "Kick");
            SetField(row, "kickOutButton", kick);
            Image pending = Child<Image>(row.gameObject, "Pending");
            SetField(row, "pendingKickImage", pending);
            // Binds the detail screen's non-public opener to this detail instance. GetMethod gives
            // null if the method is missing, and CreateDelegate throws if its signature is no
            // longer (ClanMemberInfo, Action<bool>).
            var openPopup = (Action<ClanMemberInfo, Action<bool>>)typeof(ClanDetailController)
                .GetMethod("OpenKickOutConfirmationPopup", BindingFlags.Instance | BindingFlags.NonPublic)
                .CreateDelegate(typeof(Action<ClanMemberInfo, Action<bool>>), detail);
            // One frame runs before the row is filled, so the components added above have had
            // their first frame.
            EngineLoop.RunFrames(1);
            row.SetData(clanId, new ClanMemberInfo(memberId, "Member", 1, 0, clanId, false), true, openPopup);

            // The row's kick button goes through openPopup to the popup, and confirm answers the
            // row. The pending image turning active is what the test takes as the row having
            // received the confirmation.
            kick.onClick.Invoke();
            confirm.onClick.Invoke();
            Assert.True(pending.gameObject.activeSelf);

            // The kick is sent with no callback; a few frames let it reach the server.
            EngineLoop.RunFrames(10);
            // A separate query reads the members back from the server. Assert.Single fails unless
            // exactly one member is left, and that member must be the owner: the kicked member is
            // gone and the owner stayed.
            List<ClanMemberInfo> members = null;
            PlayliveCoroutineHandler.Instance.StartCoroutine(PlayliveCoroutineHandler.Instance.GetClanMembers(clanId,
                (list, ok) => members = list, new List<Profile>(), null));
            Assert.True(EngineLoop.RunUntil(() => members != null, 300));
            Assert.Equal(ownerId, Assert.Single(members).MemberID);
        }

        [Fact]
        public void ClubVsClubLeaderboardListsTheClubsInScoreOrder()
        {
            string ownerId = StartedPlayer();
            // Two clans, each with its own owner, get scores 10 ("Low") and 30 ("High"). These
            // numbers reappear as the trophies in the expected rows "1:30" and "2:10".
            string low = CreateClan(ownerId, "Low");
            string otherId = OtherPlayer("Other");
            string high = CreateClan(otherId, "High");
            Send(Registry.ScoreRequestFactory.PrepareSubmitScoreRequest(low, ownerId, 10));
            Send(Registry.ScoreRequestFactory.PrepareSubmitScoreRequest(high, otherId, 30));

            // The leaderboard scene: its installer, the screen with its list and a row prefab.
            ClansMainInstaller installer = new GameObject("Installer").AddComponent<ClansMainInstaller>();
            PopupFadingAnimation messages = new GameObject("Popup").AddComponent<PopupFadingAnimation>();
            // The popup is set on the installer before the installer is handed to the
            // SceneContext.
            SetField(installer, "popup", messages);
            GameObject screen = Inactive("VsClanLeaderboard");
            ClanVsClanLeaderboardController controller = screen.AddComponent<ClanVsClanLeaderboardController>();
            foreach (string text in new[] { "LeaderboardEndsIn", "PlayerClanNameView", "PlayerClanTrophyCountView", "PlayerClanRankView" })
                SetField(controller, text, Child<TextMeshProUGUI>(screen, text));
            SetField(controller, "ClanInfo", Child<Button>(screen, "ClanInfo"));
            SetField(controller, "ClanLogoView", Child<Image>(screen, "ClanLogo"));
            DynamicScrollerController list = Child<DynamicScrollerController>(screen, "List");
            SetField(controller, "ClanVsClanLeaderboardList", list);
            RectTransform content = Child<RectTransform>(list.gameObject, "Content");
            SetField(list, "content", content);
            ClanScoreListElementView rowPrefab = Child<ClanScoreListElementView>(screen, "Row");
            foreach (string text in new[] { "ClanNameView", "ClanTrophyCountView", "ClanRankView" })
                SetField(rowPrefab, text, Child<TextMeshProUGUI>(rowPrefab.gameObject, text));
            SetField(rowPrefab, "ClanInfo", Child<Button>(rowPrefab.gameObject, "ClanInfo"));
            SetField(list, "elementPrefab", rowPrefab);
            // The context is built on an inactive object and only switched on once its installer
            // is in the list, so installing already sees the installer.
            GameObject context = Inactive("SceneContext");
            context.AddComponent<SceneContext>().Installers.Add(installer);
            context.SetActive(true);

            // The chat's leaderboard button opens the view for the player's clan.
            ClanSystem.LoadClanView(ClanView.VsClanLeaderboard, false, low);
            screen.SetActive(true);

            Assert.True(EngineLoop.RunUntil(() => list.ElementCount == 2, 300));
            // Each row shows its rank and the club's trophies.
            Func<ClanScoreListElementView, string> shown = r => ((TextMeshProUGUI)Get(r, "ClanRankView")).text + ":" + ((TextMeshProUGUI)Get(r, "ClanTrophyCountView")).text;
            // The array is read once, after the element count reaches 2, and true includes
            // inactive children. Assert.Equal compares in order, so the clan with 30 must come
            // first as rank 1.
            var rows = content.GetComponentsInChildren<ClanScoreListElementView>(true);
            Assert.True(EngineLoop.RunUntil(() => rows.All(r => shown(r) != ":"), 300));
            Assert.Equal(new[] { "1:30", "2:10" }, rows.Select(shown));
        }

        [Fact]
        public void SignedInGameCenterUserIsKeptAndScoresAndAchievementsAreReported()
        {
            SocialManager social = Singleton<SocialManager>.Instance;
            // Its Start signs in silently, and nobody is signed in yet.
            EngineLoop.RunFrames(1);
            // Checks that nobody is signed in before a user is set, so the login seen later comes
            // from the button click.
            Assert.False(SocialManager.IsLoggedIn());

            GameCenterPlatform.SetStandInUser("G:42", "Rider");
            // The GameCenter button signs in when nobody is.
            social.OnGameCenterButtonClick();
            Assert.True(SocialManager.IsLoggedIn());
            // The time-ranking jersey score is read back under its leaderboard id as a double,
            // hence 1234d.
            social.ReportLeaderboardScore(1234, JerseyType.TIME_RANKING_JERSEY);
            Assert.Equal(1234d, GameCenterPlatform.StandInReported("LEADERBOARD_ID_COMPETITION_GENERAL"));
            social.ReportAchievement(ChallengeType.GOLD_RIDER_RECEIVED);
            // The achievement is expected at 100, the percentage GameCenter treats as fully
            // earned.
            Assert.Equal(100d, GameCenterPlatform.StandInReported("ACHIEVEMENT_ID_GOLD_RIDER_RECEIVED"));
        }
    }
}
