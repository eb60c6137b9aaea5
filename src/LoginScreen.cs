/*
 * Runs the team-name and Facebook login screens. Awake wires server-error and connection callbacks
 * into the Playlive manager. With no saved name it validates a default name; with one it shows the
 * existing name as valid. ValidateTeamName uppercases the input and asks the server whether the
 * name is unique, applying only the reply for the latest name. The player then saves the name and
 * either reloads the start scene, attaches Facebook, or starts the bundle loader. A Facebook
 * attach that finishes before a name is saved defers its reload until the name is confirmed.
 */
using Selrolor.Playlive.Entities;
using Selrolor.Resources;
using System;
using TdF.Account;
using UnityEngine;
using UnityEngine.UI;
using TdF.ResourcesManagement.Loading;
using TdF.Localization;
using TdF.Player;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System.Linq;
using FenvaLin.ResourcesManagement.Loading;

public class LoginScreen : MonoBehaviour {
    public GameObject TeamNameScreen;
    public GameObject FacebookScreen;
    public GameObject Loading;
    public GameObject MergePopup;
    public GameObject NoAccountPopup;
    public GameObject FacebookAnchor;
    public GameObject TypeNameLabel;
    public GameObject CanBeChangedNameLabel;
    public GameObject BackButton;
    public Button ConfirmButton;
    public GameObject GreenTick;
    public GameObject RedTick;
    public InputField InputField;
    public Text InputFieldText;
    public Sprite ConfirmButtonGreen;
    public Sprite ConfirmButtonGrey;
    public Sprite InputFieldRed;
    public Sprite InputFieldGreen;
    public Sprite InputFieldWhite;
    public Color TeamNameCorrectColor;
    public Color TeamNameWrongColor;
    public Color TeamNameInitialColor;

    [SerializeField]
    protected PlayliveBundleBaseLoader Loader;

    string lastName;
    /// <summary>
    /// Set when the Facebook attach succeeds while the name screen is showing and no team name is
    /// saved; GoToFacebookScreen then reloads the game instead of showing the Facebook screen.
    /// </summary>
    bool forceReloadAfterTypingTeamName;


    private AbstractModalController _ServerErrorModal;
    private AbstractModalController _NoInternetModal;

    /// <summary>
    /// Fetched on first access and cached; while ModalManager is absent it returns null and the
    /// lookup is retried on the next access. NoInternetModal below works the same way.
    /// </summary>
    private AbstractModalController ServerErrorModal {
        get {
            if (_ServerErrorModal == null && ModalManager.Instance != null) {
                _ServerErrorModal = ModalManager.Instance.GetModal<AbstractModalController>("ServerErrorPopupModal");
            }

            return _ServerErrorModal;
        }
    }
    private AbstractModalController NoInternetModal {
        get {
            if (_NoInternetModal == null && ModalManager.Instance != null) {
                _NoInternetModal = ModalManager.Instance.GetModal<AbstractModalController>("NoInternetModal");
            }

            return _NoInternetModal;
        }
    }

    void Awake() {
        RedTick.SetActive(false);
        TypeNameLabel.SetActive(true);
        if (CanBeChangedNameLabel != null) {
            // The name-can-be-changed label shows only when no name is saved yet, and the back
            // button only when one is.
            CanBeChangedNameLabel.SetActive(string.IsNullOrEmpty(PlayerProfile.Instance.UniqueTeamName));
        }
        if (BackButton != null) {
            BackButton.SetActive(!string.IsNullOrEmpty(PlayerProfile.Instance.UniqueTeamName));
        }
        HidePopups();

        // Assignment replaces whatever handlers these three Playlive callbacks held before.
        PlayliveManager.Instance.OnServerErrorException = OnServerError;
        PlayliveManager.Instance.OnInternetConnectionLost = OnConnectionLost;
        PlayliveManager.Instance.OnInternetConnectionRestored = OnConnectionRestored;
        SoundManager.Instance.LoadSounds("MainMenu");


        // With no saved name, the default name goes through server validation and confirm stays
        // disabled until the reply arrives. lastName is still null here, so the default always
        // counts as changed.
        if (string.IsNullOrEmpty(PlayerProfile.Instance.UniqueTeamName)) {
            Loading.SetActive(false);
            ConfirmButton.interactable = false;
            GreenTick.SetActive(false);
            InputField.text = PlayerProfile.Instance.GetDefaultTeamName();
            ValidateTeamName();
        }
        else {
            InputField.interactable = true;
            InputField.text = PlayerProfile.Instance.UniqueTeamName;
            // An already saved name is marked available without asking the server.
            OnTeamNameValidated(true);
        }
        lastName = InputField.text;
    }

