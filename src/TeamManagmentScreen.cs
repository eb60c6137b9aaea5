/*
 * Runs the team-management screen: a paged view with weather, training, bike, actions and staff
 * tabs, plus a row of five upgrade slots that show ongoing upgrades of every kind. Build creates
 * the slots once, builds the bike screen, picks the tab and calls Refresh, which pulls each
 * manager's ongoing-upgrade list and hands the entries out across the slots in a fixed type order.
 * The static TryTo… methods are the entry points for each upgrade type. Each decides between
 * speeding up, silently refusing during the mandatory tutorial, showing a max-level or slot-limit
 * popup, or opening the upgrade popup, whose confirm callback calls the server. Every server
 * callback toggles the waiting overlay and refreshes the screen and top UI, while LateUpdate
 * drains the result-popup queues those callbacks fill and polls the staff-tutorial text box. The
 * static CURRENT_PAGE carries the chosen tab between calls and into GoToCorrectTab.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using TMPro;
using Selrolor.TdF;
using TdF.Player;
using UnityEngine.UI;
using DG.Tweening;

public class TeamManagmentScreen : AbstractScreen
{
    /// <summary>
    /// Overlay object whose active state is the screen's only busy flag; IsWaitingForServer reads
    /// it and ShowWaitingForServer writes it, and every server call in the static methods sets it
    /// before the request and clears it in the callbacks.
    /// </summary>
    [SerializeField]
    GameObject waitingForServer;
    /// <summary>
    /// Instantiated five times by Build under upgradeSlotsParent; the prefab must carry an
    /// UpgradeSlot component, since GetComponent's result is used without a null check.
    /// </summary>
    [SerializeField]
    GameObject upgradeSlotPrefab;
    [SerializeField]
    Transform upgradeSlotsParent;

    /// <summary>
    /// Static, so it is shared by every instance and keeps its value between screen visits; holds a
    /// TeamPage value cast to int and passed to TeamPageView.GoTo, starting on TRAINING (1).
    /// </summary>
    public static int CURRENT_PAGE = (int)TeamPage.TRAINING;

    /// <summary>
    /// Filled once by Build; list order is the slot order used by Refresh when it hands out
    /// upgrades, with slot i showing the i-th entry of the combined ongoing list.
    /// </summary>
    private List<UpgradeSlot> slots = new List<UpgradeSlot>();

    public StaffLevelingController StaffLevelingController;
    public ActionsLevelingController ActionsLevelingController;
    public TrainingController trainingController;
    public BikeScreen BikeScreen;
    public WeatherTabController WeatherController;
    public PageView TeamPageView;
    public AbstractOutgameTutorialScenario Tutorial;

    [SerializeField]
    GameObject staffNotificationParent;
    [SerializeField]
    TextMeshProUGUI staffNotificationLabel;
    [SerializeField]
    GameObject boostersNotificationParent;
    [SerializeField]
    TextMeshProUGUI boostersNotificationLabel;
    [SerializeField]
    GameObject actionsNotificationParent;
    [SerializeField]
    TextMeshProUGUI actionsNotificationLabel;
    [SerializeField]
    GameObject trainingsNotificationParent;
    [SerializeField]
    TextMeshProUGUI trainingsNotificationLabel;
    [SerializeField]
    GameObject bikesNotificationParent;
    [SerializeField]
    TextMeshProUGUI bikesNotificationLabel;
    [SerializeField]
    GameObject weatherNotificationParent;
    [SerializeField]
    TextMeshProUGUI weatherNotificationLabel;
    [SerializeField]
    GameObject bikeTabGlowing;
    [SerializeField]
    TutorialTextBox tutorialTextBox;

    /// <summary>
    /// Countdown in unscaled seconds, so the tutorial check keeps running when Time.timeScale is 0;
    /// LateUpdate re-arms it to 0.5 each time it reaches zero, giving roughly two checks per
    /// second.
    /// </summary>
    private float tutorialUpdateTimer = 0.5f;

    /// <summary>
    /// Values are page indices of TeamPageView: WEATHER 0, TRAINING 1, BIKE 2, ACTIONS 3, STAFF 4;
    /// reordering them changes which page each GoTo…Tab method opens and what IsOnStaffTab and
    /// IsOnActionsTab report.
    /// </summary>
    private enum TeamPage
    {
        WEATHER = 0,
        TRAINING,
        BIKE,
        ACTIONS,
        STAFF
    }

    /// <summary>
    /// Returns at once when the inherited built flag is already set, so none of the setup below
    /// runs twice through this guard.
    /// </summary>
    public override void Build()
    {
        if (built)
        {
            return;
        }
        base.Build();

        // Slots are created only while the list is empty, so reaching this code again never adds a
        // second row of slots.
        if (slots.Count <= 0)
        {
            for (int i = 0; i < 5; i++)
            {
                GameObject slot = GameObject.Instantiate(upgradeSlotPrefab, upgradeSlotsParent);
                // The scale is reset to one after parenting under upgradeSlotsParent.
                slot.transform.localScale = Vector3.one;
                UpgradeSlot upgradeSlot = slot.GetComponent<UpgradeSlot>();
                // Each slot gets UpgradeSlotSelected as its tap handler, this screen's Refresh as
                // its refresh callback, and the static data for its 1-based slot number, so i =
                // 0..4 requests slots 1..5.
                upgradeSlot.Setup(UpgradeSlotSelected, Refresh, Singleton<GenericUpgradeManager>.Instance.GetUpgradeSlotStaticData(i + 1));
                slots.Add(upgradeSlot);
            }
        }

        global::Controller.Instance.InitCheck();
        BikeScreen.Build();
        // Picks the tab before the page-change callback is hooked up; GoToCorrectTab can also
        // switch to the staff tab when the staff tutorial is due.
        GoToCorrectTab();
        // Plain assignment, so any earlier PageChangedCallback on the page view is replaced rather
        // than added to.
        TeamPageView.PageChangedCallback = UpdateNotifications;
        // Runs last, after the slots exist and BikeScreen.Build has run, so the slot hand-out
        // below sees all five slots.
        Refresh();
    }

    /// <summary>
    /// Runs every frame: first drains the result-popup queues, then keeps the bike-tab glow and the
    /// staff-tutorial text box in step with the current UI state.
    /// </summary>
    private void LateUpdate()
    {
        CheckIfAnyPopupsToShow();

        // While OUTGAME_TUTORIAL_IV is set, the bike-tab glow is on only while the bike screen
        // isn't active in the hierarchy, so it stays lit until the player opens that page.
        if (TutorialController.OUTGAME_TUTORIAL_IV && bikeTabGlowing != null)
        {
            bikeTabGlowing.SetActive(!BikeScreen.gameObject.activeInHierarchy);
        }

        // Only the countdown runs on most frames; the tutorial lookup below runs once per 0.5 s of
        // unscaled time.
        if (tutorialUpdateTimer > 0)
        {
            tutorialUpdateTimer -= Time.unscaledDeltaTime;
            if (tutorialUpdateTimer <= 0)
            {
                tutorialUpdateTimer = 0.5f;
                if (tutorialTextBox != null)
                {
                    TutorialData td = global::Tutorial.TutorialController.Instance.CurrentTutorialData;
                    // With a STAFF tutorial current, the box is set up from its data and
                    // Hide(true) is called; Hide(false) follows when the upgrade popup is open but
                    // not showing for the staff manager, or when no popup is open and the staff
                    // tab isn't current. Any other tutorial, or none, always gets Hide(false).
                    if (td != null && td.StaticData.TutorialType == TutorialType.STAFF)
                    {
                        tutorialTextBox.Setup(td);
                        tutorialTextBox.Hide(true);

                        if (ScreenManager.Instance.UpgradePopup != null && ScreenManager.Instance.UpgradePopup.gameObject.activeSelf)
                        {
                            if (!ScreenManager.Instance.UpgradePopup.IsShowingForStaffManager())
                            {
                                tutorialTextBox.Hide(false);
                            }
                        }
                        else if (!IsOnStaffTab())
                        {
                            tutorialTextBox.Hide(false);
                        }
                    }
                    else
                    {
                        tutorialTextBox.Hide(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Re-selects the tab on every transition in, so a CURRENT_PAGE change made while the screen
    /// was away, or a newly due staff tutorial, takes effect.
    /// </summary>
    public override void TransitionIn()
    {
        base.TransitionIn();
        GoToCorrectTab();
    }

    /// <summary>
    /// Each GoTo…Tab method only sets CURRENT_PAGE and calls GoToCorrectTab, which can still
    /// override the choice with STAFF when the staff tutorial is triggered.
    /// </summary>
    public void GoToBikeTab()
    {
        CURRENT_PAGE = (int)TeamPage.BIKE;
        GoToCorrectTab();
    }

    public void GoToTrainingTab()
    {
        CURRENT_PAGE = (int)TeamPage.TRAINING;
        GoToCorrectTab();
    }

    public void GoToActionsTab()
    {
        CURRENT_PAGE = (int)TeamPage.ACTIONS;
        GoToCorrectTab();
    }

    public void GoToStaffTab()
    {
        CURRENT_PAGE = (int)TeamPage.STAFF;
        GoToCorrectTab();
    }

    public void GoToWeatherTab()
    {
        CURRENT_PAGE = (int)TeamPage.WEATHER;
        GoToCorrectTab();
    }

    /// <summary>
    /// Returns true only when staff is available and no staff upgrade is done or in progress, and a
    /// STAFF tutorial is either already current or is found unfinished and made current here. The
    /// parameter isn't read in the body.
    /// </summary>
    public static bool TriggerStaffTutorialIfNeeded(bool fromLevelUpPopup = false)
    {
        // Either a finished or a running staff upgrade counts as having used staff, which keeps
        // the tutorial from being started again.
        bool anyStaffDone = Selrolor.TdF.ServiceLocator.Instance.Staff.AnyUpgradeDone()
            || Selrolor.TdF.ServiceLocator.Instance.Staff.AnyUpgradeInProgress();

        if (PlayerInventory.IsStaffAvailable() && !anyStaffDone)
        {
            // An already current STAFF tutorial returns true without touching the tutorial
            // controller.
            if (global::Tutorial.TutorialController.Instance.CurrentTutorialData != null
                && global::Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType == TutorialType.STAFF)
            {
                return true;
            }

            if (global::Tutorial.TutorialController.Instance.CurrentTutorialData == null
                || global::Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType != TutorialType.STAFF)
            {
                // A null result means no unfinished staff tutorial exists, and the method falls
                // through to false.
                TutorialData td = GameDataManager.Instance.TutorialState.GetTutorialOfTypeIfNotFinished(TutorialType.STAFF);
                if (td != null)
                {
                    // Side effect: the found tutorial becomes the controller's current one, which
                    // LateUpdate then picks up for the text box.
                    global::Tutorial.TutorialController.Instance.SetCurrentTutorial(td);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// A staff-tutorial override is written into the static CURRENT_PAGE, so it persists and later
    /// calls open the staff tab as well.
    /// </summary>
    public void GoToCorrectTab()
    {
        if (TriggerStaffTutorialIfNeeded(false))
        {
            CURRENT_PAGE = (int)TeamPage.STAFF;
        }

        TeamPageView.GoTo(CURRENT_PAGE);
        UpdateNotifications();
    }

    /// <summary>
    /// Compares the page view's current content id with STAFF (4); LateUpdate uses it to decide the
    /// tutorial text box's Hide call.
    /// </summary>
    public bool IsOnStaffTab()
    {
        return TeamPageView.GetCurrentContentId() == (int)TeamPage.STAFF;
    }

    public bool IsOnActionsTab()
    {
        return TeamPageView.GetCurrentContentId() == (int)TeamPage.ACTIONS;
    }

    /// <summary>
    /// Disable runs before the base method finishes the transition.
    /// </summary>
    public override void endTransitionOut()
    {
        Disable();
        base.endTransitionOut();
    }

    /// <summary>
    /// Activates the screen and invokes the callback right away; a null callback throws
    /// NullReferenceException.
    /// </summary>
    public override void startLoad(Action callback)
    {
        gameObject.SetActive(true);
        callback();
    }

    /// <summary>
    /// Linear search over the page view's content list, matching labels with case-sensitive ordinal
    /// string equality; the first match wins. When no tab matches, the result is Vector3.zero with
    /// a width of 0.
    /// </summary>
    public Vector3 GetPositionOfTab(string tabLabel, out float widthOfRectangle)
    {
        widthOfRectangle = 0f;
        for (int i = 0; i < TeamPageView.contentList.Count; i++)
        {
            if (TeamPageView.contentList[i].label.Equals(tabLabel))
            {
                // The button writes the width through the out parameter, replacing the 0 set
                // above.
                return TeamPageView.contentList[i].twoStatesButton.GetButtonPosition(out widthOfRectangle);
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Delegates to the training controller; with no controller it returns Vector3.zero and a width
    /// of 0.
    /// </summary>
    public Vector3 GetPositionOfCyclistInTraining(out float widthOfRectangle, CyclistStaticData csd)
    {
        widthOfRectangle = 0f;
        if (trainingController != null)
        {
            return trainingController.GetPositionOfCyclist(csd, out widthOfRectangle);
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Both BikeScreen and its upgrades controller must be present; otherwise the result is
    /// Vector3.zero and a width of 0.
    /// </summary>
    public Vector3 GetPositionOfCyclistInBike(out float widthOfRectangle, CyclistStaticData csd)
    {
        widthOfRectangle = 0f;
        if (BikeScreen != null && BikeScreen.bikeUpgradesManagementController != null)
        {
            return BikeScreen.bikeUpgradesManagementController.GetPositionOfCyclist(csd, out widthOfRectangle);
        }
        return Vector3.zero;
    }

    private void UpdateNotifications()
    {
    }

    public bool IsWaitingForServer()
    {
        // Reads activeSelf, the overlay's own flag, so it reports true even while a parent object
        // is hidden.
        return waitingForServer.activeSelf;
    }

    public void ShowWaitingForServer(bool show = true)
    {
        waitingForServer.SetActive(show);
    }

    /// <summary>
    /// Refreshes the sub-controllers and each slot's own state first, then reassigns the slots'
    /// upgrade contents from the managers' current ongoing lists.
    /// </summary>
    public void Refresh()
    {
        WeatherController.Refresh();
        StaffLevelingController.Refresh();
        ActionsLevelingController.Refresh();
        trainingController.Refresh();
        BikeScreen.Refresh();
        for (int i = 0; i < slots.Count; i++)
        {
            slots[i].Refresh();
        }

        // Lists are fetched fresh on every call; any of them may be null, and every use below
        // checks for that.
        List<BikeUpgradeData> bikesUpgrading = BikeManager.Instance.GetOngoingUpgrades();
        List<TrainingState> currentTrainings = TrainingManager.Instance.GetCurrentTrainings();
        List<ActionLevelingData> actionsUpgrading = ActionsLevelingManager.Instance.GetOngoingUpgrades();
        List<StaffLevelingData> staffUpgrading = ServiceLocator.Instance.Staff.GetOngoingUpgrades();
        List<WeatherLevelingData> weatherUpgrading = ServiceLocator.Instance.Weather.GetOngoingUpgrades();

        // Only for outgame tutorial
        if (TutorialController.OUTGAME_TUTORIAL_III)
        {
            // While the third outgame tutorial blocks a UI, that type's list is treated as null,
            // so its count is 0 and later types move into the freed slots.
            if (ThirdOutgameTutorialScenario.BLOCK_TRAINING_UIS)
            {
                currentTrainings = null;
            }
            if (ThirdOutgameTutorialScenario.BLOCK_BIKE_UPGRADE_UIS)
            {
                bikesUpgrading = null;
            }
            if (ThirdOutgameTutorialScenario.BLOCK_ACTION_UPGRADE_UIS)
            {
                actionsUpgrading = null;
            }
        }

        // These counts are the offsets of each type's block in the combined order bike, training,
        // action, staff, weather.
        int bikeUpgradesBefore = bikesUpgrading != null ? bikesUpgrading.Count : 0;
        int currentTrainingsBefore = currentTrainings != null ? currentTrainings.Count : 0;
        int actionUpgradesBefore = actionsUpgrading != null ? actionsUpgrading.Count : 0;
        int staffUpgradesBefore = staffUpgrading != null ? staffUpgrading.Count : 0;
        int weatherUpgradesBefore = weatherUpgrading != null ? weatherUpgrading.Count : 0;

        // Slots are shared by all upgrade types - they can all appear in the team management screen
        for (int i = 0; i < slots.Count; i++)
        {
            int slotIndex = i;
            int trainingSlotIndex = i - bikeUpgradesBefore;
            int actionSlotIndex = i - bikeUpgradesBefore - currentTrainingsBefore;
            int staffSlotIndex = i - bikeUpgradesBefore - currentTrainingsBefore - actionUpgradesBefore;
            int weatherSlotIndex = i - bikeUpgradesBefore - currentTrainingsBefore - actionUpgradesBefore - staffUpgradesBefore;

            // Each index is checked against both the list count and zero; since the offsets stack
            // up, at most one of the five arguments is non-null for a given slot, and it is null
            // for all of them once the lists run out.
            slots[i].Refresh(
                bikesUpgrading != null && bikesUpgrading.Count > slotIndex && slotIndex >= 0 ? bikesUpgrading[slotIndex] : null,
                currentTrainings != null && currentTrainings.Count > trainingSlotIndex && trainingSlotIndex >= 0 ? currentTrainings[trainingSlotIndex] : null,
                actionsUpgrading != null && actionsUpgrading.Count > actionSlotIndex && actionSlotIndex >= 0 ? actionsUpgrading[actionSlotIndex] : null,
                staffUpgrading != null && staffUpgrading.Count > staffSlotIndex && staffSlotIndex >= 0 ? staffUpgrading[staffSlotIndex] : null,
                weatherUpgrading != null && weatherUpgrading.Count > weatherSlotIndex && weatherSlotIndex >= 0 ? weatherUpgrading[weatherSlotIndex] : null
                );
        }
    }

    /// <summary>
    /// Acts only outside the mandatory tutorial and only for the first locked slot. With 2 slots
    /// unlocked, tapping slot number 3 (index 2) opens the slot popup, while slots 4 and 5 do
    /// nothing here.
    /// </summary>
    private void UpgradeSlotSelected(UpgradeSlot slot)
    {
        if (!TutorialController.IsMandatoryTutorialInProgress())
        {
            int unlockedSlots = PlayerInventory.Instance.GetAmountOfUnlockedUpgradeSlots();
            // GetIndex is 0-based, and the unlocked count is compared in 1-based terms.
            int slotNum = slot.GetIndex() + 1; // 1-based index
            if (slotNum == unlockedSlots + 1)
            {
                ShowNotEnoughUpgradeSlotsPopup(slotNum);
            }
        }
    }

    /// <summary>
    /// Branch order matters: an existing bike upgrade is sped up; otherwise the call is dropped
    /// during the mandatory tutorial once any bike upgrade exists; then the shared slot limit is
    /// checked; and only then is the upgrade popup opened for the cyclist. Of the parameters, only
    /// currentBikeUpgradeData and cyclistData are read.
    /// </summary>
    public static void TryToUpgradeBike(BikeUpgradeData currentBikeUpgradeData = null, CyclistData cyclistData = null,
        int cyclistId = 0, TdF.ResourcesManagement.BikePartItem partItem = null, Action callback = null)
    {
        if (currentBikeUpgradeData != null)
        {
            // The sound is chosen before the request: a speed-up sound while time remains, a plain
            // select sound when the upgrade is already finished and is only being collected.
            if (currentBikeUpgradeData.RemainingTimeInSeconds > 0)
            {
                Singleton<SoundManager>.Instance.PlaySound("TRAINING_SPEEDUP", false);
            }
            else
            {
                Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
            }

            // On success, the top UI and this screen are refreshed and the upgrade popup is shown
            // for the cyclist found by id, displaying the part being granted.
            BikeManager.Instance.SpeedUpBikeUpgrade(currentBikeUpgradeData, () =>
            {
                ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();

                CyclistData cyclistDataUpgrade = new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == currentBikeUpgradeData.GetCyclistId()), null);
                ScreenManager.Instance.UpgradePopup.confirmCallback = () => { };
                ScreenManager.Instance.UpgradePopup.SetDataForBike(cyclistDataUpgrade, true, false, null, currentBikeUpgradeData.BikePartToBeGranted);
                ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.UpgradePopup);

                // Achievements fire only when the overall level equals exactly 3, 5 or 10 after
                // the speed-up, so a level that passes one of these values some other way isn't
                // reported here.
                int totalLevel = cyclistDataUpgrade != null && cyclistDataUpgrade.BikeData != null ? cyclistDataUpgrade.BikeData.GetOverallUpgradesLevel() : 0;
                if (totalLevel == 3)
                {
                    Singleton<SocialManager>.Instance.ReportAchievement(ChallengeType.BIKE_UPGRADED_TO_LEVEL_3);
                }
                if (totalLevel == 5)
                {
                    Singleton<SocialManager>.Instance.ReportAchievement(ChallengeType.BIKE_UPGRADED_TO_LEVEL_5);
                }
                if (totalLevel == 10)
                {
                    Singleton<SocialManager>.Instance.ReportAchievement(ChallengeType.BIKE_UPGRADED_TO_LEVEL_10);
                }
            }, true, false);
        }
        else if (TutorialController.IsMandatoryTutorialInProgress() && (BikeManager.Instance.AnyUpgradeDone() || BikeManager.Instance.AnyUpgradesInProgress()))
        {
            return;
        }
        else if (!TutorialController.IsMandatoryTutorialInProgress() && Singleton<GenericUpgradeManager>.Instance.GetAmountOfOngoingUpgrades() >= PlayerInventory.Instance.GetAmountOfUnlockedUpgradeSlots())
        {
            ShowNotEnoughUpgradeSlotsPopup(PlayerInventory.Instance.GetAmountOfUnlockedUpgradeSlots() + 1);
        }
        else if (cyclistData != null)
        {
            bool haveMaxUpgrades = BikeManager.Instance.DoesBikeHaveMaxLevel(cyclistData.BikeData);
            ScreenManager.Instance.UpgradePopup.confirmCallback = () => { };
            // Opens the popup in the not-in-progress state with FRAME preselected and
            // BikeUpgradeSelectedCallback as the handler for the player's choice.
            ScreenManager.Instance.UpgradePopup.SetDataForBike(cyclistData, false, haveMaxUpgrades, BikeUpgradeSelectedCallback, BikePartType.FRAME);
            ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.UpgradePopup);
        }
    }

    /// <summary>
    /// Handles a part chosen in the bike popup. If it can't be bought, the player is sent to a
    /// shortage modal; if the upgrade requirements are met, the server upgrade starts. If neither
    /// holds, nothing happens and the popup stays open.
    /// </summary>
    private static void BikeUpgradeSelectedCallback(CyclistData cyclistData, TdF.ResourcesManagement.BikePartItem partItem, Action callback)
    {
        if (cyclistData != null && !BikeManager.Instance.IsUpgradePurchasable(cyclistData.BikeData, partItem))
        {
            ScreenManager.Instance.UpgradePopup.Close();
            // The modal type depends on whether the player already holds enough parts for the
            // upgrade of the next part of the same type and level: enough gives UPGRADE_PART,
            // otherwise UPGRADE_PARTS_MULTI.
            TdF.ResourcesManagement.BikePartItem nextPart = GameDataManager.Instance.BikeStaticData.GetNextPart(partItem.Type, partItem.Level);
            bool haveEnoughPartsAlready = PlayerInventory.Instance.HasEnoughtBikePartsForUpgrade(
                BikeManager.Instance.FindBikeUpgradeFromBikePart(nextPart));
            ScreenManager.Instance.NotEnoughCashModal.SetModalType(
                haveEnoughPartsAlready ? NotEnoughCashModalController.CashModalType.UPGRADE_PART : NotEnoughCashModalController.CashModalType.UPGRADE_PARTS_MULTI, true);
            ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
        }
        else if (cyclistData != null && BikeManager.Instance.AreUpgradeRequirementsMet(cyclistData))
        {
            // The popup is closed and the overlay shown before the request, so the player can't
            // pick again while it runs.
            ScreenManager.Instance.UpgradePopup.Close();
            ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(true);

            // The cyclist's item label is derived from the static cyclist id. Only a success
            // callback is passed, and the optional caller callback runs last in it, after the
            // overlay is cleared and the screen refreshed.
            BikeManager.Instance.UpgradeBikeForCyclist(
                BikeManager.GetCyclistItemLabelFromCyclistId(cyclistData.StaticData.CyclistId), partItem, () =>
                {
                    Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                    ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                    ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                    ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                    if (callback != null)
                    {
                        callback();
                    }
                }, false);
        }
    }

    /// <summary>
    /// With current training data: a finished training (remaining ≤ 0) is collected and one with
    /// more than 2 seconds left is sped up, so a remaining time of, say, 1.5 s does nothing.
    /// Without it, the cyclist is checked for max level, the tutorial gate, the slot limit and then
    /// the training popup, in that order.
    /// </summary>
    public static void TryToTrainCyclist(TrainingState currentTrainingData = null, CyclistData cyclistData = null)
    {
        if (currentTrainingData != null)
        {
            if (currentTrainingData.RemainingTimeInSeconds <= 0)
            {
                ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(true);
                // The cyclist id is copied to a local before the request, and the success callback
                // uses it to look up the static data.
                int completedCyclistId = currentTrainingData.CyclistId;
                TrainingManager.Instance.FinishTraining(completedCyclistId, () =>
                {
                    Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);

                    CyclistStaticData csd = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == completedCyclistId);
                    CyclistData cyclistDataTraining = new CyclistData(csd, null);
                    // Queued in the normal training queue, which CheckIfAnyPopupsToShow shows only
                    // after the speed-up queue is empty.
                    TrainingManager.Instance.TrainingPopupsQueue.Add(cyclistDataTraining);
                    ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                    ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                    ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                }, (ex) =>
                {
                    ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                    ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                    ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                    (ScreenManager.Instance as TDFScreenManager).ShowServerErrorPopup();
                    Debug.LogError("TryToTrainCyclist - error: " + (ex != null ? ex.ToString() : "(exception is null)"));
                }
                , true, 1);
            }
            else if (currentTrainingData.RemainingTimeInSeconds > 2)
            {
                // When the speed-up can't be afforded, the CASH shortage modal opens and no
                // request is made.
                if (!TrainingManager.Instance.CanSpeedUpCyclistById(currentTrainingData.CyclistId))
                {
                    ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH, true);
                    ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
                }
                else
                {
                    ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(true);
                    int cyclistId = currentTrainingData.CyclistId;
                    TrainingManager.Instance.SpeedUpTraining(cyclistId, () =>
                   {
                       Singleton<SoundManager>.Instance.PlaySound("TRAINING_SPEEDUP", false);

                       CyclistStaticData csd = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == cyclistId);
                       CyclistData cyclistDataTraining = new CyclistData(csd, null);
                       // The speed-up queue is drained first by CheckIfAnyPopupsToShow.
                       TrainingManager.Instance.TrainingPopupsQueueFromSpeedUp.Add(cyclistDataTraining);
                       ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                       ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                       ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                   }, (ex) =>
                   {
                       ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                       ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                       ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                       (ScreenManager.Instance as TDFScreenManager).ShowServerErrorPopup();
                       Debug.LogError("TryToTrainCyclist - error: " + (ex != null ? ex.ToString() : "(exception is null)"));
                   }
                    );
                }
            }
        }
        else if (cyclistData != null && TrainingManager.Instance.MaxLevelOfTrainingForLeague(cyclistData.StaticData.LeagueLevel) <= cyclistData.TrainingData.CardLevel)
        {
            ScreenManager.Instance.UpgradePopup.confirmCallback = () => ScreenManager.Instance.UpgradePopup.Close();
            ScreenManager.Instance.UpgradePopup.SetDataForTraining(cyclistData, true, true);
            ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.UpgradePopup);
        }
        else if (TutorialController.IsMandatoryTutorialInProgress() && (TrainingManager.Instance.AnyTrainingDone() || TrainingManager.Instance.AnyTrainingsInProgress()))
        {
            return;
        }
        else if (!TutorialController.IsMandatoryTutorialInProgress() && Singleton<GenericUpgradeManager>.Instance.GetAmountOfOngoingUpgrades() >= PlayerInventory.Instance.GetAmountOfUnlockedUpgradeSlots())
        {
            ShowNotEnoughUpgradeSlotsPopup(PlayerInventory.Instance.GetAmountOfUnlockedUpgradeSlots() + 1);
        }
        else if (cyclistData != null)
        {
            // Resources are checked when the player confirms, not when the popup opens, so a
            // balance spent in between still lands on the COIN modal.
            ScreenManager.Instance.UpgradePopup.confirmCallback = () =>
            {
                if (cyclistData != null && !TrainingManager.Instance.HaveEnoughResourcesToTrainCyclist(cyclistData))
                {
                    ScreenManager.Instance.UpgradePopup.Close();
                    ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN, true);
                    ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
                }
                else
                {
                    ScreenManager.Instance.UpgradePopup.Close();
                    ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(true);
                    // The popup is closed and the overlay shown before TrainCyclist is called;
                    // both callbacks clear the overlay and refresh, and the error path also shows
                    // the server-error popup and logs the exception.
                    TrainingManager.Instance.TrainCyclist(cyclistData.StaticData, 1, () =>
                    {
                        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                        ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                        ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                        ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                    }, (ex) =>
                    {
                        ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                        ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                        ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                        (ScreenManager.Instance as TDFScreenManager).ShowServerErrorPopup();
                        Debug.LogError("TryToTrainCyclist - error: " + (ex != null ? ex.ToString() : "(exception is null)"));
                    });
                }
            };
            ScreenManager.Instance.UpgradePopup.SetDataForTraining(cyclistData, false, false);
            ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.UpgradePopup);
        }
    }

    /// <summary>
    /// Staff counterpart of the training flow: speed-up for a running upgrade, tutorial gate,
    /// max-level info, slot limit, then the upgrade popup with a soft-currency check on confirm.
    /// </summary>
    public static void TryToUpgradeStaff(StaffLevelingData currentStaffUpgradeData)
    {
        bool isOngoingStaffTutorial = false;
        // The staff tutorial counts as ongoing only up to step 3; while it is ongoing, the slot
        // limit and the soft-currency check below are skipped.
        if (global::Tutorial.TutorialController.Instance.CurrentTutorialData != null
            && global::Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType == TutorialType.STAFF
            && !(global::Tutorial.TutorialController.Instance.CurrentTutorialData.CurrentStep > 3))
        {
            isOngoingStaffTutorial = true;
        }

        // A level that differs from the target level means an upgrade is running, so this branch
        // speeds it up instead of starting a new one.
        if (currentStaffUpgradeData != null && currentStaffUpgradeData.Level != currentStaffUpgradeData.TargetLevel)
        {
            int SpeedUpBuildingsHardCurrency = currentStaffUpgradeData.GetSpeedUpCost();
            // A speed-up cost of 0 passes this check, still goes through SpeedUpUpgrade, and plays
            // the select sound rather than the speed-up sound.
            if (PlayerInventory.Instance.HardCurrencyAmount < SpeedUpBuildingsHardCurrency)
            {
                ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH, true);
                ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
            }
            else
            {
                ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(true);
                int targetLevel = currentStaffUpgradeData != null ? currentStaffUpgradeData.TargetLevel : 0;

                ServiceLocator.Instance.Staff.SpeedUpUpgrade(currentStaffUpgradeData,
                     () =>
                     {
                         if (SpeedUpBuildingsHardCurrency > 0)
                         {
                             Singleton<SoundManager>.Instance.PlaySound("TRAINING_SPEEDUP", false);
                         }
                         else
                         {
                             Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                         }

                         // The finished upgrade is queued for CheckIfAnyPopupsToShow, which shows
                         // it once no upgrade popup is active.
                         Selrolor.TdF.ServiceLocator.Instance.Staff.AddToUpgradePopupsQueue(currentStaffUpgradeData);
                         ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                         ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                         ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                     },
                     (ex) =>
                     {
                         ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                         ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                         ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                         (ScreenManager.Instance as TDFScreenManager).ShowServerErrorPopup();
                         Debug.LogError("TryToUpgradeStaff - error: " + (ex != null ? ex.ToString() : "(exception is null)"));
                     }
                     , fromSpeedUp: true
                     );
            }
        }
        else if (TutorialController.IsMandatoryTutorialInProgress() && (ServiceLocator.Instance.Staff.AnyUpgradeDone() || ServiceLocator.Instance.Staff.AnyUpgradeInProgress()))
        {
            return;
        }
        else if (ServiceLocator.Instance.Staff.IsStaffAtMaxLevel(currentStaffUpgradeData))
        {
            ScreenManager.Instance.UpgradePopup.confirmCallback = () => { };
            ScreenManager.Instance.UpgradePopup.SetDataForStaff(currentStaffUpgradeData, true, true);
            ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.UpgradePopup);
        }
        else if (!isOngoingStaffTutorial && Singleton<GenericUpgradeManager>.Instance.GetAmountOfOngoingUpgrades() >= PlayerInventory.Instance.GetAmountOfUnlockedUpgradeSlots())
        {
            ShowNotEnoughUpgradeSlotsPopup(PlayerInventory.Instance.GetAmountOfUnlockedUpgradeSlots() + 1);
        }
        else
        {
            ScreenManager.Instance.UpgradePopup.confirmCallback = () =>
            {
                // A null next level skips the soft-currency check and the upgrade request is still
                // sent.
                StaffLevelStaticData nextLevel = currentStaffUpgradeData.GetNextLevelStaticDataAllowNull();
                if (!isOngoingStaffTutorial && nextLevel != null && PlayerInventory.Instance.SoftCurrencyAmount < nextLevel.PriceSoft)
                {
                    ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN, true);
                    ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
                }
                else
                {
                    ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(true);
                    // In this path the screen is refreshed before the overlay is hidden, the
                    // reverse of the speed-up callbacks above.
                    Singleton<Selrolor.TdF.ServiceLocator>.Instance.Staff.UpgradeStaff(currentStaffUpgradeData, () =>
                        {
                            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                            ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                            ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                            ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                        }, (ex) =>
                        {
                            ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                            ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                            ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                            (ScreenManager.Instance as TDFScreenManager).ShowServerErrorPopup();
                            Debug.LogError("TryToUpgradeStaff - error: " + (ex != null ? ex.ToString() : "(exception is null)"));
                        });
                }
            };
            ScreenManager.Instance.UpgradePopup.SetDataForStaff(currentStaffUpgradeData, false, false);
            ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.UpgradePopup);
        }
    }

    /// <summary>
    /// Weather counterpart of TryToUpgradeStaff with the same branch order: speed-up, tutorial
    /// gate, max-level info, slot limit, then the upgrade popup.
    /// </summary>
    public static void TryToUpgradeWeather(WeatherLevelingData currentUpgradeData)
    {
        bool isOngoingWeatherTutorial = false;

        // Level differing from target level marks a running upgrade, which is sped up here.
        if (currentUpgradeData != null && currentUpgradeData.Level != currentUpgradeData.TargetLevel)
        {
            int SpeedUpBuildingsHardCurrency = currentUpgradeData.GetSpeedUpCost();
            // The hard-currency balance must cover the speed-up cost; a cost of 0 always passes
            // and plays the select sound on success.
            if (PlayerInventory.Instance.HardCurrencyAmount < SpeedUpBuildingsHardCurrency)
            {
                ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH, true);
                ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
            }
            else
            {
                ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(true);
                int targetLevel = currentUpgradeData != null ? currentUpgradeData.TargetLevel : 0;

                ServiceLocator.Instance.Weather.SpeedUpUpgrade(currentUpgradeData,
                     () =>
                     {
                         if (SpeedUpBuildingsHardCurrency > 0)
                         {
                             Singleton<SoundManager>.Instance.PlaySound("TRAINING_SPEEDUP", false);
                         }
                         else
                         {
                             Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                         }

                         // The completed upgrade is queued for CheckIfAnyPopupsToShow, where
                         // weather entries are taken first of all queues.
                         Selrolor.TdF.ServiceLocator.Instance.Weather.AddToUpgradePopupsQueue(currentUpgradeData);
                         ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                         ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                         ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                     },
                     (ex) =>
                     {
                         ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                         ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                         ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                         (ScreenManager.Instance as TDFScreenManager).ShowServerErrorPopup();
                         Debug.LogError("TryToUpgradeWeather - error: " + (ex != null ? ex.ToString() : "(exception is null)"));
                     }
                     , fromSpeedUp: true
                     );
            }
        }
        else if (TutorialController.IsMandatoryTutorialInProgress() && (ServiceLocator.Instance.Weather.AnyUpgradeDone() || ServiceLocator.Instance.Weather.AnyUpgradeInProgress()))
        {
            return;
        }
        else if (ServiceLocator.Instance.Weather.IsAtMaxLevel(currentUpgradeData))
        {
            ScreenManager.Instance.UpgradePopup.confirmCallback = () => { };
            ScreenManager.Instance.UpgradePopup.SetDataForWeather(currentUpgradeData, true, true);
            ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.UpgradePopup);
        }
        else if (!isOngoingWeatherTutorial && Singleton<GenericUpgradeManager>.Instance.GetAmountOfOngoingUpgrades() >= PlayerInventory.Instance.GetAmountOfUnlockedUpgradeSlots())
        {
            ShowNotEnoughUpgradeSlotsPopup(PlayerInventory.Instance.GetAmountOfUnlockedUpgradeSlots() + 1);
        }
        else
        {
            ScreenManager.Instance.UpgradePopup.confirmCallback = () =>
            {
                // A null next level skips the soft-currency check and sends the upgrade request
                // anyway.
                WeatherLevelStaticData nextLevel = currentUpgradeData.GetNextLevelStaticDataAllowNull();
                if (!isOngoingWeatherTutorial && nextLevel != null && PlayerInventory.Instance.SoftCurrencyAmount < nextLevel.PriceSoft)
                {
                    ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN, true);
                    ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
                }
                else
                {
                    ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(true);
                    Singleton<Selrolor.TdF.ServiceLocator>.Instance.Weather.Upgrade(currentUpgradeData, () =>
                    {
                        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                        ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                        ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                        ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                    }, (ex) =>
                    {
                        ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                        ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                        ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                        (ScreenManager.Instance as TDFScreenManager).ShowServerErrorPopup();
                        Debug.LogError("TryToUpgradeWeather - error: " + (ex != null ? ex.ToString() : "(exception is null)"));
                    });
                }
            };
            ScreenManager.Instance.UpgradePopup.SetDataForWeather(currentUpgradeData, false, false);
            ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.UpgradePopup);
        }
    }

    /// <summary>
    /// Actions counterpart of the staff and weather flows; the slot limit is waived only while the
    /// mandatory tutorial runs, and the soft-currency check on confirm always applies.
    /// </summary>
    public static void TryToUpgradeAction(ActionLevelingData currentActionUpgradeData)
    {
        // Level differing from target level marks a running upgrade, which is sped up here.
        if (currentActionUpgradeData != null && currentActionUpgradeData.Level != currentActionUpgradeData.TargetLevel)
        {
            int SpeedUpBuildingsHardCurrency = currentActionUpgradeData.GetSpeedUpCost();
            if (PlayerInventory.Instance.HardCurrencyAmount < SpeedUpBuildingsHardCurrency)
            {
                ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH, true);
                ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
            }
            else
            {
                ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(true);
                // The target level is read before the request, so the achievement check below uses
                // the level the upgrade was heading to.
                int targetLevel = currentActionUpgradeData != null ? currentActionUpgradeData.TargetLevel : 0;
                Singleton<Selrolor.TdF.ActionsLevelingManager>.Instance.SpeedUpUpgrade(currentActionUpgradeData,
                     () =>
                     {
                         if (SpeedUpBuildingsHardCurrency > 0)
                         {
                             Singleton<SoundManager>.Instance.PlaySound("TRAINING_SPEEDUP", false);
                         }
                         else
                         {
                             Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                         }

                         // Queued straight into the manager's list; CheckIfAnyPopupsToShow takes
                         // actions after weather and staff.
                         Selrolor.TdF.ActionsLevelingManager.Instance.UpgradePopupsQueue.Add(currentActionUpgradeData);
                         ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                         ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                         ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();

                         // Achievements are reported only for target levels 2, 3 and 5, and only
                         // from this speed-up path; the confirm path below reports none.
                         if (targetLevel == 2)
                         {
                             Singleton<SocialManager>.Instance.ReportAchievement(ChallengeType.ACTION_UPGRADED_TO_LEVEL_2);
                         }
                         if (targetLevel == 3)
                         {
                             Singleton<SocialManager>.Instance.ReportAchievement(ChallengeType.ACTION_UPGRADED_TO_LEVEL_3);
                         }
                         if (targetLevel == 5)
                         {
                             Singleton<SocialManager>.Instance.ReportAchievement(ChallengeType.ACTION_UPGRADED_TO_LEVEL_5);
                         }
                     },
                     (ex) =>
                     {
                         ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                         ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                         ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                         (ScreenManager.Instance as TDFScreenManager).ShowServerErrorPopup();
                         Debug.LogError("TryToUpgradeAction - error: " + (ex != null ? ex.ToString() : "(exception is null)"));
                     }
                     , fromSpeedUp: true
                     );
            }
        }
        else if (TutorialController.IsMandatoryTutorialInProgress() && (Singleton<Selrolor.TdF.ActionsLevelingManager>.Instance.AnyUpgradeDone() || Singleton<Selrolor.TdF.ActionsLevelingManager>.Instance.AnyUpgradeInProgress()))
        {
            return;
        }
        else if (Singleton<Selrolor.TdF.ActionsLevelingManager>.Instance.DoesActionAtMaxLevel(currentActionUpgradeData))
        {
            ScreenManager.Instance.UpgradePopup.confirmCallback = () => { };
            ScreenManager.Instance.UpgradePopup.SetDataForAction(currentActionUpgradeData, true, true);
            ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.UpgradePopup);
        }
        else if (!TutorialController.IsMandatoryTutorialInProgress() && Singleton<GenericUpgradeManager>.Instance.GetAmountOfOngoingUpgrades() >= PlayerInventory.Instance.GetAmountOfUnlockedUpgradeSlots())
        {
            ShowNotEnoughUpgradeSlotsPopup(PlayerInventory.Instance.GetAmountOfUnlockedUpgradeSlots() + 1);
        }
        else
        {
            ScreenManager.Instance.UpgradePopup.confirmCallback = () =>
            {
                // A null next level skips the soft-currency check and the request is still sent.
                ActionLevelStaticData nextLevel = currentActionUpgradeData.GetNextLevelStaticDataAllowNull();
                if (nextLevel != null && PlayerInventory.Instance.SoftCurrencyAmount < nextLevel.PriceSoft)
                {
                    ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN, true);
                    ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
                }
                else
                {
                    ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(true);
                    Singleton<Selrolor.TdF.ActionsLevelingManager>.Instance.UpgradeAction(currentActionUpgradeData, () =>
                    {
                        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                        ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                        ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                        ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                    }, (ex) =>
                    {
                        ((ScreenManager.Instance as TDFScreenManager).topUI as OutgameTopUIController).refresh();
                        ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                        ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).ShowWaitingForServer(false);
                        (ScreenManager.Instance as TDFScreenManager).ShowServerErrorPopup();
                        Debug.LogError("TryToUpgradeAction - error: " + (ex != null ? ex.ToString() : "(exception is null)"));
                    });
                }
            };
            ScreenManager.Instance.UpgradePopup.SetDataForAction(currentActionUpgradeData, false, false);
            ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.UpgradePopup);
        }
    }

    /// <summary>
    /// Takes the 1-based number of the slot to offer; callers pass unlocked slots + 1.
    /// </summary>
    private static void ShowNotEnoughUpgradeSlotsPopup(int slotNumber)
    {
        ScreenManager.Instance.NotEnoughUpgradeSlotsPopup.Setup(slotNumber);
        ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughUpgradeSlotsPopup);
    }

    /// <summary>
    /// Queues are served in priority order weather, staff, action, training. Each block checks the
    /// popup's activeInHierarchy again before taking an entry, so an entry is removed from its
    /// queue only while the popup is hidden.
    /// </summary>
    private void CheckIfAnyPopupsToShow()
    {
        UpgradePopup upgradePopup = ScreenManager.Instance.UpgradePopup;
        if (!upgradePopup.gameObject.activeInHierarchy)
        {
            WeatherLevelingData featureUpgradeData = null;
            if (ServiceLocator.Instance.Weather.GetUpgradePopupsQueue().Count > 0)
            {
                // Takes the oldest entry and removes it through the manager before showing it, so
                // each queued upgrade is shown at most once by this method.
                featureUpgradeData = ServiceLocator.Instance.Weather.GetUpgradePopupsQueue()[0];
                ServiceLocator.Instance.Weather.RemoveUpgradePopupsQueue(featureUpgradeData);
            }

            if (featureUpgradeData != null)
            {
                upgradePopup.confirmCallback = () => { };
                upgradePopup.SetDataForWeather(featureUpgradeData, true, false);
                ScreenManager.Instance.OpenInteractiveElement(upgradePopup);
            }
        }
        if (!upgradePopup.gameObject.activeInHierarchy)
        {
            StaffLevelingData featureUpgradeData = null;
            if (ServiceLocator.Instance.Staff.GetUpgradePopupsQueue().Count > 0)
            {
                featureUpgradeData = ServiceLocator.Instance.Staff.GetUpgradePopupsQueue()[0];
                ServiceLocator.Instance.Staff.RemoveUpgradePopupsQueue(featureUpgradeData);
            }

            if (featureUpgradeData != null)
            {
                upgradePopup.confirmCallback = () => { };
                upgradePopup.SetDataForStaff(featureUpgradeData, true, false);
                ScreenManager.Instance.OpenInteractiveElement(upgradePopup);
            }
        }
        if (!upgradePopup.gameObject.activeInHierarchy)
        {
            ActionLevelingData featureUpgradeData = null;
            if (ActionsLevelingManager.Instance.UpgradePopupsQueue.Count > 0)
            {
                featureUpgradeData = ActionsLevelingManager.Instance.UpgradePopupsQueue[0];
                // List.Remove drops the first equal entry, which is the one just read from index
                // 0.
                ActionsLevelingManager.Instance.UpgradePopupsQueue.Remove(featureUpgradeData);
            }

            if (featureUpgradeData != null)
            {
                upgradePopup.confirmCallback = () => { };
                upgradePopup.SetDataForAction(featureUpgradeData, true, false);
                ScreenManager.Instance.OpenInteractiveElement(upgradePopup);
            }
        }
        if (!upgradePopup.gameObject.activeInHierarchy)
        {
            CyclistData cyclistData = null;
            bool speedUpCost = false;

            // Speed-up results come before normal training results, so the normal queue waits
            // until the speed-up queue is empty.
            if (TrainingManager.Instance.TrainingPopupsQueueFromSpeedUp.Count > 0)
            {
                speedUpCost = true;
                cyclistData = TrainingManager.Instance.TrainingPopupsQueueFromSpeedUp[0];
                TrainingManager.Instance.TrainingPopupsQueueFromSpeedUp.Remove(cyclistData);
            }
            else if (TrainingManager.Instance.TrainingPopupsQueue.Count > 0)
            {
                speedUpCost = false;
                cyclistData = TrainingManager.Instance.TrainingPopupsQueue[0];
                TrainingManager.Instance.TrainingPopupsQueue.Remove(cyclistData);
            }

            if (cyclistData != null)
            {
                upgradePopup.SetDataForTraining(cyclistData, true, false);
                // The confirm callback is cleared after the data is set, unlike the other blocks,
                // which assign an empty lambda.
                upgradePopup.confirmCallback = null;
                ScreenManager.Instance.OpenInteractiveElement(upgradePopup);

                // The daily task counts one training each time a training result popup is shown
                // here, not when the server confirms the training.
                GameDataManager.Instance.DailyTasksOfPlayer.HandleTask(DailyTaskType.TRAIN_X_CYCLISTS, 1);
            }
        }
    }
}
