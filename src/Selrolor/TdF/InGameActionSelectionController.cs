/*
 * Runs the in-race action bar and the row of player cyclist name bubbles. Init picks the selected
 * cyclist, creates bubbles and booster buttons, and arms a timer that LateUpdate counts down in
 * real time. Each time the timer runs out, UpdatePossibleActions gathers the team's possible
 * actions and hands them to UpdateActionButtons. That method shows, hides and slots a fixed set of
 * buttons that Reset builds lazily. Dragging a button onto a bubble finds the nearest bubble, and
 * a valid drop calls ActionTriggered, which gives the action to the player's team and refreshes
 * the bar; LateUpdate also sorts and eases the bubbles and animates the autoplay background, while
 * the TutorialOnly methods switch preset groups of UI on and off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using GameAnalyticsSDK;
using TdF.Localization;
using TdF.Player;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Selrolor.CrossPromo.CrossPromoInternal;

namespace Selrolor.TdF
{
    /// <summary>
    /// Init should run before LateUpdate can refresh actions, because Init, Reset and
    /// CreateActionButton read the gameplay controller's cyclists. Until Init runs, updateTimer
    /// stays negative and no action refresh happens.
    /// </summary>
    public class InGameActionSelectionController : MonoBehaviour
    {
        /// <summary>
        /// Used twice: as the multiplier on a bubble's half-diagonal that sets how far from a
        /// bubble a drop still counts, and as the first delay, in unscaled seconds, before the
        /// first action refresh after Init.
        /// </summary>
        private const float DRAG_AREA_THRESHOLD = 1.5f;                                 
        public GameObject PrefabActionButton;
        public GameObject PrefabActionButtonOutline;
        public GameObject PrefabBoosterButton;
        public GameObject CyclistNameBubblePrefab;
        public Transform CyclistNameBubbleParent;
        public RectTransform RectTransformActionContainer;
        /// <summary>
        /// Reset builds this list once, with one button per action type found in the leveling data,
        /// in Reset's fixed order. UpdateActionButtons walks the buttons in the same order when it
        /// hands out free slots.
        /// </summary>
        public List<InGameActionButton> ListActionButtons;
        public List<GameObject> ListActionButtonsOutlines;
        public RectTransform RectTransformBoostersContainer;
        [SerializeField]
        private TextMeshProUGUI autoplayButtonLabel;
        [SerializeField]
        private Image autoplayButtonBackground;
        [SerializeField]
        private Image autoplayButtonBackgroundWhenEnabled;
        [SerializeField]
        private Image autoplayButtonBackgroundWhenLockedShortStage;

        public InGameActionSelectedController ActionSelectedController;
        public InGameActionSelectedNotification ActionAutoPlauNotification;
        public InGameActionSelectedNotification ActionSelectedNotification;
        public InGameWinNotificationController InGameWinNotificationController;
        public GenericAnimationColorChange SuccessNotificationAppearance;
        public GenericAnimationColorChange SuccessNotificationDissapearance;
        public InGameApproachingGateNotificationController GateApproachingNotification;
        /// <summary>
        /// Init deactivates these objects when the device does not run HD quality.
        /// </summary>
        [SerializeField]
        private List<GameObject> animationElementsToDisableForSDDeviceConfig;
        [SerializeField]
        private GameObject autoplayTutorialGlow;

        /// <summary>
        /// Number of outline placeholders and of entries in occupiedActionButtonSlots. A visible
        /// button in slot i is placed at position 5 - i.
        /// </summary>
        private const int amountOfActionButtons = 6;
        /// <summary>
        /// Number of player cyclists near the followed cyclist on the previous frame; a change in
        /// this number forces a bubble re-sort.
        /// </summary>
        private int playerGroupCountForCyclistBubblesReordering;
        /// <summary>
        /// Seconds of unscaled time until the next action refresh. A negative value stops
        /// LateUpdate from refreshing at all, which is the state until Init runs.
        /// </summary>
        private float updateTimer = -1f;
        /// <summary>
        /// Scratch list reused on every refresh. It may hold the same action several times, which
        /// does no harm because only Contains is called on it.
        /// </summary>
        private List<CyclistActionType> actionsListTemp = new List<CyclistActionType>();
        /// <summary>
        /// Slot table for visible action buttons, where null means the slot is free. A button that
        /// stays possible keeps its slot across refreshes, so visible buttons do not shuffle when
        /// others appear or vanish.
        /// </summary>
        private InGameActionButton[] occupiedActionButtonSlots = new InGameActionButton[amountOfActionButtons];
        /// <summary>
        /// Kept in display order. UpdateCyclistNamesBubbles replaces the list with a freshly sorted
        /// copy, so index-based lookups such as GetBubblesPositionAsAWhole see the latest order.
        /// </summary>
        private List<InGameCyclistNameBubble> cyclistNamesBubblesList = new List<InGameCyclistNameBubble>();
        private List<InGameBoosterButton> listboostersButtons = new List<InGameBoosterButton>();
        /// <summary>
        /// Countdown in game time to the next bubble re-sort. It is set to 15 after a sort and
        /// capped at 6 by RecalculateCyclistBubblesPositions.
        /// </summary>
        private float recalculateCyclistBubblesTimer = 1f;

        public Cyclist SelectedCyclist;
        /// <summary>
        /// Set by the tutorial methods. When only the selected tutorial action may show, this is
        /// the one action UpdateActionButtons lets through.
        /// </summary>
        private CyclistActionType actionToShow;  
        private int amountOfButtons = 999;
        /// <summary>
        /// Half-range in local units for bubble x positions, so bubbles are clamped to roughly -620
        /// to 620.
        /// </summary>
        private float cyclistBubbleMaxPos = 620f;

        /// <summary>
        /// Target for the enabled autoplay background's anchorMax.x: 5.75 with autoplay on and 1
        /// with it off. LateUpdate eases toward this value.
        /// </summary>
        private float targetAnchorMaxX = 1.00f;

        /// <summary>
        /// Screen width over height. It is re-read on every Reset call and used to map world x
        /// offsets to bubble positions.
        /// </summary>
        private float aspectRatio;

        /// <summary>
        /// Lazily creates the six outline placeholders and the action buttons. Each part runs only
        /// while its list is empty, so repeated calls from UpdateActionButtons cost little, but
        /// aspectRatio is re-read on every call. A button is added only for an action type present
        /// in the leveling data, so a game mode without a type has no button for it; if none of the
        /// types is present, the list stays empty and the checks repeat on every call.
        /// </summary>
        public void Reset()
        {
            aspectRatio = (float)Screen.width / Screen.height;
            if (ListActionButtonsOutlines == null || ListActionButtonsOutlines.Count <= 0)
            {
                ListActionButtonsOutlines = new List<GameObject>();
                for (int i = 0; i < amountOfActionButtons; i++)
                {
                    // Each outline sits at the layout position of slot i out of six, so the
                    // outlines mark where visible buttons can land.
                    GameObject buttonOutline = Instantiate(PrefabActionButtonOutline);
                    buttonOutline.transform.SetParent(RectTransformActionContainer, false);
                    buttonOutline.transform.localPosition = new Vector3(InGameActionButton.GetPosX(i,amountOfActionButtons), InGameActionButton.GetPosY());

                    ListActionButtonsOutlines.Add(buttonOutline);
                }
            }

            if (ListActionButtons == null || ListActionButtons.Count <= 0)
            {
                ListActionButtons = new List<InGameActionButton>();

                //ADD BUTTONS IN SELECTED ORDER FOR THIS GAMEMODE

                if (GameDataManager.Instance.ActionsLevelingDataList.Find(a => a.ActionType == CyclistActionType.RECOVER_BRING_SUPPLIES) != null)
                    ListActionButtons.Add(CreateActionButton(CyclistActionType.RECOVER_BRING_SUPPLIES));
                if (GameDataManager.Instance.ActionsLevelingDataList.Find(a => a.ActionType == CyclistActionType.RECOVER_AWAIT_NEXT_GROUP) != null)
                    ListActionButtons.Add(CreateActionButton(CyclistActionType.RECOVER_AWAIT_NEXT_GROUP));

                if (GameDataManager.Instance.ActionsLevelingDataList.Find(a => a.ActionType == CyclistActionType.GROUP_SLIPSTREAM) != null)
                    ListActionButtons.Add(CreateActionButton(CyclistActionType.GROUP_SLIPSTREAM));                
                if (GameDataManager.Instance.ActionsLevelingDataList.Find(a => a.ActionType == CyclistActionType.GROUP_MAKE_A_PACELINE) != null)
                    ListActionButtons.Add(CreateActionButton(CyclistActionType.GROUP_MAKE_A_PACELINE));
                if (GameDataManager.Instance.ActionsLevelingDataList.Find(a => a.ActionType == CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON) != null)
                    ListActionButtons.Add(CreateActionButton(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON));
                if (GameDataManager.Instance.ActionsLevelingDataList.Find(a => a.ActionType == CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN) != null)
                    ListActionButtons.Add(CreateActionButton(CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN));

                if (GameDataManager.Instance.ActionsLevelingDataList.Find(a => a.ActionType == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE) != null)
                    ListActionButtons.Add(CreateActionButton(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE));
                if (GameDataManager.Instance.ActionsLevelingDataList.Find(a => a.ActionType == CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD) != null)
                    ListActionButtons.Add(CreateActionButton(CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD));
                if (GameDataManager.Instance.ActionsLevelingDataList.Find(a => a.ActionType == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE) != null)
                    ListActionButtons.Add(CreateActionButton(CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE));
            }
        }

        /// <summary>
        /// Selects the leader and hides the buttons, then arms the refresh timer. The bubble and
        /// booster lists are appended to here and never cleared, so each call adds another set of
        /// bubbles and booster buttons.
        /// </summary>
        public void Init(Team playerTeam, WeatherType weatherType)
        {                       
            SelectedCyclist = GameplayController.Instance.PlayerLeader;
            // An empty list makes no action possible except through the tutorial overrides.
            // immediate=true is passed to the AssignPositionAndShow call on each button that ends
            // up hidden.
            UpdateActionButtons(new List<CyclistActionType>(), true);            
            // The first refresh comes 1.5 seconds of real time later. After that,
            // UpdatePossibleActions re-arms the timer itself.
            updateTimer = DRAG_AREA_THRESHOLD;
            SetAutoplayLabel();
            if (animationElementsToDisableForSDDeviceConfig != null)
            {
                // On non-HD quality every listed object is deactivated; null entries in the
                // inspector list are skipped.
                if (!Controller.Instance.QualityHD)
                {
                    for (int i = 0; i < animationElementsToDisableForSDDeviceConfig.Count; i++)
                    {
                        if (animationElementsToDisableForSDDeviceConfig[i] != null)
                        {
                            animationElementsToDisableForSDDeviceConfig[i].SetActive(false);
                        }
                    }
                }
            }
            // In the short gameplay mode only the locked background is shown, and ToogleAutoplay
            // ignores taps, so autoplay cannot be changed there.
            autoplayButtonBackgroundWhenLockedShortStage.gameObject.SetActive(GameplayController.Instance.IsPlayingShortGameplayMode);
            autoplayButtonBackground.gameObject.SetActive(!GameplayController.Instance.IsPlayingShortGameplayMode);
            autoplayButtonBackgroundWhenEnabled.gameObject.SetActive(!GameplayController.Instance.IsPlayingShortGameplayMode);
            for (int i = 0; i < GameplayController.Instance.PlayerCyclists.Count; i++)
            {
                // One bubble per player cyclist, at first in PlayerCyclists order. Tapping a
                // bubble routes to CyclistBoxTapped.
                InGameCyclistNameBubble bubble = Instantiate(CyclistNameBubblePrefab, CyclistNameBubbleParent).GetComponent<InGameCyclistNameBubble>();
                bubble.Init(GameplayController.Instance.PlayerCyclists[i], CyclistBoxTapped, weatherType);
                cyclistNamesBubblesList.Add(bubble);
            }

            // Booster slots 1 and 2 from the profile get buttons only outside the mandatory
            // tutorial, so listboostersButtons stays empty during it.
            if (!TutorialController.IsMandatoryTutorialInProgress())
            {
                listboostersButtons.Add(CreateBoosterButton(Singleton<PlayerProfile>.Instance.GetSelectedBooster(1)));
                listboostersButtons.Add(CreateBoosterButton(Singleton<PlayerProfile>.Instance.GetSelectedBooster(2)));
            }
            // Same condition that UpdateActionButtons recomputes as isTutorial: head-to-head mode,
            // multiplayer, and a current ONE_ON_ONE tutorial.
            bool isHeadToHead = GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode && GameplayController.Instance.IsMultiplayer && Tutorial.TutorialController.Instance.CurrentTutorialData != null && Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE;
            if (isHeadToHead)
            {
                //Hide autoplay, head to head tutorial has no autoplay
                autoplayButtonBackground.transform.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Toggles autoplay on the gameplay controller, then refreshes the label, outlines and
        /// background target. SetAutoplayLabel must come after the toggle because it reads
        /// AutoplayOn.
        /// </summary>
        public void ToogleAutoplay()
        {
            if (!GameplayController.Instance.IsPlayingShortGameplayMode)
            {
                SoundManager.Instance.PlaySound("MENU_SELECT", false);
                GameplayController.Instance.ToggleAutoplay();
                SetAutoplayLabel();
            }
        }

        /// <summary>
        /// Brings all autoplay visuals in line with AutoplayOn: the localized label, the background
        /// width target that LateUpdate eases toward, and the outline scale (0.8 when on, 1 when
        /// off). The background width is only given a target here, so its change shows over the
        /// following frames.
        /// </summary>
        public void SetAutoplayLabel()
        {           
            autoplayButtonLabel.text = LocalizationManager.Instance.GetLocalizedString(GameplayController.Instance.AutoplayOn ? "ID_GAMEPLAY_AUTOPLAY_ON" : "ID_GAMEPLAY_AUTOPLAY_OFF");            
            targetAnchorMaxX = GameplayController.Instance.AutoplayOn ? 5.75f : 1f;
            if (ListActionButtonsOutlines != null)
            {
                float attenuate = GameplayController.Instance.AutoplayOn ? 0.8f : 1f;
                for (int i = 0; i < ListActionButtonsOutlines.Count; i++)
                {
                    ListActionButtonsOutlines[i].transform.localScale = new Vector3(attenuate, attenuate, attenuate);
                }
            }
        }

        /// <summary>
        /// Builds the button for the first player cyclist, with the two flags that
        /// UpdateActionButtons later sets from the selected cyclist both left false.
        /// UpdateActionButtons rebuilds it for SelectedCyclist whenever the action is possible. The
        /// drag callbacks wired here are how drops reach this controller.
        /// </summary>
        private InGameActionButton CreateActionButton(CyclistActionType action, bool empty = false)
        {
            GameObject actionButton = Instantiate(PrefabActionButton);
            actionButton.transform.SetParent(RectTransformActionContainer, false);
            InGameActionButton buttonController = actionButton.GetComponent<InGameActionButton>();
            buttonController.AssignPositionAndShow(0, true, false, -1);
            buttonController.Build(GameplayController.Instance.PlayerCyclists[0], action, false, false, empty, OnActionDragEnd, OnActionDrag);
            return buttonController;
        }

        /// <summary>
        /// Parents the booster button under the boosters container without keeping its world
        /// position, then lets the button set itself up for the booster type.
        /// </summary>
        private InGameBoosterButton CreateBoosterButton(BoosterType booster, bool empty = false)
        {
            GameObject boosterButton = Instantiate(PrefabBoosterButton);
            boosterButton.transform.SetParent(RectTransformBoostersContainer, false);
            InGameBoosterButton boosterController = boosterButton.GetComponent<InGameBoosterButton>();
            boosterController.Setup(booster, empty);
            return boosterController;
        }

        /// <summary>
        /// Returns the first button that carries the action. With giveRandomIfNotFound set and no
        /// match, it returns the first button in the list rather than a random one; otherwise it
        /// returns null.
        /// </summary>
        public InGameActionButton FindActionButton(CyclistActionType action, bool giveRandomIfNotFound = false)
        {
            for (int i = 0; i < ListActionButtons.Count; i++)
            {
                if (ListActionButtons[i].Action == action)
                    return ListActionButtons[i];
            }
            if (giveRandomIfNotFound && ListActionButtons != null && ListActionButtons.Count > 0)
                return ListActionButtons[0];
            return null;
        }

        /// <summary>
        /// Does three jobs each frame: the action refresh countdown, bubble layout while the race
        /// is not finished, and easing of the autoplay background.
        /// </summary>
        private void LateUpdate()
        {
            if(updateTimer > 0f)
            {
                // Unscaled time keeps the refresh rate independent of Time.timeScale.
                updateTimer -= Time.unscaledDeltaTime;

                // Fires only on the frame the timer crosses zero. UpdatePossibleActions then
                // re-arms it, which gives roughly one refresh per real second.
                if (updateTimer <= 0)
                    UpdatePossibleActions();
            }
            if(GameplayController.Instance != null && !GameplayController.Instance.Finished)
                UpdateCyclistNamesBubbles();

            // Exponential easing: each frame covers unscaledDeltaTime × 5 of the remaining gap. At
            // 60 fps that is about 8.3%, so going from 1 to 5.75 the first frame reaches about
            // 1.40.
            float value = autoplayButtonBackgroundWhenEnabled.rectTransform.anchorMax.x + (targetAnchorMaxX - autoplayButtonBackgroundWhenEnabled.rectTransform.anchorMax.x) * Time.unscaledDeltaTime * 5f;
            autoplayButtonBackgroundWhenEnabled.rectTransform.anchorMax = new Vector2(value, autoplayButtonBackgroundWhenEnabled.rectTransform.anchorMax.y);
            // Kept at zero so the background stays exactly on its anchors while anchorMax moves.
            autoplayButtonBackgroundWhenEnabled.rectTransform.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// During a drag the refresh is put off by 0.001 s, which in practice runs out on the next
        /// LateUpdate, so buttons do not move or vanish under the finger. Otherwise it re-arms a
        /// one-second timer and collects the possible actions of every cyclist on the selected
        /// cyclist's team.
        /// </summary>
        public void UpdatePossibleActions()
        {            
            if (!UIObjectDrag.IsDragging)
            {
                updateTimer = 1f;
                actionsListTemp.Clear();
                for (int i = 0; i < SelectedCyclist.Team.Cyclists.Count; i++)
                {
                    actionsListTemp.AddRange(CyclistStrategyHandler.GetPossibleActions(SelectedCyclist.Team.Cyclists[i]));
                }
                UpdateActionButtons(actionsListTemp);
            }
            else
                updateTimer = 0.001f;
        }

        /// <summary>
        /// Finds the button for the action and asks it for its position and half width. When no
        /// button carries the action, halfWidth is 0 and the result is Vector3.zero.
        /// </summary>
        public Vector3 GetPositionOfAction(CyclistActionType actionType, out float halfWidth)
        {            
            for (int i = 0; i < ListActionButtons.Count; i++)
            {
                if (ListActionButtons[i].Action == actionType)
                {
                    return ListActionButtons[i].GetButtonPosition(out halfWidth);
                }
            }
            halfWidth = 0f;
            return Vector3.zero;
        }

        /// <summary>
        /// Same lookup as GetPositionOfAction, but returns the button's RectTransform, or null when
        /// no button carries the action.
        /// </summary>
        public RectTransform GetRectTransformOfAction(CyclistActionType actionType)
        {
            for (int i = 0; i < ListActionButtons.Count; i++)
            {
                if (ListActionButtons[i].Action == actionType)
                {
                    return ListActionButtons[i].GetComponent<RectTransform>();
                }
            }
            return null;
        }

        /// <summary>
        /// Shows each button whose action is possible in a stable slot and hides the rest; Reset
        /// runs first so the lists exist. Outside tutorials a button shows when possibleActions
        /// contains its action. In the mandatory tutorial (not short mode, not tutorial V) only
        /// actionToShow may show. In the head-to-head tutorial only two actions show, and only up
        /// to step 3.
        /// </summary>
        private void UpdateActionButtons(List<CyclistActionType> possibleActions, bool immediate=false)
        {
            Reset();
            if (SelectedCyclist != null)
            {
                bool isTutorial = GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode && GameplayController.Instance.IsMultiplayer && Tutorial.TutorialController.Instance.CurrentTutorialData != null && Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE;
                bool mustShowOnlySelectedTutorialAction = TutorialController.IsMandatoryTutorialInProgress() && !GameplayController.Instance.IsPlayingShortGameplayMode && !TutorialController.INGAME_TUTORIAL_V;
                // Always six, the length of the slot table, so slot index i maps to position 6 - 1
                // - i.
                int totalNumberOfButtonsInGame = occupiedActionButtonSlots.Length;                
                for (int a = 0; a < ListActionButtons.Count; a++)
                {
                    InGameActionButton button = ListActionButtons[a];
                    if (button != null)
                    {
                        // Two branches that exclude each other: the list check applies only when
                        // the tutorial restriction is off, and the actionToShow match only when it
                        // is on.
                        bool actionIsPossible = (possibleActions.Contains(button.Action) && !mustShowOnlySelectedTutorialAction) || (button.Action == actionToShow && mustShowOnlySelectedTutorialAction);
                        if (isTutorial)
                        {
                            // Replaces the value above entirely, so in this tutorial
                            // possibleActions is ignored.
                            actionIsPossible = (button.Action == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE || button.Action == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE) && Tutorial.TutorialController.Instance.CurrentTutorialData.CurrentStep <= 3;
                        }
                        if (actionIsPossible)
                        {
                            int existingIndex = -1;
                            int emptyIndex = -1;
                            // Finds the slot this button already holds and the highest-index free
                            // slot. The loop keeps overwriting emptyIndex, so the last null slot
                            // wins.
                            for (int i = 0; i < occupiedActionButtonSlots.Length; i++)
                            {
                                if (occupiedActionButtonSlots[i] == button)
                                {
                                    existingIndex = i;
                                }
                                if (occupiedActionButtonSlots[i] == null)
                                {
                                    emptyIndex = i;
                                }
                            }
                            // A button that was already shown keeps its slot, and a newly shown
                            // one takes the free slot. With an empty table, the first button shown
                            // gets slot 5 and position 0, and the next gets slot 4 and position 1.
                            // If all six slots are taken, existingIndex stays -1, the position
                            // argument becomes 6 and the slot table is left unchanged.
                            if (existingIndex < 0)
                            {
                                existingIndex = emptyIndex;
                            }
                            button.AssignPositionAndShow(totalNumberOfButtonsInGame - 1 - existingIndex, !button.IsVisible, true, totalNumberOfButtonsInGame);
                            // Rebuilt on every refresh so the button reflects SelectedCyclist's
                            // current state: whether it is alone in its group, and whether the
                            // action may soon become impossible.
                            bool isImpossibleSoon = CyclistStrategyHandler.CanActionBeImpossibleSoon(SelectedCyclist, button.Action);                            
                            button.Build(SelectedCyclist, button.Action, SelectedCyclist.Group.Cyclists.Count <= 1, isImpossibleSoon, false, OnActionDragEnd, OnActionDrag);
                            HandleActionSlotsArray(button, false, existingIndex);
                        }
                        else
                        {
                            // A button that is not possible is sent to position -1, and its slot
                            // is released so another button can take it later.
                            button.AssignPositionAndShow(-1, immediate, false, -1);
                            HandleActionSlotsArray(button, true, -1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the button into slot indexToPut when that index is 0 or more. Only a negative
        /// index with remove set clears every slot that holds the button; a negative index without
        /// remove changes nothing.
        /// </summary>
        private void HandleActionSlotsArray(InGameActionButton button, bool remove, int indexToPut)
        {
            if (indexToPut >= 0)
            {
                occupiedActionButtonSlots[indexToPut] = button;
            }
            else if (remove)
            {
                for (int i = 0; i < occupiedActionButtonSlots.Length; i++)
                {
                    if (occupiedActionButtonSlots[i] == button)
                    {
                        occupiedActionButtonSlots[i] = null;
                    }
                }
            }            
        }

        /// <summary>
        /// Linear search by cyclist reference; returns null when the cyclist has no bubble.
        /// </summary>
        public InGameCyclistNameBubble FindCyclistNameBubble(Cyclist c)
        {
            for (int i = 0; i < cyclistNamesBubblesList.Count; i++)
            {
                if (cyclistNamesBubblesList[i].Cyclist == c)
                {
                    return cyclistNamesBubblesList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the bubble currently third in display order as the reference point for the group,
        /// so it needs more than two bubbles and otherwise returns Vector3.zero. x and y are the
        /// centre of that bubble's world corners. z is not depth but the bubble's width as a
        /// fraction of screen width, halved and multiplied by 5: a 200-unit bubble on a 1000-pixel
        /// screen gives z = 0.2 × 0.5 × 5 = 0.5.
        /// </summary>
        public Vector3 GetBubblesPositionAsAWhole()
        {
            Vector3[] worldCorners = new Vector3[4];
            if (cyclistNamesBubblesList != null && cyclistNamesBubblesList.Count > 2)
            {
                InGameCyclistNameBubble bubble = cyclistNamesBubblesList[2];
                if (bubble != null)
                {
                    bubble.RectTransform.GetWorldCorners(worldCorners);
                    Vector3 averageParentsCorners = Vector3.zero;
                    float minX = Single.MaxValue;
                    float maxX = Single.MinValue;
                    for (int i = 0; i < worldCorners.Length; i++)
                    {
                        averageParentsCorners = averageParentsCorners + worldCorners[i];
                        minX = Mathf.Min(minX, worldCorners[i].x);
                        maxX = Mathf.Max(maxX, worldCorners[i].x);
                    }

                    Vector3 vectorMP = averageParentsCorners / worldCorners.Length;
                    vectorMP = new Vector3(vectorMP.x, vectorMP.y, (maxX - minX) / Screen.width * 0.5f * 5f);
                    return vectorMP;
                }
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Centre of the given cyclist's bubble, taken from its four world corners. z holds half
        /// the bubble's width as a fraction of screen width: a 200-unit bubble on a 1000-pixel
        /// screen gives z = 0.1. Returns Vector3.zero when there are no bubbles or the cyclist has
        /// none.
        /// </summary>
        public Vector3 GetBubblePosition(Cyclist cyclist)
        {
            Vector3[] worldCorners = new Vector3[4];
            if (cyclistNamesBubblesList != null && cyclistNamesBubblesList.Count > 0)
            {
                InGameCyclistNameBubble bubble = cyclistNamesBubblesList.Find(b => b.Cyclist == cyclist);
                if (bubble != null)
                {
                    bubble.RectTransform.GetWorldCorners(worldCorners);
                    Vector3 averageParentsCorners = Vector3.zero;
                    float minX = Single.MaxValue;
                    float maxX = Single.MinValue;
                    for (int i = 0; i < worldCorners.Length; i++)
                    {
                        averageParentsCorners = averageParentsCorners + worldCorners[i];
                        minX = Mathf.Min(minX, worldCorners[i].x);
                        maxX = Mathf.Max(maxX, worldCorners[i].x);
                    }

                    Vector3 vectorMP = averageParentsCorners / worldCorners.Length;
                    vectorMP = new Vector3(vectorMP.x, vectorMP.y, (maxX - minX) / Screen.width * 0.5f);
                    return vectorMP;
                }
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Brings the next bubble re-sort forward to within 6 game seconds. A countdown already
        /// below 6 is left alone, so repeated calls never delay the sort.
        /// </summary>
        public void RecalculateCyclistBubblesPositions()
        {
            if (recalculateCyclistBubblesTimer > 6f)
            {
                recalculateCyclistBubblesTimer = 6f;
            }
        }

        /// <summary>
        /// Now and then re-sorts the bubbles by race position. Each frame it lays them out along x
        /// so each one tracks its cyclist relative to the camera without overlapping the bubble
        /// before it. With reset set, every bubble is placed at x = 0 instead.
        /// </summary>
        private void UpdateCyclistNamesBubbles(bool reset = false)
        {
            // The camera's world x is the reference point that bubble positions are measured from.
            float scaleFactor = GameplayController.Instance.GameCamera.Position.x;
            Cyclist cameraFollow = GameplayController.Instance.GameCamera.CameraFollowedCyclist;
            int playerGroupCount = 0;
            float mapView = MapHelpers.GetCameraViewInSceneValue() * 0.25f; //0.25f is main camera viewrange in map
            // Counts bubbles whose cyclist is within that range of the followed cyclist. If this
            // count differs from the previous frame, a re-sort is forced right away.
            for (int i = 0; i < cyclistNamesBubblesList.Count; i++)
            {
                if (Mathf.Abs(cyclistNamesBubblesList[i].Cyclist.Position.x - cameraFollow.Position.x) < mapView)
                {
                    playerGroupCount++;
                }
            }
            bool avoidCheator = (playerGroupCountForCyclistBubblesReordering != playerGroupCount);
            playerGroupCountForCyclistBubblesReordering = playerGroupCount;
            //Sort every x seconds
            recalculateCyclistBubblesTimer -= Time.deltaTime* GameplayController.Instance.GetFastForwardingSpeed();            
            // The timer runs on scaled game time multiplied by the fast-forward speed, so re-sorts
            // come more often in real time when fast-forwarding.
            if (avoidCheator || recalculateCyclistBubblesTimer <= 0)
            {
                // No sort happens during a drag. Keeping the timer at 0 retries the sort every
                // frame until the drag ends.
                if (!UIObjectDrag.IsDragging)
                {
                    // Front-runners come first. The list is replaced with a new sorted copy rather
                    // than sorted in place.
                    cyclistNamesBubblesList = cyclistNamesBubblesList.OrderByDescending(b => b.Cyclist.Position.x).ToList();
                    recalculateCyclistBubblesTimer = 15f;
                }
                else
                {
                    recalculateCyclistBubblesTimer = 0f;
                }
            }

            if (TutorialController.INGAME_TUTORIAL_III && GameplayController.Instance.PlayerLeader.VirtualSprintPoints <= 0)
            {
                // In tutorial III, while the leader has no virtual sprint points, subtracting
                // 100000 from the leader's sort key pushes that bubble to the end. This sort runs
                // every frame while the condition holds.
                cyclistNamesBubblesList = cyclistNamesBubblesList.OrderByDescending(b => b.Cyclist.Position.x + (b.Cyclist.Data.IsLeader() ? -100000 : 0)).ToList();
            }

            // Starts effectively unbounded, so the first bubble is limited only by the screen
            // clamp.
            float maxPreviousX = Int32.MaxValue;
            for (int i = 0; i < cyclistNamesBubblesList.Count; i++)
            {
                // World x offset from the camera, multiplied by 133 and divided by the aspect
                // ratio. 10 units ahead at 16:9 gives 10 × 133 / 1.778 ≈ 748, which the clamp
                // below cuts to 620.
                float mappedCyclistPosition = (cyclistNamesBubblesList[i].Cyclist.Position.x - scaleFactor) * 133f / aspectRatio;
                // Bubbles are in descending order, so each one must sit at least one bubble width
                // left of the one before it.
                if (mappedCyclistPosition > maxPreviousX - InGameCyclistNameBubble.BubbleWidth)
                {
                    mappedCyclistPosition = maxPreviousX - InGameCyclistNameBubble.BubbleWidth;
                }
                // Clamps into the screen range. The lower bound rises by one bubble width for each
                // index below 4, leaving room for up to four bubbles further left, so bubble 0 can
                // go no lower than -620 plus four widths.
                mappedCyclistPosition = Mathf.Min(cyclistBubbleMaxPos, Mathf.Max(-cyclistBubbleMaxPos + (4 - i) * InGameCyclistNameBubble.BubbleWidth, mappedCyclistPosition));
                // Eases from the current position toward the target by unscaledDeltaTime × 5 of
                // the gap per frame. The eased value, not the target, becomes the limit for the
                // next bubble.
                mappedCyclistPosition = cyclistNamesBubblesList[i].transform.localPosition.x + (mappedCyclistPosition - cyclistNamesBubblesList[i].transform.localPosition.x) * Time.unscaledDeltaTime * 5f;
                maxPreviousX = mappedCyclistPosition;
                // The reset to 0 happens after maxPreviousX has taken the eased value, so the
                // spacing chain still uses eased positions.
                if (reset)
                {
                    mappedCyclistPosition = 0f;
                }
                cyclistNamesBubblesList[i].transform.localPosition = new Vector3(mappedCyclistPosition, 0f, 0f);
            }
        }
     
        /// <summary>
        /// Toggles the camera's special follow. Tapping the bubble already followed, or passing
        /// null, clears it; tapping any other bubble follows that bubble's cyclist.
        /// </summary>
        public void CyclistBoxTapped(InGameCyclistNameBubble bubble)
        {
            Cyclist lookTarget = null;
            if (bubble != null)
            {
                if (bubble.Cyclist == GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial)
                {
                    lookTarget = null;
                }
                else
                {
                    lookTarget = bubble.Cyclist;
                }
            }
            GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial = lookTarget;
        } 

        /// <summary>
        /// Turns back on every element the tutorial presets hide and sets actionToShow to
        /// GROUP_MATCH_PACE. It also switches off the tutorial glow on the bubbles
        /// SetupTutorialGlows picks. Reset builds no button for GROUP_MATCH_PACE, so while the
        /// show-only-selected rule applies, no button passes it.
        /// </summary>
        public void TutorialOnly_Reset()
        {
            CyclistNameBubbleParent.gameObject.SetActive(true);
            autoplayButtonBackground.transform.parent.gameObject.SetActive(true);
            RectTransformActionContainer.transform.parent.parent.gameObject.SetActive(true);
            RectTransformActionContainer.gameObject.SetActive(true);
            RectTransformBoostersContainer.gameObject.SetActive(true);
            ActionSelectedController.gameObject.SetActive(true);
            ActionSelectedNotification.gameObject.SetActive(true);
            ActionAutoPlauNotification.gameObject.SetActive(true);
            InGameWinNotificationController.gameObject.SetActive(true);
            GateApproachingNotification.gameObject.SetActive(true);
            actionToShow = CyclistActionType.GROUP_MATCH_PACE;
            amountOfButtons = 999;
            SetupTutorialGlows(false);
        }

        /// <summary>
        /// Tutorial preset: only the bubble row is shown; the action bar, boosters, autoplay and
        /// notifications are hidden.
        /// </summary>
        public void TutorialOnly_ShowEmptyCyclistBubbles()
        {
            CyclistNameBubbleParent.gameObject.SetActive(true);
            autoplayButtonBackground.transform.parent.gameObject.SetActive(false);
            RectTransformActionContainer.transform.parent.parent.gameObject.SetActive(false);
            RectTransformActionContainer.gameObject.SetActive(false);
            RectTransformBoostersContainer.gameObject.SetActive(false);
            ActionSelectedController.gameObject.SetActive(false);
            ActionSelectedNotification.gameObject.SetActive(false);
            InGameWinNotificationController.gameObject.SetActive(false);
            GateApproachingNotification.gameObject.SetActive(false);
            SetupTutorialGlows(false);
        }

        /// <summary>
        /// actionToShow must be set before UpdatePossibleActions, so that under the mandatory
        /// tutorial restriction the refresh shows only that action; during a drag the refresh is
        /// deferred to LateUpdate. Bubbles are hidden in tutorial I, autoplay is shown only in
        /// tutorial V, and the selected-action panel only in tutorials II and III.
        /// </summary>
        public void TutorialOnly_ShowActionSelection(CyclistActionType _actionToShow, int _amountOfButtons, bool glowCyclistBubble = false, bool glowAutplay = false)
        {
            CyclistNameBubbleParent.gameObject.SetActive(!TutorialController.INGAME_TUTORIAL_I);
            autoplayButtonBackground.transform.parent.gameObject.SetActive(TutorialController.INGAME_TUTORIAL_V);
            RectTransformActionContainer.transform.parent.parent.gameObject.SetActive(true);
            actionToShow = _actionToShow;
            amountOfButtons = _amountOfButtons;
            UpdatePossibleActions();
            RectTransformActionContainer.gameObject.SetActive(true);
            RectTransformBoostersContainer.gameObject.SetActive(false);
            ActionSelectedController.gameObject.SetActive(TutorialController.INGAME_TUTORIAL_II || TutorialController.INGAME_TUTORIAL_III);
            ActionAutoPlauNotification.gameObject.SetActive(false);
            ActionSelectedNotification.gameObject.SetActive(false);
            InGameWinNotificationController.gameObject.SetActive(false);
            GateApproachingNotification.gameObject.SetActive(true);
            SetupTutorialGlows(glowCyclistBubble);
            // The glow object is optional; the UnityEngine.Object bool check skips it when it is
            // unassigned or destroyed.
            if (autoplayTutorialGlow)
                autoplayTutorialGlow.SetActive(glowAutplay);
        }

        /// <summary>
        /// reset=true places every bubble at x = 0 at once. Later frames in LateUpdate then ease
        /// them from there back toward their cyclists.
        /// </summary>
        public void TutorialOnly_ShowOnlyCyclistBoxes()
        {
            CyclistNameBubbleParent.gameObject.SetActive(true);
            UpdateCyclistNamesBubbles(true);
            autoplayButtonBackground.transform.parent.gameObject.SetActive(false);
            RectTransformActionContainer.transform.parent.parent.gameObject.SetActive(false);
            RectTransformActionContainer.gameObject.SetActive(false);
            RectTransformBoostersContainer.gameObject.SetActive(false);
            ActionSelectedController.gameObject.SetActive(false);
            ActionSelectedNotification.gameObject.SetActive(false);
            InGameWinNotificationController.gameObject.SetActive(false);
            GateApproachingNotification.gameObject.SetActive(false);
            SetupTutorialGlows(false);
        }

        /// <summary>
        /// Tutorial preset: the bubbles plus the action bar; autoplay, boosters and notifications
        /// stay hidden.
        /// </summary>
        public void TutorialOnly_ShowAlsoActionSelection()
        {
            CyclistNameBubbleParent.gameObject.SetActive(true);
            autoplayButtonBackground.transform.parent.gameObject.SetActive(false);
            RectTransformActionContainer.transform.parent.parent.gameObject.SetActive(true);
            RectTransformActionContainer.gameObject.SetActive(true);
            RectTransformBoostersContainer.gameObject.SetActive(false);
            ActionSelectedController.gameObject.SetActive(false);
            ActionSelectedNotification.gameObject.SetActive(false);
            InGameWinNotificationController.gameObject.SetActive(false);
            GateApproachingNotification.gameObject.SetActive(false);
            SetupTutorialGlows(false);
        }

        /// <summary>
        /// Same as ShowAlsoActionSelection, but with the autoplay control shown as well.
        /// </summary>
        public void TutorialOnly_ShowAlsoAutoplay()
        {
            CyclistNameBubbleParent.gameObject.SetActive(true);
            autoplayButtonBackground.transform.parent.gameObject.SetActive(true);
            RectTransformActionContainer.transform.parent.parent.gameObject.SetActive(true);
            RectTransformActionContainer.gameObject.SetActive(true);
            RectTransformBoostersContainer.gameObject.SetActive(false);
            ActionSelectedController.gameObject.SetActive(false);
            ActionSelectedNotification.gameObject.SetActive(false);
            InGameWinNotificationController.gameObject.SetActive(false);
            GateApproachingNotification.gameObject.SetActive(false);
            SetupTutorialGlows(false);
        }

        /// <summary>
        /// Shows the regular elements except the selected-action notification and the
        /// gate-approaching notification, and turns bubble glows off.
        /// </summary>
        public void TutorialOnly_ShowEverythingExceptGoalAndFF()
        {
            CyclistNameBubbleParent.gameObject.SetActive(true);
            autoplayButtonBackground.transform.parent.gameObject.SetActive(true);
            RectTransformActionContainer.transform.parent.parent.gameObject.SetActive(true);
            RectTransformActionContainer.gameObject.SetActive(true);
            RectTransformBoostersContainer.gameObject.SetActive(true);
            ActionSelectedController.gameObject.SetActive(true);
            ActionSelectedNotification.gameObject.SetActive(false);
            InGameWinNotificationController.gameObject.SetActive(true);
            GateApproachingNotification.gameObject.SetActive(false);
            SetupTutorialGlows(false);
        }

        /// <summary>
        /// Turns the tutorial glow on or off for a subset of bubbles: climbers during tutorials V
        /// or II, otherwise silver-league sprinters. Bubbles outside the subset are not touched, so
        /// a glow turned on elsewhere is not cleared here.
        /// </summary>
        private void SetupTutorialGlows(bool glowCyclistBubbles)
        {
            if (cyclistNamesBubblesList != null)
            {
                for (int i = 0; i < cyclistNamesBubblesList.Count; i++)
                {                
                    if (TutorialController.INGAME_TUTORIAL_V || TutorialController.INGAME_TUTORIAL_II)
                    {
                        if (cyclistNamesBubblesList[i].Cyclist != null && cyclistNamesBubblesList[i].Cyclist.Data.StaticData.Type == CyclistType.CLIMBER)
                        {                        
                            cyclistNamesBubblesList[i].ShowTutorialGlow(glowCyclistBubbles);
                        }
                    }
                    else
                    {
                        if (cyclistNamesBubblesList[i].Cyclist != null && cyclistNamesBubblesList[i].Cyclist.Data.StaticData.LeagueLevel == LeagueCategory.SILVER && cyclistNamesBubblesList[i].Cyclist.Data.StaticData.Type == CyclistType.SPRINTER)
                        {
                            cyclistNamesBubblesList[i].ShowTutorialGlow(glowCyclistBubbles);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Schedules both success animations to restart after 0.5 s plus additionalDelay. The null
        /// check runs when the delay ends, so objects destroyed in the meantime are skipped.
        /// </summary>
        public void ShowSuccessNotification(float additionalDelay = 0f)
        {
            Coroutiner.CallMethodWithDelay(() =>
            {
                if (SuccessNotificationAppearance != null && SuccessNotificationDissapearance != null)
                {
                    SuccessNotificationAppearance.gameObject.SetActive(true);
                    SuccessNotificationAppearance.Restart();
                    SuccessNotificationDissapearance.gameObject.SetActive(true);
                    SuccessNotificationDissapearance.Restart();
                }
            }, 0.5f + additionalDelay);
        }
        
        /// <summary>
        /// Clears the special camera follow through the same path as tapping the followed bubble.
        /// </summary>
        public void TappedOutside()
        {
            CyclistBoxTapped(null);
        }
        
        /// <summary>
        /// Picks the bubble nearest the pointer among those within 1.5 times their half-diagonal of
        /// it. ScreenPointToLocalPointInRectangle returns true whenever the point hits the bubble's
        /// plane, not only inside the rect, so the distance test is what limits the area. A 200 ×
        /// 60 bubble has a half-diagonal of about 104.4, so points up to about 156.6 local units
        /// from its centre count. Returns null when no bubble qualifies.
        /// </summary>
        private InGameCyclistNameBubble GetClosestCyclistBox(PointerEventData data)
        {
            InGameCyclistNameBubble closestBubble = null;
            float closestBoxValue = float.MaxValue;
            for (int i = 0; i < cyclistNamesBubblesList.Count; i++)
            {
                Vector2 pos;
                var bubble = cyclistNamesBubblesList[i];
                RectTransform rT = bubble.RectTransform;
                bool hasHover = RectTransformUtility.ScreenPointToLocalPointInRectangle(rT, data.position, data.pressEventCamera, out pos);
                if (hasHover)
                {
                    float distanceToPos = Vector2.Distance(rT.rect.center, pos);
                    if(distanceToPos <= ((rT.rect.size.magnitude / 2f) * DRAG_AREA_THRESHOLD) && distanceToPos < closestBoxValue)
                    {
                        closestBubble = bubble;
                        closestBoxValue = distanceToPos;
                    }
                }
            }
            return closestBubble;
        }

        /// <summary>
        /// Called during a drag. Highlights only the nearest qualifying bubble and clears the
        /// highlight on every other bubble, or on all of them when none qualifies.
        /// </summary>
        private void OnActionDrag(InGameActionButton button, PointerEventData eventData)
        {
            //Hover color schemes
            InGameCyclistNameBubble hovered = GetClosestCyclistBox(eventData);
            for (int i = 0; i < cyclistNamesBubblesList.Count; i++)
            {
                cyclistNamesBubblesList[i].HoveredOver(cyclistNamesBubblesList[i] == hovered);
            }
        }

        /// <summary>
        /// Applies the dragged action to the single cyclist under the drop point. Sprint-type
        /// actions must first pass CanCyclistSprint for that cyclist's current action. A failed
        /// check, or a drop away from every bubble, only clears the drag visuals.
        /// </summary>
        private void OnActionDragEnd(InGameActionButton button, PointerEventData eventData)
        {
            InGameCyclistNameBubble closestBubble = GetClosestCyclistBox(eventData);
            if (button != null && closestBubble != null)
            {
                CyclistActionType action = button.Action;
                bool valid = true;
                if (action == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE
                        || action == CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE
                        || action == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)
                {
                    valid = CyclistStrategyHandler.CanCyclistSprint(closestBubble.Cyclist, closestBubble.Cyclist.State.GetActionType());
                }
                if (valid)
                {
                    ActionTriggered(action, closestBubble.Cyclist, true);
                    closestBubble.IsDoingSingularAction = true;
                    closestBubble.StartActionReceivedAnimation();
                    // The camera follows and zooms on the cyclist only when no sprint camera
                    // animation is already running, so a running one is not interrupted.
                    if (!GameplayController.Instance.GameCamera.SprintCameraAnimationOngoing)
                    {
                        GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial = closestBubble.Cyclist;
                        GameplayController.Instance.GameCamera.PlayerSprintZoomAnimation();
                    }
                }
            }
            // Runs on every drop, valid or not, so hover highlights never stay on.
            DisableDraggingVisuals();
        }

        /// <summary>
        /// Hands the action to the player's team and logs an analytics design event, plus a second
        /// drag-drop event for single-cyclist actions. It then refreshes the action bar at once
        /// through GameplayUI instead of waiting for the timer.
        /// </summary>
        public void ActionTriggered(CyclistActionType action, Cyclist cyclist, bool forSingleCyclistOnly)
        {
            GameplayController.Instance.PlayerLeader.Team.ActionChosenByPlayer(action, cyclist, false, true, false, forSingleCyclistOnly);
            GameAnalytics.NewDesignEvent("Gameplay:Actions:" + CyclistActionHelpers.GetShortDebugName(action));
            if (forSingleCyclistOnly)
            {
                GameAnalytics.NewDesignEvent("Gameplay:ActionsDragDrop:" + CyclistActionHelpers.GetShortDebugName(action));
            }
            // UpdatePossibleActions also re-arms the one-second refresh timer, unless a drag is
            // still in progress.
            GameplayUI.Instance.ActionSelection.UpdatePossibleActions();
            DisableDraggingVisuals();
            // For a team-wide action every bubble loses its singular-action mark. The mark stays
            // only when both the new action and the bubble's current action are among sprint for
            // someone, sprint behind someone and give all you have.
            if (!forSingleCyclistOnly)
            {
                for (int i = 0; i < cyclistNamesBubblesList.Count; i++) //Reset bubbles to pre-drag state here, unless it's sprinting & now sprinting
                {
                    CyclistActionType action2 = cyclistNamesBubblesList[i].Cyclist.State.GetActionType();
                    if (!((action == CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE || action == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE || action == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)
                          && (action2 == CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE || action2 == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE || action2 == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)))
                    {
                        cyclistNamesBubblesList[i].IsDoingSingularAction = false;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the hover on every bubble and the drag visuals on every button. It is called from
        /// both drop handling and ActionTriggered.
        /// </summary>
        private void DisableDraggingVisuals()
        {
            for (int i = 0; i < cyclistNamesBubblesList.Count; i++)
            {
                cyclistNamesBubblesList[i].HoveredOver(false);
            }
            for (int i = 0; i < ListActionButtons.Count; i++)
            {
                ListActionButtons[i].DisableDraggingVisuals();
            }
        }
    }
}
