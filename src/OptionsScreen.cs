/*
 * Drives the options screen: toggles for sound effects, notifications and music that read and
 * write the shared SoundManager and player state, plus Facebook attach and logout, achievements, a
 * contact email and the team-name change. Awake wires the button listeners and matches the toggle
 * visuals to the stored settings once. TransitionIn calls updateLogged each time the screen is
 * shown, which refreshes the Facebook section and the profile ID. A successful login or logout
 * ends in ReloadGame, which loads the start scene with a redirect to the main screen; a failed
 * login shows an error popup and keeps this screen.
 */
using TdF.Player;
using UnityEngine;
using UnityEngine.UI;
using UIManager;
using TMPro;
using UnityEngine.SceneManagement;
using TdF.Account;
using TdF.Localization;
using Selrolor.Playlive.Services;

public class OptionsScreen : AbstractScreen {

    /// <summary>
    /// updateLogged keeps exactly one of these two containers active, based on the Facebook login
    /// state: the first holds the avatar and name, the second the login entry.
    /// </summary>
    public GameObject FBLoggedContainer;
    public GameObject FBLogInContainer;

    public Image AvatarImage;
    public TextMeshProUGUI LabelName;
    public TextMeshProUGUI LabelProfileId;

    public SliderButton ButtonMusic;
    public SliderButton ButtonNotifications;
    public SliderButton ButtonSFX;

    public Button ButtonLogin;
    public Button ButtonLogOut;

    [SerializeField] TextMeshProUGUI teamName;

    [SerializeField] GameObject changeTeamNameButtonParent;
    /// <summary>
    /// Overlay for an already changed team name; it is set only in Awake, so it reflects the name
    /// state when this object was created.
    /// </summary>
    [SerializeField] GameObject changeTeamNameDisabledState;

    [SerializeField] GameObject buttonGameCenter;

    private void Awake()
    {
        // Runtime listeners are cleared before they are added, so each toggle handler is
        // registered on its button only once.
        ButtonSFX.button.onClick.RemoveAllListeners();
        ButtonNotifications.button.onClick.RemoveAllListeners();
        ButtonMusic.button.onClick.RemoveAllListeners();

        ButtonSFX.button.onClick.AddListener(() => ToggleSFX());
        ButtonNotifications.button.onClick.AddListener(() => ToggleNotifications());
        ButtonMusic.button.onClick.AddListener(() => ToggleMusic());

        // Reset runs on every slider before Enable or Disable, and the final state is then taken
        // from the stored SFX, notification and music flags.
        ButtonSFX.Reset();
        ButtonNotifications.Reset();
        ButtonMusic.Reset();

        if (SoundManager.Instance.SoundOn) {
            ButtonSFX.Enable();
        } else {
            ButtonSFX.Disable();
        }
        if (GameDataManager.Instance.PlayerStateData.PushNotificationsOn) {
            ButtonNotifications.Enable();
        } else {
            ButtonNotifications.Disable();
        }
        if (SoundManager.Instance.MusicOn) {
            ButtonMusic.Enable();
        } else {
            ButtonMusic.Disable();
        }

        ButtonLogin.onClick.RemoveAllListeners();
        ButtonLogOut.onClick.RemoveAllListeners();

        ButtonLogin.onClick.AddListener(() => OnFacebookLogin());
        ButtonLogOut.onClick.AddListener(() => OnFacebookLogout());

        changeTeamNameDisabledState.SetActive(PlayerProfile.Instance.WasNameChanged());
        teamName.text = PlayerProfile.Instance.UniqueTeamName;

        // The Game Center button is hidden unconditionally, and nothing in this class shows it
        // again.
        buttonGameCenter.gameObject.SetActive(false);
    }

    /// <summary>
    /// The work runs only after the player accepts the consent popup; the second, empty callback
    /// means declining does nothing. On accept, the loading screen is shown and AttachFacebook is
    /// called. Success reloads the whole game. Failure builds a server error popup that includes
    /// the player's team name in a color tag.
    /// </summary>
    private void OnFacebookLogin() {
        SoundManager.Instance.PlaySound("MENU_SELECT");
        ScreenManager.Instance.ConsentPopup.Setup(() => {
            SoundManager.Instance.PlaySound("MENU_SELECT");
            screenManager.LoadingScreen.SetActive(true);
            AccountFlowManager.Instance.AttachFacebook(ScreenManager.Instance.LoadingScreen, () => {
                ReloadGame();
            }, (ex) => {
                string title = LocalizationManager.Instance.GetLocalizedString("ID_SERVER_ERROR_POPUP_HEADER");
                string description = LocalizationManager.Instance.GetLocalizedString("ID_SERVER_ERROR_POPUP_DESCRIPTION") +
                                            "\n" + LocalizationManager.Instance.GetLocalizedString("ID_YOUR_ID") + " <color=#FF9900FF>" + PlayerProfile.Instance.UniqueTeamName + "</color>";
                string button = LocalizationManager.Instance.GetLocalizedString("ID_BACK");

                GenericInformationPopup popup = ModalManager.Instance.GetModal<GenericInformationPopup>("ServerError");
                if (popup != null) {
                    popup.Setup(title, description, button);
                    popup.confirmCallback = null;
                    popup.TransitionIn();
                }
                // updateLogged hides the loading screen shown above and redraws the account
                // section, so the screen is usable again after a failed attach.
                updateLogged();

                Debug.LogError("[OptionScreen] Can't check if FB account created: " + ex.Message);
            });
        }, () => { });

    }

