/*
 * Drives the main hub button for the current special competition event, refreshing about once per
 * second from Update. Each tick picks a competition whose start and end times bracket the server
 * time, or else an ended event whose rewards can still be claimed, and hides the button during the
 * mandatory tutorial. The chosen static data then feeds SetupTitle, UpdateTimer and RefreshState,
 * which fill in the title, countdown, colours, logo, reward icons and stage type. Show toggles the
 * container, and Clicked opens the special events screen only while the last tick left
 * eventAvailableToPlay set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using TdF.Localization;
using Selrolor.Playlive.Services;
using Selrolor.Authentication;
using TdF.ResourcesManagement.Loading;

namespace Selrolor.TdF
{
	public class MainHubSpecialEventsButton : MonoBehaviour
	{
		#region config
		[SerializeField] private GameObject container = null;
		[SerializeField] private TextMeshProUGUI titleLabel = null;
		[SerializeField] private TextMeshProUGUI timer = null;
		[SerializeField] private GameObject notificationParent = null;
		[SerializeField] private GameObject logoParent = null;
		[SerializeField] private Image logoImage = null;
		[SerializeField] private TextMeshProUGUI stageDetailsLabel = null;
		[SerializeField] private TextMeshProUGUI stageDetailsBonusLabel = null;
		[SerializeField] private Image stageTypeImage = null;
		[SerializeField] private Sprite flatIcon = null;
		[SerializeField] private Sprite mountainIcon = null;
		[SerializeField] private Sprite bumpyIcon = null;
		[SerializeField] private Image bonusRewardImage = null;
		[SerializeField] private Sprite bonusRewardSoft = null;
		[SerializeField] private Sprite bonusRewardHard = null;
		[SerializeField] private Sprite bonusRewardBike = null;
		[SerializeField] private GameObject cardRewardParent = null;
		[SerializeField] private GameObject cardRewardMaster = null;
		[SerializeField] private GameObject cardRewardDiamond = null;
		[SerializeField] private GameObject cardRewardPlatinum = null;
		[SerializeField] private GameObject cardRewardGold = null;
		[SerializeField] private GameObject cardRewardSilver = null;
		[SerializeField] private GameObject cardRewardBronze = null;
		[SerializeField] private MainHubSpecialEventsInfo infoParent = null;
		[SerializeField] private Image customImage = null;
		[SerializeField] private Sprite defaultCustomImage = null;
		
		[SerializeField] private Color tdfMainColor;
		[SerializeField] private Color lvMainColor;
		[SerializeField] private List<Image> colouredElementsTdF = null;
		[SerializeField] private List<Image> colouredElementsLV = null;
		[SerializeField] private List<TextMeshProUGUI> colouredLabels = null;

		#endregion

		/// <summary>
		/// Seconds left until the next refresh; counting down with unscaled time keeps the refresh
		/// going while the game's time scale is paused or changed.
		/// </summary>
		private float updateTimer = 0;

		/// <summary>
		/// Set by each refresh tick and read by Clicked; it is false only during the claim window
		/// after an event has ended.
		/// </summary>
		private bool eventAvailableToPlay = false;

		private string eventIdSetup = null;

		/// <summary>
		/// Name of the custom button image last requested, so the same sprite is not reloaded on
		/// every tick.
		/// </summary>
		private string setImageName = string.Empty;

		/// <summary>
		/// Static, so it is shared by every instance of this button: the info panel is offered at
		/// most once while the field keeps its value, the first time any button is shown.
		/// </summary>
		private static bool infoHandled = false;

		private void Update()
		{
			updateTimer -= Time.unscaledDeltaTime;

			if(updateTimer <= 0)
			{
				// Adding one second instead of resetting to one keeps the cadence steady. For
				// example, if the timer is at -0.02 it becomes 0.98.
				updateTimer += 1;

				if(TutorialController.IsMandatoryTutorialInProgress())
				{
					Show(false);
					return;
				}

				// Both bounds are strict, so an event is not current at its exact start or end
				// instant. Find returns the first matching entry if several overlap, and null if
				// there is none or the list is null.
				CompetitionEventStaticData currentCompetition = Singleton<GameDataManager>.Instance.CompetitionEventStaticDataList != null ? Singleton<GameDataManager>.Instance.CompetitionEventStaticDataList.Find(e => e.StartTime < ServerTime.Now && e.EndTime > ServerTime.Now) : null;
				
				// Play is allowed by default; only the claim window branch below turns it off.
				eventAvailableToPlay = true;

				bool show = false;

				if(currentCompetition != null)
				{
					show = true;

					SetupTitle(currentCompetition);
					UpdateTimer(currentCompetition.EndTime);
					RefreshState(currentCompetition);
				}
				else if(IsThereSomethingToClaim())
				{
					show = true;

					DateTime outdatedEndDate = Singleton<GameDataManager>.Instance.MultiplayerStateData.CompetitionEventEndDate();
					// After an outdated event ends, there is a 15-minute window. For example, an
					// end at 18:00 gives 18:15, and until then the title reads as a rewards
					// countdown and clicking does nothing.
					DateTime youCanClaimOutdated = outdatedEndDate + new TimeSpan(0, 15, 0);

					if(youCanClaimOutdated > ServerTime.Now)
					{
						SetupTitle(null, true);
						UpdateTimer(youCanClaimOutdated);
						eventAvailableToPlay = false;
					}
					else
					{
						// Once the 15 minutes have passed, the ended event's own title is shown
						// with the ended text as the timer, and clicking is allowed again.
						SetupTitle(Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentCompetitionEventData.StaticData);
						UpdateTimer(ServerTime.Now, true);
					}

					if(Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentCompetitionEventData != null)
					{
						RefreshState(Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentCompetitionEventData.StaticData);
					}
				}

				Show(show);
			}
		}

		/// <summary>
		/// With a null event and rewardsIn false, the title text is left as it was.
		/// </summary>
		private void SetupTitle(CompetitionEventStaticData current, bool rewardsIn = false)
		{
			if(current != null)
			{
				titleLabel.text = $"{Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_ETAPE_DETAILS_STAGE")} {current.StageEventParam.ToString()} / {current.EndCity}";
			}
			else if(rewardsIn)
			{
				titleLabel.text = $"{Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_REWARDS_TITLE").ToUpper()} {Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_GROUP_TOP_REWARDS_TIMER").ToUpper()}";
			}
		}

		private void UpdateTimer(DateTime endDate, bool showIcons = false)
		{
			// Despite its name, showIcons swaps the countdown for the localized ended text.
			// Otherwise the remaining span from server time to endDate is formatted in hours and
			// minutes.
			timer.text = showIcons ? Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CLAN_MARKET_REQUEST_ENDED").ToUpper() : Helpers.GetTimeLeftStringHM(endDate.Subtract(ServerTime.Now));
		}

		/// <summary>
		/// True only when the player's stored event is outdated and both the event data and its
		/// static data exist, so the claim branch in Update can read StaticData.
		/// </summary>
		private bool IsThereSomethingToClaim()
		{
			return Singleton<GameDataManager>.Instance.MultiplayerStateData.IsCompetitionEventOutdated() && Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentCompetitionEventData != null && Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentCompetitionEventData.StaticData != null;
		}

		public void Clicked()
		{
			if(eventAvailableToPlay)
			{
				ScreenManager.Instance.Change((ScreenManager.Instance as TDFScreenManager).SpecialEventsScreen);
			}
		}

		private void RefreshState(CompetitionEventStaticData eventStaticData)
		{
			// Updates visuals only when eventIdSetup is null or equals the given event's id.
			if(eventIdSetup == null || (eventStaticData != null && eventIdSetup.Equals(eventStaticData.EventID)))
			{
				// Both colour lists are reset to white first, so switching between event types
				// does not leave the previous type's tint on any element.
				for(int i = 0; i < colouredElementsLV.Count; i++)
				{
					if(colouredElementsLV[i] != null)
					{
						colouredElementsLV[i].color = Color.white;
					}
				}

				for(int i = 0; i < colouredElementsTdF.Count; i++)
				{
					if(colouredElementsTdF[i] != null)
					{
						colouredElementsTdF[i].color = Color.white;
					}
				}

				if(eventStaticData.Type == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION)
				{
					for(int i = 0; i < colouredElementsLV.Count; i++)
					{
						if(colouredElementsLV[i] != null)
						{
							colouredElementsLV[i].color = lvMainColor;
						}
					}
				}
				else
				{
					for(int i = 0; i < colouredElementsTdF.Count; i++)
					{
						if(colouredElementsTdF[i] != null)
						{
							colouredElementsTdF[i].color = tdfMainColor;
						}
					}
				}

				for(int i = 0; i < colouredLabels.Count; i++)
				{
					if(colouredLabels[i] != null)
					{
						// Labels take the Vuelta colour for Vuelta events and the Tour colour for
						// every other type.
						colouredLabels[i].color = eventStaticData.Type == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? lvMainColor : tdfMainColor;
					}
				}

				logoParent.SetActive(eventStaticData.ShowLogo);

				// Only the Tour and Vuelta types load a logo. Any other type with ShowLogo keeps
				// whatever sprite the image already had.
				if(logoImage != null && eventStaticData.ShowLogo)
				{
					if(eventStaticData.Type == CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION)
					{
						SpriteLoader.LoadSprite(logoImage, "logos-default-gfx", "LOGO_TOUR_DE_FRANCE_2016");
					}
					else if(eventStaticData.Type == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION)
					{
						SpriteLoader.LoadSprite(logoImage, "login-scene-generic-assets", "vuelta_big_logo");
					}
				}

				// The soft currency icon and unit scale are the defaults each time. Highlight type
				// 1 switches to hard currency, and 2 switches to bike parts at 1.5 scale.
				// Resetting the scale here stops the enlarged bike icon from carrying over to
				// other types.
				string localizedRewardType = "ID_SHOP_SOFT_CURRENCY";
				bonusRewardImage.sprite = bonusRewardSoft;
				bonusRewardImage.transform.localScale = Vector3.one;

				if(eventStaticData.RewardsHighlightType == 1)
				{
					localizedRewardType = "ID_SHOP_HARD_CURRENCY";
					bonusRewardImage.sprite = bonusRewardHard;
				}

				if(eventStaticData.RewardsHighlightType == 2)
				{
					localizedRewardType = "ID_BUY_SHOP_REWARD_BIKEPARTS";
					bonusRewardImage.sprite = bonusRewardBike;
					bonusRewardImage.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
				}

				stageDetailsBonusLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString(localizedRewardType);
				
				bool haveMasterCard = eventStaticData.MainRewardsContainCyclist(LeagueCategory.MASTER);
				bool haveDiamondCard = eventStaticData.MainRewardsContainCyclist(LeagueCategory.DIAMOND);
				bool havePlatinumCard = eventStaticData.MainRewardsContainCyclist(LeagueCategory.PLATINUM);
				bool haveGoldCard = eventStaticData.MainRewardsContainCyclist(LeagueCategory.GOLD);
				bool haveSilverCard = eventStaticData.MainRewardsContainCyclist(LeagueCategory.SILVER);
				bool haveBronzeCard = eventStaticData.MainRewardsContainCyclist(LeagueCategory.BRONZE);

				// The card group is shown if any league category appears among the main rewards.
				// Each tier's card is then toggled separately.
				cardRewardParent.SetActive(haveMasterCard || haveDiamondCard || havePlatinumCard || haveGoldCard || haveSilverCard || haveBronzeCard);
				cardRewardMaster.SetActive(haveMasterCard);
				cardRewardDiamond.SetActive(haveDiamondCard);
				cardRewardPlatinum.SetActive(havePlatinumCard);
				cardRewardGold.SetActive(haveGoldCard);
				cardRewardSilver.SetActive(haveSilverCard);
				cardRewardBronze.SetActive(haveBronzeCard);

				//Update to stage icons flat, bumpy, mountain
				EtapeStaticData etapeStaticData = Singleton<GameDataManager>.Instance.CareerStaticData.FindEtapeStaticData(eventStaticData.StageEtapeId);
				// A missing stage record or an unknown subtype falls back to the flat text and
				// icon.
				string stageDetailsKey = "ID_ETAPE_DETAILS_FLAT";
				
				stageTypeImage.sprite = flatIcon;
				
				if(etapeStaticData != null && etapeStaticData.SubType == EtapeSubType.NORMAL_BUMPY)
				{
					stageDetailsKey = "ID_ETAPE_DETAILS_BUMPY";
					stageTypeImage.sprite = bumpyIcon;
				}
				else if(etapeStaticData != null && etapeStaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN)
				{
					stageDetailsKey = "ID_ETAPE_DETAILS_MOUNTAIN";
					stageTypeImage.sprite = mountainIcon;
				}

				stageDetailsLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString(stageDetailsKey);


				//Set custom image if exists
				if(customImage != null && !setImageName.Equals(eventStaticData.ButtonImageName))
				{
					if(defaultCustomImage != null)
					{
						customImage.sprite = defaultCustomImage;
					}

					if(!string.IsNullOrEmpty(eventStaticData.ButtonImageBundleName) && !string.IsNullOrEmpty(eventStaticData.ButtonImageName))
					{
						SpriteLoader.LoadSprite(customImage, eventStaticData.ButtonImageBundleName, eventStaticData.ButtonImageName);
						setImageName = eventStaticData.ButtonImageName;
					}
				}
			}
		}

		private void Show(bool show = true)
		{
			container.SetActive(show);

			if(!infoHandled && show)
			{
				infoHandled = true;
				// Called only on a show, never on a hide, so the info panel cannot appear while
				// the button is hidden.
				infoParent.ShowIfNeeded();
			}
		}
	}
}
