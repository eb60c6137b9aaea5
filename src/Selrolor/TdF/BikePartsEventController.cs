/*
 * Chooses which bike-parts event screen to show and rolls events over. Setup makes sure an event
 * exists. It then shows either the start screen or, when the event is outdated and ready to claim,
 * the rewards screen, whose callback calls Setup again after a claim. ForceSetupNewEvent clears
 * the stored event and saves. It then runs Setup again if an event is ongoing, or loads the main
 * menu when none is and no claim popup is open. An ended event with no reward won skips the
 * rewards screen and is replaced at once.
 */
using UnityEngine;

namespace Selrolor.TdF
{
    public class BikePartsEventController : MonoBehaviour
    {
        [SerializeField] private BikePartsEventStartScreen startScreen;
        [SerializeField] private BikePartsEventRewardsScreen rewardsScreen;

        public void Setup()
        {
            // A missing event is started first; if it is still null afterwards, the new-event path
            // runs instead.
            if (GameDataManager.Instance.MultiplayerStateData.CurrentBikePartsEventData == null)
            {
                GameDataManager.Instance.MultiplayerStateData.StartBikePartsEvent();
            }

            BikePartsEventData eventData = GameDataManager.Instance.MultiplayerStateData.CurrentBikePartsEventData;
            if (eventData == null)
            {
                ForceSetupNewEvent();
            }
            else
            {
                // The rewards screen is needed only when the event is outdated, has static data
                // and is ready to claim.
                bool isEventOutdated = GameDataManager.Instance.MultiplayerStateData.IsPlayerBikePartsEventOutdated() && eventData.StaticData != null;
                bool isReadyToClaimOutdatedEvent = GameDataManager.Instance.MultiplayerStateData.IsPlayerBikePartsEventOutdatedAndReadyToClaim();
                bool shouldShowRewardsScreen = isEventOutdated && isReadyToClaimOutdatedEvent;

                // An ended event where nothing was won never reaches the rewards screen: analytics
                // are sent with null and zeros, and a new event is set up instead.
                if (shouldShowRewardsScreen && CheckIfShouldSetupNewEvent())
                {
                    if (eventData != null)
                    {
                        eventData.SendEventAnalytics(null, 0, 0);
                    }
                    ForceSetupNewEvent();
                    return;
                }

                startScreen.gameObject.SetActive(!shouldShowRewardsScreen);
                rewardsScreen.gameObject.SetActive(shouldShowRewardsScreen);

                // Both screens are set up every time, whichever one is visible, so a later switch
                // needs no further setup. The rewards callback ignores its success flag and reruns
                // Setup.
                startScreen.Setup(eventData, ChangeToRewardScreen);
                rewardsScreen.Setup((bool success) => { Setup(); }, eventData);
            }
        }

        public void ChangeToStartScreen(bool toStartScreen = true)
        {
            startScreen.gameObject.SetActive(toStartScreen);
            rewardsScreen.gameObject.SetActive(!toStartScreen);
        }

        /// <summary>
        /// The start screen calls this when its countdown reaches zero: with a reward won, the view
        /// switches to the rewards screen; otherwise a new event is set up.
        /// </summary>
        public void ChangeToRewardScreen()
        {
            if (!CheckIfShouldSetupNewEvent())
            {
                ChangeToStartScreen(false);
            }
            else
            {
                ForceSetupNewEvent();
            }
        }

        /// <summary>
        /// True when there is no current event or the current event has won no reward.
        /// </summary>
        private bool CheckIfShouldSetupNewEvent()
        {
            if (GameDataManager.Instance.MultiplayerStateData.CurrentBikePartsEventData == null ||
                !GameDataManager.Instance.MultiplayerStateData.CurrentBikePartsEventData.WonAnyReward())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order matters here. Player data is updated from the current event before that event is
        /// cleared, and the cleared state is saved before the ongoing-event check. The main menu
        /// load is skipped while the claim popup is active.
        /// </summary>
        private void ForceSetupNewEvent()
        {
            GameDataManager.Instance.MultiplayerStateData.UpdatePlayerBikePartsEventData();
            GameDataManager.Instance.MultiplayerStateData.CurrentBikePartsEventData = null;
            GameDataManager.Instance.MultiplayerStateData.Save(true);

            if (!GameDataManager.Instance.MultiplayerStateData.IsBikePartsEventOngoing())
            {
                if (ScreenManager.Instance == null 
                        || ScreenManager.Instance.BikePartsEventClaimPopup == null 
                            || !ScreenManager.Instance.BikePartsEventClaimPopup.gameObject.activeSelf)
                {
                    SceneRedirector.LoadScene("MainMenu", "menu-scene");
                }
            }
            else
            {
                Setup();
            }
        }
    }
}
