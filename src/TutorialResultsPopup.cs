/*
 * Shows the rewards for a finished tutorial step and grants them once the player continues. Setup
 * reads the reward amounts from the tutorial controller's settings, falling back to built-in
 * defaults, and fills the labels with the player's current totals. CustomClose starts a coroutine
 * that arms the count-up animation driven by Update and calls GiveResultRewards. That method sends
 * each grant to the inventory or the player state, then CheckIfAllRewardsWereGiven advances the
 * tutorial and closes the popup. The two static helpers turn a tutorial step into a reward-list
 * index, and other code can call them too.
 */
using DG.Tweening;
using GameAnalyticsSDK;
using Selrolor.Playlive.Entities;
using Selrolor.TdF;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TdF.Localization;
using TdF.ResourcesManagement.Loading;
using Selrolor.CrossPromo.CrossPromoInternal;

public class TutorialResultsPopup : AbstractModalController
{
    /// <summary>
    /// Keys looked up in each reward setting's data dictionary; XP_REWARD_FIELD_NAME is also used
    /// as the analytics resource name.
    /// </summary>
    public const string SOFT_CURRENCY_FIELD_NAME = "soft_c";
    public const string XP_REWARD_FIELD_NAME = "XP";
    public const string BIKE_PARTS_FIELD_NAME = "bike_parts";
    /// <summary>
    /// Length, in unscaled seconds, of the count-up from the current totals to the totals after the
    /// reward.
    /// </summary>
    private const float REWARDS_ANIMATION_TIME              = 1.3f;


    [SerializeField]    private TextMeshProUGUI softLabel = default;
    [SerializeField]    private TextMeshProUGUI softRewardLabel = default;
    [SerializeField]    private TextMeshProUGUI xpLabel = default;
    [SerializeField]    private TextMeshProUGUI xpRewardLabel = default;
    [SerializeField]    private TextMeshProUGUI bikePartsLabel = default;
    [SerializeField]    private TextMeshProUGUI bikePartsRewardLabel = default;
    [SerializeField]    private Image bikePartsRewardIcon = default;
    [SerializeField]    private Image bikePartsRewardIcon2 = default;

    [SerializeField]    private GameObject softRewardParent = default;
    [SerializeField]    private GameObject xpRewardParent = default;
    [SerializeField]    private GameObject bikePartsRewardParent = default;
    [SerializeField]    private TextMeshProUGUI buttonLabel = default;
    [SerializeField]    private GameObject button = default;
    [SerializeField]    private GameObject loadingIndicator = default;

    /// <summary>
    /// Player totals read in SetupRewards before anything is granted; the animated labels count up
    /// from these.
    /// </summary>
    private int                 softAmount = -1;
    private int                 xpAmount = -1;
    private int                 bikePartsAmount = -1;
    /// <summary>
    /// Reward amounts, either from the tutorial setting or the defaults in SetupRewards.
    /// </summary>
    private int                 softAmountToGive = -1;
    private int                 xpAmountToGive = -1;
    private int                 bikePartsAmountToGive = -1;
    /// <summary>
    /// Amounts not yet moved into the total labels; they count down to zero while animateRewards is
    /// set.
    /// </summary>
    private int                 softAmountStillToAnimate = -1;
    private int                 xpAmountStillToAnimate = -1;
    private int                 bikePartsAmountStillToAnimate = -1;
    private bool                animateRewards = false;
    private bool                animationFinished = false;
    private float               animatingRewardsTimer = 0f;
    /// <summary>
    /// Keeps CustomClose from starting the reward coroutine more than once for each Setup.
    /// </summary>
    private bool                continueClicked = false;
    private int                 tutorialStep = 0;
    private bool                resultRewardSoftSaved = false;
    private bool                resultRewardXpSaved = false;
    private bool                resultRewardBikeSaved = false;
    private BikePartType        bikePartTypeBeingGiven;
    private List<BikePartItemReward>    bikePartsToGive = new List<BikePartItemReward>();


