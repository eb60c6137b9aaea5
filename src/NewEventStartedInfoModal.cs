/*
 * Shows a pack-event announcement modal with the event name and date range, pack view, logo,
 * background and stage profile art, and a countdown. Setup stores the callbacks, fills the views
 * and opens the modal through the screen manager. Update then refreshes the countdown once a
 * second and treats Escape as dismissal. In coming-soon mode the countdown targets the event start
 * and the button shows the starts-soon text; otherwise it targets the event end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Selrolor.TdF;
using TdF.ResourcesManagement.Loading;
using Selrolor.FenvaLin;

public class NewEventStartedInfoModal : AbstractModalController
{
    [SerializeField]
    private TextMeshProUGUI nameLabel;
    [SerializeField]
    private TextMeshProUGUI timerLabel;
    [SerializeField]
    private TextMeshProUGUI buttonLabel;

    [SerializeField]
    private PackEventPacksView packView;

    [SerializeField]
    private Image background;
    [SerializeField]
    private Image logo;

    [SerializeField]
    private Image topologyImage;

    [SerializeField]
    private Sprite bgFlatSprite;
    [SerializeField]
    private Sprite bgBumpySprite;
    [SerializeField]
    private Sprite bgMountainousSprite;

    [SerializeField]
    private Sprite topologyFlatSprite;
    [SerializeField]
    private Sprite topologyBumpySprite;
    [SerializeField]
    private Sprite topologyMountainousSprite;

    private PackEventStaticData staticData;
    private Action callback;
    private Action dismissCallback;
    /// <summary>
    /// Chooses both the button text and the date the timer counts towards.
    /// </summary>
    private bool comingSoon;

    /// <summary>
    /// Seconds until the next countdown redraw; it starts at zero, so the first Update redraws at
    /// once.
    /// </summary>
    private float timerUpdateTimer;

    public void Setup(PackEventStaticData _staticData, bool _comingSoon, Action _callback, Action _dismissCallback)
    {
        this.staticData = _staticData;
        this.callback = _callback;
        this.dismissCallback = _dismissCallback;
        this.comingSoon = _comingSoon;

        // A null static data shows and opens nothing, though the callbacks are still stored.
        if (this.staticData != null)
        {
            // Start and end print as day.month pairs in a fixed rich-text colour after the
            // localized name.
            this.nameLabel.text = this.staticData.EventNameLocalized + "  <color=#3E4D4FFF>" + String.Format("{0:dd.MM}", this.staticData.StartTime) + " - " + String.Format("{0:dd.MM}", this.staticData.EndTime) + "</color>";
            this.buttonLabel.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString(this.comingSoon ? "ID_NEW_EVENT_STARTS_SOON" : "ID_START");

            this.packView.Setup(this.staticData, 0);

            // A logo name of "0" means the event has no logo, so the image is hidden.
            if (this.staticData.LogoName.Equals("0"))
            {
                this.logo.gameObject.SetActive(false);
            }
            else
            {
                this.logo.gameObject.SetActive(true);
                SpriteLoader.LoadSprite(this.logo, LOGOS_LOADER, this.staticData.LogoName);
            }

            // The timer is filled before opening, so the modal opens with a countdown already
            // shown.
            UpdateTimer();
            ScreenManager.Instance.OpenInteractiveElement(this);
            PackEventController.LoadCorrectBackgroundImage(background, bgFlatSprite, bgBumpySprite, bgMountainousSprite, this.staticData);
            PackEventController.SetCorrectEtapeType(topologyImage, topologyFlatSprite, topologyBumpySprite, topologyMountainousSprite, this.staticData);
        }
    }

    protected override void Update()
    {
        this.timerUpdateTimer -= Time.deltaTime;
        if (this.timerUpdateTimer <= 0f)
        {
            this.timerUpdateTimer = 1f;
            this.UpdateTimer();
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            this.CustomClose();
        }
    }

    public void CustomConfirm()
    {
        // The modal closes before the confirm callback runs; CustomClose uses the same order for
        // the dismiss callback.
        this.Close();
        if (this.callback != null)
        {
            this.callback();
        }
    }

    public void CustomClose()
    {
        this.Close();
        if (this.dismissCallback != null)
        {
            this.dismissCallback();
        }
    }

    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null)
    {
        // Closing only disables this modal; the next screen and the callbacks passed in are not
        // used.
        this.Disable();
    }

    private void UpdateTimer()
    {
        TimeSpan timeLeft = this.staticData.EndTime.Subtract(ServerTime.Now);

        if (this.comingSoon)
        {
            timeLeft = this.staticData.StartTime.Subtract(ServerTime.Now);
        }

        // A target already in the past shows zeros instead of a negative time.
        if (timeLeft >= TimeSpan.Zero)
        {
            this.timerLabel.text = Helpers.GetTimeLeftString(timeLeft);
        }
        else
        {
            this.timerLabel.text = "0:00:00";
        }
    }

    #region Resource Loaders
    private const string LOGOS_LOADER = "logos-default-gfx";

    #endregion
}
