/*
 * Drives the clan creation form. Setup needs two async results, the player's currency and the
 * ClanCreationInfo preset. Init runs from whichever of OnPlayerCurrencyReceived or
 * OnPlayerProfileLoaded finds both present. Init fills the price and the pickers and loads logos,
 * then OnLogosReady sets the default logo, subscribes to logo and location changes, and wires the
 * create button according to affordability. A click validates the form and calls the create
 * service; a non-empty clan ID then charges the price through a static action, whose reply loads
 * the follow-up view.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UnityEngine.Events;
using GameAnalyticsSDK;

namespace Selrolor.Social.Clans
{
    public class CreateClan : MonoBehaviour, IClanLogoListener
    {
        private ClanLogoInfo clanLogoInfo;
        /// <summary>
        /// The subscriber receives the price, 0 and a completion callback. Without a subscriber no
        /// charge is made and the form stays open, because the follow-up view loads only from
        /// OnRemovedCurrencyCallback.
        /// </summary>
        public static Action<int, int, Action<bool>> RemoveClanCreationCostFromTheCurrentPlayer;
        /// <summary>
        /// Raised on every non-empty creation reply, whether or not a charge was requested.
        /// </summary>
        public static Action ClanCreationCallback;

        [SerializeField]
        private InputField clanNameInput;

        [SerializeField]
        private Image clanLogoImage;

        [SerializeField]
        private Button browseClanLogosButton;

        [SerializeField]
        private InputField clanDescriptionInput;

        [SerializeField]
        private Selrolor.UI.TwoButtonsRangeCarousel requiredTrophiesCarousel;

        [SerializeField]
        private ClanView viewAfterCreation = ClanView.Chat;

        [SerializeField]
        private LocationCarousel clanLocationCarousel;

        [SerializeField]
        private Button clanCreationButton;

        [SerializeField]
        private Image loadingImage;

        [SerializeField]
        private TextMeshProUGUI clanCreationPrice;

        [Inject]
        private IClanLogoGetter ClanLogoGetter { get; set; }

        [Inject]
        private IClanLogoNotifier ClanLogoNotifier { get; set; }

        [Inject]
        private ILocationGetter LocationGetter { get; set; }

        [Inject]
        private ILocationSetter LocationSetter { get; set; }

        [Inject]
        private ICurrentPlayerInfoGetterAndSetter PlayerInfoSetter { get; set; }

        [Inject]
        private IClanCreateService ClanCreateService { get; set; }

        [Inject]
        private Selrolor.UI.IPopup Popup { get; set; }

        [Inject]
        private ILocalizationService LocalizationService { get; set; }

        [Inject]
        private IClanInfoGetter ClanInfoGetter { get; set; }

        [Inject]
        private IUpdateCurrencyUI UpdateCurrencyUI { get; set; }

        private ClanCreationInfo clanCreationInfo;
        private string clanName = string.Empty;
        private string clanDescription = string.Empty;
        /// <summary>
        /// A negative value means the amount is not known yet. OnPlayerProfileLoaded checks this to
        /// decide whether Init can run.
        /// </summary>
        private float playerCurrencyAmount = -1;
        /// <summary>
        /// Set at the end of OnLogosReady. After that, re-enabling the form takes the shorter path
        /// in OnPlayerProfileLoaded.
        /// </summary>
        private bool init;

        private string createdClanID = string.Empty;

        public void OnClanLogoChanged(ClanLogoInfo _clanLogoInfo)
        {
            clanLogoInfo = _clanLogoInfo;
            clanLogoImage.sprite = _clanLogoInfo.Logo;
        }

        private void OnEnable()
        {            
            loadingImage.gameObject.SetActive(true);

            if (PlayerInfoSetter.IsPlayerProfileReady())
            {
                OnPlayerProfileLoaded();
            }
            else
            {
                PlayerInfoSetter.LoadPlayerProfile(OnPlayerProfileLoaded);
            }            
        }

        private void OnPlayerProfileLoaded()
        {
            // Currency is requested before clanCreationInfo is assigned. A reply delivered at once
            // sees no preset and skips Init, and the else-if branch below then runs Init instead.
            PlayerInfoSetter.GetCurrentPlayerCurrency(OnPlayerCurrencyReceived);

            clanCreationInfo = ClanCreationInfo.Default;

            // On later enables, this branch re-subscribes the listeners OnDisable removed and
            // rewires the button from the last known amount. The fresh currency reply then calls
            // Init again, which rewires the button once more.
            if (init)
            {
                ClanLogoNotifier.AddListener(OnClanLogoChanged);
                LocationSetter.AddListener(OnLocationChanged);

                if(clanCreationInfo.ClanPrice > playerCurrencyAmount)
                {
                    clanCreationButton.onClick.RemoveAllListeners();
                    clanCreationButton.onClick.AddListener(OnTryToCreateWithoutEnoughCurrency);
                }
                else
                {
                    clanCreationButton.onClick.RemoveAllListeners();
                    clanCreationButton.onClick.AddListener(OnCreateClanClick);
                }                    
            }
            else if (playerCurrencyAmount >= 0)
            {
                Init();
            }
        }

        private void OnPlayerCurrencyReceived(int _playerCurrencyAmount)
        {
            // A negative amount is the failure signal. The loading image stays visible and Init
            // does not run.
            if (_playerCurrencyAmount < 0)
            {
                Debug.LogError("The player currency couldn't be retrieved!!");
                return;
            }

            playerCurrencyAmount = _playerCurrencyAmount;

            if (clanCreationInfo != null)
            {
                Init();
            }
        }

        private void Init()
        {            
            clanCreationPrice.text = clanCreationInfo.ClanPrice.ToString();
            // Required trophies run from 0 to MaxTrophies in TrophiesIncrement steps; with Default
            // that is 0 to 1,000,000 in steps of 100.
            requiredTrophiesCarousel.SetLimits(0, clanCreationInfo.MaxTrophies, clanCreationInfo.TrophiesIncrement);
            clanLocationCarousel.SetElements(LocationGetter.GetLocations());
            clanLocationCarousel.SetCurrentElement(LocationGetter.GetCurrentLocationArrayIndex());

            if (ClanLogoGetter.AreLogosReady())
            {
                OnLogosReady(true);
            }
            else
            { 
                ClanLogoGetter.LoadLogos(OnLogosReady);
            }
        }

        private void OnLogosReady(bool _isSuccessful)
        {
            if (!_isSuccessful)
            {
                Debug.LogError("The logos couldn't be loaded from the server!!");
                return;
            }

            ClanLogoGetter.GetDefaultLogo(delegate (ClanLogoInfo _defaultLogoInfo)
            {
                if (_defaultLogoInfo == null)
                {
                    Debug.LogError("The default logo couldn't be loaded!!... Make sure that the logos are ready by calling IClanLogoGetter.AreLogosReady()");
                    return;
                }

                OnClanLogoChanged(_defaultLogoInfo);
            });

            ClanLogoNotifier.AddListener(OnClanLogoChanged);
            LocationSetter.AddListener(OnLocationChanged);

            // A price of 10000 against 9999 coins takes this branch, while exactly 10000 coins is
            // enough. In this branch the button still responds but looks disabled, and clicking it
            // only shows the not-enough popup.
            if (clanCreationInfo.ClanPrice > playerCurrencyAmount)
            {
                var colors = clanCreationButton.colors;
                colors.normalColor = colors.disabledColor;
                colors.highlightedColor = colors.disabledColor;
                colors.pressedColor = colors.disabledColor;
                clanCreationButton.colors = colors;

                clanCreationButton.onClick.RemoveAllListeners();
                clanCreationButton.onClick.AddListener(OnTryToCreateWithoutEnoughCurrency);
            }
            else
            {
                clanCreationButton.onClick.RemoveAllListeners();
                clanCreationButton.onClick.AddListener(OnCreateClanClick);
            }

            // The loading image is hidden only after a successful logo load, so a failed load
            // leaves it showing.
            loadingImage.gameObject.SetActive(false);
            clanCreationPrice.text = clanCreationInfo.ClanPrice.ToString();
            init = true;
        }

        private void OnLocationChanged(string _locationID)
        {
            // The received ID is ignored; the current index is read back from LocationGetter.
            clanLocationCarousel.SetCurrentElement(LocationGetter.GetCurrentLocationArrayIndex());
        }

        /// <summary>
        /// Removes the subscriptions and button handlers; the init path in OnPlayerProfileLoaded
        /// adds them again on the next enable.
        /// </summary>
        private void OnDisable()
        {
            ClanLogoNotifier.RemoveListener(OnClanLogoChanged);
            LocationSetter.RemoveListener(OnLocationChanged);
            clanCreationButton.onClick.RemoveListener(OnTryToCreateWithoutEnoughCurrency);
            clanCreationButton.onClick.RemoveListener(OnCreateClanClick);
        }

        private void OnTryToCreateWithoutEnoughCurrency()
        {
            Popup.Show(LocalizationService.GetTranslationByKey(3));
        }

        private void OnCreateClanClick()
        {            
            // The name is trimmed and then upper-cased, so "  wolves " is sent as "WOLVES".
            clanName = clanNameInput.text.Trim();
            clanName = clanName.ToUpper();

            if (string.IsNullOrEmpty(clanName))
            {
                Popup.Show(LocalizationService.GetTranslationByKey(0));
                return;
            }

            clanDescription = clanDescriptionInput.text.Trim();

            if (string.IsNullOrEmpty(clanDescription))
            {
                Popup.Show(LocalizationService.GetTranslationByKey(1));
                return;
            }

            if (clanLogoInfo == null)
            {
                Debug.LogError("No clan logo is set, so the Clan can't be created!");
                return;
            }

            clanCreationButton.interactable = false;
            // The button is locked for two seconds whatever the reply, which blocks repeat clicks
            // while the request is pending. The waiting popup is hidden only in
            // OnCreationCallback.
            StartCoroutine(UnlockCreateButtonAfterTime(2f));
            Helpers.ShowWaitingPopup(true);
            // A logo is set here; the check above returns early if the default logo never arrived.
            var clanBasicInfo = new ClanBasicInfo(clanName, clanLogoInfo.ID, clanDescription, requiredTrophiesCarousel.CurrentElement, clanLocationCarousel.CurrentElement.id);
            ClanCreateService.TryToCreateAClan(clanBasicInfo, OnCreationCallback);
        }

        private IEnumerator UnlockCreateButtonAfterTime(float time)
        {
            yield return new WaitForSeconds(time);
            clanCreationButton.interactable = true;
        }

        private void OnCreationCallback(string _clanID)
        {
            Helpers.ShowWaitingPopup(false);
            // An empty ID is the service's failure reply. Only the waiting popup is hidden, and
            // the form keeps what the player entered.
            if (string.IsNullOrEmpty(_clanID))
            {
                return;
            }

            createdClanID = _clanID;

            if (RemoveClanCreationCostFromTheCurrentPlayer != null)
            {
                RemoveClanCreationCostFromTheCurrentPlayer(clanCreationInfo.ClanPrice, 0, OnRemovedCurrencyCallback);
                // Analytics records the price as a sink of kVirtualCurrency.C_SOFT with
                // underscores removed, with item type Club and item Creation. The event is sent
                // when the charge is requested, not when it succeeds.
                GameAnalytics.NewResourceEvent(global::GameAnalyticsSDK.GAResourceFlowType.Sink,
                    kVirtualCurrency.C_SOFT.Replace("_",string.Empty),
                    clanCreationInfo.ClanPrice, "Club", "Creation");
            }

            if (ClanCreationCallback != null)
            {
                ClanCreationCallback();
            }
        }

        private void OnRemovedCurrencyCallback(bool _isSuccessful)
        {
            if (!_isSuccessful)
            {
                Debug.LogError("Currency for creating a Clan couldn't be removed from the player, so the Clan can't be created!");
                return;
            }

            if (UpdateCurrencyUI != null)
            {
                UpdateCurrencyUI.RemoveClanCostOnTheCurrencyUI();
            }

            // Opens viewAfterCreation, which is Chat unless changed in the inspector, for the clan
            // ID saved in OnCreationCallback.
            ClanSystem.LoadClanView(viewAfterCreation, false, createdClanID);
        }
    }
}