    protected override void Update()
    {
        // Spins the loading indicator at 200 degrees per unscaled second, whether or not it is
        // visible.
        loadingIndicator.transform.localEulerAngles += new Vector3(0f, 0f, Time.unscaledDeltaTime * 200f);

        if (animateRewards)
        {
            float delta = Time.unscaledDeltaTime;
            animatingRewardsTimer -= delta;

            if (animatingRewardsTimer >= 0f)
            {
                // Share of the full reward to move this frame, clamped to [0,1]. At 60 fps, delta
                // is about 0.0167 s, giving about 0.0128, so 500 soft currency drops by ceil(6.4)
                // = 7 per frame.
                float deltaWithinAnimationTime = Mathf.Max(0f, Mathf.Min(1f, delta / REWARDS_ANIMATION_TIME));

                // CeilToInt makes every nonzero reward move by at least one unit per frame; the
                // clamps below stop it from going under zero.
                softAmountStillToAnimate -= Mathf.CeilToInt(softAmountToGive * deltaWithinAnimationTime);
                xpAmountStillToAnimate -= Mathf.CeilToInt(xpAmountToGive * deltaWithinAnimationTime);
                bikePartsAmountStillToAnimate -= Mathf.CeilToInt(bikePartsAmountToGive * deltaWithinAnimationTime);


                if (softAmountStillToAnimate < 0)
                {
                    softAmountStillToAnimate = 0;
                }
                if (xpAmountStillToAnimate < 0)
                {
                    xpAmountStillToAnimate = 0;
                }
                if (bikePartsAmountStillToAnimate < 0)
                {
                    bikePartsAmountStillToAnimate = 0;
                }

                if (softAmountStillToAnimate == 0 && xpAmountStillToAnimate == 0 && bikePartsAmountStillToAnimate == 0)
                {
                    animateRewards = false;
                }

                // Each total label shows start plus the part already moved, so the number rises as
                // the pending amount falls.
                softLabel.text = (softAmount + softAmountToGive - softAmountStillToAnimate).ToString();
                xpLabel.text = (xpAmount + xpAmountToGive - xpAmountStillToAnimate).ToString();
                bikePartsLabel.text = (bikePartsAmount + bikePartsAmountToGive - bikePartsAmountStillToAnimate).ToString();

                softRewardLabel.text = "+" + softAmountStillToAnimate.ToString() + " " + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY").ToLower();
                xpRewardLabel.text = "+" + xpAmountStillToAnimate.ToString() + " " + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_XP_POINTS").ToLower();
                // The localisation key is the part type name, with "_SINGULAR" added when exactly
                // one remains.
                bikePartsRewardLabel.text = "+" + bikePartsAmountStillToAnimate.ToString() + " " + Singleton<LocalizationManager>.Instance.GetLocalizedString(bikePartTypeBeingGiven.ToString() + (bikePartsAmountStillToAnimate == 1 ? "_SINGULAR" : string.Empty)).ToLower();
            }
        }
    }

    /// <summary>
    /// Runs once per Setup; it swaps the button for the loading indicator while rewards are
    /// granted.
    /// </summary>
    public void CustomClose()
    {
        if (!continueClicked)
        {
            continueClicked = true;

            Coroutiner.StartCoroutine(StartGivingRewards());

            loadingIndicator.SetActive(true);
            button.SetActive(false);
        }
    }

    /// <summary>
    /// Resets the continue state and the animation, fills the rewards, opens the popup and sends
    /// the analytics events for this step.
    /// </summary>
    public void Setup(int _tutorialStep)
    {
        tutorialStep = _tutorialStep;

        continueClicked = false;

        loadingIndicator.SetActive(false);
        button.SetActive(true);

        buttonLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_CONTINUE");

        animateRewards = false;

        SetupRewards();

        Open();

        int index = TutorialController.OUTGAME_TUTORIAL_I ? 1 :
                    TutorialController.OUTGAME_TUTORIAL_II ? 2 :
                    TutorialController.OUTGAME_TUTORIAL_III ? 3 :
                    TutorialController.OUTGAME_TUTORIAL_IV ? 4 :
                    TutorialController.OUTGAME_TUTORIAL_V ? 5 :
                    6;

        GameAnalytics.NewDesignEvent("Tutorial:BeforeOutgame_" + index);

        TutorialController.SendTutorialAnalytics(true, TutorialResultsPopup.GetTutorialResultIndex(tutorialStep) + 1, -1);
    }

