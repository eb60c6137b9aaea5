using System;
using System.Linq;
using Selrolor.FenvaLin;
using Selrolor.Playlive.Entities;
using Selrolor.TdF;
using Selrolor.WheelOfFortune;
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
    /// The daily tasks, the daily challenge, the wheel of fortune and the events' screens as the
    /// menu scene holds them: their taps, their claims, and what a mistake is refused.
    /// </summary>
    [Collection("Engine")]
    public class DailyAndEventJobsTests : IDisposable
    {
        readonly string previousHome = Started("dailyandevents");

        public void Dispose()
        {
            ServerTime.InvalidateServerTime();
            End(previousHome);
        }

        static MultiplayerStateData Multiplayer { get { return GameDataManager.Instance.MultiplayerStateData; } }

        // The day's tasks: collecting coins fills the coins task; its reward is claimed from the
        // task list once achieved, not before.
        [Fact]
        public void ADailyTaskProgressesAndItsRewardIsClaimed()
        {
            TDFScreenManager screens = Menu();
            var tasks = Fill(Screen<DailyTasksScreen>(new GameObject("DailyTasksCanvas"), "DailyTasksScreen"));
            screens.DailyTasksScreen = tasks;
            Button claim = (Button)Get(tasks, "claimButton");
            tasks.TransitionIn();
            DailyTaskData coins = GameDataManager.Instance.DailyTasksOfPlayer.CurrentDailyTasks.Single(t => t.DailyTaskType == DailyTaskType.COLLECT_X_SOFT);
            Func<DailyTasksListRow> row = () => ((RectTransform)Get(tasks, "rowsParent")).GetComponentsInChildren<DailyTasksListRow>().SingleOrDefault(r => r.Data == coins);
            Assert.Equal("0/1000", ((TextMeshProUGUI)Get(row(), "stateLabel")).text);
            int hard = PlayerInventory.Instance.HardCurrencyAmount;
            Assert.False(claim.interactable);
            tasks.ClaimTapped();
            EngineLoop.RunFrames(30);
            Assert.Equal(hard, PlayerInventory.Instance.HardCurrencyAmount);

            // 1000 coins given, as every reward gives them.
            bool added = false;
            PlayerInventory.Instance.AddItems(new ItemsCollection { { "C_SOFT", 1000 } }, ok => added = ok);
            Assert.True(EngineLoop.RunUntil(() => added, 300));
            tasks.TransitionIn();
            EngineLoop.RunFrames(1);
            Assert.Equal("1000/1000", ((TextMeshProUGUI)Get(row(), "stateLabel")).text);
            Assert.True(claim.interactable);
            tasks.ClaimTapped();
            Assert.True(EngineLoop.RunUntil(() => row() == null, 300));
            RewardsConfigStaticData reward = GameDataManager.Instance.RewardConfigStaticDataList.Find(r => r.Id == coins.RewardId);
            Assert.Equal(hard + reward.HardAmount, PlayerInventory.Instance.HardCurrencyAmount);
        }

        // A stage launched counts a participation: the first tier's reward shows on the
        // challenge's screen and its claim gives its coins.
        [Fact]
        public void TheDailyChallengesParticipationRewardIsClaimed()
        {
            TDFScreenManager screens = Menu();
            Multiplayer.StartDailyChallenge();
            DailyChallengeData challenge = Multiplayer.CurrentDailyChallengeData;
            DailyChallengeScreen screen = EventScreens.DailyChallenge(screens);
            var launch = (DailyChallengeTeamSelectionScreen)Get(screen, "teamSelectionWithParticipationRewards");
            var claims = (GameObject[])Get(launch, "claimButtons");
            EngineLoop.RunFrames(2);
            Assert.False(claims[0].activeSelf);

            // What the launch button does before the race (the race is RaceResultTests').
            Multiplayer.LaunchDailyChallenge();
            screen.Setup();
            EngineLoop.RunFrames(2);
            Assert.True(claims[0].activeSelf);
            int soft = PlayerInventory.Instance.SoftCurrencyAmount;
            launch.OnRewardClaim();
            Assert.True(EngineLoop.RunUntil(() => challenge.ParticipationRewardsClaimed == 1, 300));
            Assert.Equal(soft + challenge.StaticData.ParticipationRewards[0].SoftCurrencyReward, PlayerInventory.Instance.SoftCurrencyAmount);
            Assert.False(claims[0].activeSelf);
        }

        // A stage won, then the challenge over (its rewards open 15 minutes after its end): the
        // events screen's window shows the rank and its reward, and the claim gives them and
        // ends the challenge.
        [Fact]
        public void TheDailyChallengesRankRewardIsClaimedAfterItEnds()
        {
            Menu();
            Multiplayer.StartDailyChallenge();
            DailyChallengeData challenge = Multiplayer.CurrentDailyChallengeData;
            challenge.FetchCurrentLeaderboardsAndRanks(challenge.SubmitZeroScores);
            Assert.True(EngineLoop.RunUntil(() => challenge.Score == 0, 300));
            challenge.SubmitScores(1);
            Assert.True(EngineLoop.RunUntil(() => challenge.Score == 1, 300));
            Clock.Pass(challenge.StaticData.EndTime.AddMinutes(16) - ServerTime.Now);

            GameObject canvas = Inactive("EventsCanvas");
            var controller = (DailyChallengeController)Get(Fill(Child<EventsScreen>(canvas, "EventsScreen")), "dailyChallengeController");
            var claim = (DailyChallengeClaimRewardScreen)Get(controller, "ClaimRewards_LVL1");
            GameObject prefabs = Inactive("Prefabs");
            SetField(claim, "bikePartsRewardPrefab", Fill(Child<BikePartRewardViewWithLevel>(prefabs, "BikePartReward")).gameObject);
            SetField(Get(controller, "StartScreen_LVL1"), "bikePartsRewardPrefab", Fill(Child<BikePartRewardUI>(prefabs, "BikePartRewardIcon")).gameObject);
            Button claimButton = claim.ClaimButtonText.transform.parent.gameObject.AddComponent<Button>();
            canvas.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => claimButton.interactable, 300));
            Assert.True(claim.gameObject.activeSelf);
            Assert.StartsWith("1<", claim.Rank.text);
            int hard = PlayerInventory.Instance.HardCurrencyAmount;
            int parts = BikeManager.Instance.GetTotalAmountOfBikeParts();
            int won = int.Parse(claim.Reward.text);
            Assert.True(won > 0);

            controller.ClaimEventReward();
            Assert.True(EngineLoop.RunUntil(() => Multiplayer.CurrentDailyChallengeData == null, 300));
            Assert.Equal(hard + won, PlayerInventory.Instance.HardCurrencyAmount);
            Assert.Equal(parts + challenge.SelectedBikeRewards.Sum(p => p.Quantity), BikeManager.Instance.GetTotalAmountOfBikeParts());
            // No challenge runs any more: the menus start again on the main screen.
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Globals.OUTGAME_SCENE_NAME, 300));
        }

        // After the day's free spin the wheel costs a spin token: without one the spin is
        // refused (the store does not sell one unpaid); with one, the spin takes it.
        [Fact]
        public void APaidSpinTakesASpinToken()
        {
            WheelOfFortuneScreen screen = EventScreens.Wheel(Menu());
            var wheel = screen.GetComponent<WheelOfFortune>();
            // The day's free spin taken, as a spin records it.
            new WoFDateProvider().SetDateOfLastSpinUTC(ServerTime.Now, () => { });
            new WoFSpinTokenHandler().SetNumberOfSpinsPerformedToday(1, () => { });
            screen.TransitionIn();
            Assert.Equal(1, wheel.GetCurrentConfiguration().PriceInTokens);

            screen.OnSpinButtonPressed();
            EngineLoop.RunFrames(60);
            Assert.False(wheel.IsRotationStarted());

            Grant(new ItemsCollection { { "SPIN_TOKEN", 1 } });
            screen.OnSpinButtonPressed();
            Assert.True(EngineLoop.RunUntil(wheel.IsRotationStarted, 300));
            Assert.Equal(0, WoFSpinTokenHandler.GetAmountOfSpinTokens());
            Assert.Equal(2, new WoFSpinTokenHandler().GetNumberOfSpinsPerformedToday());
            Assert.True(EngineLoop.RunUntil(wheel.IsRotationFinished, 2000));
            Assert.NotNull(wheel.GetWonReward());
        }
    }

    /// <summary>
    /// The player's stamina as a launch checks it: spent down below a cost, given back as a
    /// reward gives it.
    /// </summary>
    static class Stamina
    {
        static PlayerStateData Player { get { return GameDataManager.Instance.PlayerStateData; } }

        public static void LeaveBelow(int cost)
        {
            Player.ConsumeTourTicket(Player.TourTickets - cost + 1);
            Assert.Equal(cost - 1, Player.TourTickets);
        }

        // Returns the stamina the player then has.
        public static int Give(int amount)
        {
            Player.RefillTourTickets(amount);
            return Player.TourTickets;
        }
    }

    /// <summary>
    /// The events' screens as the menu scene holds them, switched on, with the modals they open.
    /// </summary>
    static class EventScreens
    {
        // A screen's participation bar draws on its own image.
        static void Bar(Component screen, string field)
        {
            ((Component)Get(screen, field)).gameObject.AddComponent<Image>();
        }

        // The daily challenge's screen (its tutorial not running), the screen manager's.
        public static DailyChallengeScreen DailyChallenge(TDFScreenManager screens)
        {
            Modal<NotEnoughStaminaModalController>("NotEnoughStaminaModal");
            GameObject canvas = Inactive("DailyChallengeCanvas");
            var screen = Fill(Screen<DailyChallengeScreen>(canvas, "DailyChallengeScreen"));
            ((Component)Get(screen, "dailyChallengeTutorialScenario")).gameObject.SetActive(false);
            var ranks = (DailyChallengeMyRankScreen)Get(screen, "myRanksAndLeaderboards");
            SetField(ranks, "bikePartsRewardPrefab", Fill(Child<BikePartRewardUI>(canvas, "BikePartReward")).gameObject);
            SetField(ranks, "rankingRowPrefab", Fill(Child<RankingDetailContainer>(canvas, "RankingRow")).gameObject);
            var launch = (DailyChallengeTeamSelectionScreen)Get(screen, "teamSelectionWithParticipationRewards");
            // Its reference to the screen is the screen (Fill made one of its own).
            UnityEngine.Object.DestroyImmediate(((Component)Get(launch, "dailyChallengeScreenReference")).transform.parent.gameObject);
            SetField(launch, "dailyChallengeScreenReference", screen);
            Bar(launch, "participationBar");
            screens.DailyChallengeScreen = screen;
            canvas.SetActive(true);
            return screen;
        }

        // The wheel of fortune's screen, set up as the screen manager's start does, then shown.
        public static WheelOfFortuneScreen Wheel(TDFScreenManager screens)
        {
            var screen = Fill(Screen<WheelOfFortuneScreen>(Inactive("WheelCanvas"), "WheelOfFortuneScreen"), 5);
            // The wheel holds a slice for each reward, made from its prefab; the screen's curves.
            var ui = (WoFScreenUIHandler)Get(screen, "UIHandler");
            SetField(Get(ui, "WheelView"), "RewardsEntries", new System.Collections.Generic.List<WoFRewardEntry>());
            foreach (string curve in new[] { "BgGlowAnimation", "TitleColorAnimation", "ClaimButtonSizeAnimation" })
                SetField(ui, curve, AnimationCurve.Linear(0f, 1f, 1f, 1f));
            screens.WheelOfFortuneScreen = screen;
            screen.Init();
            screen.transform.parent.gameObject.SetActive(true);
            screen.TransitionIn();
            return screen;
        }

        // The random draw of the next spin set to land on the slice (draws run from 0 to 100
        // over the slices' probabilities in order).
        public static void NextDrawOn(WoFConfiguration wheel, WoFReward slice)
        {
            float from = wheel.RewardsList.TakeWhile(r => r != slice).Sum(r => r.Probability);
            int seed = Enumerable.Range(0, 10000).First(s =>
            {
                UnityEngine.Random.InitState(s);
                float draw = UnityEngine.Random.Range(0f, 100f);
                return draw > from && draw <= from + slice.Probability;
            });
            UnityEngine.Random.InitState(seed);
        }
    }

    /// <summary>
    /// The game's clock (ServerTime, synced with the server's) moved on, as time passing would.
    /// </summary>
    static class Clock
    {
        public static void Pass(TimeSpan span)
        {
            var synced = typeof(ServerTime).GetField("syncedUtc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Assert.True(ServerTime.IsUpdated);
            synced.SetValue(null, (DateTime)synced.GetValue(null) + span);
        }
    }
}
