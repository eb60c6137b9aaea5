/*
 * Level-up modal. PrepareToShow stores the reward collection and the callback, reads the coin and
 * cash amounts under "C_SOFT" and "C_HARD", and shows only the reward rows with non-zero amounts
 * plus an optional team-slot row. ClaimedClicked grants the rewards through the player inventory,
 * then either refills stamina or saves player state (both are handed the stored callback). It also
 * logs analytics, plays particle effects and closes one second after a successful grant.
 * PrepareToShow has to run before each showing, because it resets the claim guard and the claim
 * button.
 */
using GameAnalyticsSDK;
using Selrolor.Playlive.Entities;
using Selrolor.FenvaLin;
using TdF.Localization;
using TdF.Player;
using TMPro;
using UnityEngine;
using Selrolor.CrossPromo.CrossPromoInternal;

namespace FenvaLin.UI
{
    public class LevelUpModalController : AbstractModalController
    {
        public TextMeshProUGUI levelReachedLabel;
        [SerializeField]
        private GameObject teamSlot;
        [SerializeField]
        private GameObject softReward;
        [SerializeField]
        private TextMeshProUGUI softRewardLabel;
        [SerializeField]
        private GameObject hardReward;
        [SerializeField]
        private TextMeshProUGUI hardRewardLabel;
        [SerializeField]
        private GameObject staminaReward;
        [SerializeField]
        private TextMeshProUGUI staminaRewardLabel;

        [SerializeField]
        private GenericParticleFillEffect coinsParticleEffect;

        [SerializeField]
        private GenericParticleFillEffect cashParticleEffect;

        [SerializeField]
        private GenericParticleFillEffect staminaParticleEffect;

        [SerializeField]
        private Transform coinsParticleEffectTarget;

        [SerializeField]
        private Transform cashParticleEffectTarget;

        [SerializeField]
        private Transform staminaParticleEffectTarget;
        
        [SerializeField]
        private GameObject claimButtonReference;
        ItemsCollection rewards;
        System.Action callback;

        private uint coinsToGive;
        private uint cashToGive;
        private uint staminaToGive;

        private bool claimingStarted = false;

        public override void Close(Object param = null)
        {
            base.Close(param);

            // The base close always runs; only the screen-manager UI refresh is skipped while a
            // mandatory tutorial is in progress.
            if (TutorialController.IsMandatoryTutorialInProgress())
                return;

            ((TDFScreenManager)this.ScreenManager).updateUI();
        }

        /// <summary>
        /// claimingStarted blocks repeated taps while a claim is pending. It is cleared only by the
        /// failure callback or the next PrepareToShow.
        /// </summary>
        public void ClaimedClicked()
        {
            if (!claimingStarted)
            {
                claimingStarted = true;

                if (claimButtonReference != null)
                {
                    claimButtonReference.gameObject.SetActive(false);
                }

                // On success, a positive stamina amount refills tour tickets; otherwise player
                // state is saved, and both paths receive callback. The one-second close is
                // scheduled right away rather than after those calls report back. After closing,
                // the screen switches to team management if the staff tutorial triggers.
                PlayerInventory.Instance.AddItems(rewards, (success) =>
                {
                if (staminaToGive > 0)
                    GameDataManager.Instance.PlayerStateData.RefillTourTickets((int)staminaToGive, false, callback);
                else
                    PlayerProfile.Instance.SavePlayerStateData(callback);

                    Coroutiner.CallMethodWithDelay(() =>
                    {
                        Close(null);
                        if (TeamManagmentScreen.TriggerStaffTutorialIfNeeded(true))
                        {
                            ScreenManager.Instance.Change((ScreenManager.Instance as TDFScreenManager).TeamManagment);
                        }
                    }, 1f);
                }, (ex) =>
                {
                    (ScreenManager.Instance as TDFScreenManager).DisappearingMessageModal.Setup(LocalizationManager.Instance.GetLocalizedString("ID_SERVER_ERROR_POPUP_HEADER") + ", " + LocalizationManager.Instance.GetLocalizedString("ID_TRY_AGAIN"));
                    // Re-showing the button and clearing the guard lets the player try the claim
                    // again after the server error message.
                    claimButtonReference.gameObject.SetActive(true);
                    claimingStarted = false;

                });

                // The analytics events and particle effects run as soon as AddItems is called, not
                // inside its callbacks. Underscores are removed from each item key, so "C_SOFT" is
                // logged as "CSOFT".
                foreach (var item in rewards)
                {
                    GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, item.Key.Replace("_", string.Empty), item.Value, "Reward", "LevelUpReward");
                }

                // Each effect plays only if it is assigned and its amount is positive; the uint
                // amount is cast to int for the animation.
                if (coinsParticleEffect != null && coinsToGive > 0)
                {
                    coinsParticleEffect.StartAnimation(coinsParticleEffectTarget, (int)coinsToGive);
                }
                if (cashParticleEffect != null && cashToGive > 0)
                {
                    cashParticleEffect.StartAnimation(cashParticleEffectTarget, (int)cashToGive);
                }
                if (staminaParticleEffect != null && staminaToGive > 0)
                {
                    staminaParticleEffect.StartAnimation(staminaParticleEffectTarget, (int)staminaToGive);
                }
            }
        }

        public void PrepareToShow(int levelReached, ItemsCollection _rewards, System.Action _callback, int _staminaToGive)
        {
            callback = _callback;
            rewards = _rewards;
            // TryGetValue leaves 0 when a key is missing, so an absent currency hides its row
            // below.
            rewards.TryGetValue("C_SOFT", out coinsToGive);
            rewards.TryGetValue("C_HARD", out cashToGive);
            staminaToGive = (uint)_staminaToGive;

            levelReachedLabel.text = levelReached.ToString();
            // Resetting here lets the same modal instance be reused for later level-ups.
            claimingStarted = false;
            if (claimButtonReference != null)
            {
                claimButtonReference.gameObject.SetActive(true);
            }

            softReward.SetActive(coinsToGive != 0);
            softRewardLabel.text = coinsToGive.ToString();

            hardReward.SetActive(cashToGive != 0);
            hardRewardLabel.text = cashToGive.ToString();

            staminaReward.SetActive(staminaToGive != 0);
            staminaRewardLabel.text = staminaToGive.ToString();

            // Any of the five TeamSlot keys turns on the team-slot row; the item's amount is not
            // checked.
            bool slot = rewards.ContainsKey("TeamSlot_1") ||
                rewards.ContainsKey("TeamSlot_2") ||
                rewards.ContainsKey("TeamSlot_3") ||
                rewards.ContainsKey("TeamSlot_4") ||
                rewards.ContainsKey("TeamSlot_5");

            teamSlot.SetActive(slot);
        }
    }
}