    private void SetupRewards()
    {
        Setting correctRewardSettings = GetCorrectRewardSettings(tutorialStep);

        // Defaults used when no reward setting exists for this step.
        softAmountToGive = 500;
        xpAmountToGive = 5;
        bikePartsAmountToGive = 0;

        if (correctRewardSettings != null)
        {
            // The data is cast to a string-keyed dictionary and indexed directly, so a missing key
            // throws KeyNotFoundException.
            softAmountToGive = Convert.ToInt32((correctRewardSettings.Content.Data as Dictionary<string, object>)[SOFT_CURRENCY_FIELD_NAME]);
            xpAmountToGive = Convert.ToInt32((correctRewardSettings.Content.Data as Dictionary<string, object>)[XP_REWARD_FIELD_NAME]);
            bikePartsAmountToGive = Convert.ToInt32((correctRewardSettings.Content.Data as Dictionary<string, object>)[BIKE_PARTS_FIELD_NAME]);
        }
        

        bikePartsToGive = new List<BikePartItemReward>();

        if (bikePartsAmountToGive > 0)
        {
            // The first randomized part alone sets the type named in the labels and the sprite
            // loaded into both icons.
            bikePartsToGive = BikeManager.RandomizeBikePartRewards(bikePartsAmountToGive, 1, false, BikePartType.FRAME);
            bikePartTypeBeingGiven = bikePartsToGive[0].Item.Type;

            SpriteLoader.LoadSprite(bikePartsRewardIcon, bikePartsToGive[0].Item.BundleName, bikePartsToGive[0].Item.ImageName);
            SpriteLoader.LoadSprite(bikePartsRewardIcon2, bikePartsToGive[0].Item.BundleName, bikePartsToGive[0].Item.ImageName);
        }

        bikePartsRewardParent.SetActive(bikePartsToGive.Count > 0);

        if (bikePartsToGive.Count > 0)
        {
            bikePartsRewardLabel.text = "+" + bikePartsAmountToGive.ToString() + " " + Singleton<LocalizationManager>.Instance.GetLocalizedString(bikePartsToGive[0].Item.Type.ToString() + (bikePartsAmountToGive == 1 ? "_SINGULAR" : string.Empty)).ToLower();

            // The owned count is read only when parts are given; otherwise bikePartsAmount keeps
            // its earlier value.
            bikePartsAmount = bikePartsToGive.Count > 0 ? Singleton<TdF.Player.PlayerInventory>.Instance.GetAmountOfItemsPlayerHas(bikePartsToGive[0].Item.playliveItem) : 0;

            bikePartsLabel.text = bikePartsAmount.ToString();
        }

        softRewardParent.SetActive(softAmountToGive > 0);
        softRewardLabel.text = "+" + softAmountToGive.ToString() + " " + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY").ToLower();

        softAmount = Singleton<TdF.Player.PlayerInventory>.Instance.SoftCurrencyAmount;

        softLabel.text = softAmount.ToString();

        xpRewardParent.SetActive(xpAmountToGive > 0);
        xpRewardLabel.text = "+" + xpAmountToGive.ToString() + " " + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_XP_POINTS").ToLower();

        xpAmount = Singleton<GameDataManager>.Instance.PlayerStateData.XP;

        xpLabel.text = xpAmount.ToString();
    }

    /// <summary>
    /// Maps a part type to its item database list; any type other than frame, handlebar, pedal or
    /// shifter maps to wheels.
    /// </summary>
    private List<global::TdF.ResourcesManagement.BikePartItem> GetListOfBikeParts(BikePartType bikePartTypeBeingGiven)
    {
        if (bikePartTypeBeingGiven == BikePartType.FRAME)
        {
            return Singleton<global::TdF.ResourcesManagement.ItemDatabase>.Instance.I_Frames;
        }
        else if (bikePartTypeBeingGiven == BikePartType.HANDLEBAR)
        {
            return Singleton<global::TdF.ResourcesManagement.ItemDatabase>.Instance.I_Handlebars;
        }
        else if (bikePartTypeBeingGiven == BikePartType.PEDAL)
        {
            return Singleton<global::TdF.ResourcesManagement.ItemDatabase>.Instance.I_Pedals;
        }
        else if (bikePartTypeBeingGiven == BikePartType.SHIFTER)
        {
            return Singleton<global::TdF.ResourcesManagement.ItemDatabase>.Instance.I_Shifters;
        }
        else
        {
            return Singleton<global::TdF.ResourcesManagement.ItemDatabase>.Instance.I_Wheels;
        }
    }

