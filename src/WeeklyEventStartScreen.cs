/*
 * Runs the start panel of a multiplayer event. Setup stores the tournament type, styles the card,
 * fade and description for it, and resets the remembered event id. Each frame, once server time is
 * available, Update shows the countdown to the event's end, then a 15-minute rewards timer, then
 * asks to switch to the rewards screen. It also finds the live event's static data and, once per
 * event id, scales its jersey rewards by player level and fills the reward and participation
 * labels.
 */
using System;
using System.Collections.Generic;
using Selrolor.Playlive.Entities;
using TdF.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class WeeklyEventStartScreen : MonoBehaviour
{
	[SerializeField] SpriteWithData goldCardSprite;
	[SerializeField] SpriteWithData silverCardSprite;
	[SerializeField] SpriteWithData bronzeCardSprite;
	[SerializeField] TextMeshProUGUI eventNameLabel;
	[SerializeField] TextMeshProUGUI eventDescriptionLabel;
	[SerializeField] TextMeshProUGUI timeLeftLabel;
	[SerializeField] TextMeshProUGUI participationsLabel;
	[SerializeField] Image fade;
	[SerializeField] GameObject cardParent;
	[SerializeField] Image cardLeftPart;
	[SerializeField] Image cardRightPart;
	[SerializeField] List<TextMeshProUGUI> rewardsRanks;
	[SerializeField] List<TextMeshProUGUI> rewardsQuantitySoft;
	[SerializeField] List<Image> rewardsSoftIcon;
	[SerializeField] List<TextMeshProUGUI> rewardsQuantityHard;
	[SerializeField] List<Image> rewardsHardIcon;
	[SerializeField] UnityEvent changeToRewardsScreenDelegate;
	[SerializeField] private GameObject goButton;
	[SerializeField] private Sprite defaultBackground;
	[SerializeField] private Sprite italyBackground;

	/// <summary>
	/// Id of the event whose labels were last filled. "0" means none yet, so the next Update fills
	/// them.
	/// </summary>
	private string rewardsInitializedForEventId = "0";
	private TournamentType tournamentType;

	void Start()
    {
    }

    void Update()
    {

		var multiPlayerStateData = GameDataManager.Instance.MultiplayerStateData;
		// The go button is re-enabled each frame and is hidden only while the post-event rewards
		// timer runs.
		goButton.SetActive(true);
		if (ServerTime.IsUpdated)
		{
			var timeLeftToTheEvent = multiPlayerStateData.TournamentTimeLeft(tournamentType);
			// A negative time left means the event has already ended.
			if (timeLeftToTheEvent >= TimeSpan.Zero)
			{
				timeLeftLabel.text = Helpers.GetTimeLeftString(timeLeftToTheEvent);
			}
			else
			{
				var eventEndedAt = multiPlayerStateData.TournamentEndDate(tournamentType);
				// The timer runs 15 minutes from the event's end, so if the event ended 6 minutes
				// ago, 9 minutes remain.
				var timeLeftToTheTimer = new TimeSpan(0, 15, 0) - (ServerTime.Now - eventEndedAt);
				if (timeLeftToTheTimer >= TimeSpan.Zero)
				{
					timeLeftLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_REWARDS_TITLE") + " " + LocalizationManager.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TOP_REWARDS_TIMER") + " " + Helpers.GetTimeLeftString(timeLeftToTheTimer);
					goButton.SetActive(false);
				}
				else
				{
					// Once the 15 minutes have passed, the delegate is invoked on each Update that
					// reaches this branch.
					if (changeToRewardsScreenDelegate != null)
					{
						changeToRewardsScreenDelegate.Invoke();
					}
				}
			}


			// The live event is one whose start is strictly before now and whose end is at or
			// after now. One-day events replace the weekly lookup with their own list.
			var multiEventStaticData = GameDataManager.Instance.WeeklyEventStaticDataList.Find((e) => e.StartTime < ServerTime.Now && e.EndTime >= ServerTime.Now);
			switch(tournamentType)
			{
				case TournamentType.ONE_DAY_EVENT:

					multiEventStaticData = GameDataManager.Instance.OneDayEventsStaticDataList.Find((e) => e.StartTime < ServerTime.Now && e.EndTime >= ServerTime.Now);
					break;
			}

			// A null result skips the labels, so those from the last filled event stay shown.
			if (multiEventStaticData != null && !rewardsInitializedForEventId.Equals(multiEventStaticData.EventID))
			{
				// This overwrites each reward in the shared static data with multiplier × player
				// level. For example, a multiplier of 50 at level 12 gives 600 of each listed
				// item, whatever quantity the item had before. Running it again overwrites rather
				// than multiplies, so the values are never scaled twice.
				for (int i = 0; i < multiEventStaticData.YellowJerseyRewards.Length; i++)
				{
					var itemCollection = new ItemsCollection();

					foreach (var item in multiEventStaticData.YellowJerseyRewards[i].reward)
					{
						itemCollection.Add(item.Key, (uint)(multiEventStaticData.YellowJerseyRewards[i].rewardMultiplierByXPLevel * GameDataManager.Instance.PlayerStateData.Level));
					}

					multiEventStaticData.YellowJerseyRewards[i].reward = itemCollection;

				}

				for (int i = 0; i < multiEventStaticData.PolkaDotJerseyRewards.Length; i++)
				{
					var itemCollection = new ItemsCollection();
					foreach (var item in multiEventStaticData.PolkaDotJerseyRewards[i].reward)
					{
						itemCollection.Add(item.Key, (uint)(multiEventStaticData.PolkaDotJerseyRewards[i].rewardMultiplierByXPLevel * GameDataManager.Instance.PlayerStateData.Level));
					}
					multiEventStaticData.PolkaDotJerseyRewards[i].reward = itemCollection;
				}

				for (int i = 0; i < multiEventStaticData.GreenJerseyRewards.Length; i++)
				{
					var itemCollection = new ItemsCollection();
					foreach (var item in multiEventStaticData.GreenJerseyRewards[i].reward)
					{
						itemCollection.Add(item.Key, (uint)(multiEventStaticData.GreenJerseyRewards[i].rewardMultiplierByXPLevel * GameDataManager.Instance.PlayerStateData.Level));
					}
					multiEventStaticData.GreenJerseyRewards[i].reward = itemCollection;
				}


				// The rank ranges come from the first three yellow-jersey tiers. Each jersey array
				// therefore needs at least three entries, and each label list needs three items.
				rewardsRanks[0].text = WeeklyEventMyRanksScreen.GetRanksString(multiEventStaticData.YellowJerseyRewards[0].HighThreshold, multiEventStaticData.YellowJerseyRewards[0].LowThreshold) + "  " + LocalizationManager.Instance.GetLocalizedString("ID_TOTAL").ToUpper();
				rewardsRanks[1].text = WeeklyEventMyRanksScreen.GetRanksString(multiEventStaticData.YellowJerseyRewards[1].HighThreshold, multiEventStaticData.YellowJerseyRewards[1].LowThreshold) + "  " + LocalizationManager.Instance.GetLocalizedString("ID_TOTAL").ToUpper();
				rewardsRanks[2].text = WeeklyEventMyRanksScreen.GetRanksString(multiEventStaticData.YellowJerseyRewards[2].HighThreshold, multiEventStaticData.YellowJerseyRewards[2].LowThreshold) + "  " + LocalizationManager.Instance.GetLocalizedString("ID_TOTAL").ToUpper();

				// Each tier's soft and hard totals add that tier's rewards from the three jerseys,
				// for example soft 600 + 300 + 0 = 900. A total of 0 hides both its number and its
				// icon.
				for (int i = 0; i < 3; i++)
				{
					int rewardQuantitySoft = (int)MultiEventData.GetMyJerseyCurrencyReward(multiEventStaticData.YellowJerseyRewards[i].reward, "C_SOFT") +
											 (int)MultiEventData.GetMyJerseyCurrencyReward(multiEventStaticData.PolkaDotJerseyRewards[i].reward, "C_SOFT") +
											 (int)MultiEventData.GetMyJerseyCurrencyReward(multiEventStaticData.GreenJerseyRewards[i].reward, "C_SOFT");

					int rewardQuantityHard = (int)MultiEventData.GetMyJerseyCurrencyReward(multiEventStaticData.YellowJerseyRewards[i].reward, "C_HARD") +
											 (int)MultiEventData.GetMyJerseyCurrencyReward(multiEventStaticData.PolkaDotJerseyRewards[i].reward, "C_HARD") +
											 (int)MultiEventData.GetMyJerseyCurrencyReward(multiEventStaticData.GreenJerseyRewards[i].reward, "C_HARD");

					rewardsQuantitySoft[i].text = rewardQuantitySoft.ToString();
					rewardsQuantityHard[i].text = rewardQuantityHard.ToString();
					rewardsQuantitySoft[i].transform.parent.gameObject.SetActive(rewardQuantitySoft > 0);
					rewardsSoftIcon[i].transform.parent.gameObject.SetActive(rewardQuantitySoft > 0);
					rewardsQuantityHard[i].transform.parent.gameObject.SetActive(rewardQuantityHard > 0);
					rewardsHardIcon[i].transform.parent.gameObject.SetActive(rewardQuantityHard > 0);
				}

				eventNameLabel.text = LocalizationManager.Instance.GetLocalizedString(multiEventStaticData.EventName);
				// Participations come from the player's event data when it is present, otherwise
				// 0, and are shown against the event's maximum, such as 2/5 after the localized
				// prefix.
				participationsLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_YOUR_PARTICIPATION") + ": " + ((multiPlayerStateData != null && multiPlayerStateData.MultiEventsData != null && multiPlayerStateData.MultiEventsData.ContainsKey(tournamentType) && multiPlayerStateData.MultiEventsData[tournamentType] != null) ? (multiPlayerStateData.MultiEventsData[tournamentType].ParticipationsInTotal) : 0) + "/" + multiEventStaticData.MaxtotalParticipations;
				// Recording the id keeps this block from running again until the live event id
				// changes or Setup resets it.
				rewardsInitializedForEventId = multiEventStaticData.EventID;

			}
		}
		else
		{
			// Until server time has updated, only a loading text is shown and no event data is
			// read.
			timeLeftLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LOADING");
		}

    }

	public void Setup(TournamentType type)
	{
		// Resetting the id makes the next Update refill the labels for the new type even when the
		// event id is unchanged.
		this.tournamentType = type;
		rewardsInitializedForEventId = "0";

		switch (type)
		{
			// Unknown types fall back to the standard look with no card.
			case TournamentType.STANDARD:
			default:
				cardParent.SetActive(false);
				fade.color = Color.white;
				eventDescriptionLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_PLAY_AGAINST_OTHER_PLAYERS");
				break;
			case TournamentType.BRONZE_ONLY:
				cardParent.SetActive(true);
				cardLeftPart.sprite = bronzeCardSprite.Sprite;
				cardRightPart.sprite = bronzeCardSprite.Sprite;
				fade.color = bronzeCardSprite.Color;
				eventDescriptionLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BRONZE_EVENTS_GENERIC_DESCRIPTION");
				break;
			case TournamentType.SILVER_ONLY:
				cardParent.SetActive(true);
				cardLeftPart.sprite = silverCardSprite.Sprite;
				cardRightPart.sprite = silverCardSprite.Sprite;
				fade.color = silverCardSprite.Color;
				eventDescriptionLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_SILVER_EVENTS_GENERIC_DESCRIPTION");
				break;
			case TournamentType.GOLD_ONLY:
				cardParent.SetActive(true);
				cardLeftPart.sprite = goldCardSprite.Sprite;
				cardRightPart.sprite = goldCardSprite.Sprite;
				fade.color = goldCardSprite.Color;
				eventDescriptionLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_GOLD_EVENTS_GENERIC_DESCRIPTION");
				break;
			case TournamentType.ONE_DAY_EVENT:
				cardParent.SetActive(false);
				fade.color = Color.white;
				// Only this branch assigns fade.sprite; the other types keep whatever sprite it
				// already has.
				fade.sprite = italyBackground;
				eventDescriptionLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_PLAY_AGAINST_OTHER_PLAYERS");
				break;
		}
	}
}