    /// <summary>
    /// A successful logout deletes every PlayerPrefs key and saves that before reloading. A logout
    /// error still reloads the game but leaves PlayerPrefs intact.
    /// </summary>
    private void OnFacebookLogout() {
        SoundManager.Instance.PlaySound("MENU_SELECT");
        AccountFlowManager.Instance.LogoutFacebook(() => {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
            ReloadGame();
        }, (ex) => {
            ReloadGame();
        });
    }
    /// <summary>
    /// Both values are set before the load because single-mode loading unloads every open scene,
    /// this screen included. The start scene is therefore entered with isDynamicDataLoaded false
    /// and the redirect set to MAIN.
    /// </summary>
    private void ReloadGame() {
        GameDataManager.Instance.isDynamicDataLoaded = false;
        TDFScreenManager.SCREEN_TO_REDIRECT = TDFScreenManager.ScreenToRedirectType.MAIN;
        SceneManager.LoadScene("StartScene", LoadSceneMode.Single);
    }

    public void OpenInfoModal(AbstractModalController modal) {
        SoundManager.Instance.PlaySound("MENU_SELECT");
        screenManager.OpenInteractiveElement(modal);
    }

    /// <summary>
    /// The new state is the inverse of the stored flag, not of the button's look, so the button
    /// stays in step with SoundManager. The click sound plays after SoundOn is updated.
    /// </summary>
    private void ToggleSFX() {
        bool status = !SoundManager.Instance.SoundOn;
        if (status) {
            ButtonSFX.Enable();
        } else {
            ButtonSFX.Disable();
        }
        SoundManager.Instance.SoundOn = status;
        SoundManager.Instance.PlaySound("MENU_SELECT");
    }

    /// <summary>
    /// When the player is not logged in, Auth(false) is called and ShowAchievements follows at once
    /// in the same call, without waiting for any result from Auth.
    /// </summary>
    public void AchievementsButtonTapped() {
        if (SocialManager.IsLoggedIn()) {
            Singleton<SocialManager>.Instance.ShowAchievements();
        } else {
            Singleton<SocialManager>.Instance.Auth(false);
            Singleton<SocialManager>.Instance.ShowAchievements();
        }
        SoundManager.Instance.PlaySound("MENU_SELECT");

    }
    /// <summary>
    /// The description's {1} placeholder becomes a line break plus the team name in a color tag.
    /// Confirming opens a mailto link whose subject joins the product name, the localized contact
    /// title and the team name.
    /// </summary>
    public void ContactUsButtonTapped() {
        ScreenManager.Instance.InfoModal.Setup(LocalizationManager.Instance.GetLocalizedString("ID_CONTACT_US"),
                                               LocalizationManager.Instance.GetLocalizedString("ID_CONTACT_US_DESCRIPTION").Replace("{1}", "\n<color=#FF9900FF>" + PlayerProfile.Instance.UniqueTeamName + "</color>"),
                                               LocalizationManager.Instance.GetLocalizedString("ID_LOGIN_OK_BTN"),
                                               () => {
                                                   string subject = LocalizationManager.Instance.GetLocalizedString("ID_CONTACT_US") + " - " +
                                                       PlayerProfile.Instance.UniqueTeamName;
                                                   Application.OpenURL("mailto:support@studio.example?subject=" + Application.productName + " - " + subject);
                                               });
    }
    /// <summary>
    /// Follows the same pattern as ToggleSFX, applied to the notifications flag in player state
    /// data.
    /// </summary>
    private void ToggleNotifications() {
        bool status = !GameDataManager.Instance.PlayerStateData.PushNotificationsOn;
        if (status) {
            ButtonNotifications.Enable();
        } else {
            ButtonNotifications.Disable();
        }
        GameDataManager.Instance.PlayerStateData.PushNotificationsOn = status;
        SoundManager.Instance.PlaySound("MENU_SELECT");
    }
    /// <summary>
    /// Unlike the other toggles, this one plays the click sound before MusicOn changes.
    /// </summary>
    private void ToggleMusic() {
        SoundManager.Instance.PlaySound("MENU_SELECT");
        bool status = !SoundManager.Instance.MusicOn;
        if (status) {
            ButtonMusic.Enable();
        } else {
            ButtonMusic.Disable();
        }

        SoundManager.Instance.MusicOn = status;
    }

    /// <summary>
    /// Refreshes the account section every time the screen is shown, because the login state can
    /// change between visits.
    /// </summary>
    public override void TransitionIn() {
        base.TransitionIn();

        updateLogged();
    }

    /// <summary>
    /// Also hides the loading screen that OnFacebookLogin turns on. The avatar is replaced only
    /// when the profile picture is a Texture2D; otherwise the previous sprite stays. The profile ID
    /// line is written whatever the login state.
    /// </summary>
    private void updateLogged() {
        screenManager.LoadingScreen.SetActive(false);

        if (FacebookLogin.Instance.IsLoggedIn) {
            FBLoggedContainer.SetActive(true);
            FBLogInContainer.SetActive(false);

            Texture2D tex = FacebookManager.Instance.GetProfilePicture() as Texture2D;
            if (tex != null) {
                AvatarImage.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(tex.width, tex.height));
            }
            LabelName.text = FacebookManager.Instance.GetUserName();
        } else {
            FBLoggedContainer.SetActive(false);
            FBLogInContainer.SetActive(true);
        }

        LabelProfileId.text = "ID: " + PlayerProfile.Instance.GetProfile().Id;
    }

    /// <summary>
    /// Navigation happens only while the name is still unchanged; after a change, taps do nothing,
    /// which matches the disabled overlay set in Awake.
    /// </summary>
    public void ChangeTeamNameTapped() {
        if (!PlayerProfile.Instance.WasNameChanged()) {
            (ScreenManager.Instance as TDFScreenManager).GoToTeamNameChangeScreen();
        }
    }
}
