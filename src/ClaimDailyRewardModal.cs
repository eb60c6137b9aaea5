/*
 * Shows the daily reward modal. It fills in the claim message and the inducement text, lets the
 * player pick one of three extra reward slots for the current day, and swaps the confirm button
 * for a loader while a claim runs. Slot clicks write the choice to the DailyReward service, and
 * RefreshSlots reads it back from there, so the service holds the selection rather than this
 * class. Extra slot amounts come from the reward entry for the clamped days-in-row count, while
 * icons depend on each slot's reward id. Open reads rewardsContainer.AnythingToClaim, so the
 * button label reflects whatever setData last passed to rewardsContainer.Setup.
 */
using System.Collections.Generic;
using Selrolor.TdF;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TdF.Localization;
using TdF.ResourcesManagement;
using TdF.ResourcesManagement.Loading;
using TdF.Player;

public class ClaimDailyRewardModal : AbstractModalController
{
	[SerializeField]
	private GameObject loader;
    [SerializeField]
    private TextMeshProUGUI buttonLabel;
	[SerializeField]
	private TextMeshProUGUI Message;
	[SerializeField]
	private TextMeshProUGUI Inducement;
    [SerializeField]
    private DailyRewardsContainer rewardsContainer;
	[SerializeField]
	private List<Transform> extraParents;
	[SerializeField]
	private List<TextMeshProUGUI> extraQuantities;
	[SerializeField]
	private List<TextMeshProUGUI> extraBikePartLevels;
	[SerializeField]
	private List<Image> extraIcons;
    [SerializeField]
    private List<GameObject> selectedStates;
    [SerializeField]
    private Sprite softIcon;
    [SerializeField]
    private Sprite hardIcon;
    [SerializeField]
    private Sprite bikeIcon;
    [SerializeField]
    private Sprite booster1Icon;
    [SerializeField]
    private Sprite booster2Icon;
    [SerializeField]
    private Sprite booster3Icon;

	private bool thinking = false;

	public override void Open(Object param = null)
	{
		base.Open(param);
		// Resets the loading state that onConfirm may have left, so a reopened modal shows its
		// button rather than the loader.
		confirmButton.gameObject.SetActive(true);
		loader.SetActive(false);
		RefreshSlots();
        // The label asks to claim while the container still has a reward to take; otherwise the
        // button only closes the modal.
        buttonLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString(rewardsContainer.AnythingToClaim() ? "ID_CLAIM" : "ID_CLOSE");
	}

	public override void onConfirm()
	{
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        // The button is hidden before confirmCallback runs so it cannot be pressed again during
        // the claim; StopLoadingAndRestoreButton undoes this swap.
        thinking = true;
        confirmButton.gameObject.SetActive(false);
        loader.SetActive(true);
        confirmCallback();
        // The step is marked done and the modal closed as soon as the callback returns, whatever
        // the callback did.
        Singleton<PlayerProfile>.Instance.SetStepDone("DailyRewardClaimed");
        ScreenManager.Instance.DailyRewardModal.Close();
	}

    public void StopLoadingAndRestoreButton()
    {
        thinking = false;
        confirmButton.gameObject.SetActive(true);
        loader.SetActive(false);
    }

    internal void setData(Dictionary<int, DailyRewardData> currentRewards, int dayInRow)
    {
        // Setup runs first because the next line asks the container whether anything is left to
        // claim.
        rewardsContainer.Setup(currentRewards);
        // When nothing is left to claim, today's reward is already taken and the message names the
        // previous day's instead: with dayInRow 3 and nothing to claim, the text for day 2 is
        // shown.
        this.Message.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_DAILY_REWARDS_POPUP_MESSAGE") + " " + GetRewardText(currentRewards, rewardsContainer.AnythingToClaim() ? dayInRow : dayInRow - 1);
		// Day counts of 7 or more switch to the second inducement string.
		this.Inducement.text = Singleton<LocalizationManager>.Instance.GetLocalizedString(dayInRow < 7 ? "ID_DAILY_REWARDS_POPUP_INDUCEMENT" : "ID_DAILY_REWARDS_POPUP_INDUCEMENT_2");
    }

