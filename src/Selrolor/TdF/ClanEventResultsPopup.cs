/*
 * Shows the result of the player's last clan event stage and grants its rewards. Setup reads the
 * current clan event player data and picks the stage's reward set for a win or a loss. It fills
 * five reward slots, next to cyclist cards that Awake built from the static CyclistsToShow ids. On
 * continue, CustomClose starts a coroutine that plays the reward animations and grants clan
 * points, inventory items and XP. The popup closes only when the inventory flag, the XP flag and
 * the animation flag are all true, and each async callback and the coroutine re-check this through
 * CheckIfAllRewardsWereGiven. A lost stage may also start the clan event fail tutorial, whose text
 * box Update refreshes every half second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;
using Tutorial;
using TMPro;
using TdF.Player;
using TdF.Localization;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.CrossPromo.CrossPromoInternal;

namespace Selrolor.TdF
{
    public class ClanEventResultsPopup : AbstractModalController
    {
        /// <summary>
        /// Instantiated once per id in CyclistsToShow, under teamParent, when the popup wakes.
        /// </summary>
        [SerializeField] private GameObject cyclistCardPrefab;
        /// <summary>
        /// Instantiated five times in Awake, once under each rewardsParent, to make the five reward
        /// views.
        /// </summary>
        [SerializeField] private GameObject rewardObjectPrefab;
        [SerializeField] private TextMeshProUGUI titleLabel;
        /// <summary>
        /// Setup sets this to 0.98 alpha with fadeAnimation disabled; giving rewards lowers it to
        /// 0.78 and restarts the animation.
        /// </summary>
        [SerializeField] private Image fade;
        [SerializeField] private GenericAnimationColorChange fadeAnimation;
        [SerializeField] private GameObject titleAchieved;
        [SerializeField] private GameObject titleFailed;
        [SerializeField] private Transform teamParent;
        /// <summary>
        /// SetupRewards shows or hides each of these parents, not the reward object inside, to show
        /// or hide a reward slot.
        /// </summary>
        [SerializeField] private Transform rewardsParent1;
        [SerializeField] private Transform rewardsParent2;
        [SerializeField] private Transform rewardsParent3;
        [SerializeField] private Transform rewardsParent4;
        [SerializeField] private Transform rewardsParent5;
        /// <summary>
        /// Particle targets passed to StartGivingRewardAnimation, one for each reward view.
        /// </summary>
        [SerializeField] private Transform clanPointsParticleTarget;
        [SerializeField] private Transform softParticleTarget;
        [SerializeField] private Transform hardParticleTarget;
        [SerializeField] private Transform xpParticleTarget;
        [SerializeField] private Transform bikePartsParticleTarget;
        [SerializeField] private Sprite continueButtonAchieved;
        [SerializeField] private Sprite continueButtonFailed;
        [SerializeField] private TextMeshProUGUI buttonLabel;
        [SerializeField] private GameObject button;
        [SerializeField] private Image buttonImage;
        [SerializeField] private GameObject loadingIndicator;
        [SerializeField] private TutorialTextBox tutorialTextBox;

        /// <summary>
        /// Created in Awake and reused on every showing; SetupRewards reconfigures them each time.
        /// </summary>
        private ResultScreenRewardObject clanPointsReward;
        private ResultScreenRewardObject softReward;
        private ResultScreenRewardObject hardReward;
        private ResultScreenRewardObject xpReward;
        private ResultScreenRewardObject bikePartReward;
        
        private List<BikePartItemReward> bikePartsToGive = new List<BikePartItemReward>();
        /// <summary>
        /// These start at -1 and SetupRewards overwrites them; every check uses &gt; 0, so -1 and 0
        /// both mean nothing to give.
        /// </summary>
        private int clanPointsAmountToGive = -1;
        private int softAmountToGive = -1;
        private int hardAmountToGive = -1;
        private int xpAmountToGive = -1;
        private int bikePartsAmountToGive = -1;

        private bool animateRewards;
        private float animatingRewardsTimer;
        /// <summary>
        /// Seconds the reward coroutine waits before marking the animation finished.
        /// </summary>
        private const float REWARDS_ANIMATION_TIME = 2.3f;

        /// <summary>
        /// Makes CustomClose start the grant only once per showing; Setup resets it to false.
        /// </summary>
        private bool continueClicked;

        /// <summary>
        /// Closing needs these three flags plus animationFinished to be true; clan points are not
        /// tracked by any flag.
        /// </summary>
        private bool resultRewardInventorySaved;
        private bool resultRewardClanSaved;
        private bool resultRewardXpSaved;

        /// <summary>
        /// Type of the first bike part reward, or FRAME when there are none.
        /// </summary>
        private BikePartType bikePartTypeBeingGiven;

        private bool animationFinished;

        /// <summary>
        /// Zero means tutorial polling is off; TriggerTutorialIfNeeded sets it to 0.5 to start it.
        /// </summary>
        private float tutorialUpdateTimer;

        /// <summary>
        /// Cards are built from CyclistsToShow as it stands when the object wakes, so the ids must
        /// be in the list before then; each id is matched against the static cyclist list with
        /// Find.
        /// </summary>
        private void Awake()
        {
            clanPointsReward = Instantiate(rewardObjectPrefab, rewardsParent1).GetComponent<ResultScreenRewardObject>();
            softReward = Instantiate(rewardObjectPrefab, rewardsParent2).GetComponent<ResultScreenRewardObject>();
            hardReward = Instantiate(rewardObjectPrefab, rewardsParent3).GetComponent<ResultScreenRewardObject>();
            xpReward = Instantiate(rewardObjectPrefab, rewardsParent4).GetComponent<ResultScreenRewardObject>();
            bikePartReward = Instantiate(rewardObjectPrefab, rewardsParent5).GetComponent<ResultScreenRewardObject>();

            for (int i = 0; i < CyclistsToShow.Count; ++i)
            {
                CyclistCardView cyclist = Instantiate(cyclistCardPrefab, teamParent).GetComponent<CyclistCardView>();
                cyclist.GetComponent<RectTransform>().ResetAnchorsPositionAndSize();
                cyclist.repleceable = false;
                cyclist.inTemSet = false;
                cyclist.isAbleToTraining = false;
                cyclist.forceShow();
                cyclist.buildCard(new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == CyclistsToShow[i]), null), true);
            }
        }

        private void Update()
        {
            UpdateTutorial();
        }

        /// <summary>
        /// Resets the per-showing state so the popup can be shown again, then sets the title,
        /// button label and button sprite from LastRaceWon.
        /// </summary>
        public void Setup()
        {
            ClanEventDataPlayer clanEventPlayerData = PlayerProfile.Instance.CurrentClanEventPlayerData;

            titleLabel.text = clanEventPlayerData.StaticDataReference.EventNameLocalized;
            
            continueClicked = false;
            loadingIndicator.SetActive(false);
            button.SetActive(true);
            fadeAnimation.enabled = false;
            fade.color = new Color(0, 0, 0, 0.98f);

            // The reward slots and amounts are filled before the popup opens.
            SetupRewards();

            animateRewards = false;

            titleAchieved.gameObject.SetActive(clanEventPlayerData.LastRaceWon);
            titleFailed.gameObject.SetActive(!clanEventPlayerData.LastRaceWon);
            buttonLabel.text = LocalizationManager.Instance.GetLocalizedString(clanEventPlayerData.LastRaceWon ? "ID_NEXT_STAGE" : "ID_CLAN_EVENT_STAGE_LOST_NEW_TEAM_TO_SELECT");
            buttonImage.sprite = clanEventPlayerData.LastRaceWon ? continueButtonAchieved : continueButtonFailed;

            Open();

            // When the clan event win tutorial sits at step 8, opening this popup moves it forward
            // two steps.
            TutorialData resultPopupMockTutorialData = Tutorial.TutorialController.Instance.CurrentTutorialData;
            if (resultPopupMockTutorialData != null && resultPopupMockTutorialData.StaticData.TutorialType == TutorialType.CLAN_EVENT_WIN && resultPopupMockTutorialData.CurrentStep == 8)
            {
                resultPopupMockTutorialData.NextStep();
                resultPopupMockTutorialData.NextStep();
            }

            // Runs after Open, and only a lost stage can start the fail tutorial.
            TriggerTutorialIfNeeded(clanEventPlayerData.LastRaceWon, clanEventPlayerData);
        }

        /// <summary>
        /// Continue handler: the first call starts the reward coroutine and swaps the button for
        /// the loading indicator; later calls do nothing until Setup runs again.
        /// </summary>
        public void CustomClose()
        {
            if (continueClicked == false)
            {
                continueClicked = true;
                
                Coroutiner.StartCoroutine(StartGivingRewards());
                
                loadingIndicator.SetActive(true);
                button.SetActive(false);

                // The video buttons on all five slots are hidden once granting starts.
                clanPointsReward.HideRewardVideoButton();
                softReward.HideRewardVideoButton();
                hardReward.HideRewardVideoButton();
                xpReward.HideRewardVideoButton();
                bikePartReward.HideRewardVideoButton();
            }
        }

        /// <summary>
        /// Disables the popup and empties the shared id list, so the next showing starts with no
        /// ids; the base implementation is not called.
        /// </summary>
        public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null)
        {
            Disable();
            if (CyclistsToShow != null)
                CyclistsToShow.Clear();
        }

        /// <summary>
        /// Stage index: a win is already counted in Wins, so a win uses Wins - 1 and a loss uses
        /// Wins. With Wins 3, a win gives index 2 and a loss index 3; with 3 stages, index 3 is
        /// clamped to 2.
        /// </summary>
        private void SetupRewards()
        {
            ClanEventDataPlayer clanEventPlayerData = PlayerProfile.Instance.CurrentClanEventPlayerData;

            int currentStageForRewards = clanEventPlayerData.LastRaceWon ? clanEventPlayerData.Wins - 1 : clanEventPlayerData.Wins;
            currentStageForRewards = currentStageForRewards >= clanEventPlayerData.StaticDataReference.StagesEtapeId.Count ? clanEventPlayerData.StaticDataReference.StagesEtapeId.Count - 1 : currentStageForRewards;
            ClanEventsStageConfigStaticData stageData = clanEventPlayerData.StaticDataReference.StagesEtapeId[currentStageForRewards];
            
            ClanEventGameplayRewardData rewardData = clanEventPlayerData.LastRaceWon ? stageData.RewardsForWinning : stageData.RewardsForFailing;

            // Bike parts are randomized only when the reward's BikeParts value is positive;
            // otherwise the list is empty.
            if (rewardData.BikeParts > 0)
                bikePartsToGive = BikeManager.RandomizeBikePartRewards(rewardData.BikeParts, 1, false, BikePartType.FRAME, 1000);
            else
                bikePartsToGive = new List<BikePartItemReward>();

            bikePartsToGive = CompetitionObjectivesData.ShortenBikePartsList(bikePartsToGive);
            bikePartTypeBeingGiven = bikePartsToGive.Count > 0 ? bikePartsToGive[0].Item.Type : BikePartType.FRAME;
            
            clanPointsAmountToGive = rewardData.ClanPoints;
            softAmountToGive = rewardData.SoftCurrency;
            hardAmountToGive = rewardData.HardCurrency;
            xpAmountToGive = rewardData.XP;
            // Only the first entry's quantity counts as the bike part amount, read after
            // ShortenBikePartsList.
            bikePartsAmountToGive = bikePartsToGive != null && bikePartsToGive.Count > 0 ? bikePartsToGive[0].Quantity : 0;

            clanPointsReward.Setup(null, clanEventPlayerData.LastRaceWon, 5, clanPointsAmountToGive, null, true);
            // Each slot's parent is hidden when its amount is zero or less.
            clanPointsReward.transform.parent.gameObject.SetActive(clanPointsAmountToGive > 0);
            
            softReward.Setup(null, clanEventPlayerData.LastRaceWon, 0, softAmountToGive, null, true);
            softReward.transform.parent.gameObject.SetActive(softAmountToGive > 0);
            
            hardReward.Setup(null, clanEventPlayerData.LastRaceWon, 4, hardAmountToGive, null, true);
            hardReward.transform.parent.gameObject.SetActive(hardAmountToGive > 0);
            
            xpReward.Setup(null, clanEventPlayerData.LastRaceWon, 2, xpAmountToGive, null, true);
            // The XP slot stays visible even when the XP amount is zero.
            xpReward.transform.parent.gameObject.SetActive(true);
            
            bikePartReward.Setup(null, clanEventPlayerData.LastRaceWon, 3, bikePartsAmountToGive, bikePartsToGive, true, false);
            // The bike part slot depends on the list being non-empty, not on the amount.
            bikePartReward.transform.parent.gameObject.SetActive(bikePartsToGive != null && bikePartsToGive.Count > 0);
        }

        /// <summary>
        /// Starts all five reward animations and the fade, animates the soft currency in the top
        /// UI, then grants the rewards. animationFinished is true while GiveResultRewards runs, so
        /// with nothing to give its final check can close the popup at once.
        /// </summary>
        IEnumerator StartGivingRewards()
        {
            if (clanPointsAmountToGive > 0 || softAmountToGive > 0 || hardAmountToGive > 0 || xpAmountToGive > 0 || bikePartsAmountToGive > 0)
            {
                animateRewards = true;
                animatingRewardsTimer = REWARDS_ANIMATION_TIME;
            }

            clanPointsReward.StartGivingRewardAnimation(clanPointsParticleTarget, clanPointsAmountToGive);
            softReward.StartGivingRewardAnimation(softParticleTarget, softAmountToGive);
            hardReward.StartGivingRewardAnimation(hardParticleTarget, hardAmountToGive);
            xpReward.StartGivingRewardAnimation(xpParticleTarget, xpAmountToGive);
            bikePartReward.StartGivingRewardAnimation(bikePartsParticleTarget, bikePartsAmountToGive);
            
            fade.color = new Color(0, 0, 0, 0.78f);
            fadeAnimation.enabled = true;
            fadeAnimation.Restart();

            (ScreenManager.Instance as TDFScreenManager).topUI.AnimateSoftCurrencyBy(softAmountToGive, 1.5f, 0.7f);

            animationFinished = true;
            
            GiveResultRewards();

            // With any positive amount, the close is held back for REWARDS_ANIMATION_TIME (2.3 s),
            // and this coroutine makes the last check.
            if (clanPointsAmountToGive > 0 || softAmountToGive > 0 || hardAmountToGive > 0 || xpAmountToGive > 0 || bikePartsAmountToGive > 0)
            {
                animationFinished = false;
                yield return new WaitForSeconds(REWARDS_ANIMATION_TIME);
                animationFinished = true;
                CheckIfAllRewardsWereGiven();
            }

            yield return null;
        }

        /// <summary>
        /// Clan points are added and saved directly, and the clan event history save gets the clan
        /// screen's refresh as its callback. Soft and hard currency and bike parts go in one
        /// AddItems call, and XP is granted on its own. The inventory and XP paths each set a flag
        /// when their call finishes.
        /// </summary>
        private void GiveResultRewards()
        {
            if (clanPointsAmountToGive > 0)
            {
                GameDataManager.Instance.MultiplayerStateData.GetCurrentClanEvent().AddPoints(clanPointsAmountToGive);
                
                PlayerProfile.Instance.SaveClanEventHistory(((ScreenManager.Instance as TDFScreenManager).ClanScreen as ClanScreenController).RefreshEventScreen, true);
            }

            Selrolor.Playlive.Entities.ItemsCollection itemsToGive = new Selrolor.Playlive.Entities.ItemsCollection();
            if (softAmountToGive > 0)
            {
                // The analytics events below strip the underscore from the key, so "C_SOFT" is
                // reported as "CSOFT".
                itemsToGive.Add("C_SOFT", (uint)softAmountToGive);
            }
            if (hardAmountToGive > 0)
            {
                itemsToGive.Add("C_HARD", (uint)hardAmountToGive);
            }
            if (bikePartsAmountToGive > 0 && bikePartsToGive.Count > 0)
            {
                // The helper gets the collection that already holds the currencies, and its return
                // value replaces itemsToGive.
                itemsToGive = BikeManager.ParseBikeRewardsToItemsCollection(bikePartsToGive, itemsToGive);
            }

            if (itemsToGive != null && itemsToGive.Count > 0)
            {
                resultRewardInventorySaved = false;
                // The save flag is set once the grant call has finished, on success as well as on
                // failure or an exception, so the popup can still close itself.
                PlayerInventory.Instance.AddItems(itemsToGive, delegate(bool success)
                {
                    if (success)
                    {
                        resultRewardInventorySaved = true;
                        CheckIfAllRewardsWereGiven();

                        // Resource analytics are sent only when the grant succeeded.
                        if (softAmountToGive > 0)
                            GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "C_SOFT".Replace("_", string.Empty), softAmountToGive, "Reward", "ClanEventGameplay");

                        if (hardAmountToGive > 0)
                            GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "C_HARD".Replace("_", string.Empty), hardAmountToGive, "Reward", "ClanEventGameplay");

                        if (bikePartsToGive != null)
                        {
                            for (int i = 0; i < bikePartsToGive.Count; i++)
                            {
                                int bikeLevel = bikePartsToGive[i].Item.Level;
                                int total = PlayerInventory.Instance.GetAmountOfBikeParts(bikePartsToGive[i].Item.Type, bikeLevel);
                                // The event name joins the type and level, e.g. FRAME at level 2
                                // gives "BikeParts:Quantity:FRAME2", and its value is the
                                // inventory total read after the grant.
                                GameAnalytics.NewDesignEvent("BikeParts:Quantity:" + bikePartsToGive[i].Item.Type.ToString() + bikeLevel, total);
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("ClanEventResultsPopup::GiveResultRewards - giving rewards unknown error!");
                        resultRewardInventorySaved = true;
                        CheckIfAllRewardsWereGiven();
                    }
                }, delegate (Exception ex)
                {
                    Debug.LogError("ClanEventResultsPopup::GiveResultRewards - giving rewards error: " + ex);
                    resultRewardInventorySaved = true;
                    CheckIfAllRewardsWereGiven();
                });
            }
            else
            {
                // Nothing to grant, so the inventory flag is set to true straight away.
                resultRewardInventorySaved = true;
            }

            if (xpAmountToGive > 0)
            {
                resultRewardXpSaved = false;
                // The XP flag is set only in the GrantXP callback.
                GameDataManager.Instance.PlayerStateData.GrantXP(xpAmountToGive, delegate
                {
                    resultRewardXpSaved = true;
                    CheckIfAllRewardsWereGiven();
                }, true);

                // The XP analytics event is sent right after the call, without waiting for the
                // callback.
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "XP", xpAmountToGive, "Reward", "ClanEventGameplay");
            }
            else
            {
                resultRewardXpSaved = true;
            }
            
            // This final check covers the case where neither grant was pending.
            CheckIfAllRewardsWereGiven();
        }

        /// <summary>
        /// Called from the grant callbacks, the coroutine and GiveResultRewards. When all three
        /// flags are true it refreshes the top UI and the stage screen, then closes the popup.
        /// </summary>
        private void CheckIfAllRewardsWereGiven()
        {
            if (resultRewardInventorySaved && resultRewardXpSaved && animationFinished)
            {
                (ScreenManager.Instance as TDFScreenManager).refreshUI();

                ((ScreenManager.Instance as TDFScreenManager).StageScreen as StagesScreen).RefreshStageContent();

                //mock to make tutorial work without new game race play-through
                TutorialData resultPopupMockTutorialData = Tutorial.TutorialController.Instance.CurrentTutorialData;
                // When the clan event fail tutorial is at step 0, closing the popup moves it
                // forward one step.
                if (resultPopupMockTutorialData != null && resultPopupMockTutorialData.StaticData.TutorialType == TutorialType.CLAN_EVENT_FAIL && resultPopupMockTutorialData.CurrentStep == 0)
                {
                    resultPopupMockTutorialData.NextStep();
                }
                
                Close();
            }
        }

        /// <summary>
        /// Static list of cyclist ids shared between instances; it must be filled before the popup
        /// wakes, and TransitionOut clears it.
        /// </summary>
        public static List<int> CyclistsToShow = new List<int>();

        /// <summary>
        /// Only a loss while the event can still be played and has cyclists available can start the
        /// fail tutorial. A fail tutorial that is already current is not replaced, and a finished
        /// one is not started again.
        /// </summary>
        private void TriggerTutorialIfNeeded(bool raceWon, ClanEventDataPlayer currentClanEventData)
        {
            bool clanEvenActiveAndPlayable = currentClanEventData.IsPlayPossible() && currentClanEventData.AreCyclistsAvailable();
            bool needsTutorialTrigger = !raceWon && clanEvenActiveAndPlayable;

            if (needsTutorialTrigger)
            {
                if (Tutorial.TutorialController.Instance.CurrentTutorialData == null || Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType != TutorialType.CLAN_EVENT_FAIL)
                {
                    TutorialData newTutorialData = GameDataManager.Instance.TutorialState.GetTutorialOfTypeIfNotFinished(TutorialType.CLAN_EVENT_FAIL);
                    if (newTutorialData != null)
                    {
                        Tutorial.TutorialController.Instance.SetCurrentTutorial(newTutorialData);
                        // Starts tutorial polling in UpdateTutorial.
                        tutorialUpdateTimer = 0.5f;
                    }
                }
            } 
        }

        /// <summary>
        /// Counts down in unscaled time, so it keeps running when Time.timeScale is 0. Every 0.5 s
        /// it re-arms itself, so polling never stops once started. While the fail tutorial is
        /// current it sets up the text box and calls Hide(true); otherwise it calls Hide(false).
        /// </summary>
        private void UpdateTutorial()
        {
            if (tutorialUpdateTimer > 0)
            {
                tutorialUpdateTimer -= Time.unscaledDeltaTime;
                if (tutorialUpdateTimer <= 0)
                {
                    tutorialUpdateTimer = 0.5f;

                    TutorialData currentTutorialData = Tutorial.TutorialController.Instance.CurrentTutorialData;
                    
                    if (tutorialTextBox != null)
                    {
                        if (currentTutorialData != null && currentTutorialData.StaticData.TutorialType == TutorialType.CLAN_EVENT_FAIL)
                        {
                            tutorialTextBox.Setup(currentTutorialData);
                            tutorialTextBox.Hide(true);
                        }
                        else
                        {
                            tutorialTextBox.Hide(false);
                        }
                    }
                }
            }
        }
    }
}