    private void OnServerError(string param) {
        if (ServerErrorModal != null) {
            // The extra text is "error: " plus the parameter, or empty when the parameter is null.
            if (ServerErrorModal is GenericInformationPopup) {
                (ServerErrorModal as GenericInformationPopup).SetAdditionalTextLabel(param == null ? string.Empty : "error: " + param);
            }

            ServerErrorModal.gameObject.SetActive(true);
        }
    }

    private void OnConnectionLost() {
        if (NoInternetModal != null) {
            NoInternetModal.gameObject.SetActive(true);
        }
    }

    private void OnConnectionRestored() {
        if (NoInternetModal != null) {
            NoInternetModal.gameObject.SetActive(false);
        }
    }

    void OnTeamNameValidated(bool isAvailable) {
        Loading.SetActive(false);
        ConfirmButton.interactable = isAvailable;
        // Button, ticks, label, field sprite and text colour are all driven by the single
        // availability flag.
        ConfirmButton.image.sprite = isAvailable ? ConfirmButtonGreen : ConfirmButtonGrey;
        GreenTick.SetActive(isAvailable);
        TypeNameLabel.SetActive(isAvailable);
        RedTick.SetActive(!isAvailable);
        InputField.image.sprite = isAvailable ? InputFieldGreen : InputFieldRed;
        InputFieldText.color = isAvailable ? TeamNameCorrectColor : TeamNameWrongColor;
    }


    public void OnFBConnectClick() {
        SoundManager.Instance.PlaySound("MENU_SELECT", false);
        Loading.SetActive(true);
        // The final argument is true when no team name is saved. On success the player stays on
        // the name screen if it is showing without a saved name; otherwise the game reloads. On
        // failure all PlayerPrefs are cleared and a restart popup is shown whose confirm reloads
        // the game.
        AccountFlowManager.Instance.AttachFacebook(Loading, () => {
            if (TeamNameScreen.activeInHierarchy && string.IsNullOrEmpty(PlayerProfile.Instance.UniqueTeamName)) {
                forceReloadAfterTypingTeamName = true;
                Loading.SetActive(false);
            }
            else {
                ReloadGame();
            }
        }, delegate (Exception ex) {
            Debug.LogError("[LoginScreen] Can't check if account exists: " + ex);
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();

            string header = LocalizationManager.Instance.GetLocalizedString("ID_SERVER_ERROR_POPUP_HEADER");
            string description = LocalizationManager.Instance.GetLocalizedString("ID_SERVER_ERROR_POPUP_DESCRIPTION") + "\n" +
                                 LocalizationManager.Instance.GetLocalizedString("ID_YOUR_ID") + " <color=#FF9900FF>" + PlayerProfile.Instance.UniqueTeamName + "</color>";
            string popupButton = LocalizationManager.Instance.GetLocalizedString("ID_RESTART");
            var popup = ModalManager.Instance.GetModal<GenericInformationPopup>("ServerErrorPopup");
            if (popup != null) {
                popup.Setup(header, description, popupButton, null);
                popup.confirmCallback = ReloadGame;
                popup.TransitionIn();
            }
        }, string.IsNullOrEmpty(PlayerProfile.Instance.UniqueTeamName));
    }

    public void HidePopups() {
        MergePopup.SetActive(false);
        NoAccountPopup.SetActive(false);
        Loading.SetActive(false);
    }

