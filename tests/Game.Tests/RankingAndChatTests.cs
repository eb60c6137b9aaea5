using System.Linq;
using Selrolor.Social.Clans;
using TdF.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scene;
using static StartScene;

namespace Game.Tests
{
    // What players see of each other: the weekly event's ranking and the clan chat.
    [Collection("Engine")]
    public class RankingAndChatTests
    {
        static MultiEventData Weekly { get { return GameDataManager.Instance.MultiplayerStateData.MultiEventsData[TournamentType.STANDARD]; } }

        // The player, his team named and in the jersey picked in the jersey shop, joins the weekly
        // event (its screen puts him on the boards) and his races add their victories and sprint points.
        static void JoinWeeklyEventWith(string team, int jersey, int victories, int sprintPoints)
        {
            GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey = GameDataManager.Instance.JerseysStaticDataList.Find(j => j.JerseyDataId == jersey);
            NameTeam(team);
            GameDataManager.Instance.MultiplayerStateData.StartEvent(TournamentType.STANDARD);
            Weekly.FetchCurrentLeaderboardsAndRanks(Weekly.SubmitZeroScores);
            Assert.True(EngineLoop.RunUntil(() => Weekly.YellowScore == 0, 300));
            Weekly.SubmitScores(victories, sprintPoints, 0);
            Assert.True(EngineLoop.RunUntil(() => Weekly.YellowScore == victories && Weekly.GreenScore == sprintPoints, 300));
        }

        // The event's ranking lists its riders by victories, each in his jersey, the player's row
        // highlighted; the player's own row and his ranks screen give his ranks (he leads the sprint).
        [Fact]
        public void TheWeeklyEventsRankingListsThePlayersByVictoriesInTheirJerseys()
        {
            Started("weekly-ranking");
            JoinWeeklyEventWith("LES ROUES", 11, 3, 0);
            NewDevice();
            JoinWeeklyEventWith("LES PEDALES", 23, 1, 40);

            Menu();
            GameObject screen = Inactive("WeeklyScreen");
            WeeklyEventMultiplayerRanking ranking = Fill(Child<WeeklyEventMultiplayerRanking>(screen, "Ranking"));
            // Its tabs, each a button; its pool of rows empty until filled.
            foreach (TeamButtonsTabs tab in ranking.teamButtonList) tab.button = tab.gameObject.AddComponent<Button>();
            ranking.rankingObjects.Clear();
            SetField(ranking, "rankingRowPrefab", Fill(Child<RankingDetailContainer>(screen, "RankingRow")).gameObject);
            WeeklyEventMyRanksScreen ranks = Fill(Child<WeeklyEventMyRanksScreen>(screen, "MyRanks"));
            ranks.JerseyRankLabelsList = Enumerable.Range(0, 3).Select(i => new WeeklyEventMyRanksScreen.JerseyRankLabels()).ToList();
            foreach (var labels in ranks.JerseyRankLabelsList)
                foreach (var field in typeof(WeeklyEventMyRanksScreen.JerseyRankLabels).GetFields())
                    field.SetValue(labels, field.FieldType == typeof(Image) ? Child<Image>(ranks.gameObject, field.Name) : Child<TextMeshProUGUI>(ranks.gameObject, field.Name));
            ranking.TournamentType = ranks.TournamentType = TournamentType.STANDARD;
            screen.SetActive(true);

            Transform rows = (Transform)Get(ranking, "rankingRowsParent");
            Assert.True(EngineLoop.RunUntil(() => rows.GetComponentsInChildren<RankingDetailContainer>().Length == 2, 300));
            RankingDetailContainer[] shown = rows.GetComponentsInChildren<RankingDetailContainer>();
            Assert.Equal(new[] { "LES ROUES", "LES PEDALES" }, shown.Select(r => r.labelRider.text));
            Assert.Equal(new[] { "1", "2" }, shown.Select(r => r.labelRanking.text));
            Assert.Equal(new[] { "3", "1" }, shown.Select(r => r.labelTime.text));
            Assert.All(shown, r => Assert.True(r.jerseyImage.gameObject.activeSelf));
            Assert.Equal(new[] { false, true }, shown.Select(r => r.blue.activeSelf));
            Assert.Equal(new[] { "2", "LES PEDALES", "1" }, new[] { ranking.PlayerRank.labelRanking.text, ranking.PlayerRank.labelRider.text, ranking.PlayerRank.labelTime.text });
            Assert.StartsWith("2<", ranks.RankLabelYellow.text);
            Assert.StartsWith("1<", ranks.RankLabelGreen.text);
            EngineLoop.Reset();
        }

        // The clan scene with its chat screen, closed until opened, its rows made from the scene's
        // message prefab.
        static ClanChatController ClanChat()
        {
            ClanChatController chat = null;
            ClanCreation(scene =>
            {
                chat = Fill(Child<ClanChatController>(scene, "ClanChat"));
                SetField(chat, "messagePrefab", Fill(Child<ClanChatMessageView>(scene, "MessageRow")).gameObject);
                chat.gameObject.SetActive(false);
            });
            return chat;
        }

        // The chat list's rows: the sender as shown, and the message.
        static string[] Messages(ClanChatController chat)
        {
            return ((Transform)Get(chat, "messagesListParent")).GetComponentsInChildren<ClanChatMessageView>()
                .Select(m => ((TextMeshProUGUI)Get(m, "title")).text + ": " + ((TextMeshProUGUI)Get(m, "message")).text).ToArray();
        }

        // A member's message, posted in the chat, shows in his chat list as his and, from the clan's
        // history, in another member's as the sender's.
        [Fact]
        public void AMessagePostedInTheClanChatReachesAnotherMembersChat()
        {
            Started("clan-chat");
            NameTeam("LES ROUES");
            // The chat opened from the clan's screens, not right after creating the clan.
            ClanSystem.ClearCurrentView();
            ClanChatController chat = ClanChat();
            string clanId = NewClan(chat.transform.parent.gameObject, "LES BAROUDEURS");
            chat.gameObject.SetActive(true);
            var service = (ClanChatPlayliveAndPhoton)Get(chat.transform.parent.GetComponentInChildren<ClansMainInstaller>(), "clanChatServiceProvider");
            // The chat takes posts once its channel is joined (the chat service answers a frame later).
            Assert.True(EngineLoop.RunUntil(() => service.IsReady, 300));
            EngineLoop.RunFrames(2);
            chat.PostMessage.onEndEdit.Invoke("Allez les gars !");
            string mine = TdF.Localization.LocalizationManager.Instance.GetLocalizedString("ID_CLANS_YOU") + ": Allez les gars !";
            Assert.True(EngineLoop.RunUntil(() => Messages(chat).Contains(mine), 300));

            NewDevice();
            chat = ClanChat();
            var player = Service<ICurrentPlayerInfoGetterAndSetter>(chat.transform.parent.gameObject);
            player.LoadPlayerProfile(() => { });
            bool? joined = null;
            player.SetCurrentPlayerClanID(clanId, ok => joined = ok);
            Assert.True(EngineLoop.RunUntil(() => joined != null, 300));
            chat.gameObject.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => Messages(chat).Contains("LES ROUES: Allez les gars !"), 300));
            ClanSystem.Reset();
            EngineLoop.Reset();
        }
    }
}