    /// <summary>
    /// Returns null when the controller is missing, has five or fewer reward entries, or the step
    /// maps to no index.
    /// </summary>
    public static Setting GetCorrectRewardSettings(int _tutorialStep)
    {
        TutorialController controller = (ScreenManager.Instance as TDFScreenManager).TutorialController;

        // More than four entries are needed, which covers every index from 0 to 4 that
        // GetTutorialResultIndex can return.
        if (controller != null && controller.tutorialRewards != null && controller.tutorialRewards.Count > 4)
        {
            int index = GetTutorialResultIndex(_tutorialStep);

            if (index >= 0 && index < controller.tutorialRewards.Count)
            {
                return controller.tutorialRewards[index];
            }

            return null;
        }
        else return null;
    }

    /// <summary>
    /// A step's result screen and the step before it share one index, for example OUTGAME_I and
    /// OUTGAME_II_RESULT_SCREEN both give 1. IV, V and VI all collapse to 4, and any other step
    /// gives -1.
    /// </summary>
    public static int GetTutorialResultIndex(int _tutorialStep)
    {
        return (GlobalTutorialStep)_tutorialStep == GlobalTutorialStep.OUTGAME_I_RESULT_SCREEN             ? 0 :
                (GlobalTutorialStep)_tutorialStep == GlobalTutorialStep.OUTGAME_I ||
                (GlobalTutorialStep)_tutorialStep == GlobalTutorialStep.OUTGAME_II_RESULT_SCREEN            ? 1 :
                (GlobalTutorialStep)_tutorialStep == GlobalTutorialStep.OUTGAME_II ||
                (GlobalTutorialStep)_tutorialStep == GlobalTutorialStep.OUTGAME_III_RESULT_SCREEN           ? 2 :
                (GlobalTutorialStep)_tutorialStep == GlobalTutorialStep.OUTGAME_III ||
                (GlobalTutorialStep)_tutorialStep == GlobalTutorialStep.OUTGAME_IV_RESULT_SCREEN            ? 3 :
                (GlobalTutorialStep)_tutorialStep == GlobalTutorialStep.OUTGAME_IV ||
                (GlobalTutorialStep)_tutorialStep == GlobalTutorialStep.OUTGAME_V ||
                (GlobalTutorialStep)_tutorialStep == GlobalTutorialStep.OUTGAME_VI_RESULT_SCREEN ||
                (GlobalTutorialStep)_tutorialStep == GlobalTutorialStep.OUTGAME_VI                          ? 4 :
        -1;
    }

    /// <summary>
    /// Arms the count-up only when some reward is nonzero. It then grants everything at once, and
    /// keeps animationFinished false for 1.8 seconds of scaled time.
    /// </summary>
    private IEnumerator StartGivingRewards()
    {
        if (softAmountToGive > 0 || xpAmountToGive > 0 || bikePartsAmountToGive > 0)
        {
            animateRewards = true;
            softAmountStillToAnimate = softAmountToGive;
            xpAmountStillToAnimate = xpAmountToGive;
            bikePartsAmountStillToAnimate = bikePartsAmountToGive;
            animatingRewardsTimer = REWARDS_ANIMATION_TIME;
        }

        // Set before GiveResultRewards so that its closing CheckIfAllRewardsWereGiven sees it as
        // true, which closes the popup in that same call.
        animationFinished = true;

        GiveResultRewards();

        if (softAmountToGive > 0 || xpAmountToGive > 0 || bikePartsAmountToGive > 0)
        {
            animationFinished = false;

            yield return new WaitForSeconds(REWARDS_ANIMATION_TIME + 0.5f);

            animationFinished = true;
        }

        yield return null;
    }

