/*
 * Drives the clan event screen: it fetches the player's clan and member profiles, loads the clan
 * event history, and shows the matching sub-view (no event, locked, ongoing, claim rewards, rider
 * selection, gameplay details or contributors). UpdateEventData starts a Playlive coroutine. Its
 * callback, ClanInfoGetCallback, fills currentClanInfo, clanMembersProfiles and currentEventData,
 * and Refresh then picks the view from those fields. Every view switch goes through SetView, which
 * activates one container, sets that view up with the shared data and moves the clan event
 * tutorials to the step that fits the view. Player actions (assign riders, claim a reward) save
 * the event history and then call UpdateEventData again, so the screen is always rebuilt from
 * freshly loaded data. Update ticks every half second for countdowns and calls Refresh once when a
 * running event passes its end time.
 */
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using Selrolor.Social;
using Selrolor.Social.Clans;
using System;
using System.Collections.Generic;
using TdF.Localization;
using TdF.Player;
using TdF.ResourcesManagement;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;
using TMPro;
using Selrolor.CrossPromo.CrossPromoInternal;
using Selrolor.FenvaLin;

namespace Selrolor.TdF
{
    /// <summary>
    /// Zenject fills the two [Inject] fields, and ClanInfoGetCallback and OnLogosReady read them,
    /// so the component has to be created through a container that injects it.
    /// </summary>
    public class ClanEventController : MonoBehaviour
    {
        /// <summary>
        /// ClanInfoGetCallback uses it to check whether logos are loaded, and OnLogosReady uses it
        /// to fetch the sprite for the clan's LogoID.
        /// </summary>
        [Inject] private IClanLogoGetter logoGetter;
        /// <summary>
        /// Maps the clan's LocationID to an object whose name is used as a localization key for
        /// clanLocationLabel.
        /// </summary>
        [Inject] private ILocationGetter locationGetter;

        /// <summary>
        /// Number of pack views SetupRewardsView creates. SetupRewardsView also indexes
        /// clanEventPacks[0] to [3] directly, and SetupPackView subtracts this value when it
        /// computes a pack's position, so changing it means changing those calls too.
        /// </summary>
        public const int REWARD_PACKS_COUNT = 4;

        [SerializeField]
        private GameObject clanEventPackPrefab;
        /// <summary>
        /// Filled on the first SetupRewardsView call and reused after that. Nothing here removes
        /// entries, so the same four instances are updated on every later refresh.
        /// </summary>
        private List<ClanEventPackView> clanEventPacks = new List<ClanEventPackView>();
        [SerializeField]
        private HorizontalLayoutGroup rewardsParent;
        /// <summary>
        /// FocusOnPack sets its local x position to 310 units per visible pack view.
        /// </summary>
        [SerializeField]
        private RectTransform rewardsParentRectTransform;
        [SerializeField]
        private ScrollRect rewardsScrollview;

        [SerializeField]
        private TextMeshProUGUI clanNameLabel;
        [SerializeField]
        private TextMeshProUGUI clanLocationLabel;

        [SerializeField]
        private Image clanLogo;

        [SerializeField]
        private TextMeshProUGUI eventNameLabel;

        [SerializeField]
        private Image logo;

        [SerializeField]
        private TextMeshProUGUI staminaCostLabel;

        [SerializeField]
        private TextMeshProUGUI timerLabel;
        [SerializeField]
        private Button assignButton;
        [SerializeField]
        private Button playButton;
        [SerializeField]
        private TextMeshProUGUI attemptsLabel;

        [SerializeField]
        private Image customImage;
        /// <summary>
        /// Holds the last link passed to ClanEventStaticData.LoadImage. Update calls
        /// LoadCustomImageIfNeeded every half second, and this comparison keeps the same image from
        /// loading again.
        /// </summary>
        private string loadedCustomImageForEventId;

        [SerializeField]
        private ClanScreenController clanScreenReference;

        [Header("All Views")]
        [SerializeField]
        private GameObject eventActiveContainer;
        /// <summary>
        /// Each value selects one set of objects in SetView. EVENT_ONGOING has no container of its
        /// own and only shows eventActiveContainer.
        /// </summary>
        private enum ClanEventScreenViewType
        {
            NO_EVENT,
            LOCKED,
            EVENT_ONGOING,
            ASSIGN_PARTICIPANTS,
            SELECT_RIDERS_FOR_GAMEPLAY,
            GAMEPLAY_DETAILS,
            CLAIM_REWARDS,
            CONTRIBUTORS
        }

        [Header("Event Ongoing View")]
        [SerializeField]
        private ClanEventRidersList assignRidersTab;

        [SerializeField]
       private ClanEventClaimRewards clanEventClaimRewards;

        [Header("No Event View")]
        [SerializeField]
        private GameObject noEventContainer;
        [SerializeField]
        private TextMeshProUGUI noEventLabel;
        /// <summary>
        /// Update toggles this label's grandparent object depending on whether nextEventStartDate
        /// is still in the future.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI noEventTimerLabel;

        [Header("Locked View")]
        [SerializeField]
        private GameObject lockedContainer;
        [SerializeField]
        private TextMeshProUGUI lockedLabel;

        [Header("Select Participants View")]
        [SerializeField]
        private ClanEventSelectRidersForGameplay selectRidersForGameplayTab;

        [Header("Before Gameplay View")]
        [SerializeField]
        private ClanEventBeforeGameplay beforeGameplayView;

        [Header("Contributors View")]
        [SerializeField]
        private ClanEventContributorsView contributorsView;

        /// <summary>
        /// Null means there is no event to show, and most helpers below then log a warning and
        /// return a fallback value. It is assigned only in ClanInfoGetCallback, which prefers an
        /// event with an unclaimed reward over the current one.
        /// </summary>
        private ClanEventData currentEventData;

