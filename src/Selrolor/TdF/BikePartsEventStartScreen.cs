/*
 * Shows the running bike-parts event: its name, description, pack progress, stamina cost and a
 * countdown. Update refreshes the countdown about once per second of unscaled time. When time runs
 * out, it calls the delegate given to Setup, which the controller uses to move to rewards.
 * LetsButtonTapped checks tour tickets against the stamina cost, then either starts an event stage
 * in the gameplay scene or opens the not-enough-stamina modal.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Selrolor.TdF
{
    public class BikePartsEventStartScreen : MonoBehaviour
    {
        [SerializeField] private BikePartsEventPacksView packView;
        [SerializeField] private TMPro.TextMeshProUGUI eventNameLabel;
        [SerializeField] private TMPro.TextMeshProUGUI eventDescriptionLabel;
        [SerializeField] private TMPro.TextMeshProUGUI timeLeftLabel;
        [SerializeField] private TMPro.TextMeshProUGUI staminaCostLabel;

        private BikePartsEventData eventData;

        /// <summary>
        /// Seconds until the next countdown refresh; it starts at 0, so the first call refreshes at
        /// once.
        /// </summary>
        private float updateTimer;
        private Action changeToRewardsScreenDelegate;

        private void Update()
        {
            UpdateTimeLeft();
        }

        public void Setup(BikePartsEventData _bikePartsEventData, Action _changeToRewardsScreenDelegate)
        {
            eventData = _bikePartsEventData;
            changeToRewardsScreenDelegate = _changeToRewardsScreenDelegate;

            if (eventData != null)
            {
                eventNameLabel.text = eventData.StaticData.EventNameLocalized;
                eventDescriptionLabel.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_BIKE_PARTS_EVENT_DESCRIPTION");

                packView.Setup(eventData.StaticData, eventData.CurrentScore, eventData.PreviousScore);

                staminaCostLabel.text = eventData.StaticData.StaminaCost.ToString();

                // Called here so the label is filled before the next frame.
                UpdateTimeLeft();
            }
            else
            {
                Debug.LogError("BikePartsEventStartScreen::Setup - bikePartsEventData is null!");
            }
        }

        private void UpdateTimeLeft()
        {
            // Unscaled time keeps the countdown moving when the time scale changes. Adding 1
            // instead of setting it to 1 keeps the one-second cadence from drifting. Once time is
            // up, the delegate fires at each refresh while this screen stays active.
            updateTimer -= Time.unscaledDeltaTime;
            if (updateTimer <= 0)
            {
                updateTimer += 1;
                TimeSpan timeLeft = GameDataManager.Instance.MultiplayerStateData.GetBikePartsEventTimeLeft();
                if (timeLeft.TotalSeconds > 0)
                {
                    timeLeftLabel.text = Helpers.GetTimeLeftString(timeLeft);
                }
                else
                {
                    if(changeToRewardsScreenDelegate != null)
                    {
                        changeToRewardsScreenDelegate();
                    }
                }
            }
        }

        public void LetsButtonTapped()
        {
            SoundManager.Instance.PlaySound("MENU_SELECT");
            

            GameDataManager.Instance.CareerStateData.InitInside();

            // The cost falls back to 1 ticket when there is no event or no static data.
            int stamina = GameDataManager.Instance.MultiplayerStateData.CurrentBikePartsEventData != null && GameDataManager.Instance.MultiplayerStateData.CurrentBikePartsEventData.StaticData != null ?
                GameDataManager.Instance.MultiplayerStateData.CurrentBikePartsEventData.StaticData.StaminaCost : 1;

            // With enough tickets, the event stage is launched before the gameplay scene loads.
            // Otherwise the stamina modal opens with an empty confirm callback.
            if (GameDataManager.Instance.PlayerStateData.TourTickets >= stamina)
            {
                GameDataManager.Instance.MultiplayerStateData.LaunchBikePartsEventStage();

                SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
            }
            else
            {
                ScreenManager.Instance.NotEnoughStaminaModal.SetModalType();
                ScreenManager.Instance.NotEnoughStaminaModal.confirmCallback = () => { };
                ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughStaminaModal);
            }
        }
    }
}
