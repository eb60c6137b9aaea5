/*
 * Drives one card-style action button in a row of cyclist actions: Build assigns the cyclist,
 * action, label, icons and drag callbacks, and LateUpdate then runs every frame to slide the
 * button toward its slot, ease its scale and background colours toward the autoplay or normal
 * targets, pulse the label colour when the action may soon become impossible, and decide whether
 * dragging is allowed. A click plays a sound and, unless the button is empty, autoplay is on or a
 * head-to-head tutorial blocks it, passes the action to
 * GameplayUI.Instance.ActionSelection.ActionTriggered. A pointer press arms a 0.75 second hold
 * timer; when it runs out, LateUpdate starts the drag visuals through uiObjectDrag. Drag and
 * end-drag events are passed on to the callbacks given to Build. State shared across these paths
 * lives in clickedTimer, showDragObjectTimer, shown and positionIndex.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Selrolor.TdF;
using TMPro;
using TdF.ResourcesManagement.Loading;

public class InGameActionButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Color AgressiveColor;
    public Color DefensiveColor;
    [SerializeField]
    private Color defaultLinesColor;
    [SerializeField]
    private Color warningLinesColor;
    [SerializeField]
    private Color defaultTextColor;
    [SerializeField]
    private Color warningTextColor;
    [SerializeField]
    private float linesColorAnimationTime = 0.5f;
    
    public RectTransform BackgroundParent;
    public Image BackgroundLeft;
    public Image BackgroundRight;
    public RectTransform BackgroundPartForIndividualActions;
    public Image BackgroundPartIndividualLeft;
    public Image BackgroundPartIndividualRight;
    public TextMeshProUGUI Label;
    public TextMeshProUGUI ShadowLabel;
    public Button Button;
    public Image ActionIcon;
    [SerializeField]
    private Image actionIconToDrag;
    [SerializeField]
    private Image backgroundLeftToDrag;
    [SerializeField]
    private Image backgroundRightToDrag;
    [SerializeField]
    private Selrolor.TdF.UIObjectDrag uiObjectDrag;
    public GameObject OngoingIndicator;
    public RectTransform RectTransform;
    [SerializeField]
    private System.Collections.Generic.List<Image> borderLinesList;


    /// <summary>
    /// Build reloads the label, icons and individual-action background only when the action or the
    /// alone flag differs from the stored pair, so this starting value and a false
    /// isForAloneCyclist form the pair the first Build is compared against.
    /// </summary>
    private CyclistActionType _action = CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE;
    public CyclistActionType Action { 
        get {
            return _action;
        } 
    }

    /// <summary>
    /// Horizontal spacing between slot centres; GetPosX multiplies slot offsets by it.
    /// </summary>
    private const float buttonWidth = 240;
    /// <summary>
    /// Local y the button rests at while shown or just clicked; a hidden button heads for -500
    /// instead.
    /// </summary>
    private const float buttonYPos = 40;
    /// <summary>
    /// Caps movement per second on each axis in SetPosition, independent of the eased step size.
    /// </summary>
    private const float defaultButtonMovementSpeed = 800;

    private bool isForAloneCyclist;
    private Cyclist forCyclist;
    private string loadedIcon;
    /// <summary>
    /// While true and no recent click, UpdateLinesColor ping-pongs the label colour between the
    /// default and warning text colours.
    /// </summary>
    private bool canActionBeImpossibleSoon = false;
    private bool defaultLinesColorSet = false;
    /// <summary>
    /// Counts down from linesColorAnimationTime for each half of the pulse; linesColorGoingBack
    /// flips whenever it reaches zero.
    /// </summary>
    private float linesColorTimer;
    private bool linesColorGoingBack;
    /// <summary>
    /// Set to 0.4 on a successful click and reduced on each AssignPositionAndShow call; while
    /// positive the button stays raised and the label keeps the default colour.
    /// </summary>
    private float clickedTimer;

    public bool IsVisible{
        get{
            return shown;
        }
    }

    public bool Empty = false;
    /// <summary>
    /// Starts true, so the first hide request schedules DisableObject and the first show after that
    /// reactivates the object.
    /// </summary>
    private bool shown = true;
    /// <summary>
    /// Stays -1 until a show call assigns a slot; with the default count of 8, GetPosX(-1, 8) gives
    /// (-1 - 3.5) * 240 = -1080.
    /// </summary>
    private int positionIndex = -1;
    private int currentButtonsCount = 8;
    /// <summary>
    /// Hold-to-drag timer: -1 when idle, 0.75 after a pointer press, float.MaxValue after a drag
    /// event or release, where subtracting frame times no longer changes it, so it never reaches
    /// zero.
    /// </summary>
    private float showDragObjectTimer = -1;

    private System.Action<InGameActionButton, PointerEventData> onDragEnd;
    private System.Action<InGameActionButton, PointerEventData> onDrag;
    private PointerEventData lastDragEventData;

    /// <summary>
    /// Sets the first scale and colour targets for the current autoplay state and, when a drag
    /// component is assigned, routes its drag and end-drag callbacks into this button.
    /// </summary>
    private void Start()
    {
        VisualsDependantOnAutoplayShouldChange();

        if (uiObjectDrag != null)
        {
            uiObjectDrag.enabled = true;
            uiObjectDrag.DragCallback += OnCustomDrag;
            uiObjectDrag.EndDragCallback += OnCustomEndDrag;
        }
    }

    private void LateUpdate()
    {
        // Repeats the last slot and visibility every frame so the eased movement continues between
        // external calls; count -1 keeps the stored button count.
        AssignPositionAndShow(positionIndex, false, shown);
        UpdateLinesColor();

        // Recomputes targets only when the live autoplay flag differs from the state the current
        // targets were built for.
        if (enabledAutoplayVisualsSet)
        {
            if (!GameplayController.Instance.AutoplayOn)
            {
                VisualsDependantOnAutoplayShouldChange();
            }
        }
        else
        {
            if (GameplayController.Instance.AutoplayOn)
            {
                VisualsDependantOnAutoplayShouldChange();
            }
        }

        UpdateVisualsDependantOnAutoplay();

        if (uiObjectDrag != null)
        {
            // Dragging is blocked in head-to-head multiplayer while a ONE_ON_ONE tutorial is
            // running.
            bool blockAttackDragging = Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode &&
                                       GameplayController.Instance.IsMultiplayer &&
                                       Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData != null &&
                                       Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE;

            // Only the SPRINTING_SPRINT_BEHIND_SOMEONE action can be dragged, and never while
            // autoplay is on.
            uiObjectDrag.enabled = Action == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE &&
                                   !GameplayController.Instance.AutoplayOn &&
                                   !blockAttackDragging;
        }
        
        if (showDragObjectTimer > 0)
        {
            showDragObjectTimer -= Time.unscaledDeltaTime;

            // Starts the drag with the pointer event from the press once the hold time has passed,
            // only if dragging is still allowed at that moment.
            if (showDragObjectTimer <= 0 && uiObjectDrag != null && uiObjectDrag.enabled)
            {
                uiObjectDrag.OnBeginDrag(lastDragEventData);
            }
        }
    }

    private bool enabledAutoplayVisualsSet = false;
    private Vector3 targetScale;
    private Color targetColor;
    private Color targetColorForIndividualActionPartBG;

    /// <summary>
    /// Picks scale and colour targets: shrunk to 0.8 and dimmed during autoplay, full size and
    /// white otherwise; enabledAutoplayVisualsSet records which set is active.
    /// </summary>
    private void VisualsDependantOnAutoplayShouldChange()
    {
        if (GameplayController.Instance.AutoplayOn)
        {
            targetScale = new Vector3(0.8f, 0.8f, 0.8f);
            targetColor = new Color(0.5f, 0.5f, 0.5f, 1);
            targetColorForIndividualActionPartBG = new Color(0.68f, 0.57f, 0,1);
            enabledAutoplayVisualsSet = true;
        }
        else
        {
            targetScale = Vector3.one;
            targetColor = Color.white;
            targetColorForIndividualActionPartBG = new Color(1, 0.83f, 0, 1);
            enabledAutoplayVisualsSet = false;
        }
    }

    /// <summary>
    /// Exponential easing: each frame closes 3 × unscaled delta of the remaining gap, e.g. at 60
    /// fps about 5% per frame, so the values approach their targets without a fixed end time.
    /// </summary>
    private void UpdateVisualsDependantOnAutoplay()
    {
        transform.localScale = transform.localScale + (targetScale - transform.localScale) * Time.unscaledDeltaTime * 3;

        BackgroundLeft.color = BackgroundLeft.color + (targetColor - BackgroundLeft.color) * Time.unscaledDeltaTime * 3;
        BackgroundRight.color = BackgroundRight.color + (targetColor - BackgroundRight.color) * Time.unscaledDeltaTime * 3;

        BackgroundPartIndividualLeft.color = BackgroundPartIndividualLeft.color + (targetColorForIndividualActionPartBG - BackgroundPartIndividualLeft.color) * Time.unscaledDeltaTime * 3;
        BackgroundPartIndividualRight.color = BackgroundPartIndividualRight.color + (targetColorForIndividualActionPartBG - BackgroundPartIndividualRight.color) * Time.unscaledDeltaTime * 3;
    }

    /// <summary>
    /// Stores the per-build state on every call and refreshes the text and icons only when the
    /// action or alone flag changes; empty buttons get no label text and hidden icons.
    /// </summary>
    internal void Build(Cyclist _forCyclist, CyclistActionType action, bool aloneInGroup, bool _canActionBeImpossibleSoon, bool _empty = false, System.Action<InGameActionButton, PointerEventData> _onDragEnd = null, System.Action<InGameActionButton, PointerEventData> _onDrag = null)
    {
        forCyclist = _forCyclist;
        canActionBeImpossibleSoon = _canActionBeImpossibleSoon;
        Empty = _empty;
        onDragEnd = _onDragEnd;
        onDrag = _onDrag;

        if (Action != action || isForAloneCyclist != aloneInGroup)
        {
            _action = action;

            isForAloneCyclist = aloneInGroup;
            ShadowLabel.text = Label.text = Empty ? string.Empty : CyclistStateHandler.GetActionName(action, aloneInGroup);
            CyclistStateHandler.LoadCorrectIcon(ActionIcon, action);
            CyclistStateHandler.LoadCorrectIcon(actionIconToDrag, action);
            BackgroundPartForIndividualActions.gameObject.SetActive(CyclistStateHandler.IsIndividualyRegardedAction(action));
            ActionIcon.gameObject.SetActive(!Empty);
            actionIconToDrag.gameObject.SetActive(!Empty);

            int requiredCards = 1;
            switch (action)
            {
                case CyclistActionType.GROUP_SLIPSTREAM:
                case CyclistActionType.SPRINTING_CREATE_TRAIN:
                    requiredCards = 2;
                    break;
                case CyclistActionType.GROUP_SHARE_EFFORT:
                case CyclistActionType.GROUP_MAKE_A_PACELINE:
                case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
                case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
                case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
                case CyclistActionType.RECOVER_BRING_SUPPLIES:
                    requiredCards = 3;
                    break;
                case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
                case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                    requiredCards = 4;
                    break;
                case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                    requiredCards = 5;
                    break;
            }
        }

        // Runs once per instance: the background sprites are named after the level of the action
        // passed to the first Build, and the flag is set even when no leveling data matches, so
        // nothing is retried.
        if (!backgroundImagesSet)
        {
            ActionLevelingData actionData = Singleton<ActionsLevelingManager>.Instance.ActionLevelingDataList.Find((ActionLevelingData a) => { return a.StaticData.ActionType == action; });
            if (actionData != null)
            {
                SpriteLoader.LoadSprite(BackgroundLeft, "generic-action-card-assets", actionData.Level.ToString());
                SpriteLoader.LoadSprite(BackgroundRight, "generic-action-card-assets", actionData.Level.ToString());

                if (backgroundLeftToDrag != null && backgroundRightToDrag != null)
                {
                    SpriteLoader.LoadSprite(backgroundLeftToDrag, "generic-action-card-assets", actionData.Level.ToString());
                    SpriteLoader.LoadSprite(backgroundRightToDrag, "generic-action-card-assets", actionData.Level.ToString());
                }
            }

            backgroundImagesSet = true;
        }
    }

    public void OnClick()
    {
        // Empty slots and autoplay ignore clicks entirely, with no sound.
        if (Empty)
            return;

        if (GameplayController.Instance.AutoplayOn)
            return;

        bool onlyPlaySoundWithoutAction = false;
        // In head-to-head multiplayer with any tutorial active, a click only plays a sound; the
        // one exception is SPRINTING_SPRINT_BEHIND_SOMEONE during steps up to 4 of a ONE_ON_ONE
        // tutorial, which advances the tutorial and performs the action.
        bool blockAttackButton = 
            Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode &&
            GameplayController.Instance.IsMultiplayer &&
            Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData != null;

        if (blockAttackButton)
        {
            onlyPlaySoundWithoutAction = true;

            TutorialData tutorialData = Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData;
            if (tutorialData != null && tutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE && tutorialData.CurrentStep <= 4)
            {
                if (Action == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE)
                {
                    tutorialData.NextStep();
                    onlyPlaySoundWithoutAction = false;
                }
            }
        }


        // These seven attacking actions play the ATTACK sound; every other action plays
        // MENU_SELECT.
        if(Action == CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN
            || Action == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE
            || Action == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE
            || Action == CyclistActionType.OFFENSIVE_TRY_ESCAPE
            || Action == CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD
            || Action == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE
            || Action == CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON)
        {
            Singleton<SoundManager>.Instance.PlaySound("ATTACK");
        }
        else
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        }
        
        if (!onlyPlaySoundWithoutAction)
        {
            // Keeps the button raised for 0.4 seconds after a click, even if it is hidden in the
            // meantime.
            clickedTimer = 0.4f;
            GameplayUI.Instance.ActionSelection.ActionTriggered(Action, forCyclist, false);
        }
    }

    private bool backgroundImagesSet = false;

    /// <summary>
    /// Each call subtracts the scaled frame time from clickedTimer and moves the button one eased
    /// step; LateUpdate calls it every frame, so further calls speed up that countdown.
    /// </summary>
    public void AssignPositionAndShow(int index, bool immediate, bool show = true, int count = -1)
    {
        
        clickedTimer -= Time.deltaTime;

        if (count > 0)
        {
            currentButtonsCount = count;
        }

        // Showing again reactivates the object and cancels a pending DisableObject, so a quick
        // hide and show does not switch the button off.
        if (show && !shown)
        {
            gameObject.SetActive(true);
            CancelInvoke("DisableObject");
        }
        
        if (!show && shown)
        {
            // The object stays active for 2 seconds so it can slide down toward -500 before
            // DisableObject turns it off.
            Invoke("DisableObject", 2);
        }

        // The slot changes only on show, so a hiding button slides down from its last slot.
        if(show)
        {
            positionIndex = index;
        }

        // A button that was hidden snaps straight to its slot's x instead of sliding sideways.
        SetPosition(GetPosX(positionIndex, currentButtonsCount), show, immediate || !shown);

        shown = show;
    }

    /// <summary>
    /// Centres the row on x = 0: with 3 buttons, slots 0, 1 and 2 get -240, 0 and 240; with 4, slot
    /// 0 gets (0 - 1.5) × 240 = -360.
    /// </summary>
    public static float GetPosX(int positionIndex, int currentButtonsCount)
    {
        return (positionIndex - (currentButtonsCount - 1f) / 2f) * buttonWidth;
    }

    public static float GetPosY()
    {
        return buttonYPos;
    }

    private void DisableObject()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Each axis moves 10 × delta of its remaining gap, clamped to 800 × delta, with delta capped
    /// at 2 seconds; e.g. at delta 0.02 a 540 gap gives 108 but is limited to 16.
    /// </summary>
    private void SetPosition(float x, bool active, bool immediate)
    {
        float deltaTime = Time.unscaledDeltaTime;
        const float deltaTimeMaxMovement = 2;
        if (deltaTime > deltaTimeMaxMovement)
        {
            deltaTime = deltaTimeMaxMovement;
        }

        float maxMovement = defaultButtonMovementSpeed * deltaTime;

        // The target y stays raised while clicked, even when hidden.
        float yMoveValue = ((active || clickedTimer > 0 ? buttonYPos : -500) - transform.localPosition.y) * 10 * deltaTime;
        if (yMoveValue < -maxMovement)
        {
            yMoveValue = -maxMovement;
        }
        else if (yMoveValue > maxMovement)
        {
            yMoveValue = maxMovement;
        }

        if (immediate)
        {
            // Immediate mode snaps only x; y still takes its eased, clamped step.
            transform.localPosition = new Vector3(x, transform.localPosition.y);
            transform.localPosition += new Vector3(0, yMoveValue);
        }
        else
        {
            float xMoveValue = (x - transform.localPosition.x) * 10 * deltaTime;
            if (xMoveValue > maxMovement)
            {
                xMoveValue = maxMovement;
            }
            else if (xMoveValue < -maxMovement)
            {
                xMoveValue = -maxMovement;
            }
            transform.localPosition += new Vector3(xMoveValue, yMoveValue);
        }
    }

    /// <summary>
    /// Returns the world-space centre as the average of BackgroundParent's four corners; halfWidth
    /// is half the corners' x span divided by Screen.width.
    /// </summary>
    public Vector3 GetButtonPosition(out float halfWidth)
    {
        Vector3[] corners = new Vector3[4];
        BackgroundParent.GetWorldCorners(corners);
        Vector3 sum = Vector3.zero;

        float minX = float.MaxValue;
        float maxX = float.MinValue;
        for (int i = 0, length = corners.Length; i < length; i++)
        {
            sum += corners[i];
            minX = Mathf.Min(minX, corners[i].x);
            maxX = Mathf.Max(maxX, corners[i].x);
        }

        halfWidth = (maxX - minX) / Screen.width * 0.5f;

        return sum / corners.Length;
    }

    /// <summary>
    /// Three cases in priority order: a recent click forces the default label colour, a possibly
    /// impossible action pulses it, otherwise the default colour is set and defaultLinesColorSet
    /// marks the default state.
    /// </summary>
    private void UpdateLinesColor()
    {
        if (clickedTimer > 0)
        {
            defaultLinesColorSet = false;
            Label.color = defaultTextColor;
        }
        else if (canActionBeImpossibleSoon)
        {
            defaultLinesColorSet = false;
            linesColorTimer -= Time.unscaledDeltaTime;
            if (linesColorTimer <= 0)
            {
                linesColorTimer = linesColorAnimationTime;
                linesColorGoingBack = !linesColorGoingBack;
            }

            if (linesColorTimer > 0)
            {
                // Forward legs go from 1 (warning) to 0 (default) as the timer runs down, and back
                // legs go the reverse way; e.g. with 0.5 s legs and 0.25 s left the colour is
                // halfway.
                float positionInCycle = linesColorTimer / linesColorAnimationTime;

                if(linesColorGoingBack)
                {
                    positionInCycle = 1 - positionInCycle;
                }

                Color col = new Color(defaultLinesColor.r - (defaultLinesColor.r - warningLinesColor.r) * positionInCycle,
                    defaultLinesColor.g - (defaultLinesColor.g - warningLinesColor.g) * positionInCycle,
                    defaultLinesColor.b - (defaultLinesColor.b - warningLinesColor.b) * positionInCycle,
                    defaultLinesColor.a - (defaultLinesColor.a - warningLinesColor.a) * positionInCycle);

                Color col2 = new Color(defaultTextColor.r - (defaultTextColor.r - warningTextColor.r) * positionInCycle,
                    defaultTextColor.g - (defaultTextColor.g - warningTextColor.g) * positionInCycle,
                    defaultTextColor.b - (defaultTextColor.b - warningTextColor.b) * positionInCycle,
                    defaultTextColor.a - (defaultTextColor.a - warningTextColor.a) * positionInCycle);

                Label.color = col2;
            }
        }
        else
        {
            Label.color = defaultTextColor;
            defaultLinesColorSet = true;
        }
    }

    private void SetLinesColor(Color color)
    {
        for (int i = 0; i < borderLinesList.Count; i++)
        {
            borderLinesList[i].color = color;
        }
    }

    /// <summary>
    /// Passes the drag on to the Build callback, then disarms the hold timer so LateUpdate does not
    /// start the drag again.
    /// </summary>
    public void OnCustomDrag(PointerEventData eventData)
    {
        if (onDrag != null)
        {
            onDrag(this, eventData);
        }

        showDragObjectTimer = float.MaxValue;
    }

    public void OnCustomEndDrag(PointerEventData eventData)
    {
        if (onDragEnd != null)
        {
            onDragEnd(this, eventData);
        }

        // Disarms the hold timer after the end-drag callback, as for drag events.
        showDragObjectTimer = float.MaxValue;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Arms the hold timer and keeps this press event so LateUpdate can start the drag with it
        // after 0.75 seconds.
        showDragObjectTimer = 0.75f;
        lastDragEventData = eventData;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Ends the drag only when the hold timer has already fired, dragging is allowed and
        // UIObjectDrag reports an ongoing drag.
        if (uiObjectDrag != null && uiObjectDrag.enabled && UIObjectDrag.IsDragging && showDragObjectTimer <= 0)
        {
            uiObjectDrag.OnEndDrag(eventData);
        }

        showDragObjectTimer = float.MaxValue;
    }

    public void DisableDraggingVisuals()
    {
        // Ends any drag with a null event so the drag visuals close without a pointer.
        if (uiObjectDrag != null && uiObjectDrag.enabled)
        {
            uiObjectDrag.OnEndDrag(null);
        }
    }
}
