using System;
using System.Linq;
using Selrolor.FenvaLin;
using Selrolor.Playlive.Entities;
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
    /// The daily tasks, the daily challenge, the wheel of fortune and the events' screens as the
    /// menu scene holds them: their taps, their claims, and what a mistake is refused.
    /// </summary>
    [Collection("Engine")]
    public class DailyAndEventJobsTests : IDisposable
    {
        readonly string previousHome = Started("dailyandevents");

        public void Dispose()
        {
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
    }
}
