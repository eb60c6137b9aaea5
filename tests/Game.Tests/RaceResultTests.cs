using System;
using System.Linq;
using Selrolor.FenvaLin;
using Selrolor.TdF;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    // A race launched from each mode's screen runs to its end, and its result reaches the mode.
    [Collection("Engine")]
    public class RaceResultTests
    {
        static MultiplayerStateData Multiplayer { get { return GameDataManager.Instance.MultiplayerStateData; } }

        static int SprintPoints(GameplayController race) { return race.PlayerCyclists.Sum(c => c.VirtualSprintPoints - c.Data.SprintPoints); }

        static int MountainPoints(GameplayController race) { return race.PlayerCyclists.Sum(c => c.VirtualMountainPoints - c.Data.MountainPoints); }

        // Runs frames until the server's answer to a fetch has arrived.
        static void Fetch(Action<Action> fetch)
        {
            bool done = false;
            fetch(() => done = true);
            Assert.True(EngineLoop.RunUntil(() => done, 300));
        }

        [Fact]
        public void AWeeklyEventRaceAddsItsVictoryAndPointsToTheEventsJerseyLeaderboards()
        {
            Started("race");
            // The weekly event's screen joins the event and puts the player on its boards.
            Multiplayer.StartEvent(TournamentType.STANDARD);
            MultiEventData weekly = Multiplayer.MultiEventsData[TournamentType.STANDARD];
            weekly.FetchCurrentLeaderboardsAndRanks(weekly.SubmitZeroScores);
            Assert.True(EngineLoop.RunUntil(() => weekly.YellowScore == 0 && weekly.GreenScore == 0 && weekly.PolkaScore == 0, 300));

            Race.Screen<WeeklyEventLaunchStage>(("TournamentType", TournamentType.STANDARD), ("weeklyScreen", Race.Screen<WeeklyScreen>()), ("multiplayerData", Multiplayer)).OnLaunchStage();
            GameplayController race = Race.Run();
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.WEEKLY_EVENT);

            // The boards as the ranks screen reads them.
            int won = Race.BestPlace(race) == 1 ? 1 : 0;
            Fetch(done => weekly.FetchCurrentLeaderboardsAndRanks(done));
            Assert.Equal(new[] { won, SprintPoints(race), MountainPoints(race) }, new[] { weekly.YellowScore, weekly.GreenScore, weekly.PolkaScore });
            EngineLoop.Reset();
        }

        [Fact]
        public void ACompetitionEventRaceSubmitsItsScoresAndCountsAWin()
        {
            Started("race");
            Multiplayer.StartCompetitionEvent();
            CompetitionEventData competition = Multiplayer.CurrentCompetitionEventData;
            competition.FetchCurrentLeaderboardsAndRanks(competition.SubmitZeroScores);
            Assert.True(EngineLoop.RunUntil(() => competition.YellowScore == 0 && competition.GreenScore == 0 && competition.PolkaScore == 0, 300));

            Race.Screen<SpecialEventsScreen>().OnLaunchStage();
            GameplayController race = Race.Run();
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.COMPETITION_EVENT);

            int won = Race.BestPlace(race) == 1 ? 1 : 0;
            Assert.Equal(won, competition.StageVictoriesForDailyGoal);
            Fetch(done => competition.FetchCurrentLeaderboardsAndRanks(done));
            Assert.Equal(new[] { won, SprintPoints(race), MountainPoints(race) }, new[] { competition.YellowScore, competition.GreenScore, competition.PolkaScore });
            EngineLoop.Reset();
        }

        [Fact]
        public void ABikePartsEventRaceScoresItsPoints()
        {
            Started("race");
            Multiplayer.StartBikePartsEvent();
            BikePartsEventData bikeParts = Multiplayer.CurrentBikePartsEventData;

            Race.Screen<BikePartsEventStartScreen>().LetsButtonTapped();
            GameplayController race = Race.Run();
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.BIKE_PARTS_EVENT);

            bool won = Race.BestPlace(race) == 1;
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

            window.LetsButtonTapped();
            Assert.True(Multiplayer.IsPlayingPackEvent);
            GameplayController race = Race.Run();
            Assert.Equal(pack.StaticData.StageEtapeId, race.Map.EtapeData.StaticData.EtapeId);
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.PACK_EVENT);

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
            // The events screen's daily challenge joins it and puts the player on its board.
            Multiplayer.StartDailyChallenge();
            DailyChallengeData challenge = Multiplayer.CurrentDailyChallengeData;
            challenge.FetchCurrentLeaderboardsAndRanks(challenge.SubmitZeroScores);
            Assert.True(EngineLoop.RunUntil(() => challenge.Score == 0, 300));

            Race.Screen<DailyChallengeTeamSelectionScreen>(("dailyChallengeScreenReference", Race.Screen<DailyChallengeScreen>()), ("multiplayerData", Multiplayer)).OnLaunchStage();
            GameplayController race = Race.Run();
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.DAILY_CHALLENGE);

            // The claim screen's reading: the dated board, the player's rank and its reward.
            Fetch(done => challenge.FetchLeaderboardsFromStaticData(() => challenge.FetchCurrentLeaderboardsRanks(done), null));
            Assert.Equal(Race.BestPlace(race) == 1 ? 1 : 0, challenge.Score);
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

            Race.Screen<HeadToHeadLeaguesScreen>().StartGame(rival);
            GameplayController race = Race.Run();
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.HEAD_TO_HEAD);

            bool won = Race.BestPlace(race) == 1;
            int fans = HeadToHeadLeaguesScreen.GetPlayerLeagueStaticData().HeadToHeadMatchFansReward;
            HeadToHeadMatchData match = rival.MatchData;
            Assert.Equal(1, match.MatchesPlayedByPlayerThatStarted);
            Assert.Equal(won ? 1 : 0, match.MatchesWonByPlayerThatStarted);
            Assert.Equal(won ? fans : -fans, match.FansWonOrLostByPlayerThatStarted);
            Assert.False(match.GameplayStartedButNotFinished);
            EngineLoop.Reset();
        }

        // A stage counts each of the player's riders' wins; the competition's last stage (its
        // time trial, simulated from the stages screen) keeps each one's final places.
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
                Assert.Equal(place == 1 ? 1 : 0, PlayliveManager.Instance.GetCyclistStatisticsData(rider.Data.StaticData.CyclistId).VictoriesCount);
            }
            Race.BackToMenu(TDFScreenManager.ScreenToRedirectType.STAGE);

            competition.CurrentEtapeId = competition.EtapesDataList.Last().StaticData.EtapeId;
            stages.toGame(competition.EtapesDataList.Count);
            Assert.Equal(-1L, competition.CurrentEtapeId);
            foreach (CyclistData rider in competition.PlayerTeam.Cyclists)
            {
                CyclistStatisticData statistics = PlayliveManager.Instance.GetCyclistStatisticsData(rider.StaticData.CyclistId);
                Assert.Equal(1, statistics.CompetitionsParticipationCounts[competition.StaticData.CompetitionId]);
                Assert.Equal(competition.TourCyclists.Count(c => c.TotalTime < rider.TotalTime) + 1, statistics.BestCompetitionsRanks[competition.StaticData.CompetitionId]);
            }
            EngineLoop.Reset();
        }
    }
}
