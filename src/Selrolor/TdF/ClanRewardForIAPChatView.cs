/*
 * Shows a chat entry that offers the local player a clubmate reward after another clan member's
 * in-app purchase. Setup checks that the purchase belongs to the player's current clan, finds the
 * matching promotion, fills in the text and reward content, and shows the view. ConfirmTapped
 * starts two async steps: confirming the claim with the club IAP service and granting the rewards.
 * Each step sets its own flag, and CheckIfAllRewardsWereGiven closes the view only after both are
 * set. Setup must run before ConfirmTapped.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Selrolor.Playlive.Entities;
using Selrolor.Social.Clans;
using TMPro;
using UnityEngine;

namespace Selrolor.TdF
{
	public class ClanRewardForIAPChatView : MonoBehaviour 
	{
		[SerializeField] private TextMeshProUGUI description;
		[SerializeField] private ClanIAPPromotionViewChatContent rewardContent;
		[SerializeField] private GameObject claimButton;

		private ClanIAPData clanIAPData;
		private ClanIAPPromotionStaticData rewardData;
		private DateTime iapMadeDate;
		
		private bool rewardsGiven;
		private bool infoHandled;

		// Lifecycle
		// ----------------------------------------------------------------

		public void Setup(ClanIAPData _clanIAPData, List<Profile> clubMembers)
		{
			clanIAPData = _clanIAPData;
			
			if (clanIAPData != null)
			{
				// Make sure that purchase was done for this clan.
				if (clanIAPData.ClanId == null || !clanIAPData.ClanId.Equals(ClanSystem.myClansID))
				{
					// A purchase from another clan is confirmed with no callback, so the record is
					// used up without granting anything or showing the view.
					Singleton<ServiceLocator>.Instance.ClubIAPInfo.ConfirmClaim(clanIAPData, null);
					return;
				}

				rewardData = Singleton<GameDataManager>.Instance.ClanIAPPromotions.Find(p => p.Id == clanIAPData.ClanIAPPromotionId);

				// If the promotion is missing or has nothing to claim, the view is not shown and
				// the claim is left unconfirmed.
				if (rewardData != null && rewardData.AnyClubmateRewardToClaim())
				{
					claimButton.SetActive(true);
					
					// If no member matches the sender, the sender has left the club, so the other
					// localization key is used and the name is empty.
					Profile profile = clubMembers.Find(p => p.Id.Equals(clanIAPData.SenderPlayerId));
					string senderName = profile != null ? profile.Name : string.Empty;
						
					description.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString(profile != null ? "ID_CLUBMATE_REWARD_FOR_IAP_DESCRIPTION" : "ID_CLUBMATE_REWARD_FOR_IAP_DESCRIPTION_CLUBMATE_LEFT").Replace("{1}", "<color=#FFD906>" + senderName + "</color>");
							
					rewardContent.SetClubmateContent(rewardData);
					
					Show(true);
				}
			}
		}

		// - Popup actions
		// --------------------------------------------------

		// - Action sheet button
		public void ConfirmTapped()
		{
			Helpers.ShowWaitingPopup(true);

			// The flag is cleared before the request, so only this request's callback can mark the
			// claim as handled.
			infoHandled = false;
			Singleton<ServiceLocator>.Instance.ClubIAPInfo.ConfirmClaim(clanIAPData, () =>
			{
				infoHandled = true;
				CheckIfAllRewardsWereGiven();
			});

			GiveRewards();
			
			claimButton.SetActive(false);
		}

		// Local methods
		// ----------------------------------------------------------------

		private void GiveRewards()
		{
			// With no reward data the flag stays true, and the view closes as soon as the claim
			// confirmation returns.
			rewardsGiven = true;

			if (rewardData == null) return;
			
			rewardsGiven = false;

			Singleton<ServiceLocator>.Instance.Rewards.GrantRewards(
			                                    rewardData.ClubmateSoftCurrencyToGive,
			                                    rewardData.ClubmateHardCurrencyToGive,
			                                    rewardData.ClubmatePackNameToGive,
			                                    rewardData.ClubmateBikePartsAmountToGive,
			                                    rewardData.ClubmateSpinTokensAmountToGive,
			                                    rewardData.ClubmateBoostersAmountToGive,
			                                    rewardData.ClubmateStaminaToGive,
			                                    -1,
			                                    -1,
			                                    "ClubmateIAP",
			                                    () =>
			                                    {
				                                    rewardsGiven = true;
				                                    CheckIfAllRewardsWereGiven();
			                                    },
			                                    ex =>
			                                    {
				                                    // A failed grant still sets the flag, so the waiting
				                                    // popup is dismissed and the view closes anyway.
				                                    Debug.LogError("ClanRewardForIAPPopup::GiveRewards - giving rewards error: " + (ex != null ? ex.ToString() : "NULL EXCEPTION"));
				                                    Singleton<PlayliveManager>.Instance.HandleErrors(ex, null);

				                                    rewardsGiven = true;
				                                    CheckIfAllRewardsWereGiven();
			                                    });
		}

		private void CheckIfAllRewardsWereGiven()
		{
			// Both callbacks call this method, and whichever finishes second does the cleanup.
			if (rewardsGiven && infoHandled)
			{
				(ScreenManager.Instance as TDFScreenManager).refreshUI();

				Helpers.ShowWaitingPopup(false);
				
				Show(false);
			}
		}

		private void Show(bool show)
		{
			gameObject.SetActive(show);			
		}
	}
}
