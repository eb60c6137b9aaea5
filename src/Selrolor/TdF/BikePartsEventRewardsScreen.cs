/*
 * Shows the pack won in a finished bike-parts event and runs its claim. Setup resets the claim
 * state and fills in the pack view and the congratulation text. ClaimRewards hides the button and
 * asks the multiplayer state to claim and finish the event. It then passes the success flag on to
 * the callback from Setup.
 */
using System;
using UnityEngine;

namespace Selrolor.TdF
{
    public class BikePartsEventRewardsScreen : MonoBehaviour
    {
        [SerializeField] private PackEventPackView packView;
        [SerializeField] private GameObject claimButton;

        [SerializeField] private TMPro.TextMeshProUGUI textLabel;

        private Action<bool> rewardsClaimedCallback;
        private bool nameInitialized;
        /// <summary>
        /// Blocks repeated claims while a request is pending; only Setup or a failed claim clears
        /// it.
        /// </summary>
        private bool claimingRewardsInProgress;

        public void Setup(Action<bool> _rewardsClaimedCallback, BikePartsEventData _data)
        {
            rewardsClaimedCallback = _rewardsClaimedCallback;

            // Each Setup restores the claim button and clears the in-progress flag, ready for a
            // new claim.
            claimButton.gameObject.SetActive(true);
            nameInitialized = false;
            claimingRewardsInProgress = false;

            BikePartsEventPackStaticData wonPack = _data != null ? _data.GetWonPack() : null;

            // The won pack is always shown highlighted with fixed values. Null id and image values
            // are passed when nothing was won or no data was given.
            packView.Setup(wonPack != null ? wonPack.PackId : null,
                wonPack != null ? wonPack.ImageName : null,
                                wonPack != null ? wonPack.ImageBundleName : null, 0, true, false, 100, 100);

            if (_data != null)
            {
                // Assumes StaticData is set whenever event data is given.
                string eventName = _data.StaticData.EventNameLocalized;
                textLabel.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_CONGRATULATIONS_PACK_EVENT").Replace("{1}", "<color=#314A5CFF>" + eventName + "</color>");
            }
            else
            {
                textLabel.text = string.Empty;
            }
        }

        public void ClaimRewards()
        {
            // A second tap before the request answers starts no second claim.
            if (!claimingRewardsInProgress)
            {
                SoundManager.Instance.PlaySound("CLAIM_REWARD");

                claimButton.gameObject.SetActive(false);
                claimingRewardsInProgress = true;

                GameDataManager.Instance.MultiplayerStateData.ClaimBikePartsEventsRewardsAndFinish((bool success) =>
                {
                    // On failure the button is shown again and the in-progress flag is cleared, so
                    // the claim can be retried from this screen.
                    if (!success)
                    {
                        claimButton.gameObject.SetActive(true);
                        claimingRewardsInProgress = false;
                    }

                    // The callback runs for both outcomes; the controller passes one that reruns
                    // its Setup.
                    if (rewardsClaimedCallback != null)
                    {
                        rewardsClaimedCallback(success);
                    }
                });
            }
        }
    }
}