	private string GetRewardText(Dictionary<int, DailyRewardData> currentRewards, int dayInRow)
	{
		// Any day without its own entry uses the day 7 entry, so a streak of 9 shows day 7's
		// reward; for such days the dictionary must hold key 7.
		DailyRewardData reward = currentRewards.ContainsKey(dayInRow) ? currentRewards[dayInRow] : currentRewards[7];

		string text = string.Empty;
		if (reward != null)
		{
			if (reward.isBikeParts)
			{
				text = reward.bikePartsAmount + " " + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_BIKE_PARTS");
			}
			else if (reward.isCurrency)
			{
                // Only the larger amount is shown, labelled with its currency: soft 0 and hard 50
                // give 50 hard, and a tie such as 100 and 100 counts as soft because the
                // comparison is strict.
                text = Mathf.Max(reward.softCurrency, reward.hardCurrency) + " " + Singleton<LocalizationManager>.Instance.GetLocalizedString(reward.softCurrency < reward.hardCurrency ? "ID_SHOP_HARD_CURRENCY" : "ID_SHOP_SOFT_CURRENCY");
			}
			else if (reward.isPack)
			{
                text = Singleton<LocalizationManager>.Instance.GetLocalizedString(reward.packName);	
			}
		}

		// A null entry, or a reward of none of the three kinds, yields an empty string.
		return text;
	}

	/// <summary>
	/// Button handlers for the three extra slots; slot ids run from 1 to 3, matching the values
	/// RefreshSlots compares the stored selection against.
	/// </summary>
	public void Slot1Clicked()
	{
		SlotSelected(1);
	}

	public void Slot2Clicked()
	{
		SlotSelected(2);
	}

	public void Slot3Clicked()
	{
		SlotSelected(3);
	}

	public void SlotSelected(int slotId)
	{
		// The choice is stored for the current day in the DailyReward service, and RefreshSlots
		// then redraws from that stored state.
		Singleton<ServiceLocator>.Instance.DailyReward.SetExtraRewardForDay(DailyRewardsContainer.GetCurrentDay(), slotId);
		RefreshSlots();
	}

	private void RefreshSlots()
	{
		DailyExtraRewardData extraData = Singleton<ServiceLocator>.Instance.DailyReward.GetExtraRewardDataForDay(DailyRewardsContainer.GetCurrentDay());
		// With no extra data for today, every slot uses reward id 0 and bike part level 0.
		int extraSlot1 = extraData != null ? extraData.Slot1RewardId : 0;
		int extraSlot2 = extraData != null ? extraData.Slot2RewardId : 0;
		int extraSlot3 = extraData != null ? extraData.Slot3RewardId : 0;
		int selectedBikePartLevel = extraData != null ? extraData.SelectedBikePartLevel : 0;

		// Amounts come from the reward entry for the player's clamped days-in-row count, not from
		// the current day used for the slot data.
		DailyRewardData data = GetCurrencyDailyReward();

		// Each list is indexed 0 to 2, so every serialized list needs at least three entries in
		// slot order.
		extraQuantities[0].text = "+" + data.GetExtraRewardAmount(extraSlot1);
		extraQuantities[1].text = "+" + data.GetExtraRewardAmount(extraSlot2);
		extraQuantities[2].text = "+" + data.GetExtraRewardAmount(extraSlot3);

		HandleIcon(extraIcons[0], extraBikePartLevels[0], data.IsHardExtraReward(extraSlot1), data.IsSoftExtraReward(extraSlot1), data.IsBikeExtraReward(extraSlot1), data.GetBoosterExtraRewardType(extraSlot1), extraSlot1, selectedBikePartLevel);
		HandleIcon(extraIcons[1], extraBikePartLevels[1], data.IsHardExtraReward(extraSlot2), data.IsSoftExtraReward(extraSlot2), data.IsBikeExtraReward(extraSlot2), data.GetBoosterExtraRewardType(extraSlot2), extraSlot2, selectedBikePartLevel);
		HandleIcon(extraIcons[2], extraBikePartLevels[2], data.IsHardExtraReward(extraSlot3), data.IsSoftExtraReward(extraSlot3), data.IsBikeExtraReward(extraSlot3), data.GetBoosterExtraRewardType(extraSlot3), extraSlot3, selectedBikePartLevel);
       

        int slot = Singleton<ServiceLocator>.Instance.DailyReward.GetExtraRewardSelectedSlotForDay(DailyRewardsContainer.GetCurrentDay());

        // Only the slot equal to the stored selection is highlighted and enlarged to 1.1; the
        // others shrink to 0.88, and a stored value outside 1 to 3 leaves all three at 0.88.
        selectedStates[0].SetActive(slot == 1);
		selectedStates[1].SetActive(slot == 2);
		selectedStates[2].SetActive(slot == 3);

		extraParents[0].localScale = slot == 1 ? new Vector3(1.1f, 1.1f, 1.1f) : new Vector3(0.88f, 0.88f, 0.88f);
		extraParents[1].localScale = slot == 2 ? new Vector3(1.1f, 1.1f, 1.1f) : new Vector3(0.88f, 0.88f, 0.88f);
		extraParents[2].localScale = slot == 3 ? new Vector3(1.1f, 1.1f, 1.1f) : new Vector3(0.88f, 0.88f, 0.88f);

		rewardsContainer.RefreshExtraRewards();
	}

