/*
 * Shows the result of a head-to-head match in a modal. Setup fills in the labels, avatars,
 * match-progress dots and pending rewards, then opens the popup. When the player continues,
 * CustomClose starts StartGivingRewards, which arms the per-frame count-down in Update and calls
 * GiveResultRewards to save the soft currency, XP and fans. Three saved flags and
 * animationFinished are shared state: each save callback, and the end of the animation wait, calls
 * CheckIfAllRewardsWereGiven, which marks the match claimed and closes the popup only when all
 * four are true. A rewarded-ad bonus only counts if it is added before continuing, because
 * GiveResultRewards reads softAmountToGive when it runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using TdF.Localization;
using Selrolor.TdF;
using TdF.Player;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Selrolor.CrossPromo.CrossPromoInternal;
using Selrolor.FenvaLin;

public class ResultPopup : AbstractModalController
{
    [SerializeField]
    private TextMeshProUGUI titleLabel;
    [SerializeField]
    private TextMeshProUGUI descriptionLabel;
    [SerializeField]
    private TextMeshProUGUI resultPlayerLabel;
    [SerializeField]
    private TextMeshProUGUI resultRivalLabel;
    [SerializeField]
    private GameObject summaryParent;
    [SerializeField]
    private Color resultLabelWinColor;
    [SerializeField]
    private Color resultLabelLoseColor;
    [SerializeField]
    private Image playerAvatar;
    [SerializeField]
    private Image rivalAvatar;
    [SerializeField]
    private Sprite noAvatarIcon;
    [SerializeField]
    private TextMeshProUGUI playerNameLabel;
    [SerializeField]
    private TextMeshProUGUI rivalNameLabel;
    [SerializeField]
    private TextMeshProUGUI playerParamsLabel;
    [SerializeField]
    private TextMeshProUGUI rivalParamsLabel;
    [SerializeField]
    private Image resultBackgroundPlayer;
    [SerializeField]
    private Image resultBackgroundRival;
    [SerializeField]
    private Color resultBackgroundWinColor;
    [SerializeField]
    private Color resultBackgroundLoseColor;
    [SerializeField]
    private List<Image> stateIndicatorsPlayer;
    [SerializeField]
    private List<Image> stateIndicatorsRival;
    [SerializeField]
    private TextMeshProUGUI fansLabel;
    [SerializeField]
    private TextMeshProUGUI fansRewardLabel;
    [SerializeField]
    private TextMeshProUGUI softLabel;
    [SerializeField]
    private TextMeshProUGUI softRewardLabel;
    [SerializeField]
    private TextMeshProUGUI softStaffRewardLabel;
    [SerializeField]
    private TextMeshProUGUI xpLabel;
    [SerializeField]
    private TextMeshProUGUI xpRewardLabel;
    [SerializeField]
    private GameObject fansRewardParent;
    [SerializeField]
    private GameObject softRewardParent;
    [SerializeField]
    private GameObject xpRewardParent;
    [SerializeField]
    private TextMeshProUGUI buttonLabel;
    [SerializeField]
    private GameObject button;
    [SerializeField]
    private GameObject loadingIndicator;
    [SerializeField]
    private GameObject softCurRewardedAdButton = null;
    [SerializeField]
    private TextMeshProUGUI softCurRewardedAdLabel;
    [SerializeField]
    private TutorialTextBox tutorialTextBox;
    /// <summary>
    /// Extra soft currency from the manager staff effect, computed in SetupRewards from the base
    /// reward and granted in the same C_SOFT item as softAmountToGive.
    /// </summary>
    private int softFromStaffAmountToGive;
    /// <summary>
    /// Colour components are given on a 0–255 scale and divided by 255, because Color takes 0–1;
    /// used for the soft reward label after a bonus video.
    /// </summary>
    private static readonly Color GOLD_COLOR = new Color((float)242 / 255, (float)208 / 255, (float)55 / 255);
    /// <summary>
    /// The player's totals captured in SetupRewards before anything is granted; Update adds the
    /// already-animated part of each reward to these for display. They stay -1 until Setup runs.
    /// </summary>
    private int softAmount = -1;
    private int xpAmount = -1;
    private int fansAmount = -1;
    /// <summary>
    /// NonSerialized keeps Unity from storing this public field, so it starts at -1 and is set only
    /// by SetupRewards and the ad callback.
    /// </summary>
    [NonSerialized]
    public int softAmountToGive = -1;
    private int xpAmountToGive = -1;
    /// <summary>
    /// Unlike the other rewards this can be negative, so Update counts it down from either side of
    /// zero and GiveResultRewards submits it whenever it is non-zero.
    /// </summary>
    private int fansAmountToGiveOrDecrease = -1;
    /// <summary>
    /// The part of each reward not yet shown as added; it starts at the full reward in
    /// StartGivingRewards and moves toward zero each frame.
    /// </summary>
    private int softAmountStillToAnimate = -1;
    private int softFromStaffAmountStillToAnimate = -1;
    private int xpAmountStillToAnimate = -1;
    private int fansAmountStillToAnimate = -1;
    private bool animateRewards = false;
    /// <summary>
    /// Counts down from REWARDS_ANIMATION_TIME; Update only changes the labels while it is zero or
    /// above.
    /// </summary>
    private float animatingRewardsTimer = 0f;
    /// <summary>
    /// Also the length of the coroutine wait in StartGivingRewards, so the popup cannot close
    /// before the count-down has had its full time.
    /// </summary>
    private const float REWARDS_ANIMATION_TIME = 2.2f;

    /// <summary>
    /// Bonus offered by the rewarded ad; non-zero only after SetupRewards shows the offer, and
    /// reset to zero once added so a repeated callback adds nothing.
    /// </summary>
    private int additionalSoftCurrency;

    /// <summary>
    /// Each flag turns true when its reward has been saved, or at once when there is nothing to
    /// save; CheckIfAllRewardsWereGiven waits for all of them.
    /// </summary>
    private bool resultRewardSoftSaved = false;
    private bool resultRewardFansSaved = false;
    private bool resultRewardXpSaved = false;

    /// <summary>
    /// Null when the result has no rival; Setup then hides the result labels and summary and shows
    /// placeholder rival text.
    /// </summary>
    private HeadToHeadRivalData rivalReference;
    /// <summary>
    /// Stops a second continue press from granting the rewards twice.
    /// </summary>
    private bool continueClicked;

    /// <summary>
    /// Kept only while the one-on-one tutorial needs this screen; TransitionOut uses it to move on
    /// from step 7.
    /// </summary>
    private TutorialData currentTutorialData;
    /// <summary>
    /// The fourth condition for closing. It is false only while StartGivingRewards waits for the
    /// count-down.
    /// </summary>
    private bool animationFinished;

    /// <summary>
    /// Resets and fills every part of the popup, so the same instance can be reused for each
    /// result. SetupRewards reads the player's current totals, so it must run before any reward is
    /// granted.
    /// </summary>
    public void Setup(HeadToHeadMatchResultsData resultsData)
    {
        this.rivalReference = resultsData.RivalReference;

        this.resultPlayerLabel.gameObject.SetActive(rivalReference != null);
        this.resultRivalLabel.gameObject.SetActive(rivalReference != null);
        this.summaryParent.gameObject.SetActive(rivalReference != null);
        // With a rival, the description shrinks to a narrow band (0.44–0.53) to make room for the
        // summary. Without one it gets the taller 0.5–0.8 band, and zeroing the position centres
        // it in the new anchors.
        this.descriptionLabel.rectTransform.anchorMin = new Vector2(descriptionLabel.rectTransform.anchorMin.x, rivalReference != null ? 0.44f : 0.5f);
        this.descriptionLabel.rectTransform.anchorMax = new Vector2(descriptionLabel.rectTransform.anchorMax.x, rivalReference != null ? 0.53f : 0.8f);
        this.descriptionLabel.rectTransform.anchoredPosition = Vector2.zero;

        // Restores the state that CustomClose changed on a previous showing.
        this.continueClicked = false;
        this.loadingIndicator.SetActive(false);
        this.button.SetActive(true);

        this.titleLabel.text = resultsData.Title;
        this.descriptionLabel.text = resultsData.Description;

        // The rival label gets the opposite of PlayerWon. For expired matches both labels are
        // blanked instead.
        this.SetResultLabelAndBackground(resultPlayerLabel, resultBackgroundPlayer, resultsData.MatchResults.PlayerWon, resultsData.IsExpired);
        this.SetResultLabelAndBackground(resultRivalLabel, resultBackgroundRival, !resultsData.MatchResults.PlayerWon, resultsData.IsExpired);

        // Lights one dot per match played, up to RemachesCount / 2 (integer division), clipped to
        // both lists. For example, RemachesCount 6 gives 3 dots, and PlayerMatchNumber 2 lights
        // dots 0 and 1 but not dot 2.
        for (int i = 0; i < (GameDataManager.Instance.HeadToHeadStaticData.RemachesCount / 2) && i < this.stateIndicatorsPlayer.Count && i < this.stateIndicatorsRival.Count; i++)
        {
            SetMatchStateIndicator(this.stateIndicatorsPlayer[i], resultsData.PlayerMatchNumber >= i + 1);
            SetMatchStateIndicator(this.stateIndicatorsRival[i], resultsData.RivalMatchNumber >= i + 1);
        }

        // Shows the placeholder until the picture-load callback replaces it, so a picture from an
        // earlier result never shows here.
        this.playerAvatar.sprite = this.noAvatarIcon;
        this.rivalAvatar.sprite = this.noAvatarIcon;

        FacebookManager.Instance.LoadProfilePictureWithoutFacebookAPI(PlayerProfile.Instance.GetFacebookId(), (t) => HeadToHeadLeaguesScreen.FacebookAvatarLoaded(t, this.playerAvatar));
        if (this.rivalReference != null)
        {
            FacebookManager.Instance.LoadProfilePictureWithoutFacebookAPI(this.rivalReference.FacebookId, (t) => HeadToHeadLeaguesScreen.FacebookAvatarLoaded(t, this.rivalAvatar));
        }

        this.playerNameLabel.text = GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamName;
        this.rivalNameLabel.text = this.rivalReference != null ? this.rivalReference.Name : "Error";

        // Uses the selected multiplayer team, or the first team in TeamDataList if none is
        // selected, for both the team value and the average bike level.
        HeadToHeadLeaguesScreen.SetParamsText(this.playerParamsLabel,
            (GameDataManager.Instance.MultiplayerStateData.SelectedTeam != null ? GameDataManager.Instance.MultiplayerStateData.SelectedTeam : GameDataManager.Instance.PlayerStateData.TeamDataList[0]).GetValueAsInteger(),
            Selrolor.TdF.BikeManager.GetAverageBikeLevelOfTeam(GameDataManager.Instance.MultiplayerStateData.SelectedTeam != null ? GameDataManager.Instance.MultiplayerStateData.SelectedTeam : GameDataManager.Instance.PlayerStateData.TeamDataList[0]),
            PlayerProfile.Instance.GetLeagueInternalName(),
            PlayerProfile.Instance.GetLeagueScore(),
            false);

        if (rivalReference != null)
        {
            HeadToHeadLeaguesScreen.SetParamsText(this.rivalParamsLabel,
                this.rivalReference.Team.GetValueAsInteger(),
                Selrolor.TdF.BikeManager.GetAverageBikeLevelOfTeam(this.rivalReference.Team),
                this.rivalReference.LeagueInternalName, this.rivalReference.FansCount,
                false);
        }

        this.SetupRewards(resultsData);

        this.buttonLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CONTINUE");
        // Stops any count-down left over from a previous showing; StartGivingRewards turns it on
        // again.
        this.animateRewards = false;

        this.Open(null);

        // The tutorial is kept only if it is unfinished and needed for "one_on_one_results". Its
        // text box appears only at step 7. Otherwise the reference is cleared so TransitionOut
        // does not advance it.
        this.currentTutorialData = GameDataManager.Instance.TutorialState.GetTutorialOfType(TutorialType.ONE_ON_ONE);
        if (this.currentTutorialData != null && !this.currentTutorialData.IsFinished() && this.currentTutorialData.IsNeededNowForScreen("one_on_one_results"))
        {
            if (this.currentTutorialData.CurrentStep == 7)
            {
                this.tutorialTextBox.Setup(this.currentTutorialData);
            }
        }
        else
        {
            this.currentTutorialData = null;
        }
    }

    /// <summary>
    /// Spins the loading indicator at 200 degrees per second and runs the reward count-down.
    /// Unscaled time keeps both moving even when the game's time scale is changed.
    /// </summary>
    private void Update()
    {
        this.loadingIndicator.transform.localEulerAngles += new Vector3(0f, 0f, Time.unscaledDeltaTime * 200f);

        if (this.animateRewards)
        {
            float frameTime = Time.unscaledDeltaTime;
            this.animatingRewardsTimer -= frameTime;

            if (this.animatingRewardsTimer >= 0f)
            {
                // Each frame removes the share of the reward matching this frame's share of the
                // 2.2-second animation, rounded away from zero so at least one unit moves per
                // frame. For example, a 100 soft reward at 0.02 s per frame gives 0.909, rounded
                // up to 1, so it finishes in about 100 frames.
                float rewardMultiplier = Mathf.Max(0f, Mathf.Min(1f, frameTime / REWARDS_ANIMATION_TIME));
                softAmountStillToAnimate -= Mathf.CeilToInt(this.softAmountToGive * rewardMultiplier);
                softFromStaffAmountStillToAnimate -= Mathf.CeilToInt(this.softFromStaffAmountToGive * rewardMultiplier);
                this.xpAmountStillToAnimate -= Mathf.CeilToInt(this.xpAmountToGive * rewardMultiplier);
                // For a negative fans change, FloorToInt gives a negative step, so subtracting it
                // moves the remainder up toward zero.
                this.fansAmountStillToAnimate -= (fansAmountToGiveOrDecrease > 0 ? Mathf.CeilToInt(this.fansAmountToGiveOrDecrease * rewardMultiplier) : Mathf.FloorToInt(this.fansAmountToGiveOrDecrease * rewardMultiplier));

                if (softAmountStillToAnimate < 0)
                {
                    softAmountStillToAnimate = 0;
                }

                if (softFromStaffAmountStillToAnimate < 0)
                {
                    softFromStaffAmountStillToAnimate = 0;
                }

                if (xpAmountStillToAnimate < 0)
                {
                    xpAmountStillToAnimate = 0;
                }

                // The clamp depends on the sign of the fans change, because a loss counts up from
                // below zero and may overshoot above zero.
                if (fansAmountStillToAnimate < 0 && fansAmountToGiveOrDecrease >= 0)
                {
                    fansAmountStillToAnimate = 0;
                }
                else if (fansAmountStillToAnimate > 0 && fansAmountToGiveOrDecrease < 0)
                {
                    fansAmountStillToAnimate = 0;
                }

                if (softAmountStillToAnimate == 0 && softFromStaffAmountStillToAnimate == 0 && xpAmountStillToAnimate == 0 && fansAmountStillToAnimate == 0)
                {
                    animateRewards = false;
                }

                // Shown total = starting total + full reward − remainder, so it reaches the final
                // total when the remainder hits zero. Soft combines the base and staff parts.
                softLabel.text = (softAmount + softAmountToGive + softFromStaffAmountToGive - softAmountStillToAnimate - softFromStaffAmountStillToAnimate).ToString();
                xpLabel.text = (xpAmount + xpAmountToGive - xpAmountStillToAnimate).ToString();
                fansLabel.text = (fansAmount + fansAmountToGiveOrDecrease - fansAmountStillToAnimate).ToString();

                softRewardLabel.text = "+" + softAmountStillToAnimate.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY").ToLower();
                softStaffRewardLabel.text = "+" + softFromStaffAmountStillToAnimate.ToString();
                xpRewardLabel.text = "+" + xpAmountStillToAnimate.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("ID_XP_POINTS").ToLower();
                // A negative remainder already prints its own minus sign, so "+" is added only for
                // zero or above.
                fansRewardLabel.text = (fansAmountStillToAnimate >= 0 ? "+" : string.Empty) + fansAmountStillToAnimate.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("ID_FANS").ToLower();
            }
        }
    }

    /// <summary>
    /// Used as the continue action. It runs only once per Setup, starts the reward coroutine and
    /// swaps the buttons for the spinner.
    /// </summary>
    public void CustomClose()
    {
        if (!this.continueClicked)
        {
            this.continueClicked = true;

            // Started through Coroutiner rather than on this component, so the wait in
            // StartGivingRewards keeps running on another object.
            Coroutiner.StartCoroutine(this.StartGivingRewards());

            this.loadingIndicator.SetActive(true);
            this.button.SetActive(false);
            // Hiding the ad button here means the bonus can no longer be added after the rewards
            // start being saved.
            this.softCurRewardedAdButton.SetActive(false);
        }
    }
    
    public void OnWatchRewardedVideo()
    {
        Singleton<AdsManager>.Instance.ShowRewardedAdvertisement(AdsManager.TypeOfRewardedAdvertisement.INCREASE_REWARD, OnRewardedVideoWatched);
        // Hidden straight away so the same offer cannot be started twice.
        this.softCurRewardedAdButton.SetActive(false);

    }

    /// <summary>
    /// Adds the ad bonus to the base soft reward and shows the new amounts. The staff part is not
    /// recalculated, so it stays based on the original reward.
    /// </summary>
    private void OnRewardedVideoWatched()
    {
        this.softAmountToGive += additionalSoftCurrency;
        softRewardLabel.color = this.additionalSoftCurrency > 0 ? GOLD_COLOR : Color.white;
        this.softRewardLabel.text = "+" + this.softAmountToGive.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY").ToLower();

        this.softStaffRewardLabel.text = "+" + this.softFromStaffAmountToGive.ToString();
        this.xpRewardLabel.text = "+" + this.xpAmountToGive.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("ID_XP_POINTS").ToLower();

        this.additionalSoftCurrency = 0;
    }

    #region ABSTRACT_MODAL implementation

    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null)
    {
        // Advances the tutorial only when it is still at step 7, the step Setup showed the text
        // box for.
        if (this.currentTutorialData != null && this.currentTutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE && this.currentTutorialData.CurrentStep == 7)
        {
            this.currentTutorialData.NextStep();
        }

        this.Disable();
    }

    #endregion

    /// <summary>
    /// Loads the rewards from the result and shows each one as a coloured delta next to the
    /// player's current totals. On a win it may also offer the rewarded-ad bonus.
    /// </summary>
    private void SetupRewards(HeadToHeadMatchResultsData resultsData)
    {
        this.softAmountToGive = resultsData.RewardSoftCurrency;
        // Staff bonus = ceil(reward × effect). For example, a reward of 50 with an effect of 0.25
        // gives ceil(12.5) = 13.
        this.softFromStaffAmountToGive = Mathf.CeilToInt(resultsData.RewardSoftCurrency * Singleton<ServiceLocator>.Instance.Staff.GetCurrentStaffEffect(StaffType.MANAGER, false));
        this.xpAmountToGive = resultsData.RewardXp;
        this.fansAmountToGiveOrDecrease = resultsData.RewardFans;

        this.softRewardLabel.text = "+0 " + LocalizationManager.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY").ToLower();
        this.softStaffRewardLabel.text = "+0";
        this.xpRewardLabel.text = "+0 " + LocalizationManager.Instance.GetLocalizedString("ID_XP_POINTS").ToLower();
        this.fansRewardLabel.text = "+0 " + LocalizationManager.Instance.GetLocalizedString("ID_FANS").ToLower();

        this.softRewardLabel.color = Color.white;
        this.softStaffRewardLabel.color = Color.white;
        this.xpRewardLabel.color = Color.white;
        this.fansRewardLabel.color = Color.white;

        // Fans are always shown because a change in either direction matters; soft and XP rows
        // appear only for positive rewards.
        this.fansRewardParent.SetActive(true);
        this.softRewardParent.SetActive(softAmountToGive > 0);
        this.xpRewardParent.SetActive(this.xpAmountToGive > 0);

        this.softRewardLabel.text = "+" + this.softAmountToGive.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY").ToLower();
        this.softStaffRewardLabel.text = "+" + this.softFromStaffAmountToGive.ToString();
        this.xpRewardLabel.text = "+" + this.xpAmountToGive.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("ID_XP_POINTS").ToLower();
        this.fansRewardLabel.text = (fansAmountToGiveOrDecrease > 0 ? "+" : string.Empty) + this.fansAmountToGiveOrDecrease.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("ID_FANS").ToLower();

        // Green-style win colour for gains, lose colour for losses, white for zero. The staff
        // label follows the sign of the base soft reward.
        this.softRewardLabel.color = softAmountToGive > 0 ? this.resultLabelWinColor : softAmountToGive < 0 ? this.resultLabelLoseColor : Color.white;
        this.softStaffRewardLabel.color = softAmountToGive > 0 ? this.resultLabelWinColor : softAmountToGive < 0 ? this.resultLabelLoseColor : Color.white;
        this.xpRewardLabel.color = this.xpAmountToGive > 0 ? this.resultLabelWinColor : this.xpAmountToGive < 0 ? this.resultLabelLoseColor : Color.white;
        this.fansRewardLabel.color = this.fansAmountToGiveOrDecrease > 0 ? this.resultLabelWinColor : this.fansAmountToGiveOrDecrease < 0 ? this.resultLabelLoseColor : Color.white;

        this.softAmount = PlayerInventory.Instance.SoftCurrencyAmount;
        this.xpAmount = GameDataManager.Instance.PlayerStateData.XP;
        this.fansAmount = PlayerProfile.Instance.GetLeagueScore();

        this.softLabel.text = this.softAmount.ToString();
        this.xpLabel.text = this.xpAmount.ToString();
        this.fansLabel.text = this.fansAmount.ToString();

        this.softCurRewardedAdButton.SetActive(false);
        
        this.additionalSoftCurrency = 0;

        // The bonus is offered only on a win, when an ad is available and its conditions are met,
        // on a 50% roll (Range 0–100 at or below 50), and only with a positive soft reward.
        if (resultsData.MatchResults.PlayerWon && Singleton<AdsManager>.Instance.CheckIfRewardedAdsAvailable(AdsManager.TypeOfRewardedAdvertisement.INCREASE_REWARD) &&
            Singleton<AdsManager>.Instance.ConditionsForRewardFulfilled(AdsManager.TypeOfRewardedAdvertisement.INCREASE_REWARD))
        {
            float chance = UnityEngine.Random.Range(0f, 100f);

            if (chance <= 50f && softAmountToGive > 0)
            {
                // Bonus = the soft reward × (multiplier − 1), rounded. For example, a multiplier
                // of 1.5 on 40 soft gives 20, and the label reads "+50%".
                this.additionalSoftCurrency = Mathf.RoundToInt(softAmountToGive * (Singleton<AdsManager>.Instance.rewardsConfiguration.softCurrencyMultiplier - 1f));
                this.softCurRewardedAdButton.SetActive(true);
                this.softCurRewardedAdLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BONUS") + "\n+" + ((Singleton<AdsManager>.Instance.rewardsConfiguration.softCurrencyMultiplier - 1f) * 100f) + "%";
            }
        }
    }

    /// <summary>
    /// Arms the count-down when any reward is non-zero, then saves the rewards. animationFinished
    /// is true while GiveResultRewards runs, so its final check can close the popup at once when
    /// there is nothing to give. Otherwise it is set false, and the wait holds the close for the
    /// animation time.
    /// </summary>
    private IEnumerator StartGivingRewards()
    {
        if ((this.softAmountToGive > 0) || (this.softFromStaffAmountToGive > 0) || (this.xpAmountToGive > 0) || (this.fansAmountToGiveOrDecrease != 0))
        {
            this.animateRewards = true;
            this.softAmountStillToAnimate = this.softAmountToGive;
            this.softFromStaffAmountStillToAnimate = this.softFromStaffAmountToGive;
            this.xpAmountStillToAnimate = this.xpAmountToGive;
            this.fansAmountStillToAnimate = this.fansAmountToGiveOrDecrease;
            this.animatingRewardsTimer = REWARDS_ANIMATION_TIME;
        }

        this.animationFinished = true;

        this.GiveResultRewards();

        if ((this.softAmountToGive > 0) || (this.softFromStaffAmountToGive > 0) || (this.xpAmountToGive > 0) || (this.fansAmountToGiveOrDecrease != 0))
        {
            this.animationFinished = false;
            yield return new WaitForSeconds(REWARDS_ANIMATION_TIME);
            this.animationFinished = true;
            CheckIfAllRewardsWereGiven();
        }

        yield return null;
    }

    /// <summary>
    /// Saves each non-zero reward and clears its flag until the save callback reports back. Rewards
    /// with nothing to save are marked saved at once, and a final check handles the case where
    /// nothing was pending.
    /// </summary>
    private void GiveResultRewards()
    {
        var itemsList = new global::Selrolor.Playlive.Entities.ItemsCollection();

        if (this.softAmountToGive > 0 || this.softFromStaffAmountToGive > 0)
        {
            // The base and staff soft currency are granted as a single positive C_SOFT item, so
            // soft losses are never taken from the inventory here.
            itemsList.Add("C_SOFT", (UInt32)(this.softAmountToGive + this.softFromStaffAmountToGive));
        }

        if (itemsList != null && itemsList.Count > 0)
        {
            this.resultRewardSoftSaved = false;
            PlayerInventory.Instance.AddItems(itemsList, success =>
            {
                if (success)
                {
                    this.resultRewardSoftSaved = true;
                    CheckIfAllRewardsWereGiven();

                    if (this.softAmountToGive > 0 || this.softFromStaffAmountToGive > 0)
                    {
                        // Removing the underscore sends the currency name to analytics as "CSOFT".
                        GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_SOFT".Replace("_", string.Empty), this.softAmountToGive + this.softFromStaffAmountToGive, "Reward", "HeadToHead");
                    }
                }
                else
                {
                    // On failure the soft flag stays false, so the popup stays open with the
                    // spinner showing.
                    Debug.LogError("ResultPopup::StartGivingRewards - giving rewards unknown error!");
                }
            }, ex =>
            {
                Debug.LogError("ResultPopup::StartGivingRewards - giving rewards error: " + ex);
            });
        }
        else
        {
            this.resultRewardSoftSaved = true;
        }

        if (this.fansAmountToGiveOrDecrease != 0)
        {
            this.resultRewardFansSaved = false;
            // The fans delta, positive or negative, is submitted as a league-score change; the
            // callback marks it saved whatever score it returns.
            PlayliveManager.Instance.SubmitLeagueScore(this.fansAmountToGiveOrDecrease, (Selrolor.Playlive.Entities.Score score) =>
            {
                resultRewardFansSaved = true;
                CheckIfAllRewardsWereGiven();
            });
        }
        else
        {
            this.resultRewardFansSaved = true;
        }

        if (this.xpAmountToGive > 0)
        {
            this.resultRewardXpSaved = false;
            GameDataManager.Instance.PlayerStateData.GrantXP(this.xpAmountToGive, () =>
            {
                this.resultRewardXpSaved = true;
                CheckIfAllRewardsWereGiven();
            });

            // Sent right after asking for the XP, without waiting for the grant callback.
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "XP", this.xpAmountToGive, "Reward", "HeadToHead");
        }
        else
        {
            this.resultRewardXpSaved = true;
        }

        CheckIfAllRewardsWereGiven();
    }

    /// <summary>
    /// Called from each save callback and after the animation wait, so it may run several times. It
    /// acts only once everything is saved and the animation time has passed, then marks the match
    /// claimed, refreshes the profile and UI, and closes.
    /// </summary>
    private void CheckIfAllRewardsWereGiven()
    {
        if (this.resultRewardSoftSaved && this.resultRewardXpSaved && this.resultRewardFansSaved && this.animationFinished)
        {
            if (this.rivalReference != null)
            {
                this.rivalReference.MatchData.SeenAndClaimedByPlayer = true;

                if (this.rivalReference.MatchData.IsExpired())
                {
                    // Recorded so an expired match is not shown again as expired.
                    this.rivalReference.MatchData.ExpirationShown = true;
                }
            }

            PlayerProfile.Instance.UpdateProfile(() => { });

            (ScreenManager.Instance as TDFScreenManager).refreshUI();
            this.ClosePopup();
        }
    }

    private void ClosePopup()
    {
        this.Close(null);
    }

    private void SetResultLabelAndBackground(TextMeshProUGUI label, Image background, bool won, bool isExpired)
    {
        // An expired result shows no win or lose text and a translucent white background (alpha
        // 0.4) for both sides.
        if (isExpired)
        {
            label.text = string.Empty;
            label.color = Color.white;
            background.color = new Color(1f, 1f, 1f, 0.4f);
        }
        else
        {
            label.text = LocalizationManager.Instance.GetLocalizedString(won ? "ID_HEAD_TO_HEAD_RESULT_POPUP_WIN" : "ID_HEAD_TO_HEAD_RESULT_POPUP_LOSE");
            label.color = won ? this.resultLabelWinColor : this.resultLabelLoseColor;
            background.color = won ? this.resultBackgroundWinColor : this.resultBackgroundLoseColor;
        }
    }

    private void SetMatchStateIndicator(Image image, bool matchDone)
    {
        // A clear colour hides the dot while keeping it in the layout.
        image.color = matchDone ? Color.white : Color.clear;
    }
}
