/*
 * Popup telling the player that a clubmate's purchase earned them a reward. Setup opens it only
 * when the purchase record belongs to the player's current clan and its promotion still has a
 * clubmate reward to claim. The shared chat content component draws the rewards in clubmate mode,
 * and confirming closes the popup and sends the clan screen to chat.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Selrolor.Playlive.Entities;
using TdF;
using TdF.Localization;
using UnityEngine.UI;
using TMPro;
using Selrolor.Social.Clans;

namespace Selrolor.TdF
{
	public class ClanRewardForIAPPopup : AbstractModalController
	{
        [SerializeField] private TextMeshProUGUI description = null;
		[SerializeField] private ClanIAPPromotionViewChatContent rewardContent = null;
        [SerializeField] private GameObject claimButton = null;

        private ClanIAPData clanIAPData = null;
        private ClanIAPPromotionStaticData rewardData = null;
        private DateTime iapMadeDate;
		private bool rewardsGiven = false;
        private bool infoHandled = false;

		//--------------------------------------------------------------------------------------------------------------------

		public void Setup(ClanIAPData _clanIAPData, List<Profile> clubMembers)
		{
            clanIAPData = _clanIAPData;
            if (clanIAPData != null && clanIAPData.ClanId != null && clanIAPData.ClanId.Equals(ClanSystem.myClansID))
            {
				// Looks up the promotion by id in game data; with no match, rewardData stays null
				// and the popup is not opened.
				rewardData = GameDataManager.Instance.ClanIAPPromotions.Find(p => p.Id == clanIAPData.ClanIAPPromotionId);
				if (rewardData != null && rewardData.AnyClubmateRewardToClaim())
				{
					claimButton.SetActive(true);

                    // The sender is searched for among the supplied members. If they are no longer
                    // listed, a separate text key is used and the coloured name inserted for {1}
                    // is empty.
                    Profile clubmate = clubMembers.Find(p => p.Id.Equals(_clanIAPData.SenderPlayerId));
                    string clubmateName = (clubmate != null ? clubmate.Name : string.Empty);
                    description.text = LocalizationManager.Instance.GetLocalizedString(clubmate != null ? "ID_CLUBMATE_REWARD_FOR_IAP_DESCRIPTION" : "ID_CLUBMATE_REWARD_FOR_IAP_DESCRIPTION_CLUBMATE_LEFT")
                        .Replace("{1}", "<color=#FFB200>" + clubmateName + "</color>");

                    rewardContent.SetClubmateContent(rewardData);
				
					// The popup opens itself only after its text and rewards are filled.
					ScreenManager.Instance.OpenInteractiveElement(this);
				}
            }
		}

        //--------------------------------------------------------------------------------------------------------------------
        // INPUTS
        //--------------------------------------------------------------------------------------------------------------------
        public void ConfirmTapped()
		{
			Close();
            // After closing, the clan screen is switched to the chat view.
            ClanSystem.LoadView(ClanView.Chat);
        }

		//--------------------------------------------------------------------------------------------------------------------
		// VISUAL INTERFACE
		//--------------------------------------------------------------------------------------------------------------------

		public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null)
		{
			// Only disables the popup: the base transition does not run, and nextScreen and
			// callbacks are ignored.
			Disable();
		}
	}
}