        /// <summary>
        /// Copied from GetEventEndDate at the start of each Refresh so Update can draw the
        /// countdown without going through the event data.
        /// </summary>
        private DateTime eventEndDate;
        /// <summary>
        /// Set only by ShowNoEventContainer. Until then it keeps the DateTime default, which is in
        /// the past, so Update keeps the next-event timer hidden.
        /// </summary>
        private DateTime nextEventStartDate;

        /// <summary>
        /// Counts down by frame time. Update does its work when the timer reaches zero and then
        /// adds 0.5 instead of resetting it, so the overshoot carries over: a value of -0.3 becomes
        /// 0.2.
        /// </summary>
        private float timeUpdateTimer;

        /// <summary>
        /// The same list instance is passed to GetClanInfo, which fills it. ClanInfoGetCallback
        /// loads history only when the list is non-empty, and it is also handed to the contributors
        /// and claim views.
        /// </summary>
        private List<Profile> clanMembersProfiles = new List<Profile>();
        private ClanInfo currentClanInfo;

        /// <summary>
        /// Set when Refresh finds the event finished, so Update's finished-event branch does not
        /// call Refresh again every half second while claiming is under way. Refresh's other
        /// branches clear it.
        /// </summary>
        private bool eventEndingInProgress = false;

        /// <summary>
        /// Placeholder state until the asynchronous fetch returns: loading texts, the locked view,
        /// and SetupState showing only the assign button with the attempts label hidden.
        /// </summary>
        private void Start()
        {
            timerLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LOADING")+"...";
            attemptsLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LOADING")+"...";
            SetView(ClanEventScreenViewType.LOCKED);
            SetupState(false, false, false);
        }

        /// <summary>
        /// Data is fetched again each time the screen is enabled. The reward row is rebuilt only
        /// when ClanEventResultsPopup.CyclistsToShow is null or empty. StartGameplay fills that
        /// list before it loads the gameplay scene.
        /// </summary>
        private void OnEnable()
        {
            UpdateEventData(ClanEventResultsPopup.CyclistsToShow == null || ClanEventResultsPopup.CyclistsToShow.Count <= 0);
        }

        private void Update()
        {
            timeUpdateTimer -= Time.deltaTime;

            if(timeUpdateTimer <= 0)
            {
                // Adding keeps the half-second rhythm even when a frame is long.
                timeUpdateTimer += 0.5f;
                // A countdown is shown only while a future start date is known. The past fallback
                // from Refresh keeps it hidden.
                if (nextEventStartDate > ServerTime.Now)
                {
                    noEventTimerLabel.transform.parent.parent.gameObject.SetActive(true);
                    noEventTimerLabel.text = Helpers.GetTimeLeftStringEvent(nextEventStartDate);
                }
                else
                {
                    noEventTimerLabel.transform.parent.parent.gameObject.SetActive(false);
                }

                if (currentEventData != null)
                {
                    // Runs every tick. LoadCustomImageIfNeeded returns early while the link is
                    // unchanged.
                    LoadCustomImageIfNeeded(currentEventData.StaticDataReference.TabBGLink);
                }

                // While the event runs, the countdown is refreshed. The attempts text is rewritten
                // only when playing is possible and cyclists are available; otherwise the message
                // set by SetupState stays. Example: 5 max attempts with 2 used shows "3 / 5".
                if (currentEventData != null && !IsEventFinished())
                {
                    if (eventEndDate > ServerTime.Now)
                    {
                        timerLabel.text = Helpers.GetTimeLeftStringEvent(eventEndDate);
                        if (IsPlayPossible() && AreCyclistsAvailable())
                        {
                            attemptsLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CLAN_EVENT_ATTEMPTS_LEFT")
                            + "\n<color=#E2B503FF>" + (currentEventData.GetMaxAttemptsCount() - currentEventData.GetCurrentAttemptsCount())
                                + "</color> / " + currentEventData.GetMaxAttemptsCount() +
                                "\n" + LocalizationManager.Instance.GetLocalizedString("ID_CLAN_EVENT_ATTEMPTS_TIME_LEFT_IN")
                                + " <color=#E2B503FF>" + Helpers.GetTimeLeftStringEvent(eventEndDate, true)
                                + "</color>";
                        }
                    }
                }
                else if (currentEventData != null && IsEventFinished() && !eventEndingInProgress)
                {
                    // Runs when the event has just passed its end time. Refresh's finished branch
                    // sets eventEndingInProgress, which stops this from running again on the next
                    // tick.
                    Refresh();
                }

            }
            // Called every frame, but UpdateTutorial throttles itself with tutorialUpdateTimer.
            UpdateTutorial();
        }

        public void AssignCyclistsButtonTapped()
        {
            ShowAssignRidersList(true);
        }

        /// <summary>
        /// A team needs five selected cyclist ids. With fewer, or none, the player is sent to the
        /// selection view first; otherwise the player goes straight to the gameplay details.
        /// </summary>
        public void PlayButtonTapped()
        {
            if(currentEventData.PlayerDataReference.CurrentlySelectedTeamCyclistsIds == null || currentEventData.PlayerDataReference.CurrentlySelectedTeamCyclistsIds.Count < 5)
            {
                SetView(ClanEventScreenViewType.SELECT_RIDERS_FOR_GAMEPLAY);
            }
            else
            {
                SetView(ClanEventScreenViewType.GAMEPLAY_DETAILS);
            }
        }

        /// <summary>
        /// Returns to the ongoing view first, then records the assigned cyclists and points on the
        /// local event data. The AssignedPossibleTeams event counts full teams of five: 12 cyclists
        /// give floor(2.4) = 2.
        /// </summary>
        public void AssignAllButtonTapped(int points, List<CyclistData> cyclists)
        {
            ShowAssignRidersList(false);
            if (currentEventData != null)
            {
                currentEventData.SetCyclistsAssigned(cyclists);
                currentEventData.AddPoints(points);

                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:ClubEvent:AssignedPoints", points);
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:ClubEvent:AssignedPossibleTeams", Mathf.FloorToInt(cyclists.Count / 5f));

                // The overlay stays up through the save. UpdateEventData shows it again and only
                // ClanInfoGetCallback hides it, so it covers the whole save-and-reload sequence.
                ShowWaitingForServer(true);
                // The screen is rebuilt only after the save callback, with rewards, so the pack
                // row plays progress from the previous clan points to the new total.
                PlayerProfile.Instance.SaveClanEventHistory(() => {
                    UpdateEventData(true);
                });
            }
        }

