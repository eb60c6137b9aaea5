/*
 * This screen shows the player's current daily tasks, taken from GameDataManager's
 * DailyTasksOfPlayer. Refresh throws away all rows, rebuilds them, and picks a selection.
 * RowClicked keeps the one selected row and sets the claim button to match it. Claims go through
 * DailyTasksOfPlayer.Claim with the overlay shown, and when its callback runs the whole list is
 * rebuilt again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    /// <summary>
    /// The daily tasks: one row per task of the day; a tap selects a row, and the claim button
    /// takes the reward of the selected task once it is achieved.
    /// </summary>
    public class DailyTasksScreen : AbstractScreen
    {
        [SerializeField] private DailyTasksListRow rowPrefab;
        [SerializeField] private RectTransform rowsParent;
        [SerializeField] private Button claimButton;
        [SerializeField] private GameObject waitingForServerOverlay;
        [SerializeField] private GameObject tutorialGlow;

        /// <summary>
        /// This holds only the rows this screen created, and Refresh destroys and recreates all of
        /// them.
        /// </summary>
        private readonly List<DailyTasksListRow> rows = new List<DailyTasksListRow>();
        private DailyTasksListRow selectedRow;

        public override void TransitionIn()
        {
            // The reset check runs before Refresh, so the rows are built from the tasks as they
            // stand after any reset.
            Singleton<GameDataManager>.Instance.DailyTasksOfPlayer.CheckIfDailyTasksShouldReset();
            Refresh();
            base.TransitionIn();
        }

        public void Refresh()
        {
            foreach (DailyTasksListRow row in rows)
            {
                // Unity destroys these objects at the end of the frame, so the old rows remain
                // until then.
                Destroy(row.gameObject);
            }
            rows.Clear();
            selectedRow = null;
            List<DailyTaskData> tasks = Singleton<GameDataManager>.Instance.DailyTasksOfPlayer.CurrentDailyTasks;
            for (int i = 0; i < tasks.Count; i++)
            {
                DailyTasksListRow row = Instantiate(rowPrefab, rowsParent, false);
                row.Setup(tasks[i], RowClicked, i);
                rows.Add(row);
            }
            // An achieved task is selected first, so its reward is one tap away.
            DailyTasksListRow achieved = rows.Find(r => r.Data.IsAchieved());
            // With no tasks, RowClicked(null) leaves nothing selected and disables the claim
            // button.
            RowClicked(achieved != null ? achieved : rows.Count > 0 ? rows[0] : null);
        }

        private void RowClicked(DailyTasksListRow row)
        {
            selectedRow = row;
            foreach (DailyTasksListRow r in rows)
            {
                // Every row is told whether it is the chosen one, so a null row deselects them
                // all.
                r.Select(r == row);
            }
            if (claimButton != null)
            {
                claimButton.interactable = row != null && row.Data.IsAchieved();
            }
        }

        public void ClaimTapped()
        {
            // Achievement is checked again on tap, in case the task changed after the row was
            // selected.
            if (selectedRow != null && selectedRow.Data.IsAchieved())
            {
                Claim(selectedRow.Data);
            }
        }

        public void ClaimIfThereIsAnythingToClaim()
        {
            // Only the first achieved task in list order is claimed.
            DailyTaskData task = Singleton<GameDataManager>.Instance.DailyTasksOfPlayer.CurrentDailyTasks.Find(t => t.IsAchieved());
            if (task != null)
            {
                Claim(task);
            }
        }

        private void Claim(DailyTaskData task)
        {
            ShowWaitingForServerOverlay(true);
            // The overlay is hidden and the list rebuilt only inside this callback.
            Singleton<GameDataManager>.Instance.DailyTasksOfPlayer.Claim(task, () =>
            {
                ShowWaitingForServerOverlay(false);
                Refresh();
            });
        }

        /// <summary>
        /// The tutorial's task (the first one) counts as achieved, or not.
        /// </summary>
        public void SetTutorialTaskAsDone(bool done)
        {
            List<DailyTaskData> tasks = Singleton<GameDataManager>.Instance.DailyTasksOfPlayer.CurrentDailyTasks;
            if (tasks.Count > 0)
            {
                // This writes the task data directly, for example CurrentAmount 3 for a goal of 3
                // when done, or 0 otherwise. The list is then rebuilt from it.
                tasks[0].CurrentAmount = done ? tasks[0].Goal : 0;
            }
            Refresh();
        }

        public void ShowWaitingForServerOverlay(bool show)
        {
            if (waitingForServerOverlay != null)
            {
                waitingForServerOverlay.SetActive(show);
            }
        }

        public void ShowTutorialGlow(bool show)
        {
            if (tutorialGlow != null)
            {
                tutorialGlow.SetActive(show);
            }
        }
    }
}
