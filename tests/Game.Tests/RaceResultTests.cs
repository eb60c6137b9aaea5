/*
 * End-to-end tests in which a race is launched from each game mode's own screen: weekly,
 * competition, bike-parts and pack events, the daily challenge, head-to-head, and the career's
 * statistics. Each test follows the same path: open the mode's screen, launch with too little
 * stamina and check the refusal, pay with Stamina.Give, run the race with Race.Run, go back
 * through Race.BackToMenu, and compare what the mode stored with numbers computed from the
 * finished race. The helpers below work out the points the player's riders earned in that race and
 * wait for server fetches.
 */
using System;
using System.Linq;
using Selrolor.FenvaLin;
using Selrolor.TdF;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    // A race launched from each mode's screen runs to its end, and its result reaches the mode.
    [Collection("Engine")]
    public class RaceResultTests
    {
        static MultiplayerStateData Multiplayer { get { return GameDataManager.Instance.MultiplayerStateData; } }

        /// <summary>
        /// Points gained in this race only: each rider's virtual points minus his stored ones,
        /// summed over the team; a rider with 10 stored and 14 virtual adds 4.
        /// </summary>
        static int SprintPoints(GameplayController race) { return race.PlayerCyclists.Sum(c => c.VirtualSprintPoints - c.Data.SprintPoints); }

        static int MountainPoints(GameplayController race) { return race.PlayerCyclists.Sum(c => c.VirtualMountainPoints - c.Data.MountainPoints); }

        // Runs frames until the server's answer to a fetch has arrived.
        static void Fetch(Action<Action> fetch)
        {
            bool done = false;
            // The callback passed in sets done; the test runs frames until it has been called.
            fetch(() => done = true);
            Assert.True(EngineLoop.RunUntil(() => done, 300));
        }

        [Fact]
        public void AWeeklyEventRaceAddsItsVictoryAndPointsToTheEventsJerseyLeaderboards()
        {
            Started("race");
            // The weekly event's window joins the event and opens its screen: the player is on
            // its boards, listed in its ranking.
            TDFScreenManager screens = Menu();
            WeeklyScreen screen = EventScreens.Weekly(screens);
            EventScreens.WeeklyWindow(TournamentType.STANDARD).GoToLVL2();
            Assert.True(EngineLoop.RunUntil(() => screens.currentScreen == screen, 300));
            MultiEventData weekly = Multiplayer.MultiEventsData[TournamentType.STANDARD];
            Assert.True(weekly.IsStarted);
            // Before any race the three jersey scores all read zero.
            Assert.True(EngineLoop.RunUntil(() => weekly.YellowScore == 0 && weekly.GreenScore == 0 && weekly.PolkaScore == 0, 300));
            // The player's rank label reads "1" before the race.
            Assert.True(EngineLoop.RunUntil(() => screen.WeeklyEventMultiplayerRanking.PlayerRank.labelRanking.text == "1", 300));

            // Launched with too little stamina it is refused; then the stamina is paid and the
            // participation counted.
            int cost = weekly.StaticData.StaminaCost;
            Stamina.LeaveBelow(cost);
            // The first launch, with too little stamina, must show the modal and count no
            // participation.
            screen.WeeklyEventLaunchStage.OnLaunchStage();
            Assert.True(ScreenManager.Instance.NotEnoughStaminaModal.gameObject.activeSelf);
            Assert.Equal(0, weekly.ParticipationsInTotal);
            int stamina = Stamina.Give(cost);
            screen.WeeklyEventLaunchStage.OnLaunchStage();
            // The paid launch takes exactly the cost from TourTickets; the value Give returned is
            // the stamina held before the launch.
            Assert.Equal(stamina - cost, GameDataManager.Instance.PlayerStateData.TourTickets);
            Assert.Equal(1, weekly.ParticipationsInTotal);
            GameplayController race = Race.Run();
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.WEEKLY_EVENT);

            // The boards as the ranks screen reads them.
            int won = Race.BestPlace(race) == 1 ? 1 : 0;
            Fetch(done => weekly.FetchCurrentLeaderboardsAndRanks(done));
            // Yellow counts the win, green the sprint points gained and polka the mountain points
            // gained.
            Assert.Equal(new[] { won, SprintPoints(race), MountainPoints(race) }, new[] { weekly.YellowScore, weekly.GreenScore, weekly.PolkaScore });
            EngineLoop.Reset();
        }

        [Fact]
        public void ACompetitionEventRaceSubmitsItsScoresAndCountsAWin()
        {
            Started("race");
            // The event's screen, opened, starts the event and ranks the player on its boards:
            // the time ranking shows his row.
            SpecialEventsScreen screen = EventScreens.Competition(Menu());
            screen.TransitionIn();
            CompetitionEventData competition = Multiplayer.CurrentCompetitionEventData;
            Assert.True(competition.IsStarted);
            Assert.True(EngineLoop.RunUntil(() => competition.YellowScore == 0 && competition.GreenScore == 0 && competition.PolkaScore == 0, 300));
            screen.TappedTimeRankingButton();
            // Exactly one row means only the player is on the board.
            Assert.True(EngineLoop.RunUntil(() => EventScreens.Rows(screen).Length == 1, 300));
            SpecialEventRankingRow mine = EventScreens.Rows(screen)[0];
            Assert.True(((Image)Get(mine, "bgForPlayer")).gameObject.activeSelf);
            Assert.Equal(new[] { "1", "0" }, new[] { ((TextMeshProUGUI)Get(mine, "rank")).text, ((TextMeshProUGUI)Get(mine, "points")).text });

            // Launched with too little stamina it is refused; then the stamina is paid.
            int cost = competition.StaticData.StaminaCost;
            Stamina.LeaveBelow(cost);
            screen.OnLaunchStage();
            Assert.True(ScreenManager.Instance.NotEnoughStaminaModal.gameObject.activeSelf);
            // The refused launch leaves the tickets at cost minus one, so nothing was taken.
            Assert.Equal(cost - 1, GameDataManager.Instance.PlayerStateData.TourTickets);
            int stamina = Stamina.Give(cost);
            screen.OnLaunchStage();
            Assert.Equal(stamina - cost, GameDataManager.Instance.PlayerStateData.TourTickets);
            GameplayController race = Race.Run();
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.COMPETITION_EVENT);

            int won = Race.BestPlace(race) == 1 ? 1 : 0;
            // The win is also counted towards the event's daily goal.
            Assert.Equal(won, competition.StageVictoriesForDailyGoal);
            Fetch(done => competition.FetchCurrentLeaderboardsAndRanks(done));
            Assert.Equal(new[] { won, SprintPoints(race), MountainPoints(race) }, new[] { competition.YellowScore, competition.GreenScore, competition.PolkaScore });
            EngineLoop.Reset();
        }

        [Fact]
        public void ABikePartsEventRaceScoresItsPoints()
        {
            Started("race");
            // The events screen's window sets the event up: its start screen shows the stamina a
            // race costs.
            Menu();
            BikePartsEventController window = EventScreens.BikeParts();
            // Setup shows the start screen, whose label is the cost as plain digits.
            window.Setup();
            BikePartsEventData bikeParts = Multiplayer.CurrentBikePartsEventData;
            var start = (BikePartsEventStartScreen)Get(window, "startScreen");
            Assert.True(start.gameObject.activeSelf);
            int cost = bikeParts.StaticData.StaminaCost;
            Assert.Equal(cost.ToString(), ((TextMeshProUGUI)Get(start, "staminaCostLabel")).text);

            // Launched with too little stamina it is refused; then the stamina is paid and the
            // try counted.
            Stamina.LeaveBelow(cost);
            start.LetsButtonTapped();
            Assert.True(ScreenManager.Instance.NotEnoughStaminaModal.gameObject.activeSelf);
            Assert.Equal(0, bikeParts.NumberOfTries);
            int stamina = Stamina.Give(cost);
            start.LetsButtonTapped();
            Assert.Equal(stamina - cost, GameDataManager.Instance.PlayerStateData.TourTickets);
            Assert.Equal(1, bikeParts.NumberOfTries);
            GameplayController race = Race.Run();
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.BIKE_PARTS_EVENT);

            bool won = Race.BestPlace(race) == 1;
            // The score is the event's fixed points for a win or for a loss, not points from the
            // race.
            Assert.Equal(won ? bikeParts.StaticData.PointsForWinning : bikeParts.StaticData.PointsForLosing, bikeParts.CurrentScore);
            Assert.Equal(won ? 1 : 0, bikeParts.NumberOfWins);
            EngineLoop.Reset();
        }

        [Fact]
        public void APackEventRaceLaunchedFromItsWindowScoresItsPlaceAndPoints()
        {
            Started("race");
            PackEventController window = Race.Screen<PackEventController>(("packsView", Race.Screen<PackEventPacksView>()));
            window.Setup();
            PackEventData pack = Multiplayer.CurrentPackEventData;

            // The pack launch checks no stamina; it only marks the pack event as being played.
            window.LetsButtonTapped();
            Assert.True(Multiplayer.IsPlayingPackEvent);
            GameplayController race = Race.Run();
            // The race ridden is the pack event's own stage.
            Assert.Equal(pack.StaticData.StageEtapeId, race.Map.EtapeData.StaticData.EtapeId);
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.PACK_EVENT);

            // Rank points plus sprint and mountain points, each divided by its modifier and
            // rounded up; 7 sprint points with a modifier of 3 give 3.
            int points = pack.StaticData.GetPointsForRank(Race.BestPlace(race))
                + Mathf.CeilToInt(SprintPoints(race) / (float)pack.StaticData.SprintPointsModificator)
                + Mathf.CeilToInt(MountainPoints(race) / (float)pack.StaticData.MountainPointsModificator);
            Assert.Equal(points, pack.CurrentScore);
            Assert.Equal(1, pack.NumberOfTries);
            EngineLoop.Reset();
        }

        [Fact]
        public void ADailyChallengeRaceCountsItsVictoryOnTheBoardTheClaimScreenReads()
        {
            Started("race");
            // The events screen's daily challenge window opens the challenge's screen: the
            // challenge started, the player on its board.
            TDFScreenManager screens = Menu();
            DailyChallengeScreen screen = EventScreens.DailyChallenge(screens);
            var launch = (DailyChallengeTeamSelectionScreen)Get(screen, "teamSelectionWithParticipationRewards");
            // The events screen's window opens the daily challenge, and the test waits for the
            // manager to show it.
            Assert.True(Fill(Child<EventsScreen>(Inactive("EventsCanvas"), "EventsScreen")).GoToDailyChallengeLVL2());
            Assert.True(EngineLoop.RunUntil(() => screens.currentScreen == screen, 300));
            DailyChallengeData challenge = Multiplayer.CurrentDailyChallengeData;
            Assert.True(challenge.IsStarted);
            var myRank = (RankingDetailContainer)Get(Get(screen, "myRanksAndLeaderboards"), "playerRank");
            // Before the race the player's board row reads rank "1" and time "0".
            Assert.True(EngineLoop.RunUntil(() => myRank.labelRanking.text == "1" && myRank.labelTime.text == "0", 300));

            // Launched with too little stamina it is refused; then the stamina is paid and the
            // participation counted.
            int cost = challenge.StaticData.StaminaCost;
            Stamina.LeaveBelow(cost);
            launch.OnLaunchStage();
            Assert.True(ScreenManager.Instance.NotEnoughStaminaModal.gameObject.activeSelf);
            Assert.Equal(0, challenge.Participations);
            int stamina = Stamina.Give(cost);
            launch.OnLaunchStage();
            Assert.Equal(stamina - cost, GameDataManager.Instance.PlayerStateData.TourTickets);
            Assert.Equal(1, challenge.Participations);
            GameplayController race = Race.Run();
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.DAILY_CHALLENGE);

            // The claim screen's reading: the dated board, the player's rank and its reward.
            Fetch(done => challenge.FetchLeaderboardsFromStaticData(() => challenge.FetchCurrentLeaderboardsRanks(done), null));
            Assert.Equal(Race.BestPlace(race) == 1 ? 1 : 0, challenge.Score);
            // With the player alone on the board, his rank stays 1 whatever the race's outcome,
            // and rank 1 has a reward.
            Assert.Equal(1, challenge.Rank);
            Assert.NotEmpty(challenge.GetRewards(challenge.Rank));
            EngineLoop.Reset();
        }

        [Fact]
        public void AHeadToHeadRaceFinishesTheMatchAgainstTheRival()
        {
            Started("race");
            // The main screen sets the leagues up; the leagues screen finds a rival.
            PlayliveManager.Instance.SetupLeagues();
            Assert.True(EngineLoop.RunUntil(PlayliveManager.Instance.AllLeaguesDataInitialized, 300));
            HeadToHeadRivalData rival = null;
            PlayliveManager.Instance.SelectNewRival(r => rival = r, null, true);
            Assert.True(EngineLoop.RunUntil(() => rival != null, 300));

            // Launched with too little stamina it is refused; then the stamina is paid.
            Menu();
            // The stamina modal is set up before the refused launch, whose check asserts it is
            // active.
            Modal<NotEnoughStaminaModalController>("NotEnoughStaminaModal");
            HeadToHeadLeaguesScreen leagues = Race.Screen<HeadToHeadLeaguesScreen>();
            int cost = GameDataManager.Instance.HeadToHeadStaticData.GameplayPlaypassCost;
            Stamina.LeaveBelow(cost);
            leagues.StartGame(rival);
            Assert.True(ScreenManager.Instance.NotEnoughStaminaModal.gameObject.activeSelf);
            Assert.Equal(cost - 1, GameDataManager.Instance.PlayerStateData.TourTickets);
            int stamina = Stamina.Give(cost);
            leagues.StartGame(rival);
            Assert.Equal(stamina - cost, GameDataManager.Instance.PlayerStateData.TourTickets);
            GameplayController race = Race.Run();
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.HEAD_TO_HEAD);

            bool won = Race.BestPlace(race) == 1;
            // The fans at stake come from the player's league; a win adds them and a loss takes
            // them away.
            int fans = HeadToHeadLeaguesScreen.GetPlayerLeagueStaticData().HeadToHeadMatchFansReward;
            HeadToHeadMatchData match = rival.MatchData;
            Assert.Equal(1, match.MatchesPlayedByPlayerThatStarted);
            Assert.Equal(won ? 1 : 0, match.MatchesWonByPlayerThatStarted);
            Assert.Equal(won ? fans : -fans, match.FansWonOrLostByPlayerThatStarted);
            // Once the race has been played through to the menu, the match is no longer marked as
            // started but unfinished.
            Assert.False(match.GameplayStartedButNotFinished);
            EngineLoop.Reset();
        }

        // A stage counts each of the player's riders' wins; the competition's last stage (its
        // time trial, simulated from the stages screen) keeps each one's final places; his details
        // show them on the next start.
        [Fact]
        public void ARidersStatisticsCountHisStageWinsAndHisCompetitionsFinalPlaces()
        {
            Started("race");
            CompetitionStateData competition = Race.StartCompetition(GameDataManager.Instance.PlayerStateData.TeamDataList[0]);
            StagesScreen stages = Race.Screen<StagesScreen>();
            stages.toGame(1);
            GameplayController race = Race.Run();
            foreach (Cyclist rider in race.PlayerCyclists)
            {
                int place = race.Map.LastGateData.Ranking.IndexOf(rider.AssignedId) + 1;
                // A rider's victory count is 1 only if he won the stage, so every other player
                // rider keeps 0.
                Assert.Equal(place == 1 ? 1 : 0, PlayliveManager.Instance.GetCyclistStatisticsData(rider.Data.StaticData.CyclistId).VictoriesCount);
            }
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.STAGE);

            // Pointing the competition at its last stage before toGame lets the stages screen run
            // that stage itself, with no gameplay; afterwards CurrentEtapeId reads -1.
            competition.CurrentEtapeId = competition.EtapesDataList.Last().StaticData.EtapeId;
            stages.toGame(competition.EtapesDataList.Count);
            Assert.Equal(-1L, competition.CurrentEtapeId);
            foreach (CyclistData rider in competition.PlayerTeam.Cyclists)
            {
                CyclistStatisticData statistics = PlayliveManager.Instance.GetCyclistStatisticsData(rider.StaticData.CyclistId);
                Assert.Equal(1, statistics.CompetitionsParticipationCounts[competition.StaticData.CompetitionId]);
                // The best rank is one plus the number of tour riders with a strictly smaller
                // total time, so two faster riders give 3 and equal times share a place.
                Assert.Equal(competition.TourCyclists.Count(c => c.TotalTime < rider.TotalTime) + 1, statistics.BestCompetitionsRanks[competition.StaticData.CompetitionId]);
            }

            // They are kept: on the next start, a rider's details show his wins and the
            // competition's row with his final place.
            int id = competition.PlayerTeam.Cyclists[0].StaticData.CyclistId;
            CyclistStatisticData kept = PlayliveManager.Instance.GetCyclistStatisticsData(id);
            int wins = kept.VictoriesCount, rank = kept.BestCompetitionsRanks[competition.StaticData.CompetitionId];
            // Restart comes after the values are read, so the details screen must show what was
            // kept across the restart.
            Restart();
            CyclistDetailScreen details = TeamJobsTests.OpenDetails(id);
            Assert.Equal("Victories: " + wins, Text(details, "victoriesLabel"));
            var row = ((System.Collections.Generic.List<CyclistDetailsStatistisTableCell>)Get(details, "cells"))[0];
            Assert.Equal(competition.StaticData.Name, Text(row, "competitionNameLabel"));
            Assert.Equal("Races\n1", Text(row, "participationCountLabel"));
            // The rank text is checked as an ending; for rank 1 it is followed by a closing color
            // tag.
            Assert.EndsWith(Helpers.GetRankText(rank) + (rank == 1 ? "</color>" : ""), Text(row, "bestRankLabel"));
            EngineLoop.Reset();
        }
    }
}
