/*
 * Shows the end-of-stage career result. Setup reads the selected competition's objective for the
 * stage, marks it as achieved or failed, and fills four reward rows built once in Awake: soft
 * currency, manager soft currency, XP and bike parts. Before the player continues, a rewarded ad
 * can raise the soft currency or bike part amount. CustomClose starts StartGivingRewards, which
 * plays the reward animations, saves the rewards through GiveResultRewards and waits
 * REWARDS_ANIMATION_TIME. The inventory save, the XP save and the animation each set a flag, and
 * CheckIfAllRewardsWereGiven closes the popup once all three are set, in whatever order they
 * finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;
using Selrolor.Playlive.Entities;
using Selrolor.TdF;
using Selrolor.CrossPromo.CrossPromoInternal;
using Selrolor.FenvaLin;


public class CareerResultsPopup : AbstractModalController
{
  [SerializeField]
  GameObject rewardObjectPrefab;


  [SerializeField]
  RankingController rankingController;

  [SerializeField]
  TextMeshProUGUI titleLabel;

  [SerializeField]
  Image fade;

  [SerializeField]
  GenericAnimationColorChange fadeAnimation;

  [SerializeField]
  Transform softParticleTarget;

  [SerializeField]
  Transform xpParticleTarget;

  [SerializeField]
  Transform bikePartsParticleTarget;

  [SerializeField]
  SingleObjectiveController stageObjective;

  [SerializeField]
  GameObject titleAchieved;

  [SerializeField]
  GameObject titleFailed;

  [SerializeField]
  GameObject stageObjectiveAchievedOverlay;

  [SerializeField]
  GameObject stageObjectiveFailedOverlay;

  [SerializeField]
  GameObject stageObjectiveAchievedIcon;

  [SerializeField]
  GameObject stageObjectiveFailedIcon;

  [SerializeField]
  Transform softRewardParent;

  [SerializeField]
  Transform softFromManagerRewardParent;

  [SerializeField]
  Transform xpRewardParent;

  [SerializeField]
  Transform bikePartRewardParent;

  [SerializeField]
  Sprite continueButtonAchieved;

  [SerializeField]
  Sprite continueButtonFailed;

  [SerializeField]
  Button fullRankingsButton;

  [SerializeField]
  TextMeshProUGUI fullRankingsButtonLabel;

  [SerializeField]
  TextMeshProUGUI buttonLabel;

  [SerializeField]
  GameObject button;

  [SerializeField]
  GameObject homeButton;

  [SerializeField]
  Image buttonImage;

  [SerializeField]
  GameObject loadingIndicator;


  /// <summary>
  /// Four row widgets created in Awake, one under each reward parent; every Setup reuses them.
  /// </summary>
  ResultScreenRewardObject softReward;
  ResultScreenRewardObject softFromManagerReward;
  ResultScreenRewardObject xpReward;
  ResultScreenRewardObject bikePartReward;

  /// <summary>
  /// The amounts start at -1 and are overwritten by SetupRewards. The ad bonus handler and
  /// StartGivingRewards read them later, so Setup must run first.
  /// </summary>
  int softAmountToGive = -1;
  int softFromManagerAmountToGive = -1;
  int xpAmountToGive = -1;
  int bikePartsAmountToGive = -1;
  /// <summary>
  /// When data.SelectedBikeRewards has entries, this holds that list itself. Only element 0
  /// receives the ad bonus.
  /// </summary>
  List<BikePartItemReward> bikePartsToGive = new List<BikePartItemReward>();

  bool animateRewards;

  /// <summary>
  /// Seconds StartGivingRewards waits before it marks the animation as finished.
  /// </summary>
  const float REWARDS_ANIMATION_TIME = 2.3f;
  float animatingRewardsTimer;

  /// <summary>
  /// Set on the first continue or home tap, so rewards are given once per Setup.
  /// </summary>
  bool continueClicked;

  /// <summary>
  /// Save completion flags. GiveResultRewards clears them when there is something to save, and the
  /// save callbacks set them again.
  /// </summary>
  bool resultRewardSoftAndBikeSaved;
  bool resultRewardXpSaved;

  static readonly Color GOLD_COLOR = new Color(242f/255f,208f/255f, 55f/255f);

  /// <summary>
  /// Bonus offered for watching an ad, chosen in SetupRewards; zero means no offer.
  /// OnRewardedVideoWatched adds it once and then resets it.
  /// </summary>
  int additionalSoftCurrency;
  int additionalBikeParts;

  BikePartType bikePartTypeBeingGiven;

  /// <summary>
  /// Third condition checked by CheckIfAllRewardsWereGiven, besides the two save flags.
  /// </summary>
  bool animationFinished;

  private void Awake()
  {
    // Each reward row is a separate instance of the same prefab under its own parent, so
    // SetupRewards can show or hide each parent on its own.
    softReward = Instantiate(rewardObjectPrefab, softRewardParent).GetComponent<ResultScreenRewardObject>();
    softFromManagerReward = Instantiate(rewardObjectPrefab, softFromManagerRewardParent).GetComponent<ResultScreenRewardObject>();
    xpReward = Instantiate(rewardObjectPrefab, xpRewardParent).GetComponent<ResultScreenRewardObject>();
    bikePartReward = Instantiate(rewardObjectPrefab, bikePartRewardParent).GetComponent<ResultScreenRewardObject>();
  }

  public void Setup(EtapeData etapeData)
  {
    titleLabel.text = etapeData.StaticData.Name;

    // Undoes what CustomClose changed on an earlier run: the continue guard, the spinner and the
    // two buttons.
    continueClicked = false;
    loadingIndicator.SetActive(false);
    button.SetActive(true);
    homeButton.SetActive(true);

    // The fade animation stays off until rewards are given. Until then the overlay is black at
    // 0.78 alpha.
    fadeAnimation.enabled = false;
    fade.color = new Color(0f, 0f, 0f, 0.78f);

    var competitionData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
    var objectiveData = competitionData.GetStageObjective(etapeData.StaticData.EtapeNumber);
    // A missing objective counts as failed for the icons and titles.
    bool isAchieved = objectiveData != null && objectiveData.IsAchieved();
    stageObjective.drawStageObjective(etapeData.StaticData.ObjectivesStaticData, objectiveData, competitionData.StaticData.Type, true);

    stageObjectiveAchievedIcon.SetActive(isAchieved);
    stageObjectiveAchievedOverlay.SetActive(isAchieved);

    stageObjectiveFailedIcon.SetActive(!isAchieved);
    stageObjectiveFailedOverlay.SetActive(!isAchieved);

    SetupRewards(etapeData.StaticData.ObjectivesStaticData, objectiveData);

    animateRewards = false;

    titleAchieved.gameObject.SetActive(isAchieved);
    titleFailed.gameObject.SetActive(!isAchieved);

    // Time trials and team time trials lead to the next stage even when the objective failed. Any
    // other stage type with a failed objective offers a repeat instead.
    bool goToNextStage = isAchieved || etapeData.StaticData.Type == EtapeType.ETAPE_TIME_TRIAL
      || etapeData.StaticData.Type == EtapeType.ETAPE_TEAM_TIME_TRIAL;

    buttonLabel.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString(goToNextStage ? "ID_NEXT_STAGE" : "ID_REPEAT_STAGE");
    buttonImage.sprite = goToNextStage ? continueButtonAchieved : continueButtonFailed;

    Open();

    // On the competition's last stage (stage number at or past AmountOfStages) with a passing
    // result, the tweet messages appear 1.5 seconds after opening.
    if(isAchieved || etapeData.StaticData.Type == EtapeType.ETAPE_TIME_TRIAL || etapeData.StaticData.Type == EtapeType.ETAPE_TEAM_TIME_TRIAL)
    {
      if(etapeData.StaticData.EtapeNumber >= competitionData.AmountOfStages)
      {
        Coroutiner.CallMethodWithDelay(() => {Singleton<TweetsManager>.Instance.DisplayTweetMessages();}, 1.5f);
      }
    }
  }

  protected override void Update()
  {
    // Turns the spinner 200 degrees around Z per second of real time. Unscaled time keeps it
    // turning even when Time.timeScale is 0.
    loadingIndicator.transform.localEulerAngles = loadingIndicator.transform.localEulerAngles + new Vector3(0f, 0f, Time.unscaledDeltaTime * 200f);
  }

  public void CustomClose()
  {
    // This guard stops a second tap from starting a second StartGivingRewards and granting the
    // rewards twice.
    if (!continueClicked)
    {
      continueClicked = true;

      Coroutiner.StartCoroutine(StartGivingRewards());      

      loadingIndicator.SetActive(true);
      button.SetActive(false);
      homeButton.SetActive(false);

      // The ad buttons are hidden so no bonus can be taken once rewards are being given.
      softReward.HideRewardVideoButton();
      softFromManagerReward.HideRewardVideoButton();
      xpReward.HideRewardVideoButton();
      bikePartReward.HideRewardVideoButton();
    }
  }

  public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null)
  {
    // Only disables the popup; the next screen and the callbacks are not used.
    Disable();
  }

  public void OnWatchRewardedVideo()
  {
    // The ad buttons are hidden at once, so only one ad can be started. The bonus is added only
    // when OnRewardedVideoWatched runs.
    Singleton<AdsManager>.Instance.ShowRewardedAdvertisement(AdsManager.TypeOfRewardedAdvertisement.INCREASE_REWARD, OnRewardedVideoWatched);
    softReward.HideRewardVideoButton();
    softFromManagerReward.HideRewardVideoButton();
    xpReward.HideRewardVideoButton();
    bikePartReward.HideRewardVideoButton();
  }

  void OnRewardedVideoWatched()
  {
    // Example: soft 100 with a 1.5 multiplier gives a bonus of 50, so softAmountToGive becomes
    // 150. The bike part bonus goes into both the total and the first entry's Quantity;
    // GiveResultRewards uses that Quantity for the inventory.
    softAmountToGive += additionalSoftCurrency;
    bikePartsAmountToGive += additionalBikeParts;
    if(bikePartsToGive != null && bikePartsToGive.Count > 0)
    {
        bikePartsToGive[0].Quantity += additionalBikeParts;
    }

    softReward.UpdateWithRewardedVideo(additionalSoftCurrency, softAmountToGive);
    // The manager and XP rows get a bonus of zero together with their current totals.
    softFromManagerReward.UpdateWithRewardedVideo(0, softFromManagerAmountToGive);
    xpReward.UpdateWithRewardedVideo(0, xpAmountToGive);
    bikePartReward.UpdateWithRewardedVideo(additionalBikeParts, bikePartsAmountToGive);

    // Zeroing means a repeated callback adds nothing more.
    additionalSoftCurrency = 0;
    additionalBikeParts = 0;
  }

  void SetupRewards(EtapeObjectivesStaticData staticData, EtapeObjectivesData data)
  {
    // Full rankings are offered only for an achieved objective.
    fullRankingsButton.gameObject.SetActive(data.IsAchieved());

    // Without selected bike rewards, the type falls back to FRAME and the list to an empty one, so
    // the later Count checks work.
    bikePartTypeBeingGiven = data.SelectedBikeRewards != null && data.SelectedBikeRewards.Count > 0 ? data.SelectedBikeRewards[0].Item.Type : BikePartType.FRAME;
    bikePartsToGive = data.SelectedBikeRewards != null && data.SelectedBikeRewards.Count > 0 ? data.SelectedBikeRewards : new List<BikePartItemReward>();
    softAmountToGive = data.IsAchieved() ? staticData.RewardSoftCurrency : staticData.FailedRewardSoftCurrency;
    // The manager share is the base soft amount times the manager staff effect, rounded up. For
    // example, 101 times 0.15 is 15.15, which gives 16.
    softFromManagerAmountToGive = Mathf.CeilToInt(softAmountToGive  * Singleton<ServiceLocator>.Instance.Staff.GetCurrentStaffEffect(StaffType.MANAGER));
    xpAmountToGive = data.IsAchieved() ? staticData.RewardPlayerExperience : staticData.FailedRewardPlayerExperience;
    // Only the first bike reward's quantity counts as the bike part total.
    bikePartsAmountToGive = bikePartsToGive != null && bikePartsToGive.Count > 0 ? bikePartsToGive[0].Quantity : 0;

    softReward.Setup(OnWatchRewardedVideo, data.IsAchieved(), 0, softAmountToGive, null, true, false);
    softReward.transform.parent.gameObject.SetActive(true);

    softFromManagerReward.Setup(OnWatchRewardedVideo, data.IsAchieved(), 1, softFromManagerAmountToGive, null, true, false);
    softFromManagerReward.transform.parent.gameObject.SetActive(true);

    xpReward.Setup(OnWatchRewardedVideo, data.IsAchieved(), 2, xpAmountToGive, null, true, false);
    xpReward.transform.parent.gameObject.SetActive(true);

    bikePartReward.Setup(OnWatchRewardedVideo, data.IsAchieved(), 3, bikePartsAmountToGive, bikePartsToGive, true, false);
    // The bike part row is shown only when there are bike rewards; the other three rows are always
    // shown.
    bikePartReward.transform.parent.gameObject.SetActive(bikePartsToGive != null && bikePartsToGive.Count > 0);

    // Bonuses are reset so an offer from an earlier Setup cannot carry over.
    additionalSoftCurrency = 0;
    additionalBikeParts = 0;
    // A bonus is offered only for an achieved objective, and only when an INCREASE_REWARD ad is
    // available and its conditions are met.
    if (data.IsAchieved() && Singleton<AdsManager>.Instance.CheckIfRewardedAdsAvailable(AdsManager.TypeOfRewardedAdvertisement.INCREASE_REWARD) && Singleton<AdsManager>.Instance.ConditionsForRewardFulfilled(AdsManager.TypeOfRewardedAdvertisement.INCREASE_REWARD))
    {
      // A roll of 50 or less offers the soft bonus if there is soft currency. Otherwise the bike
      // part bonus is offered, if bike parts are given. Only one of the two rows gets an ad
      // button.
      float increaseRewardRandomSelector = UnityEngine.Random.Range(0f, 99f);

      if (increaseRewardRandomSelector <= 50f && softAmountToGive > 0)
      {
        // The bonus is the part of the multiplier above one. For example, 200 soft with a 1.25
        // multiplier gives 50, and the button shows 25 percent.
        additionalSoftCurrency = Mathf.RoundToInt(softAmountToGive * (Singleton<AdsManager>.Instance.rewardsConfiguration.softCurrencyMultiplier - 1));
        softReward.ShowRewardVideoButton(-1, (Singleton<AdsManager>.Instance.rewardsConfiguration.softCurrencyMultiplier - 1) * 100);
      }
      else if (bikePartsAmountToGive > 0)
      {
        // The bike bonus is a flat configured count, not a multiplier.
        additionalBikeParts = Singleton<AdsManager>.Instance.rewardsConfiguration.additionalBikeParts;
        bikePartReward.ShowRewardVideoButton(Singleton<AdsManager>.Instance.rewardsConfiguration.additionalBikeParts, 0f);
      }
    }
  }

  IEnumerator StartGivingRewards()
  {
    // The animation timer is armed only when at least one amount is positive.
    if(softAmountToGive > 0 || softFromManagerAmountToGive > 0 || xpAmountToGive > 0 || bikePartsAmountToGive > 0 )
    {
      animateRewards = true;
      animatingRewardsTimer = REWARDS_ANIMATION_TIME;
    }

    softReward.StartGivingRewardAnimation(softParticleTarget, softAmountToGive);
    softFromManagerReward.StartGivingRewardAnimation(softParticleTarget, softFromManagerAmountToGive);
    xpReward.StartGivingRewardAnimation(xpParticleTarget, xpAmountToGive);
    bikePartReward.StartGivingRewardAnimation(bikePartsParticleTarget, bikePartsAmountToGive);

    // The fade is reset to its starting color before its animation restarts. The top bar then
    // counts up by the soft amount plus the manager soft amount.
    fade.color = new Color(0f, 0f, 0f, 0.78f);
    fadeAnimation.enabled = true;
    fadeAnimation.Restart();

    (global::ScreenManager.Instance as TDFScreenManager).topUI.AnimateSoftCurrencyBy(softAmountToGive + softFromManagerAmountToGive, 1.5f, 0.7f);

    // Set before GiveResultRewards, so that when nothing is given its final check can close the
    // popup at once. When there are rewards, it is cleared afterwards and set again after the
    // wait.
    animationFinished = true;

    GiveResultRewards();

    if(softAmountToGive > 0 || softFromManagerAmountToGive > 0 || xpAmountToGive > 0 || bikePartsAmountToGive > 0)
    {
      animationFinished = false;

      // The check after the wait closes the popup if both saves finished during the animation.
      yield return new WaitForSeconds(REWARDS_ANIMATION_TIME);

      animationFinished = true;

      CheckIfAllRewardsWereGiven();
    }
   
    yield return null;
  }

  void GiveResultRewards()
  {
    // The stage objective is marked as claimed and saved before the items are added.
    Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().GetLastPlayedStageObjective().RewardsClaimed = true;
    Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().SaveDynamicData(null, xpAmountToGive > 0);

    ItemsCollection items = new ItemsCollection();
    if(softAmountToGive > 0 || softFromManagerAmountToGive > 0)
    {
      // Soft and manager soft currency go in as one C_SOFT entry.
      items.Add("C_SOFT", (uint)(softAmountToGive + softFromManagerAmountToGive));
    }

    if(bikePartsAmountToGive > 0 && bikePartsToGive.Count > 0)
    {
      // Bike rewards are converted and merged into the same collection, so one inventory call adds
      // everything.
      items = BikeManager.ParseBikeRewardsToItemsCollection(bikePartsToGive, items);
    }

    if(items != null && items.Count > 0)
    {
      // The flag is cleared first, and only the success callback sets it again.
      resultRewardSoftAndBikeSaved = false;
      Singleton<TdF.Player.PlayerInventory>.Instance.AddItems(
        items,
        (success) =>
        {
          if(success)
          {
            resultRewardSoftAndBikeSaved = true;
            CheckIfAllRewardsWereGiven();

            if(softAmountToGive > 0 || softFromManagerAmountToGive > 0)
            {
              // The currency name sent to analytics has its underscore removed.
              GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "C_SOFT".Replace("_", string.Empty), softAmountToGive + softFromManagerAmountToGive, "Reward", "StageObjective");              
            }

            if(bikePartsToGive != null)
            {
              for(int i = 0; i < bikePartsToGive.Count; i++)
              {
                int itemLevel = bikePartsToGive[i].Item.Level;
                int newBikePartsAmount = Singleton<TdF.Player.PlayerInventory>.Instance.GetAmountOfBikeParts(bikePartsToGive[i].Item.Type, itemLevel);
                // The event name joins type and level with no separator; for example, FRAME at
                // level 2 becomes BikeParts:Quantity:FRAME2. The value is the inventory count
                // after the grant.
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeParts:Quantity:" + bikePartsToGive[i].Item.Type.ToString() + itemLevel, newBikePartsAmount);
              }
            }
          }
          else
          {
            Debug.LogError("CareerResultsPopup::GiveResultRewards - giving rewards unknown error!");
          }
        },
        (ex)=>
        {
          Debug.LogError("CareerResultsPopup::GiveResultRewards - giving rewards error: " + ex.ToString());
        });
    }
    else
    {
      // With nothing to add, the inventory part counts as saved.
      resultRewardSoftAndBikeSaved = true;
    }
    
    if(xpAmountToGive > 0)
    {
      resultRewardXpSaved = false;
      // The XP flag is set by the grant callback. The analytics event below is sent straight away,
      // without waiting for that callback.
      Singleton<GameDataManager>.Instance.PlayerStateData.GrantXP(xpAmountToGive, () =>
      {
        resultRewardXpSaved = true;
        CheckIfAllRewardsWereGiven();
      }, true);

      GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "XP", xpAmountToGive, "Reward", "StageObjective");
    }
    else
    {
      resultRewardXpSaved = true;
    }

    // Covers the case where nothing was given or both saves already finished.
    CheckIfAllRewardsWereGiven();
  }

  void CheckIfAllRewardsWereGiven()
  {
    // Needs the inventory save, the XP save and the animation all finished. It is called after
    // each save and after the wait, so the popup closes once all three are set, whatever the
    // order. The UI and stage content are refreshed first, so the stage list shows the new state.
    if(resultRewardSoftAndBikeSaved && resultRewardXpSaved && animationFinished)
    {
      (global::ScreenManager.Instance as TDFScreenManager).refreshUI();
      ((global::ScreenManager.Instance as TDFScreenManager).StageScreen as StagesScreen).RefreshStageContent();

      Close();
    }
  }

  public void FullRankingsButtonTapped()
  {
    rankingController.gameObject.SetActive(true);
    rankingController.Build(false);
  }

  public void CloseFullRankingsButtonTapped()
  {
    rankingController.gameObject.SetActive(false);
  }

  public void HomeButtonTapped()
  {
    // Home works like continue: rewards are given and the popup closes the same way.
    CustomClose();
  }
}
