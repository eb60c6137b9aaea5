/*
 * Drives a modal promotion offer. Setup stores the PromotionData and entry flags, writes the
 * localized title and description, sets the price, fills and lays out the reward views, and then
 * opens the popup through ScreenManager. Reward views receive FillDescriptionParam and write
 * values into the description's numbered placeholders. Once open, Update refreshes the countdown
 * and price twice a second and closes the popup on Escape. ConfirmTapped hands the purchase to
 * PromotionData and closes only when its callback fires, while RewardTapped opens the shop pack
 * modal for the promotion's pack.
 */
using System;
using System.Collections.Generic;
using TdF.Localization;
using TdF.ResourcesManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
	/// <summary>
	/// Rewards are split into an upper row for the main items and a lower row for the additional
	/// items, and each slot is a separate serialized view shown or hidden per promotion.
	/// </summary>
	public class CombinedPromotionPopup : AbstractModalController
	{
		[SerializeField] private TextMeshProUGUI titleLabel;
		[SerializeField] private TextMeshProUGUI timerLabel;
		[SerializeField] private TextMeshProUGUI descriptionLabel;
		[SerializeField] private TextMeshProUGUI costIngameCurrencyLabel;
		/// <summary>
		/// Shows softCurrencyIcon when the price item type is C_SOFT and hardCurrencyIcon for any
		/// other type.
		/// </summary>
		[SerializeField] private Image costIngameCurrencyImage;
		[SerializeField] private Sprite softCurrencyIcon;
		[SerializeField] private Sprite hardCurrencyIcon;
		/// <summary>
		/// Shows the real-money price and is visible only when PriceQuantity is zero or below.
		/// </summary>
		[SerializeField] private Text costLabel;
		[SerializeField] private GameObject promotionPercentageParent;
		[SerializeField] private TextMeshProUGUI promotionPercentageLabel;
		[SerializeField] private GameObject additionalTextParent;

		//content

		[SerializeField] private GameObject upperContentsParent;
		[SerializeField] private CombinedPromotionPopupCyclist cyclistContent;
		[SerializeField] private CombinedPromotionPopupPack packContent;
		[SerializeField] private CombinedPromotionPopupBike bikePartsUpperContent;
		[SerializeField] private CombinedPromotionPopupBoosters boosterUpperContent;
		[SerializeField] private CombinedPromotionPopupSmallItem softUpperContent;
		[SerializeField] private CombinedPromotionPopupSmallItem hardUpperContent;
		[SerializeField] private CombinedPromotionPopupSmallItem staminaUpperContent;
		[SerializeField] private CombinedPromotionPopupSmallItem spinTokenUpperContent;

		/// <summary>
		/// The lower row holds the promotion's Additional rewards, and its bike view is set up with
		/// readAdditional true so it reads AdditionalBikePartsSpecialData.
		/// </summary>
		[SerializeField] private GameObject lowerContentsParent;
		[SerializeField] private CombinedPromotionPopupSmallItem softLowerContent;
		[SerializeField] private CombinedPromotionPopupSmallItem hardLowerContent;
		[SerializeField] private CombinedPromotionPopupSmallItem staminaLowerContent;
		[SerializeField] private CombinedPromotionPopupSmallItem spinTokenLowerContent;
		[SerializeField] private CombinedPromotionPopupBike bikePartsLowerContent;
		[SerializeField] private CombinedPromotionPopupBoosters boosterLowerContent;

		/// <summary>
		/// Seconds until the next timer and price refresh; it starts at 0, so the first Update
		/// after opening refreshes at once.
		/// </summary>
		private float timerUpdateTimer;
		/// <summary>
		/// Set by Setup and read on every refresh, so Setup has to run before the first Update.
		/// </summary>
		private PromotionData promotionData;
		/// <summary>
		/// Both entry flags only shape the arguments that ConfirmTapped passes to
		/// PurchaseConfirmed.
		/// </summary>
		private bool isTriggeredFromShop;
		private bool isTriggeredFromMainHub;

		protected override void Update()
		{
			// Uses scaled time, so the refresh slows down or stops along with Time.timeScale.
			timerUpdateTimer -= Time.deltaTime;
			if (timerUpdateTimer <= 0)
			{
				// Resets to half a second rather than adding to the remainder, so a long frame
				// delays the next refresh instead of triggering several.
				timerUpdateTimer = 0.5f;
				UpdateTimer();
				// The price is re-applied on every refresh, so a change in the promotion's price
				// fields shows within half a second.
				SetPromotionPrice();
			}

			if (Input.GetKeyDown(KeyCode.Escape))
			{
				// Escape closes the popup the same way CancelTapped does, without purchasing.
				Close(null);
			}
		}

		public void Setup(PromotionData _promotionData, bool _fromShop, bool _fromMainHub)
		{
			promotionData = _promotionData;
			isTriggeredFromShop = _fromShop;
			isTriggeredFromMainHub = _fromMainHub;
			
			titleLabel.text = LocalizationManager.Instance.GetLocalizedString(promotionData.StaticData.TitleLocalizationId);
			// The description has to be set before SetPromotionContent, because the reward views
			// replace its {n} placeholders in place; setting it afterwards would bring back the
			// raw placeholders.
			descriptionLabel.text = LocalizationManager.Instance.GetLocalizedString(promotionData.GetPopupDescriptionId());
			
			SetPromotionPrice();
			SetPromotionContent();
			
			// The popup is opened only after the labels, price and rewards are filled.
			ScreenManager.Instance.OpenInteractiveElement(this);

			if(promotionData != null)
			{
				promotionData.HandleAnalytics(true, false, true, false);
			}
		}

		/// <summary>
		/// Replaces every occurrence of {index} in the current description text. For example, index
		/// 2 with value X turns "rides for {2}" into "rides for X". Once a placeholder is filled it
		/// stays filled, so a second call for the same index changes nothing.
		/// </summary>
		private void FillDescriptionParam(int index, string value)
		{
			this.descriptionLabel.text = this.descriptionLabel.text.Replace("{" + index + "}", value);
		}
		
		private void SetPromotionPrice()
		{
			// A PriceQuantity above zero means an in-game currency price; zero or negative falls
			// back to the string from GetRealMoneyPrice. For example, 50 with type C_SOFT shows 50
			// next to the soft icon.
			if (promotionData.StaticData.PriceQuantity > 0)
			{
				costIngameCurrencyLabel.gameObject.SetActive(true);
				costIngameCurrencyImage.gameObject.SetActive(true);
				costLabel.gameObject.SetActive(false);
				costIngameCurrencyLabel.text = promotionData.StaticData.PriceQuantity.ToString();
				costIngameCurrencyImage.sprite = promotionData.StaticData.PriceItemType.Equals("C_SOFT") ? softCurrencyIcon : hardCurrencyIcon;
			}
			else
			{
				costIngameCurrencyLabel.gameObject.SetActive(false);
				costIngameCurrencyImage.gameObject.SetActive(false);
				costLabel.gameObject.SetActive(true);
				costLabel.text = promotionData.GetRealMoneyPrice();
			}
		}

		private void SetPromotionContent()
		{
			// A cyclist needs both the flag and a positive id, bike parts and boosters also need
			// their reward lists, and currencies, stamina and spin tokens only need a positive
			// amount.
			bool addCyclist = promotionData.StaticData.ShouldGiveCyclist && promotionData.CyclistIdDataToGive > 0;
			bool addPack = promotionData.StaticData.ShouldGivePack;
			bool addBikeParts = promotionData.StaticData.BikePartsAmountToGive > 0 && promotionData.BikePartsSpecialData != null;
			bool addBoosters = promotionData.StaticData.BoostersAmountToGive > 0 && promotionData.BoostersSpecialData != null;
			bool addSoft = promotionData.StaticData.SoftCurrencyToGive > 0;
			bool addHard = promotionData.StaticData.HardCurrencyToGive > 0;
			bool addStamina = promotionData.StaticData.StaminaToGive > 0;
			bool addSpinTokens = promotionData.StaticData.SpinTokensAmountToGive > 0;
			
			// The Additional flags feed the lower row and follow the same rules.
			bool addAdditionalBikeParts = promotionData.StaticData.AdditionalBikePartsAmountToGive > 0 && promotionData.AdditionalBikePartsSpecialData != null;
			bool addAdditionalBoosters = promotionData.StaticData.AdditionalBoostersAmountToGive > 0 && promotionData.AdditionalBoostersSpecialData != null;
			bool addAdditionalSoft = promotionData.StaticData.AdditionalSoftCurrencyToGive > 0;
			bool addAdditionalHard = promotionData.StaticData.AdditionalHardCurrencyToGive > 0;
			bool addAdditionalStamina = promotionData.StaticData.AdditionalStaminaToGive > 0;
			bool addAdditionalSpinTokens = promotionData.StaticData.AdditionalSpinTokensAmountToGive > 0;

			if(addCyclist)
			{
				// The cyclist view fills placeholders {1} and {2}, and true makes its card fit in
				// its parent.
				cyclistContent.Setup(promotionData, FillDescriptionParam, true);
			}
			
			if(addPack)
			{
				packContent.Setup(promotionData, FillDescriptionParam);
			}
			
			if(addBikeParts)
			{
				bikePartsUpperContent.Setup(promotionData, FillDescriptionParam);
			}
			
			if(addBoosters)
			{
				// Booster views receive the reward list directly instead of the PromotionData.
				boosterUpperContent.Setup(promotionData.BoostersSpecialData, FillDescriptionParam);
			}
			
			if(addSoft)
			{
				softUpperContent.Setup(promotionData.StaticData.SoftCurrencyToGive, FillDescriptionParam);
			}

			if(addHard)
			{
				hardUpperContent.Setup(promotionData.StaticData.HardCurrencyToGive, FillDescriptionParam);
			}
			
			if(addStamina)
			{
				staminaUpperContent.Setup(promotionData.StaticData.StaminaToGive, FillDescriptionParam);
			}
			
			if(addSpinTokens)
			{
				spinTokenUpperContent.Setup(promotionData.StaticData.SpinTokensAmountToGive, FillDescriptionParam);
			}
			
			if(addAdditionalBikeParts)
			{
				// true makes the bike view read AdditionalBikePartsSpecialData instead of
				// BikePartsSpecialData.
				bikePartsLowerContent.Setup(promotionData, FillDescriptionParam, true);
			}
			
			if(addAdditionalBoosters)
			{
				boosterLowerContent.Setup(promotionData.AdditionalBoostersSpecialData, FillDescriptionParam);
			}
			
			if(addAdditionalSoft)
			{
				softLowerContent.Setup(promotionData.StaticData.AdditionalSoftCurrencyToGive, FillDescriptionParam);
			}

			if(addAdditionalHard)
			{
				hardLowerContent.Setup(promotionData.StaticData.AdditionalHardCurrencyToGive, FillDescriptionParam);
			}
			
			if(addAdditionalStamina)
			{
				staminaLowerContent.Setup(promotionData.StaticData.AdditionalStaminaToGive, FillDescriptionParam);
			}
			
			if(addAdditionalSpinTokens)
			{
				spinTokenLowerContent.Setup(promotionData.StaticData.AdditionalSpinTokensAmountToGive, FillDescriptionParam);
			}

			// Each row is visible only when at least one of its slots is. Each slot is then shown
			// or hidden by its own flag, so slots left over from an earlier Setup are hidden
			// again.
			upperContentsParent.gameObject.SetActive(addCyclist || addPack || addBikeParts || addBoosters || addBoosters || addSoft || addHard || addStamina || addSpinTokens);

			cyclistContent.gameObject.SetActive(addCyclist);
			packContent.gameObject.SetActive(addPack);
			bikePartsUpperContent.gameObject.SetActive(addBikeParts);
			boosterUpperContent.gameObject.SetActive(addBoosters);
			softUpperContent.gameObject.SetActive(addSoft);
			hardUpperContent.gameObject.SetActive(addHard);
			staminaUpperContent.gameObject.SetActive(addStamina);
			spinTokenUpperContent.gameObject.SetActive(addSpinTokens);
			
			lowerContentsParent.gameObject.SetActive(addAdditionalBikeParts || addAdditionalBoosters || addAdditionalSoft || addAdditionalHard || addAdditionalStamina || addAdditionalSpinTokens);
			bikePartsLowerContent.gameObject.SetActive(addAdditionalBikeParts);
			boosterLowerContent.gameObject.SetActive(addAdditionalBoosters);
			softLowerContent.gameObject.SetActive(addAdditionalSoft);
			hardLowerContent.gameObject.SetActive(addAdditionalHard);
			staminaLowerContent.gameObject.SetActive(addAdditionalStamina);
			spinTokenLowerContent.gameObject.SetActive(addAdditionalSpinTokens);

			// Positions are applied in a fixed order that differs from the setup order: cyclist,
			// pack, bike parts, hard, soft, spin tokens, boosters, stamina.
			// CombinedPromotionMainHub.SetCorrectPosition takes the running counter and returns
			// the next one.
			int correctPosition = 0;
			if(addCyclist)
			{
				correctPosition = CombinedPromotionMainHub.SetCorrectPosition(correctPosition, this.cyclistContent.transform);
			}
			if(addPack)
			{
				correctPosition = CombinedPromotionMainHub.SetCorrectPosition(correctPosition, this.packContent.transform);
			}
			if(addBikeParts)
			{
				correctPosition = CombinedPromotionMainHub.SetCorrectPosition(correctPosition, this.bikePartsUpperContent.transform);
			}
			if(addHard)
			{
				correctPosition = CombinedPromotionMainHub.SetCorrectPosition(correctPosition, this.hardUpperContent.transform);
			}
			if(addSoft)
			{
				correctPosition = CombinedPromotionMainHub.SetCorrectPosition(correctPosition, this.softUpperContent.transform);
			}
			if(addSpinTokens)
			{
				correctPosition = CombinedPromotionMainHub.SetCorrectPosition(correctPosition, this.spinTokenUpperContent.transform);
			}
			if(addBoosters)
			{
				correctPosition = CombinedPromotionMainHub.SetCorrectPosition(correctPosition, this.boosterUpperContent.transform);
			}
			if(addStamina)
			{
				correctPosition = CombinedPromotionMainHub.SetCorrectPosition(correctPosition, this.staminaUpperContent.transform);
			}

			// The extra text appears only when the counter ends at 1 or less and the lower row,
			// activated just above, is inactive. With no upper items the counter stays at 0.
			additionalTextParent.SetActive(correctPosition <= 1 && !lowerContentsParent.activeSelf);
		}

		public void RewardTapped()
		{
			// Acts only for pack promotions whose pack name is longer than one character. The pack
			// is matched on NameLocId, and nothing opens if no shop pack matches.
			if(promotionData != null && promotionData.StaticData.ShouldGivePack && promotionData.StaticData.PackNameToGive != null && promotionData.StaticData.PackNameToGive.Length > 1)
			{
				var packItem = ItemDatabase.Instance.GetShopPacksList().Find(p => p.NameLocId.Equals(promotionData.StaticData.PackNameToGive));

				if(packItem != null)
				{
					ScreenManager.Instance.BuyShopPackModal.setData(packItem, true);
					ScreenManager.Instance.BuyShopPackModal.Open(null);
				}
			}
		}

		public void ConfirmTapped()
		{
			if(promotionData != null)
			{
				// Close is passed as the completion callback, so the popup stays open until
				// PurchaseConfirmed invokes it. The second argument is true only when the popup
				// was opened from neither the shop nor the main hub.
				promotionData.PurchaseConfirmed(delegate ()
				{
					Close(null);
				}, !isTriggeredFromShop && !isTriggeredFromMainHub, false, isTriggeredFromMainHub);
			}
		}

		public void CancelTapped()
		{
			Close(null);
		}

		/// <summary>
		/// Leaving the popup only disables it.
		/// </summary>
		public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null)
		{
			this.Disable();
		}

		private void UpdateTimer()
		{
			// Remaining time is the end time minus server time. For example, an end of 18:00 and a
			// server time of 16:30:15 give 1:29:45, which Helpers.GetTimeLeftString formats. Once
			// the value is negative, the label is pinned to 0:00:00.
			TimeSpan timeSpan = promotionData.PromotionEndTime.Subtract(ServerTime.Now);

			if(timeSpan >= TimeSpan.Zero)
			{
				timerLabel.text = Helpers.GetTimeLeftString(timeSpan);
			}
			else
			{
				timerLabel.text = "0:00:00";
			}
		}
	}
}