	private DailyRewardData GetCurrencyDailyReward()
	{
        var dayInRow = DailyRewardsContainer.GetClampedDayInRow(Singleton<PlayerProfile>.Instance.GetDaysInRow_DailyReward());

        var rewardsList = DailyRewardsContainer.SelectDailyRewardsFromList(Singleton<GameDataManager>.Instance.DailyRewardsList);

		// Returns null when no list is selected or the list has no entry for the clamped day
		// count.
		return (rewardsList != null && rewardsList.ContainsKey(dayInRow)) ? rewardsList[dayInRow] : null;
	}

	private void HandleIcon(Image image, TextMeshProUGUI labelBike, bool hard, bool soft, bool bike, int booster, int slotRewardId, int bikePartLevel)
	{
		// The bike level label's parent is shown only for bike part rewards.
		labelBike.transform.parent.gameObject.SetActive(bike);

		if (bike)
		{
			// The slot's reward id is passed for all three arguments of GetBikePartType, and the
			// part whose Level equals the stored level supplies the sprite.
			var itemType = DailyRewardData.GetBikePartType(slotRewardId, slotRewardId, slotRewardId);
			var item = Singleton<ItemDatabase>.Instance.GetBikePartList(itemType).Find(b => b.Level == bikePartLevel);
			if (item != null)
			{
				SpriteLoader.LoadSprite(image, item.BundleName, item.ImageName);
			}
			else
			{
				// With no part at that level, a generic sprite from the bike parts bundle is
				// loaded instead.
				SpriteLoader.LoadSprite(image, "bike-parts-gfx", "genericBikePart");
			}

			// The level is shown above a second line, so level 3 reads 3 and then lvl.
			labelBike.text = bikePartLevel + "\nlvl";
		}
		else
		{
	        // softIcon is set first so that a non-bike reward matching no branch, such as a
	        // booster type other than 0, 1 or 2, still shows an icon; hard is checked before soft,
	        // then the booster type.
	        image.sprite = softIcon;
			if (hard)
			{
                image.sprite = hardIcon;
			}
			else if (soft)
			{
                image.sprite = softIcon;
			}
			else if (booster == 0)
			{
				image.sprite = booster1Icon;
			}
			else if (booster == 1)
			{
				image.sprite = booster2Icon;
			}
			else if (booster == 2)
			{
				image.sprite = booster3Icon;
			}
		}
	}
}