        public void ShowContributorsClicked()
        {
            SetView(ClanEventScreenViewType.CONTRIBUTORS);
        }

        /// <summary>
        /// Also called by Refresh when a finished event has no reward, in which case it only marks
        /// the event claimed, saves and reloads. Any pack is requested before the claimed flag is
        /// set and saved, and the pack opening modal opens only after the save returns.
        /// </summary>
        public void ClaimReward()
        {
            ShowWaitingForServer(true);
            ShowActiveEventContainer();
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:ClubEvent:Points", currentEventData.PointsAcquiredThisEvent);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:ClubEvent:Attempts", currentEventData.PlayerDataReference.Attempts);
            bool showPackOpening = IsThereRewardToClaim();
            if (showPackOpening)
            {
                // Read before RewardClaimed is set, because IsThereRewardToClaim and the reached
                // pack depend on the event's current state.
                int packIndex = currentEventData.GetReachedPackIndex();
                PacksController.GiveCyclistPack(currentEventData.GetReachedPackName(), true, "ClubEvent", (success) => {
                    ((TDFScreenManager)ScreenManager.Instance).topUI.refresh();

                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:ClubEvent:Claimed");
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:ClubEvent:ClaimedPackIndex", packIndex);
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:ClubEvent:ClaimedPack_" + packIndex.ToString());
                }, false, "ClubEvent", true);
            }
            // Set right after the pack request is issued, not in its callback, so the save below
            // always carries the claimed flag.
            currentEventData.RewardClaimed = true;
            PlayerProfile.Instance.SaveClanEventHistory(() => {
                if (showPackOpening)
                {
                    ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.PackOpenModal);
                }
                ShowWaitingForServer(false);
                ((TDFScreenManager)ScreenManager.Instance).topUI.refresh();
                // Reloading picks the next event. ClanInfoGetCallback no longer finds this one as
                // having something to claim.
                UpdateEventData(true);
            });
        }

        /// <summary>
        /// SetView is the only place here that toggles this tab, so the result mirrors the last
        /// view chosen.
        /// </summary>
        public bool IsAssignRidersListVisible()
        {
            return assignRidersTab.gameObject.activeSelf;
        }

        public bool IsSelectRidersForGameplayTabVisible()
        {
            return selectRidersForGameplayTab.gameObject.activeSelf;
        }

        public bool IsSelectRidersForGameplayTabPopupVisible()
        {
            // SetView closes this popup whenever it switches to any view other than rider
            // selection.
            return selectRidersForGameplayTab.IsDetailsPopupVisible();
        }

        public void HideSelectRidersForGameplayTabPopup()
        {
            selectRidersForGameplayTab.ClosePopup();
        }

        public bool IsBeforeGameplayViewVisible()
        {
            return beforeGameplayView.gameObject.activeSelf;
        }

        public void ShowSelectRidersForGameplayView()
        {
            SetView(ClanEventScreenViewType.SELECT_RIDERS_FOR_GAMEPLAY);
        }

        public bool IsContributorsViewVisible()
        {
            return contributorsView.gameObject.activeSelf;
        }

        public void ShowDefaultView()
        {
            SetView(ClanEventScreenViewType.EVENT_ONGOING);
        }

        /// <summary>
        /// Hiding the list always returns to EVENT_ONGOING, which also re-runs that view's tutorial
        /// step logic in SetView.
        /// </summary>
        public void ShowAssignRidersList(bool show)
        {
            if (show)
            {
                SetView(ClanEventScreenViewType.ASSIGN_PARTICIPANTS);
            }
            else
            {
                SetView(ClanEventScreenViewType.EVENT_ONGOING);
            }
        }

        /// <summary>
        /// Switches to the claim view, where SetView sets up clanEventClaimRewards with the clan,
        /// event and member data.
        /// </summary>
        public void ShowClaimEventRewards(bool show)
        {
            SetView(ClanEventScreenViewType.CLAIM_REWARDS);
        }

        /// <summary>
        /// A start date in the future selects the label variant with a timer, which Update then
        /// fills. The past fallback from Refresh selects the plain variant.
        /// </summary>
        public void ShowNoEventContainer(DateTime startDate)
        {
            nextEventStartDate = startDate;
            noEventLabel.text = LocalizationManager.Instance.GetLocalizedString(nextEventStartDate > ServerTime.Now 
                ? "ID_CLAN_EVENT_NO_EVENT_AT_THE_MOMENT_TIMER" 
                : "ID_CLAN_EVENT_NO_EVENT_AT_THE_MOMENT");
            SetView(ClanEventScreenViewType.NO_EVENT);
        }
        
        /// <summary>
        /// Activates the objects for one view and sets that view up with the current shared data on
        /// every entry, so a view never shows stale data. It then moves the CLAN_EVENT_WIN or
        /// CLAN_EVENT_FAIL tutorial forward or back until its step matches the view.
        /// </summary>
        private void SetView(ClanEventScreenViewType view) {
            noEventContainer.SetActive(view == ClanEventScreenViewType.NO_EVENT);
            lockedContainer.SetActive(view == ClanEventScreenViewType.LOCKED);
            assignRidersTab.gameObject.SetActive(view == ClanEventScreenViewType.ASSIGN_PARTICIPANTS);
            clanEventClaimRewards.gameObject.SetActive(view == ClanEventScreenViewType.CLAIM_REWARDS);
            selectRidersForGameplayTab.gameObject.SetActive(view == ClanEventScreenViewType.SELECT_RIDERS_FOR_GAMEPLAY);
            beforeGameplayView.gameObject.SetActive(view == ClanEventScreenViewType.GAMEPLAY_DETAILS);
            contributorsView.gameObject.SetActive(view == ClanEventScreenViewType.CONTRIBUTORS);

            eventActiveContainer.SetActive(view == ClanEventScreenViewType.EVENT_ONGOING || view == ClanEventScreenViewType.LOCKED);

            // Leaving rider selection closes its details popup so it cannot stay open behind
            // another view.
            if(view != ClanEventScreenViewType.SELECT_RIDERS_FOR_GAMEPLAY) {
                selectRidersForGameplayTab.ClosePopup();
            }

            if(view == ClanEventScreenViewType.SELECT_RIDERS_FOR_GAMEPLAY) {
                selectRidersForGameplayTab.Setup(currentEventData);
            }
            else if(view == ClanEventScreenViewType.GAMEPLAY_DETAILS) {
                beforeGameplayView.Setup(currentEventData);
            }
            else if(view == ClanEventScreenViewType.CONTRIBUTORS) {
                contributorsView.Setup(currentEventData, currentClanInfo, clanMembersProfiles);
            }
            else if(view == ClanEventScreenViewType.CLAIM_REWARDS) {
                clanEventClaimRewards.Setup(currentClanInfo, currentEventData, clanMembersProfiles);
            }

            // The loops step the tutorial until CurrentStep reaches the target. For example,
            // entering ASSIGN_PARTICIPANTS at step 0 calls NextStep twice.
            TutorialData tutorialData = Tutorial.TutorialController.Instance.CurrentTutorialData;
            if (tutorialData != null)
            {
                if (tutorialData.StaticData.TutorialType == TutorialType.CLAN_EVENT_WIN)
                {
                    if (view == ClanEventScreenViewType.ASSIGN_PARTICIPANTS)
                    {
                        while (tutorialData.CurrentStep < 2)
                        {
                            tutorialData.NextStep();
                        }
                    }
                    else if (view == ClanEventScreenViewType.EVENT_ONGOING)
                    {
                        // Back on the ongoing view, the tutorial jumps to step 4 once riders are
                        // assigned. Otherwise it is rewound to step 0 so the assign step is shown
                        // again.
                        if(RidersAssigned())
                        {
                            while (tutorialData.CurrentStep < 4)
                            {
                                tutorialData.NextStep();
                            }
                        }
                        else
                        {
                            while(tutorialData.CurrentStep > 0)
                            {
                                tutorialData.PreviousStep();
                            }
                        }
                    }
                    else if (view == ClanEventScreenViewType.SELECT_RIDERS_FOR_GAMEPLAY)
                    {
                        while (tutorialData.CurrentStep < 5)
                        {
                            tutorialData.NextStep();
                        }
                    }
                    // Arms UpdateTutorial so the tutorial text box shows the new step half a
                    // second later.
                    tutorialUpdateTimer = 0.5f;
                }
                else if(tutorialData.StaticData.TutorialType == TutorialType.CLAN_EVENT_FAIL)
                {
                    if (view == ClanEventScreenViewType.SELECT_RIDERS_FOR_GAMEPLAY)
                    {
                        while (tutorialData.CurrentStep < 2)
                        {
                            tutorialData.NextStep();
                        }
                    }
                    else if (view == ClanEventScreenViewType.EVENT_ONGOING)
                    {
                        // In the fail tutorial, returning to the ongoing view rewinds it to step
                        // 1.
                        while (tutorialData.CurrentStep > 1)
                        {
                            tutorialData.PreviousStep();
                        }
                    }
                    tutorialUpdateTimer = 0.5f;
                }
            }

        }

        public void ShowActiveEventContainer()
        {
            SetView(ClanEventScreenViewType.EVENT_ONGOING);
        }

        /// <summary>
        /// assignDone switches between the assign and play buttons, and play is interactable only
        /// when both other flags hold. When either flag fails, the label explains why, and used-up
        /// attempts take priority: with playPossible false the attempts message shows even if
        /// cyclists are also unavailable.
        /// </summary>
        private void SetupState(bool assignDone, bool playPossible, bool cyclistsAvailable)
        {
            assignButton.gameObject.SetActive(!assignDone);
            playButton.gameObject.SetActive(assignDone);
            playButton.interactable = playPossible && cyclistsAvailable;

            attemptsLabel.gameObject.SetActive(assignDone);
            if (!playPossible || !cyclistsAvailable)
            {
                attemptsLabel.text = LocalizationManager.Instance.GetLocalizedString(!playPossible ? "ID_CLAN_EVENT_ALL_ATTEMPTS_USED" : "ID_CLAN_EVENT_NO_CYCLISTS_AVAILABLE");
            }
        }

        public void ForceRefreshAfterGameplay()
        {
            // Waits one second before reloading. The reload runs with rewards so the pack row
            // shows the points gained in the race.
            Coroutiner.CallMethodWithDelay(() =>
            {
                UpdateEventData(true);
            }, 1f);
        }


        /// <summary>
        /// Branch order matters. A player who joined the clan after the event began sees LOCKED
        /// even after the event ends. A finished event either opens the claim view or auto-claims
        /// when there is nothing to claim. Only a running event updates buttons and the tutorial.
        /// The reward row is built only when withRewards is true and is hidden otherwise.
        /// </summary>
        private void Refresh(bool withRewards = false)
        {
            // Set to the ongoing view first so each branch starts from a known layout before it
            // switches.
            eventEndDate = GetEventEndDate();

            ShowActiveEventContainer();

            if (currentEventData != null)
            {
                rewardsParent.gameObject.SetActive(true);
                timerLabel.transform.parent.gameObject.SetActive(true);
                eventNameLabel.gameObject.SetActive(true);
                eventNameLabel.text = currentEventData.StaticDataReference.EventNameLocalized;
                if (currentClanInfo != null && currentClanInfo.Info != null)
                {
                    // The clan name is prefixed only once clan info has loaded.
                    // ClanInfoGetCallback repeats this when the info arrives later.
                    eventNameLabel.text = currentClanInfo.Info.ClanName + " - " + currentEventData.StaticDataReference.EventNameLocalized;
                }
                staminaCostLabel.text = currentEventData.StaticDataReference.StaminaCost.ToString();

                if (JoinedClanAfterEventStarted())
                {
                    eventEndingInProgress = false;
                    SetView(ClanEventScreenViewType.LOCKED);
                    ResetTutorialIfNeeded();
                }
                else if (IsEventFinished())
                {
                    eventEndingInProgress = true;
                    SetupState(true, false, false);
                    if (IsThereRewardToClaim())
                    {
                        ShowClaimEventRewards(true);
                    }
                    else
                    {
                        ClaimReward();
                    }
                    ResetTutorialIfNeeded();
                }
                else
                {
                    // Sent on every Refresh of a running event, including reloads after assigning
                    // or playing.
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:ClubEvent:Enter");

                    TriggerTutorialIfNeeded();

                    eventEndingInProgress = false;
                    SetupState(RidersAssigned(), IsPlayPossible(), AreCyclistsAvailable());
                }

                if (withRewards)
                {
                    SetupRewardsView();
                }
                else
                {
                    rewardsParent.gameObject.SetActive(false);
                }
            }
            else
            {
                eventEndingInProgress = false;
                // A fixed past date stands for "no upcoming event": ShowNoEventContainer then
                // picks the label without a timer and Update hides the countdown.
                DateTime nextEventStart = new DateTime(2000, 1, 1);
                if(GameDataManager.Instance.ClanEventsStaticDataList != null)
                {
                    // Takes the first entry in list order whose start is in the future, not the
                    // earliest one by date.
                    for (int i = 0; i < GameDataManager.Instance.ClanEventsStaticDataList.Count; i++)
                    {
                        if (GameDataManager.Instance.ClanEventsStaticDataList[i].StartTime > ServerTime.Now)
                        {
                            nextEventStart = GameDataManager.Instance.ClanEventsStaticDataList[i].StartTime;
                            break;
                        }
                    }
                }

                ShowNoEventContainer(nextEventStart);
                ResetTutorialIfNeeded();
            }
        }

        /// <summary>
        /// Only for a running event. previousPoints is capped at the current points, so a stale
        /// previous value of 800 with 600 current gives 600 and no backward animation. The
        /// highlighted flag is chained through the four calls so only the first unachieved pack is
        /// highlighted.
        /// </summary>
        private void SetupRewardsView()
        {
            if (currentEventData != null && !IsEventFinished())
            {
                rewardsParent.gameObject.SetActive(true);
                if (clanEventPacks == null || clanEventPacks.Count <= 0)
                {
                    for (int i = 0; i < REWARD_PACKS_COUNT; i++)
                    {
                        ClanEventPackView claimView = Instantiate(clanEventPackPrefab, rewardsParent.transform).GetComponent<ClanEventPackView>();
                        clanEventPacks.Add(claimView);
                    }
                }
                int clanPoints = GetCurrentClanPoints();
                int previousPoints = Mathf.Min(ClanEventData.PreviousPointsThisEventWholeClan, clanPoints);

                bool highlightedPackFoundAlready = false;
                // Each pack receives the next level's data. The last pack receives null, so it
                // never counts as achieved and stays visible.
                highlightedPackFoundAlready = SetupPackView(0, clanEventPacks[0], null, currentEventData.StaticDataReference.RewardLevel1, currentEventData.StaticDataReference.RewardLevel2,
                    clanPoints, previousPoints, highlightedPackFoundAlready);
                highlightedPackFoundAlready = SetupPackView(1, clanEventPacks[1], clanEventPacks[0], currentEventData.StaticDataReference.RewardLevel2, currentEventData.StaticDataReference.RewardLevel3,
                    clanPoints, previousPoints, highlightedPackFoundAlready);
                highlightedPackFoundAlready = SetupPackView(2, clanEventPacks[2], clanEventPacks[1], currentEventData.StaticDataReference.RewardLevel3, currentEventData.StaticDataReference.RewardLevel4,
                    clanPoints, previousPoints, highlightedPackFoundAlready);
                highlightedPackFoundAlready = SetupPackView(3, clanEventPacks[3], clanEventPacks[2], currentEventData.StaticDataReference.RewardLevel4, null,
                    clanPoints, previousPoints, highlightedPackFoundAlready);
                FocusOnPack(0);

                // This static value outlives this screen, so the next rebuild animates only the
                // points gained since this call.
                ClanEventData.PreviousPointsThisEventWholeClan = currentEventData.CurrentPointsThisEventWholeClan;
            }
        }

        /// <summary>
        /// Counts active pack views. Packs already passed are hidden, so this drives the scroll
        /// offset and each pack's position.
        /// </summary>
        private int GetVisiblePacksCount()
        {
            int count = 0;
            for (int i = 0; i < clanEventPacks.Count; i++)
            {
                if(clanEventPacks[i].gameObject.activeSelf)
                {
                    count++;
                }
            }
            return count;
        }

        private void FocusOnPack(int packIndex)
        {
            // Stops scroll inertia so the position set below is not overwritten by leftover
            // velocity.
            rewardsScrollview.velocity = Vector2.zero;
            // Example: three visible packs give an x position of 930.
            rewardsParentRectTransform.localPosition = new Vector3(GetVisiblePacksCount()*310, 0, 0);
        }

        /// <summary>
        /// Sets up one reward pack view and returns whether a highlighted pack has been found up to
        /// and including this one. A pack counts as achieved only when the score reaches its
        /// threshold and it is not the last pack. Progress is score divided by threshold clamped to
        /// 0..1, so 450 of 1000 gives 0.45.
        /// </summary>
        private bool SetupPackView(int index, ClanEventPackView view, ClanEventPackView previousPackView, 
            PackRewardStaticData packRewardStaticData, PackRewardStaticData nextPackRewardStaticData, 
            int currentScore, int previousScore, bool highlightedPackFoundAlready)
        {
            // Find the shop pack item that matches the reward pack
            ShopPackItem shopPackItem = ItemDatabase.Instance.GetShopPacksList().Find((p) => p.NameLocId.Equals(packRewardStaticData.RewardPackName));

            // Requires a next level, so the top pack is never marked achieved even after its
            // threshold is reached.
            bool achieved = currentScore >= packRewardStaticData.PointsNeededToGetReward && nextPackRewardStaticData != null;

            bool isHighlighted = !highlightedPackFoundAlready && !achieved;

            float progress = Mathf.Min(1, Mathf.Max(0, (float)currentScore / packRewardStaticData.PointsNeededToGetReward));
            float progressPrevious = Mathf.Min(1, Mathf.Max(0, (float)previousScore / packRewardStaticData.PointsNeededToGetReward));
            // Only the first visible pack animates from the previous score. Packs after a visible
            // one start their previous progress at zero.
            if(previousPackView != null && previousPackView.gameObject.activeSelf)
            {
                progressPrevious = 0;
            }

            // A pack is shown while it is unachieved and the previous score had not yet filled it.
            // It is hidden when the previous score had already passed it and it is not the last.
            // Otherwise it keeps its current active state.
            if(!achieved && progressPrevious < 1)
            {
                view.gameObject.SetActive(true);
            }
            else
            {
                if(progressPrevious >= 1 && nextPackRewardStaticData != null)
                {
                    view.gameObject.SetActive(false);
                }
            }

            // The position shifts left by the number of hidden packs: with two hidden, index 2
            // gives 2 + 2 - 4 = 0. The count includes later views that this pass has not updated
            // yet.
            int position = index + GetVisiblePacksCount() - REWARD_PACKS_COUNT;
            if(Tutorial.TutorialController.Instance.CurrentTutorialData != null 
                && Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType == TutorialType.CLAN_EVENT_WIN)
            {
                // During the win tutorial every pack gets position 0.
                position = 0;
            }
            view.Setup(packRewardStaticData,
                shopPackItem != null ? shopPackItem.NameLocId : null,
                shopPackItem != null ? shopPackItem.PackImageName : null,
                "iap-packs-gfx",
                currentScore,
                previousScore,
                packRewardStaticData.PointsNeededToGetReward,
                isHighlighted,
                false,
                progress,
                progressPrevious,
                achieved,
                position,
                highlightedPackFoundAlready
                );
            return highlightedPackFoundAlready || isHighlighted;
        }

        public void RidersForGameplaySelected()
        {
            SetView(ClanEventScreenViewType.GAMEPLAY_DETAILS);
        }

        /// <summary>
        /// At tutorial step 7 of the win tutorial the step is advanced and the race costs no
        /// stamina. A race starts only with enough tickets and a five-cyclist team; with fewer than
        /// five selected, nothing happens.
        /// </summary>
        public void StartGameplay()
        {
            if (currentEventData != null)
            {
                SoundManager.Instance.PlaySound("MENU_SELECT");
                GameDataManager.Instance.CareerStateData.InitInside();

                // Check if we have tutorial going on
                bool playRandomPodiumUnlocked = false;
                TutorialData tutorialData = Tutorial.TutorialController.Instance.CurrentTutorialData;
                if (tutorialData != null && tutorialData.StaticData.TutorialType == TutorialType.CLAN_EVENT_WIN
                    && tutorialData.CurrentStep == 7)
                {
                    tutorialData.NextStep();
                    playRandomPodiumUnlocked = true;
                }


                int staminaCost = playRandomPodiumUnlocked ? 0 : this.currentEventData.StaticDataReference.StaminaCost;
                if (GameDataManager.Instance.PlayerStateData.TourTickets >= staminaCost)
                {
                    if (currentEventData.PlayerDataReference.CurrentlySelectedTeamCyclistsIds != null 
                        && currentEventData.PlayerDataReference.CurrentlySelectedTeamCyclistsIds.Count >= 5)
                    {
                        // Copied into a static list that the results popup reads. OnEnable also
                        // checks it to decide whether to rebuild the reward row on return.
                        ClanEventResultsPopup.CyclistsToShow = new List<int>();
                        ClanEventResultsPopup.CyclistsToShow.AddRange(currentEventData.PlayerDataReference.CurrentlySelectedTeamCyclistsIds);
                        // Cyclists are marked as used only when the last race was not won.
                        if (!currentEventData.PlayerDataReference.LastRaceWon)
                        {
                            currentEventData.SetCyclistsUsed(currentEventData.PlayerDataReference.CurrentlySelectedTeamCyclistsIds);
                        }
                        GameDataManager.Instance.MultiplayerStateData.LaunchClanEventStage(staminaCost);
                        SceneRedirector.LoadScene("Gameplay", "gameplay-scene");    
                    }
                }
                else
                {
                    ScreenManager.Instance.NotEnoughStaminaModal.SetModalType();
                    // The modal gets an empty confirm callback, so confirming only closes it as
                    // far as this class is concerned.
                    ScreenManager.Instance.NotEnoughStaminaModal.confirmCallback = () => { };
                    ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughStaminaModal);
                }
            }
        }

        [SerializeField]
        private TutorialTextBox tutorialTextBox;
        /// <summary>
        /// Zero means idle. SetView and TriggerTutorialIfNeeded set it to 0.5, and UpdateTutorial
        /// sets it back to 0.5 each time it fires, so once armed it keeps ticking every half
        /// second.
        /// </summary>
        private float tutorialUpdateTimer;

        /// <summary>
        /// Starts an unfinished win tutorial only when one is not already current. The tutorial
        /// jumps to step 4 when riders are already assigned, and to step 7 when a five-cyclist team
        /// is also selected.
        /// </summary>
        private void TriggerTutorialIfNeeded()
        {
            if(currentEventData != null)
            {
                if (Tutorial.TutorialController.Instance.CurrentTutorialData == null
                || Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType != TutorialType.CLAN_EVENT_WIN)
                {
                    TutorialData tutorialData = GameDataManager.Instance.TutorialState.GetTutorialOfTypeIfNotFinished(TutorialType.CLAN_EVENT_WIN);
                        if (tutorialData != null)
                        {
                            Tutorial.TutorialController.Instance.SetCurrentTutorial(tutorialData);
                        if (RidersAssigned())
                        {
                            while (tutorialData.CurrentStep < 4)
                            {
                                tutorialData.NextStep();
                            }

                            if (currentEventData.PlayerDataReference.CurrentlySelectedTeamCyclistsIds != null
                                        && currentEventData.PlayerDataReference.CurrentlySelectedTeamCyclistsIds.Count >= 5)
                            {
                                while (tutorialData.CurrentStep < 7)
                                {
                                    tutorialData.NextStep();
                                }
                            }
                            
                        }

                        tutorialUpdateTimer = 0.5f;
                    }
                }
            }
        }

        /// <summary>
        /// Called on locked, finished and no-event states so a clan event tutorial does not stay on
        /// a step that no longer applies.
        /// </summary>
        private void ResetTutorialIfNeeded()
        {
            TutorialData tutorialData = Tutorial.TutorialController.Instance.CurrentTutorialData;
            if (tutorialData != null)
            {
                if(tutorialData.StaticData.TutorialType == TutorialType.CLAN_EVENT_WIN || tutorialData.StaticData.TutorialType == TutorialType.CLAN_EVENT_FAIL)
                tutorialData.Reset();
            }
        }

        /// <summary>
        /// Unscaled time keeps the tutorial updating even when the game's time scale is changed.
        /// The text box is set up for the two clan event tutorials; for any other tutorial, or
        /// none, Hide is called with false.
        /// </summary>
        private void UpdateTutorial()
        {
            if (tutorialUpdateTimer > 0)
            {
                tutorialUpdateTimer -= Time.unscaledDeltaTime;
                if (tutorialUpdateTimer <= 0)
                {
                    tutorialUpdateTimer = 0.5f;
                    TutorialData tutorialData = Tutorial.TutorialController.Instance.CurrentTutorialData;
                    if (tutorialTextBox != null)
                    {
                        if (tutorialData != null && (tutorialData.StaticData.TutorialType == TutorialType.CLAN_EVENT_WIN || tutorialData.StaticData.TutorialType == TutorialType.CLAN_EVENT_FAIL))
                        {
                            tutorialTextBox.Setup(tutorialData);
                            tutorialTextBox.Hide(true);
                        }
                        else
                        {
                            tutorialTextBox.Hide(false);
                        }
                    }

                    if (tutorialData != null && tutorialData.StaticData.TutorialType == TutorialType.CLAN_EVENT_WIN)
                    {
                        // The two checks run one after the other in the same tick, so step 5 can
                        // move straight to step 7 when five cyclists are already selected.
                        if (tutorialData.CurrentStep == 5 && currentEventData != null && currentEventData.PlayerDataReference.CurrentlySelectedTeamCyclistsIds != null 
                            && currentEventData.PlayerDataReference.CurrentlySelectedTeamCyclistsIds.Count > 0)
                        {
                            tutorialData.NextStep();
                        }
                        if (tutorialData.CurrentStep == 6 && currentEventData != null && currentEventData.PlayerDataReference.CurrentlySelectedTeamCyclistsIds != null
                            && currentEventData.PlayerDataReference.CurrentlySelectedTeamCyclistsIds.Count >= 5)
                        {
                            tutorialData.NextStep();
                        }
                    }

                }
            }
        }

        #region DATA ACQUISITION

        /// <summary>
        /// Without a clan id the screen keeps whatever it showed before, and only an error is
        /// logged.
        /// </summary>
        private void UpdateEventData(bool withRewards = false)
        {
            if(!String.IsNullOrEmpty(ClanSystem.myClansID))
            {
                ShowWaitingForServer(true);
                string clanId = ClanSystem.myClansID;
                ClanIdFetched(clanId, withRewards);
            }
            else
            {
                Debug.LogError("ClanEventController::UpdateEventData - ClanSystem.myClansID is null or empty");
            }
            
        }

        private void ClanIdFetched(string clanId, bool withRewards)
        {
            // Turned off and then on again so the overlay stays up while the clan info request
            // runs. ClanInfoGetCallback hides it.
            ShowWaitingForServer(false);
            if (clanId != null)
            {
                ShowWaitingForServer(true);
                // GetClanInfo fills clanMembersProfiles with the listed profile fields.
                // withRewards is carried through the lambda because the callback needs it for
                // Refresh.
                Coroutiner.StartCoroutine(PlayliveCoroutineHandler.Instance.GetClanInfo(
                    clanId,
                    (clanInfo,success) => { ClanInfoGetCallback(clanInfo, success, withRewards); },
                    clanMembersProfiles,
                    new System.Collections.Generic.List<string> { "LeagueLevel", "LeagueInternalName", "ClanEventData", "Nationality", "LeagueLevel", "FacebookId", "UniqueTeamName" },
                    PlayliveManager.ResourcesInitializer,
                    true)
                );
            }
            else
            {
                Debug.LogError("ClanEventController::ClanIdFetched - Clan ID is null!");
            }
        }

        /// <summary>
        /// Screen data is rebuilt only on success with a non-empty member list. In every other case
        /// the overlay is hidden, an error is logged and the view stays as it was.
        /// </summary>
        private void ClanInfoGetCallback(ClanInfo clanInfo, bool isSuccessful, bool withRewards)
        {
            ShowWaitingForServer(false);

            if (isSuccessful)
            {
                Helpers.AssertError(clanMembersProfiles != null && clanMembersProfiles.Count > 0,
                    "ClanEventController::ClanInfoGetCallback - clanMembersProfiles is "+((clanMembersProfiles!=null)?(clanMembersProfiles.Count.ToString()):"NULL!"));

                currentClanInfo = clanInfo;
                if(currentEventData != null && currentEventData.StaticDataReference!=null)
                {
                    eventNameLabel.text = currentClanInfo.Info.ClanName + " - " + currentEventData.StaticDataReference.EventNameLocalized;
                }
                clanNameLabel.text = currentClanInfo.Info.ClanName;
                if(clanLocationLabel != null)
                {
                    clanLocationLabel.text = LocalizationManager.Instance.GetLocalizedString(locationGetter.GetLocation(currentClanInfo.Info.LocationID).name);
                }

                // Logos are loaded once through the getter. OnLogosReady then fetches this clan's
                // sprite.
                if (logoGetter.AreLogosReady())
                {
                    OnLogosReady(true);
                }
                else
                {
                    logoGetter.LoadLogos(OnLogosReady);
                }

                
                if (clanMembersProfiles != null && clanMembersProfiles.Count > 0)
                {
                    if (PlayerProfile.Instance.ClanEventHistory == null)
                    {
                        PlayerProfile.Instance.ClanEventHistory = new ClanEventHistoryData();
                    }
                    // The member profiles are passed to the history loader. The history object is
                    // created first if missing, so the loader always has a target.
                    PlayerProfile.Instance.LoadClanEventHistory(false, clanMembersProfiles);

                    ClanEventData foundClanEventData =
                        PlayerProfile.Instance.ClanEventHistory.GetClanEventWhereThereIsSomethingToClaim();
                    if (foundClanEventData != null)
                    {
                        currentEventData = foundClanEventData;
                    }
                    else
                    {
                        currentEventData = PlayerProfile.Instance.ClanEventHistory.GetCurrentClanEvent(true);
                    }
                    Refresh(withRewards);

                }
                else
                {
                    Debug.LogError("ClanEventController::ClanInfoGetCallback - members list is: "+ ((clanMembersProfiles!=null)?clanMembersProfiles.Count.ToString():"NULL"));
                }

            }
            else
            {
                Debug.LogError("ClanEventController::ClanInfoGetCallback - not successfull");
            }


        }

        #endregion

        /// <summary>
        /// Applies the clan's logo sprite to both image fields. Either field may be unset, and a
        /// failed load leaves the previous sprites in place.
        /// </summary>
        private void OnLogosReady(bool _isSuccessful)
        {
            if (!_isSuccessful)
            {
                Debug.LogError("The logos couldn't be loaded from the server!!");
                return;
            }

            logoGetter.GetLogo(currentClanInfo.Info.LogoID, (Sprite _logoSprite) => 
            {
                if (_logoSprite == null)
                {
                    Debug.LogError("The sprite logo couldn't be loaded!");
                    return;
                }

                if (logo != null)
                {
                    logo.sprite = _logoSprite;
                }
                if (clanLogo != null)
                {
                    clanLogo.sprite = _logoSprite;
                }
            });
        }

        /// <summary>
        /// The helpers below read currentEventData. When it is null they log a warning and return a
        /// fallback value.
        /// </summary>
        private bool RidersAssigned()
        {
            if (currentEventData != null)
            {
                return currentEventData.PlayerDataReference.AssignedCyclistsIds!=null && currentEventData.PlayerDataReference.AssignedCyclistsIds.Count > 0;
            }
            Debug.LogWarning("ClanEventController:RidersAssigned - current clan event is null");
            return false;
        }

        private bool IsEventFinished()
        {
            if (currentEventData != null)
            {
                return currentEventData.StaticDataReference.EndTime < ServerTime.Now;
            }
            Debug.LogWarning("ClanEventController:IsEventFinished - current clan event is null");
            return false;
        }

        private bool IsThereRewardToClaim()
        {
            if (currentEventData != null)
            {
                return currentEventData.GetReachedPackName() != null && !currentEventData.RewardClaimed;
            }
            Debug.LogWarning("ClanEventController:IsThereRewardToClaim - current clan event is null");
            return false;
        }

        public DateTime GetEventEndDate()
        {
            if (currentEventData != null)
            {
                return currentEventData.StaticDataReference.EndTime;
            }
            Debug.LogWarning("ClanEventController:GetEventEndDate - current clan event is null");
            // With no event, the end date is fifteen minutes in the past, so any countdown based
            // on it counts as already over.
            return (ServerTime.Now - new TimeSpan(0, 15, 0));
        }

        private bool JoinedClanAfterEventStarted()
        {
            if (currentEventData != null)
            {
                return currentEventData.JoinedClanAfterEventStarted;
            }
            Debug.LogWarning("ClanEventController:JoinedClanAfterEventStarted - current clan event is null");
            // With no event, this counts as a late join, which would lead Refresh to the locked
            // view.
            return true;
        }

        private int GetCurrentClanPoints()
        {
            if (currentEventData != null)
            {
                return currentEventData.CurrentPointsThisEventWholeClan;
            }
            Debug.LogWarning("ClanEventController:GetCurrentClanPoints - current clan event is null");
            // -1 marks the missing event. No real clan point total is negative.
            return -1;
        }

        private bool IsPlayPossible()
        {
            if (currentEventData != null)
            {
                return currentEventData.PlayerDataReference.IsPlayPossible();
            }
            Debug.LogWarning("ClanEventController:IsPlayPossible - current clan event is null");
            return false;
        }

        private bool AreCyclistsAvailable()
        {
            if (currentEventData != null)
            {
                return currentEventData.PlayerDataReference.AreCyclistsAvailable();
            }
            Debug.LogWarning("ClanEventController:AreCyclistsAvailable - current clan event is null");
            return false;
        }

        /// <summary>
        /// Each call sets the overlay directly, and calls are not counted, so any false hides it
        /// even if another request is still running.
        /// </summary>
        private void ShowWaitingForServer(bool show)
        {
            clanScreenReference.ShowWaitingForServerOverlay(show);
        }

        private void LoadCustomImageIfNeeded(string link)
        {
            // Links of three characters or fewer are ignored. The link is recorded before loading,
            // so a link whose load fails is not requested again every tick.
            if (link != null && link.Length > 3 && !link.Equals(loadedCustomImageForEventId))
            {
                loadedCustomImageForEventId = link;
                ClanEventStaticData.LoadImage(customImage, link);
            }
        }

    }

}
