/*
 * Shows the offer of stamina in exchange for watching an ad. Setup marks the offer step done and
 * fills the localized texts with the stamina amount. When a rewarded ad is ready, it registers the
 * modal with the screen manager and stamps the offer time, then opens the modal. Choosing to watch
 * sets the show-offer flag and plays the ad, whose callback refills tour tickets; choosing Later
 * clears that flag unless watching was chosen first.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Selrolor.FenvaLin;

namespace Selrolor.TdF
{
	public class StaminaOfferModalController : AbstractModalController
	{
		public TextMeshProUGUI titleLabel;
		public TextMeshProUGUI descriptionLabel;
		public TextMeshProUGUI buttonWatchLabel;
		public TextMeshProUGUI buttonLaterLabel;

		private bool usedWatchingAds;

		public void Setup()
		{
			Singleton<global::TdF.Player.PlayerProfile>.Instance.SetStepDone("StaminaOfferShown");

			// Reset on each Setup, so an earlier watch choice does not carry into OnLaterClicked.
			usedWatchingAds = false;

			titleLabel.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_STAMINA_OFFER_TITLE");
			descriptionLabel.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_STAMINA_OFFER_DESCRIPTION").Replace("{1}", Singleton<GameDataManager>.Instance.TourTicketStaticData.StaminaToGiveForAdsOffer.ToString());
			buttonWatchLabel.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_STAMINA_OFFER_BUTTON_WATCH");
			buttonLaterLabel.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_STAMINA_OFFER_BUTTON_LATER");

            if (AdinCube.Rewarded.IsReady())
			{
				global::ScreenManager.Instance.OpenInteractiveElement(this);

				Singleton<global::TdF.Player.PlayerProfile>.Instance.UpdateLastStaminaOfferTime();
			}

			Open();
		}

		public void OnWatchRewardedVideoClicked()
		{
			usedWatchingAds = true;

			Singleton<global::TdF.Player.PlayerProfile>.Instance.SetShowStaminaOfferForAds(true);

            if (AdinCube.Rewarded.IsReady())
			{
				Singleton<AdsManager>.Instance.ShowRewardedAdvertisement(AdsManager.TypeOfRewardedAdvertisement.STAMINA_REFILL, OnRewardedVideoWatchedCallback);
			}
            else
            {
                // Without a ready ad, the modal closes and no stamina is granted.
                Close();
            }
		}

		private void OnRewardedVideoWatchedCallback()
		{
			// Runs only when the ads manager invokes the callback, and grants the configured
			// stamina amount.
			Singleton<GameDataManager>.Instance.PlayerStateData.RefillTourTickets(Singleton<GameDataManager>.Instance.TourTicketStaticData.StaminaToGiveForAdsOffer);
		}

		public void OnLaterClicked()
		{
			// Leaves the flag set if the player already chose to watch since the last Setup.
			if(!usedWatchingAds)
				Singleton<global::TdF.Player.PlayerProfile>.Instance.SetShowStaminaOfferForAds(false);

			Close();
		}

		public void OnCloseClicked()
		{
			Close();
		}
	}
}
