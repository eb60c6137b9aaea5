/*
 * Runs the daily reward strip: picks the reward for each streak day, places them on the entry
 * cards, and works out which day is active and whether it can be claimed. Setup selects the
 * rewards, assigns them to the entries in order, then calls CalculateProgress, which decides
 * claimability from the server-based day count and the player's stored last claim day and streak.
 * Pressing the container opens the reward modal with ClaimDailyReward as its confirm callback.
 * Claiming grants bike parts, a pack or currency through asynchronous calls, whose success
 * handlers record today's day and increase the streak. The day count comes from GetCurrentDay,
 * which stores an hour offset on first use and reuses it afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Selrolor.Playlive.Entities;
using GameAnalyticsSDK;
using UnityEngine.UI;
using TdF.Player;
using Zenject;
using Selrolor.TdF;
using TdF.ResourcesManagement;

public class DailyRewardsContainer : MonoBehaviour
{
    [SerializeField]
    private List<DailyRewardEntry> dailyRewardEntries;
    [SerializeField]
    private Button containerButton;
    [SerializeField]
    private GameObject tutorialGlowing;

    /// <summary>
    /// Extra serialized switch that can keep the button disabled even when a reward is claimable.
    /// </summary>
    [SerializeField]
    bool interactable = true;

    /// <summary>
    /// Keyed by DayInRow, starting at 1, as filled by Setup.
    /// </summary>
    private Dictionary<int, DailyRewardData> dailyRewards;

    /// <summary>
    /// Initializes the daily rewards container. Uses standard daily reward list if the custom argument is null.
    /// Returns true if there is one reward to claim, false otherwise.
    /// </summary>
    public bool Setup(Dictionary<int, DailyRewardData> currentRewards = null)
    {
        bool isAnythingToClaim = false;

        // A null argument falls back to rewards filtered from the game data by player XP.
        dailyRewards = currentRewards == null ? SelectDailyRewardsFromList(GameDataManager.Instance.DailyRewardsList) : currentRewards;

        // With no rewards at all, the container hides itself and Setup returns false.
        if (dailyRewards.Count > 0)
        {
            gameObject.SetActive(true);
            AsignDailyRewardsToUI();
            isAnythingToClaim = CalculateProgress();
        }
        else
        {
            gameObject.SetActive(false);
        }

        return isAnythingToClaim;
    }

    public void OnDailyRewardPressed()
    {
        // Do not allow user to open daily reward dialog if mandatory tutorial is in progress
        if (TutorialController.IsMandatoryTutorialInProgress())
            return;

        // The callback is set before Open, so confirming the modal runs this container's claim.
        ScreenManager.Instance.DailyRewardModal.confirmCallback = new Action(ClaimDailyReward);
        ScreenManager.Instance.DailyRewardModal.setData(dailyRewards, GetClampedDayInRow(PlayerProfile.Instance.GetDaysInRow_DailyReward()));
        ScreenManager.Instance.DailyRewardModal.Open();
    }

    public DailyRewardEntry GetActiveDayEntry(int activeDay)
    {
        // Clamps the index into range: activeDay 0 maps to entry 0, and activeDay 10 with seven
        // entries maps to entry 6.
        return dailyRewardEntries[Mathf.Clamp(activeDay - 1, 0, dailyRewardEntries.Count - 1)];
    }

    /// <summary>
    /// Selects daily rewards which are possible to claim on current profile XP
    /// </summary>
    public static Dictionary<int, DailyRewardData> SelectDailyRewardsFromList(List<DailyRewardData> rewardsData)
    {
        // For each DayInRow, keeps the entry with the highest XpRequired that the player has
        // reached. For example, with day 1 entries needing 0 and 500 XP, a player at 600 XP gets
        // the 500 entry and a player at 300 XP gets the 0 entry. On equal XP the first one seen
        // stays. Null or empty input yields an empty dictionary.
        var selectedDailyRewards = new Dictionary<int, DailyRewardData>();

        var playerXp = PlayerProfile.Instance.GetXP();

        if (rewardsData != null && rewardsData.Count > 0)
        {
            for (int i = 0; i < rewardsData.Count; i++)
            {
                if (rewardsData[i].XpRequired <= playerXp)
                {
                    if (selectedDailyRewards.ContainsKey(rewardsData[i].DayInRow))
                    {
                        if (selectedDailyRewards[rewardsData[i].DayInRow].XpRequired < rewardsData[i].XpRequired)
                        {
                            selectedDailyRewards[rewardsData[i].DayInRow] = rewardsData[i];
                        }
                    }
                    else
                    {
                        selectedDailyRewards.Add(rewardsData[i].DayInRow, rewardsData[i]);
                    }
                }
            }
        }

        return selectedDailyRewards;
    }

    private void AsignDailyRewardsToUI()
    {
        // Entry index i shows reward day i+1. Entries without a reward for their day are hidden.
        for (int i = 0; i < dailyRewardEntries.Count; i++)
        {
            if (dailyRewards.ContainsKey(i + 1))
            {
                dailyRewardEntries[i].gameObject.SetActive(true);
                dailyRewardEntries[i].Setup(dailyRewards[i + 1]);
            }
            else
            {
                dailyRewardEntries[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// This flag decides if it's time to active a new daily reward or not, without looking at state of the current one (claimed or not)
    /// </summary>
    public bool AnythingToClaim()
    {
        // Until server time has been fetched, nothing is claimable.
        if (ServerTime.IsUpdated)
        {
            var lastDayWithReward = PlayerProfile.Instance.GetDayOfLastDailyReward();
            // Example: last claim on day 100 and today is day 102 gives 2. The streak resets to 1
            // and the call returns true. If today is day 100, the result is 0 and the call returns
            // false.
            var newRewardDay = GetCurrentDay() - lastDayWithReward;

            if (newRewardDay > 1)
            {
                // Side effect: this reset happens on every call that finds a gap of more than one
                // day, including the repeated calls from SetActiveDayCell.
                PlayerProfile.Instance.SetDaysInRow_DailyReward(1, false);
            }

            return newRewardDay > 0;
        }

        return false;
    }

    private bool CalculateProgress()
    {
        // When claimable, the stored streak value is the day to claim. Otherwise the previous
        // value is the day that was already claimed, because a successful claim increases the
        // streak.
        if (AnythingToClaim())
        {
            SetActiveDayCell(PlayerProfile.Instance.GetDaysInRow_DailyReward());
            containerButton.interactable = true;
        }
        else
        {
            SetActiveDayCell(PlayerProfile.Instance.GetDaysInRow_DailyReward() - 1);
            containerButton.interactable = false;
        }

        containerButton.interactable = containerButton.interactable && interactable;

        if (tutorialGlowing != null)
        { // Tutorial glowing should only be displayed when there is a reward to claim, mandatory tutorial has been completed and DailyReward tutorial wasn't completed yet
            // Requires the mandatory tutorial to be finished, the profile to allow the glow, and
            // the button to be interactable.
            tutorialGlowing.SetActive(!TutorialController.IsMandatoryTutorialInProgress() && PlayerProfile.Instance.ShouldTutorialGlowingBeShown() && containerButton.interactable);
        }

        return containerButton.interactable; // Should return true when there is anything to claim AND the container is interactable
    }

    private void SetActiveDayCell(int dayInRow)
    {
        dayInRow = GetClampedDayInRow(dayInRow);

        var isActiveDay = false;
        var isClaimed = false;

        for (int i = 0; i < dailyRewardEntries.Count; i++)
        {
            // Example with dayInRow 3: entries 0 and 1 are claimed, entry 2 is active and counts
            // as claimed only if nothing can be claimed, and entry 3 is tomorrow. With dayInRow 7,
            // tomorrow wraps to entry 0. With dayInRow 0, no entry is active and entry 0 is
            // tomorrow.
            isActiveDay = i + 1 == dayInRow;
            var isActiveDayTomorrow = dayInRow >= 7 ? i == 0 : i == dayInRow;
            isClaimed = i + 1 < dayInRow;
            if (isActiveDay)
                isClaimed = !AnythingToClaim();
            dailyRewardEntries[i].SetState(isActiveDay, isClaimed, isActiveDayTomorrow);
        }
    }

    public static int GetClampedDayInRow(int dayInRow)
    {
        // Maps any streak onto days 1–7: 5 gives 5, 7 gives 7, 8 gives 1, 14 gives 7 and 15 gives
        // 1. Values of 7 or less pass through unchanged.
        var mod = dayInRow % 7;
        return dayInRow <= 7 ? dayInRow : (mod == 0 ? 7 : mod);
    }

    /// <summary>
    /// Returns number of days from day zero
    /// </summary>
    public static int GetCurrentDay()
    {
        // Try calculating time zone modifier once. This value doesn't need to be updated, because
        // the daily reward tracking resets every day and there is no situation where you'd be able to
        // change timezones during dialy reward running (for a week). Even if timezone changes, it
        // shouldn't modifie amout of days since last claim
        var timeZoneModifier = DateTime.Now - DateTime.UtcNow;
        // int.MinValue in the profile means no offset has been stored yet. The offset is saved as
        // whole hours, so a +5:30 zone is stored as 5.
        if (PlayerProfile.Instance.GetTimeZoneModifier() == int.MinValue)
        {
            PlayerProfile.Instance.SetTimeZoneModifier((int) timeZoneModifier.TotalHours);
        }
        else
        {
            timeZoneModifier = new TimeSpan(PlayerProfile.Instance.GetTimeZoneModifier(), 0, 0);
        }

        // Counts whole days since DateTime.MinValue after shifting server time by the stored hour
        // offset. The cast truncates, so the count increases at the shifted midnight.
        TimeSpan ts = ServerTime.Now - DateTime.MinValue;
        ts += timeZoneModifier;
        return (int)ts.TotalDays;
    }

    private void ClaimDailyReward()
    {
        if (AnythingToClaim())
        {
            var collectedBikeParts = new List<BikePartItemReward>();
            // The clamped streak day must exist as a key in dailyRewards for this lookup to
            // succeed.
            int dayInRow = GetClampedDayInRow(PlayerProfile.Instance.GetDaysInRow_DailyReward());
            DailyRewardData rewardData = dailyRewards[dayInRow];

            // Only the first matching type is granted, checked in the order bike parts, pack,
            // currency.
            if (rewardData.isBikeParts)
            {
                var itemsCollection = rewardData.GenerateBikeParts();
                GiveRewards(itemsCollection);
                foreach (var item in itemsCollection)
                {
                    var itemName = item.Key;
                    var itemCount = (int) item.Value;

                    var srcItem = ItemDatabase.Instance.GetItem(itemName);
                    // Skips items that are missing from the database or are not bike parts, so the
                    // popup lists only known bike parts.
                    if (srcItem == null) continue;
                    if (srcItem as BikePartItem == null) continue;
                    var bikeItem = srcItem as BikePartItem;
                    collectedBikeParts.Add(new BikePartItemReward(bikeItem, itemCount));
                }
            }
            else if (rewardData.isPack)
            {
                GivePack(rewardData);
            }
            else if (rewardData.isCurrency)
            {
                GiveRewards(rewardData.GenerateCurrency());
            }

            // The extra reward is claimed in this same call, without waiting for the asynchronous
            // grant above to finish.
            var extraBikeParts = rewardData.ClaimExtraReward();
            if (extraBikeParts != null && extraBikeParts.Count > 0)
            {
                collectedBikeParts.AddRange(extraBikeParts);
            }

            if (collectedBikeParts != null && collectedBikeParts.Count > 0)
            {
                ScreenManager.Instance.BikePartsReceivedInfoPopup.Setup(collectedBikeParts);
            }
        }
    }

    private void GiveRewards(ItemsCollection itemsCollection)
    {
        ((ScreenManager.Instance as TDFScreenManager).DailyTasksScreen as DailyTasksScreen).ShowWaitingForServerOverlay(true);

        // Sends one analytics source event per item, with underscores removed from the item key.
        if (itemsCollection != null && itemsCollection.Count > 0)
        {
            foreach (KeyValuePair<string, uint> pair in itemsCollection)
            {
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, pair.Key.Replace("_", string.Empty), pair.Value, "Reward", "DailyReward");
            }
        }

        // The overlay shown above is hidden on every outcome below. On a failed add, the modal's
        // claim button is also restored so the player can retry.
        PlayerInventory.Instance.AddItems(itemsCollection, (bool itemsAdded) =>
        {
            if (itemsAdded)
            {
                PlayerProfile.Instance.UpdateProfile(() =>
                {
                    // The claim day is recorded before the streak increases. The next
                    // AnythingToClaim call compares today against this recorded day.
                    PlayerProfile.Instance.SetDayOfLastDailyReward(GetCurrentDay(), false);
                    PlayerProfile.Instance.SetDaysInRow_DailyReward(PlayerProfile.Instance.GetDaysInRow_DailyReward() + 1, true);
                    PlayerInventory.Instance.LoadPlayerInventory(() =>
                    {
                        ((ScreenManager.Instance as TDFScreenManager).DailyTasksScreen as DailyTasksScreen).ShowWaitingForServerOverlay(false);
                        (ScreenManager.Instance as TDFScreenManager).topUI.refresh();
                    }, 
                    (Exception ex) =>
                    {
                        ((ScreenManager.Instance as TDFScreenManager).DailyTasksScreen as DailyTasksScreen).ShowWaitingForServerOverlay(false);
                        (ScreenManager.Instance as TDFScreenManager).topUI.refresh();
                    });
                }, null);
            }
            else
            {
                ((ScreenManager.Instance as TDFScreenManager).DailyTasksScreen as DailyTasksScreen).ShowWaitingForServerOverlay(false);
                ScreenManager.Instance.DailyRewardModal.StopLoadingAndRestoreButton();
            }
        },
        (Exception ex) =>
        {
            ((ScreenManager.Instance as TDFScreenManager).DailyTasksScreen as DailyTasksScreen).ShowWaitingForServerOverlay(false);
            ScreenManager.Instance.DailyRewardModal.StopLoadingAndRestoreButton();
        });
    }

    private void GivePack(DailyRewardData rewardData)
    {
        // On success, records the claim the same way as GiveRewards, then recalculates the strip
        // and closes the modal. On failure, only the modal's button is restored.
        PacksController.GiveCyclistPack(rewardData.packName, true, null,
        (bool success) =>
        {
            if (success)
            {
                PlayerProfile.Instance.SetDayOfLastDailyReward(GetCurrentDay(), false);
                PlayerProfile.Instance.SetDaysInRow_DailyReward(PlayerProfile.Instance.GetDaysInRow_DailyReward() + 1, true);
                CalculateProgress();
                ScreenManager.Instance.DailyRewardModal.Close();
            }
            else
            {
                ScreenManager.Instance.DailyRewardModal.StopLoadingAndRestoreButton();
            }
        },  callCallbackOnlyAfterFinishingOpening: false, rewardSourceAnalyticEvent: "DailyReward");
    }

    /// <summary>
    /// Asks every entry to reload its extra reward display. This is skipped when the entry list is
    /// unassigned.
    /// </summary>
    public void RefreshExtraRewards()
    {
        if (dailyRewardEntries != null)
        {
            for (int i = 0; i < dailyRewardEntries.Count; i++)
            {
                dailyRewardEntries[i].RefreshExtraReward();
            }
        }
    }
}