    public void ValidateTeamName() {
        // Uppercasing first means names that differ only in letter case count as the same text.
        // Unchanged text returns early, so repeated calls with the same input send no new request.
        InputField.text = InputField.text.ToUpper();
        if (InputField.text != lastName) {
            lastName = InputField.text;

            // Confirm stays disabled until a reply for the current name arrives or the field is
            // emptied.
            ConfirmButton.interactable = false;
            if (string.IsNullOrEmpty(InputField.text)) {
                ConfirmButton.image.sprite = ConfirmButtonGrey;
                Loading.SetActive(false);
                TypeNameLabel.SetActive(true);
                GreenTick.SetActive(false);
                RedTick.SetActive(false);
                InputField.image.sprite = InputFieldWhite;
                InputFieldText.color = TeamNameInitialColor;
            }
            else {
                // The lookup is asynchronous. A reply only sets the tick state if its name is
                // still the current one.
                string requestedName = lastName;
                PlayliveManager.Instance.IsProfileTeamNameUnique(requestedName, delegate (bool isAvailable) {
                    // If the player types "AB" and then "ABC", a late reply for "AB" is dropped.
                    // The error callback hides the spinner whichever name it belonged to.
                    if (requestedName == lastName) {
                        OnTeamNameValidated(isAvailable);
                    }
                }, delegate (Exception ex) {
                    Loading.SetActive(false);
                    Debug.LogError("[LoginScreen] Can't validate username: " + ex.Message);
                });
                Loading.SetActive(true);
            }
        }
    }


    public void GoToTeamNameScreen() {
        TeamNameScreen.SetActive(true);
        FacebookScreen.SetActive(false);
    }

    public void ContinueWithoutFacebookScreen() {
        SoundManager.Instance.PlaySound("MENU_SELECT", false);
        Loading.SetActive(true);
        // Saves lastName, the most recent uppercased text that ValidateTeamName saw; the game
        // reloads whether or not the save succeeds.
        PlayerProfile.Instance.SetUniqueTeamName(false, lastName, delegate (bool success) {
            ReloadGame();
        });
    }

    public void GoToFacebookScreen() {
        // The name is saved with no callback before any branch runs, so the branches do not wait
        // for the save to finish.
        PlayerProfile.Instance.SetUniqueTeamName(false, lastName, null);
        if (forceReloadAfterTypingTeamName) {
            SoundManager.Instance.PlaySound("MENU_SELECT", false);
            ReloadGame();
        }
        else if (FacebookLogin.Instance.IsLoggedIn) {
            OnContinueClick();
        }
        else {
            SoundManager.Instance.PlaySound("MENU_SELECT", false);
            TeamNameScreen.SetActive(false);
            FacebookScreen.SetActive(true);
        }
    }

    public void OnContinueClick() {
        SoundManager.Instance.PlaySound("MENU_SELECT", false);
        RunLoader();
    }

    void RunLoader() {
        // we need to load all players & other important information
        if (Loader) {
            Loader.StartLoading();
        }
    }

    void Update() {
        // Escape returns to the name screen from any other screen; on the name screen itself it
        // does nothing.
        if (Input.GetKeyDown(KeyCode.Escape) && !TeamNameScreen.activeInHierarchy) {
            SoundManager.Instance.PlaySound("MENU_SELECT", false);
            GoToTeamNameScreen();
        }

        // Hides the Facebook anchor once a login is detected; it is not shown again by this code.
        if (FacebookAnchor.activeInHierarchy && FacebookLogin.Instance.IsLoggedIn) {
            FacebookAnchor.SetActive(false);
        }
    }

    private void ReloadGame() {
        // Clears the dynamic-data flag and sets the redirect target to the main screen before
        // loading StartScene. Single mode unloads the currently loaded scenes.
        GameDataManager.Instance.isDynamicDataLoaded = false;
        TDFScreenManager.SCREEN_TO_REDIRECT = TDFScreenManager.ScreenToRedirectType.MAIN;
        SceneManager.LoadScene("StartScene", LoadSceneMode.Single);
    }

    public void CancelNameChangeTapped() {
        // Players with no saved name cannot cancel; the tap does nothing.
        if (!string.IsNullOrEmpty(PlayerProfile.Instance.UniqueTeamName)) {
            ReloadGame();
        }
    }
}