    /// <summary>
    /// Refreshes the UI, moves a mandatory tutorial to the next step or hides the tutorial object,
    /// then closes the popup. It does nothing while animationFinished is false.
    /// </summary>
    private void CheckIfAllRewardsWereGiven()
    {
        if (animationFinished)
        {
            (ScreenManager as TDFScreenManager).refreshUI();

            if (TutorialController.IsMandatoryTutorialInProgress())
            {
                TutorialController.SendTutorialAnalytics(true, TutorialResultsPopup.GetTutorialResultIndex(tutorialStep) + 1, 0);

                // Advances to the step right after the current one, saving it through
                // PlayerProfile.
                Singleton<TdF.Player.PlayerProfile>.Instance.SetTutorialStep(tutorialStep + 1, true);
            }
            else
            {
                (ScreenManager.Instance as TDFScreenManager).Tutorial.SetActive(false);
            }

            Close();
        }
    }

    /// <summary>
    /// Each nonzero reward clears its saved flag, and its grant callback sets it again. A zero
    /// reward marks its flag saved at once.
    /// </summary>
    private void GiveResultRewards()
    {
        if (softAmountToGive > 0)
        {
            resultRewardSoftSaved = false;

            Singleton<TdF.Player.PlayerInventory>.Instance.AddCurrencies(
                softAmountToGive,
                0,
                (bool success) =>
                {
                    SoftRewardGranted(success);
                },
                null,
                null);

            // The currency name sent to analytics is "CSOFT", the underscore removed.
            GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "C_SOFT".Replace("_", string.Empty), softAmountToGive, "Reward", "Tutorial");

            (ScreenManager.Instance as TDFScreenManager).topUI.AnimateSoftCurrencyBy(softAmountToGive, 1.5f, 0.7f);
        }
        else
        {
            resultRewardSoftSaved = true;
        }

        if (xpAmountToGive > 0)
        {
            resultRewardXpSaved = false;

            Singleton<GameDataManager>.Instance.PlayerStateData.GrantXP(
                xpAmountToGive,
                () =>
                {
                    XPGranted();
                },
                true);

            GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, TutorialResultsPopup.XP_REWARD_FIELD_NAME, xpAmountToGive, "Reward", "Tutorial");
        }
        else
        {
            resultRewardXpSaved = true;
        }

        // Both the success and the error callback mark the bike parts as given, so a failed grant
        // still sets the flag.
        if (bikePartsAmountToGive > 0 && bikePartsToGive.Count > 0)
        {
            resultRewardBikeSaved = false;

            Singleton<TdF.Player.PlayerInventory>.Instance.AddItems(
                Selrolor.TdF.BikeManager.ParseBikeRewardsToItemsCollection(bikePartsToGive),
                (bool bikeRewardsSuccess) =>
                {
                    BikePartsGiven();

                    for (int i = 0; i < bikePartsToGive.Count; i++)
                    {
                        int level = bikePartsToGive[i].Item.Level;
                        int quantity = Singleton<TdF.Player.PlayerInventory>.Instance.GetAmountOfBikeParts(bikePartsToGive[i].Item.Type, level);
                        // Logs the player's new count for each granted part under an event named
                        // from the part type and level, for example FRAME with level 2 gives
                        // "BikeParts:Quantity:FRAME2".
                        GameAnalytics.NewDesignEvent("BikeParts:Quantity:" + bikePartsToGive[i].Item.Type.ToString() + level, quantity);
                    }
                },
                (Exception ex) =>
                {
                    BikePartsGiven();
                    Debug.LogError("ResultsPopup::GiveResultRewards - giving bike parts error: " + ex);
                },
                Helpers.GenerateIdempotencyId());
        }
        else
        {
            resultRewardBikeSaved = true;
        }

        CheckIfAllRewardsWereGiven();
    }

    /// <summary>
    /// The success result is ignored; the flag is set whether or not the grant succeeded.
    /// </summary>
    private void SoftRewardGranted(bool success)
    {
        resultRewardSoftSaved = true;
    }

    private void XPGranted()
    {
        resultRewardXpSaved = true;
    }

    private void BikePartsGiven()
    {
        resultRewardBikeSaved = true;
    }
}
