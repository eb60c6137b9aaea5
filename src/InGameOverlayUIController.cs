/*
 * Runs the in-race overlay: minimap pins and markers, group and gap labels, the objectives panel,
 * pause and sound buttons, fast-forward arrows and timed fade panels. Awake builds the gate pins,
 * two group views and at most one objectives panel, then hides race-only elements until
 * GameStarted(true) is called. Each frame while the race is not finished, Update moves the minimap
 * markers, refreshes gap labels once per second and objective progress every 0.4 s of real time.
 * Pause, sound and fast-forward handlers write their state to GameplayController or SoundManager
 * and then redraw their buttons. Time spent at each speed and with autoplay on or off builds up
 * while the race runs unpaused and is sent as analytics events by SendFastForwardAnalytics.
 * Warning 0649 is silenced because the serialized fields are assigned in the Unity inspector
 * rather than in code.
 */
#pragma warning disable 0649

using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using GameAnalyticsSDK;
using TMPro;
using Tutorial;

/// <summary>
/// Expects GameplayController.Instance, its Map and its Groups to exist by the time Awake runs,
/// since Awake reads all three without null checks.
/// </summary>
public class InGameOverlayUIController : MonoBehaviour
{
    /// <summary>
    /// Optional; every tutorial method null-checks it before toggling it.
    /// </summary>
    [SerializeField]
    private GameObject pauseContentParent;

    [SerializeField]
    private GameObject pauseButtonParent;

    public Animator AnimatorBottonUI;
    public Animator AnimatorLeaveButton;
    public Button ButtonLeave;
    public SliderButton ButtonMusic;
    public SliderButton ButtonSFX;
    /// <summary>
    /// This icon and the resume icon below are swapped by Pause and Unpause so exactly one shows at
    /// a time.
    /// </summary>
    [SerializeField]
    private GameObject pauseButtonPauseIcon;
    [SerializeField]
    private GameObject pauseButtonResumeIcon;

    public GameObject PrefabPeloton;
    public GameObject PrefabPin;
    public RectTransform RectElementsContainer;

    public RectTransform RectPauseButton;
    public RectTransform RectInfos;

    /// <summary>
    /// Supplies the width ratio and total width that turn a road tile index into a marker x offset.
    /// </summary>
    public MiniMap MiniMap;
    public Image CameraMarker;
    [SerializeField]
    private Image playerCyclistDoingBringSuppliesMarker;
    [SerializeField]
    private List<Image> otherGroupsMarkersList;

    public GameObject InGameObjectivePrefab;
    public Transform InGameObjectivesContainer;

    /// <summary>
    /// AddInGameObjectives adds at most one panel, and only index 0 receives value updates.
    /// </summary>
    private List<InGameObjectives> listInGameObjectives = new List<InGameObjectives>();
    private List<TopologyPinController> pinsList = new List<TopologyPinController>();

    /// <summary>
    /// Countdown to the next objectives refresh; reloaded with 0.4 s each time it drops below zero.
    /// </summary>
    private float objectivesUpdateTimer;

    public Image Fade;

    /// <summary>
    /// Both group views are created once in GenerateGroups and reused for the whole race.
    /// </summary>
    private InGameGroupUIController pelotonGroupView;
    private InGameGroupUIController otherBiggestGroupView;

    public Image OneOnOneDistanceParent;
    public TextMeshProUGUI OneOnOneDistanceLabel;

    [SerializeField]
    private Image fastForwardingImage1;
    [SerializeField]
    private Image fastForwardingImage2;

    [SerializeField]
    private Sprite fastForwardingIconEnabled;
    [SerializeField]
    private Sprite fastForwardingIconDisabled;

    /// <summary>
    /// fadeTime is the full duration given to ShowFade and fadeTimer the time left; their
    /// difference drives the fade alpha.
    /// </summary>
    private float fadeTime;
    private float fadeTimer;
    /// <summary>
    /// Set only by Pause and Unpause; TogglePause reads it to choose which way to switch.
    /// </summary>
    private bool paused;
    /// <summary>
    /// Counts down in scaled game time; the gap labels refresh each time it reaches zero.
    /// </summary>
    private float updateLabelsTimer;
    public TextMeshProUGUI LabelDistanceGroupAhead;
    public TextMeshProUGUI LabelDistanceGroupBehind;
    /// <summary>
    /// Map length in scene units, used to normalize group positions; GameStarted refreshes it, and
    /// Awake calls GameStarted, so it holds the real length before the first Update.
    /// </summary>
    private float mapLengthInSceneValuesCache = 1f;

    /// <summary>
    /// The one-on-one panel's alpha is oneOnOneDistanceFadeTimer / oneOnOneDistanceFadeTime.
    /// </summary>
    private float oneOnOneDistanceFadeTime;
    private float oneOnOneDistanceFadeTimer;

    [SerializeField]
    private TutorialTextBox tutorialTextBox;
    /// <summary>
    /// Holds the one-on-one tutorial only after its text box has been set up in GameStarted;
    /// otherwise it is null.
    /// </summary>
    private TutorialData currentTutorialData;


    /// <summary>
    /// Real-time seconds spent in each speed band, measured only while the race is started and not
    /// paused.
    /// </summary>
    private float fastForwardingTimerX1;
    private float fastForwardingTimerX2;
    private float fastForwardingTimerX4;

    /// <summary>
    /// Real-time seconds with autoplay on and off, counted under the same conditions as the speed
    /// timers.
    /// </summary>
    private float autoplayOnTimer;
    private float autoplayOffTimer;

    private void Awake()
    {

        EtapeData etape = GameplayController.Instance.GetCorrectEtapeData();

        // Builds pins only for intermediate gates; start, finish and restock gates are skipped
        // inside GenerateGates.
        GenerateGates(etape);
        // Must run before GameStarted below, which activates or deactivates the two group views
        // this creates.
        GenerateGroups(GameplayController.Instance.Groups);
        AddInGameObjectives();

        ButtonLeave.onClick.AddListener(() => { OnLeave(); });
        ButtonSFX.button.onClick.AddListener(() => { ToggleSFX(); });
        ButtonMusic.button.onClick.AddListener(() => { ToggleMusic(); });

        // Caches the map length and hides the pause button, camera marker, supplies marker and
        // group views until the race actually starts.
        GameStarted(false);

        // Reset comes before Enable or Disable so each slider shows the state SoundManager
        // currently holds.
        ButtonSFX.Reset();
        if (Singleton<SoundManager>.Instance.SoundOn)
        {
            ButtonSFX.Enable();
        }
        else
        {
            ButtonSFX.Disable();
        }

        ButtonMusic.Reset();

        if (Singleton<SoundManager>.Instance.MusicOn)
        {
            ButtonMusic.Enable();
        }
        else
        {
            ButtonMusic.Disable();
        }

        // Makes the arrows match whatever speed GameplayController already has, for example a
        // speed carried over from earlier.
        RefreshFastForward();
    }

    public void GameStarted(bool started = true)
    {
        // Caches map length so UpdateGroups can divide by it every frame without going through
        // Map.
        mapLengthInSceneValuesCache = GameplayController.Instance.Map.LengthInSceneValue;
        
        this.ShowPauseButton(started);
        CameraMarker.gameObject.SetActive(started);
        playerCyclistDoingBringSuppliesMarker.gameObject.SetActive(false);
        this.pelotonGroupView.gameObject.SetActive(started);
        this.otherBiggestGroupView.gameObject.SetActive(started);

        // The tutorial handling below runs only when a head-to-head multiplayer race starts.
        if (started && GameplayController.Instance.IsMultiplayer && Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
        {
            bool hasCurrentTutorialData = Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode && GameplayController.Instance.IsMultiplayer && Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData != null;
            if (hasCurrentTutorialData)
            {
                currentTutorialData = Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData;

                // An active tutorial sitting at step 2 is moved on to step 3 once the race begins.
                if (currentTutorialData != null && currentTutorialData.CurrentStep == 2)
                {
                    currentTutorialData.NextStep();
                 }
            }

            // Replaces the value read above with the saved one-on-one tutorial; its text box opens
            // only if that tutorial is unfinished and below step 15, otherwise the field is
            // cleared.
            currentTutorialData = Singleton<GameDataManager>.Instance.TutorialState.GetTutorialOfType(TutorialType.ONE_ON_ONE);
            if (currentTutorialData != null && !currentTutorialData.IsFinished() && currentTutorialData.CurrentStep < 15)
            {
                tutorialTextBox.Setup(currentTutorialData);
            }
            else {
                currentTutorialData = null;
            }
            
        }
    }

    void ToggleSFX()
    {
        // The new state is the inverse of SoundManager's current flag; the button is redrawn
        // before the flag is written back.
        var toggle = !Singleton<SoundManager>.Instance.SoundOn;
        if (toggle)
        {
            ButtonSFX.Enable();
        }
        else
        {
            ButtonSFX.Disable();
        }
        Singleton<SoundManager>.Instance.SoundOn = toggle;
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
    }

    void ToggleMusic()
    {
        // Here the click sound plays before the music flag changes, whereas ToggleSFX plays it
        // after writing SoundOn.
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
        var toggle = !Singleton<SoundManager>.Instance.MusicOn;
        if (toggle)
        {
            ButtonMusic.Enable();
        }
        else
        {
            ButtonMusic.Disable();
        }
        Singleton<SoundManager>.Instance.MusicOn = toggle;
    }

    void OnLeave()
    {
        GameplayUI.Instance.OnQuitClick();
    }

    /// <summary>
    /// Deactivates every gate pin; null entries, such as destroyed objects, are skipped.
    /// </summary>
    public void HideGatePins()
    {
        if (pinsList != null)
        {
            for (int i = 0; i < pinsList.Count; i++)
            {
                if (pinsList[i] != null)
                {
                    pinsList[i].gameObject.SetActive(false);
                }
            }
        }
    }

    void Update()
    {
        // Map, group, gap and objective updates stop once the race is finished, leaving those
        // elements in their last state.
        if (GameplayController.Instance != null && !GameplayController.Instance.Finished)
        {
            UpdateMap();
            UpdateGroups();
            UpdateDistances();
            UpdateInGameObjectives();
        }


        // Fade alpha rises from 0 to 1 over fadeTime; for example, with fadeTime 2 and fadeTimer
        // 1.5, alpha is (2 − 1.5) / 2 = 0.25.
        if (fadeTimer > 0f)
        {
            fadeTimer -= Time.unscaledDeltaTime;
            Fade.color = new Color(0f, 0f, 0f, (fadeTime - fadeTimer) / fadeTime);
            if (fadeTimer <= 0f)
            {
                // The last frame can push the timer below zero, so alpha is set to exactly 1;
                // nothing here hides the fade afterwards.
                Fade.color = new Color(0f, 0f, 0f, 1f);
            }
        }

        // The panel fades out as the timer runs down and is deactivated once the timer goes
        // negative; for example, with time 4 the timer still starts at 2, so alpha begins near
        // 0.5.
        if (OneOnOneDistanceParent.gameObject.activeSelf)
        {
            if (oneOnOneDistanceFadeTimer >= 0f)
            {
                oneOnOneDistanceFadeTimer -= Time.unscaledDeltaTime;
                OneOnOneDistanceLabel.color = new Color(1f, 1f, 1f, oneOnOneDistanceFadeTimer / oneOnOneDistanceFadeTime);
                OneOnOneDistanceParent.color = new Color(0f, 0f, 0f, oneOnOneDistanceFadeTimer / oneOnOneDistanceFadeTime);
            }
            else
            {
                OneOnOneDistanceParent.gameObject.SetActive(false);
            }
        }

        // Speed bands are split at 1.9 and 2.1, bracketing the 1, 2 and 4 values that
        // FastForwardTapped sets.
        if (GameplayController.Instance.Started && !GameplayController.Instance.IsPaused())
        {
            float currentGameSpeed = GameplayController.Instance.GetFastForwardingSpeed();

            if (currentGameSpeed < 1.9f)
            {
                fastForwardingTimerX1 += Time.unscaledDeltaTime;
            }
            else if (currentGameSpeed > 2.1f)
            {
                fastForwardingTimerX4 += Time.unscaledDeltaTime;
            }
            else
            {
                fastForwardingTimerX2 += Time.unscaledDeltaTime;
            }

            if (GameplayController.Instance.AutoplayOn)
            {
                autoplayOnTimer += Time.unscaledDeltaTime;
            }
            else
            {
                autoplayOffTimer += Time.unscaledDeltaTime;
            }
        }

        // During a mandatory tutorial, Escape does nothing; return is safe here because this is
        // the last step of Update.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (TutorialController.IsMandatoryTutorialInProgress())
                return;

            this.TogglePause();
        }
    }

    public void FastForwardTapped()
    {
        // Once the faster-finish trigger fires or the win animation plays, taps are ignored unless
        // a mandatory tutorial is in progress.
        if (GameplayController.Instance.Adaptee.EtapeFasterFinishTriggered || GameplayUI.Instance.IsWinAnimationPlaying())
        {
            if (!TutorialController.IsMandatoryTutorialInProgress())
                return;
        }

        // When allowsFastForwardChange ends up true, the speed cycle below is skipped; it starts
        // true in any head-to-head tutorial and becomes false for the one-on-one tutorial from
        // step 6 on.
        bool hasCurrentTutorialData = Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode && GameplayController.Instance.IsMultiplayer && Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData != null;
        bool allowsFastForwardChange = false;
        if (hasCurrentTutorialData)
        {
            allowsFastForwardChange = true;
            TutorialData currentTutorialData = Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData;
            if (currentTutorialData != null && currentTutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE)
            {
                if (currentTutorialData.CurrentStep >= 6)
                {
                    allowsFastForwardChange = false;
                }

                // A tap at one-on-one step 6 also moves the tutorial to step 7.
                if (currentTutorialData.CurrentStep == 6)
                {
                    currentTutorialData.NextStep();
                }
            }
        }


        // Cycles speed 1 → 2 → 4 → 1 using the same band limits as Update; for example, a current
        // speed of 2 falls in the else branch and becomes 4.
        if (!allowsFastForwardChange)
        {
            if (GameplayController.Instance.GetFastForwardingSpeed() < 1.9f)
            {
                GameplayController.Instance.SetFastForwardingSpeed(2f);
            }
            else if (GameplayController.Instance.GetFastForwardingSpeed() > 2.1f)
            {
                GameplayController.Instance.SetFastForwardingSpeed(1f);
            }
            else
            {
                GameplayController.Instance.SetFastForwardingSpeed(4f);
            }

        }
        // The arrows are redrawn even when the speed was left unchanged.
        RefreshFastForward();
        GameplayController.Instance.GameCamera.SetWeatherParticlesSimulationSpeed(false);
    }

    public void RefreshFastForward()
    {
        float currentGameSpeed = GameplayController.Instance.GetFastForwardingSpeed();

        // Arrow 1 lights above 1.1 and arrow 2 above 2.1, so speed 1 shows no lit arrows, speed 2
        // shows one and speed 4 shows both.
        this.SetFastForwardArrow(fastForwardingImage2, currentGameSpeed > 2.1f);
        this.SetFastForwardArrow(fastForwardingImage1, currentGameSpeed > 1.1f);
    }

    void SetFastForwardArrow(Image image, bool enabled)
    {
        if (enabled)
        {
            image.sprite = this.fastForwardingIconEnabled;
            image.color = Color.white;
        }
        else
        {
            image.sprite = this.fastForwardingIconDisabled;
            // Disabled arrows use the disabled sprite at half opacity.
            image.color = new Color(1, 1, 1, 0.5f);
        }
    }

    /// <summary>
    /// Returns the centre of the arrows' parent rect as the average of its four world corners, and
    /// its half-width as a fraction of Screen.width.
    /// </summary>
    public Vector3 GetFFButtonPosition(out float halfWidth)
    {
        halfWidth = 0;
        Vector3[] corners = new Vector3[4];
        RectTransform parent = fastForwardingImage1.transform.parent.GetComponent<RectTransform>();
        if (parent != null)
        {
            parent.GetWorldCorners(corners);
            Vector3 position = Vector3.zero;
            float minx = float.MaxValue;
            float maxx = float.MinValue;
            for (int i = 0; i < corners.Length; i++)
            {
                position += corners[i];
                minx = Mathf.Min(minx, corners[i].x);
                maxx = Mathf.Max(maxx, corners[i].x);
            }
            // For example, corners spanning x 100 to 300 on a 1000-pixel-wide screen give (200 /
            // 1000) × 0.5 = 0.1; this is a screen fraction only when world x is measured in
            // pixels.
            halfWidth = (maxx - minx) / Screen.width * 0.5f;
            return position / corners.Length;
        }
        // When the parent has no RectTransform, both the position and halfWidth are zero.
        return Vector3.zero;
    }

    private void UpdateDistances()
    {
        // Uses scaled Time.deltaTime, so how often the labels refresh follows the game's time
        // scale.
        updateLabelsTimer -= Time.deltaTime;
        if (updateLabelsTimer <= 0)
        {
            // Adding 1 rather than resetting to 1 keeps the once-per-second cadence from drifting
            // when a frame overshoots.
            updateLabelsTimer += 1f; //seconds

            if (GameplayController.Instance != null && GameplayController.Instance.Groups.Count > 0 &&
                GameplayController.Instance.Map != null && GameplayController.Instance.Map.FinishingLine != null)
            {
                Group playerGroup = GameplayController.Instance.PlayerLeader.Group;
                Group peloton = GameplayController.Instance.Peloton;
                // Groups[0] is treated as the leading group; its start position is compared
                // against the player's group below.
                Group leader = GameplayController.Instance.Groups[0];

                // The behind label shows the player's lead over the peloton, and only when the
                // player's group is a different group ahead of it.
                if (playerGroup != peloton && playerGroup.GroupBegining > peloton.GroupBegining)
                {
                    SetupGapTimeLabel(this.LabelDistanceGroupBehind, playerGroup.GroupBegining - peloton.GroupBegining, true);
                }
                else
                {
                    // The label's grandparent container is what gets hidden and shown, not the
                    // label itself.
                    this.LabelDistanceGroupBehind.transform.parent.parent.gameObject.SetActive(false);
                }

                // The ahead label shows how far the leading group is in front of the player's
                // group, unless the player's group is the leader.
                if (playerGroup != leader && leader.GroupBegining > playerGroup.GroupBegining)
                {
                    SetupGapTimeLabel(this.LabelDistanceGroupAhead, leader.GroupBegining - playerGroup.GroupBegining, false);
                }
                else
                {
                    this.LabelDistanceGroupAhead.transform.parent.parent.gameObject.SetActive(false);
                }
            }
        }
    }

    private void SetupGapTimeLabel(TextMeshProUGUI label, float distanceGap, bool isPeloton)
    {
        // Converts scene distance to seconds at 3.5 s per unit; for example, a gap of 20 gives 70
        // s, which displays as 1'10''.
        float gapInSeconds = distanceGap * 3.5f;
        int minutes = Mathf.FloorToInt(Mathf.Abs(gapInSeconds) / 60);
        int seconds = Mathf.FloorToInt(Mathf.Abs(gapInSeconds)) % 60;
        label.text = minutes.ToString() + "'" + seconds.ToString("00") + "''";
        label.transform.parent.parent.gameObject.SetActive(true);
    }

    //position in minimap
    private void UpdateMap()
    {
        if (GameplayController.Instance != null && GameplayController.Instance.Map != null)
        {
            // The camera's road tile times the width ratio, shifted left by half the minimap
            // width, places tile 0 at the minimap's left edge; for example, width 400, ratio 2 and
            // tile 50 give −200 + 100 = −100.
            float ratioWidth = MiniMap.GetRatioWidth();
            float minimapWidth = MiniMap.GetMinimapWidth();
            int currentCameraTile       = GameplayController.Instance.Map.GetRoadTile(GameplayController.Instance.GameCamera.Position.x);
            float currentCameraRoadPosX = currentCameraTile * ratioWidth;
            float currentCameraMiniPosX = -(minimapWidth / 2) + currentCameraRoadPosX;
            // Moves the marker 5 × dt of the remaining distance each frame; at 60 fps that is
            // about 8% per frame, so the marker eases in rather than jumping.
            currentCameraMiniPosX = CameraMarker.rectTransform.anchoredPosition.x + (currentCameraMiniPosX - CameraMarker.rectTransform.anchoredPosition.x) * Time.unscaledDeltaTime * 5;
            CameraMarker.rectTransform.anchoredPosition = new Vector2(currentCameraMiniPosX, CameraMarker.rectTransform.anchoredPosition.y);
            // The marker's width is the camera view length in road elements times the width ratio,
            // so it spans what the camera shows.
            CameraMarker.rectTransform.sizeDelta = new Vector2(ratioWidth * MapHelpers.GetCameraViewInSceneValue() / (MapHelpers.PixelValueToSceneValue(GameplayController.Instance.Map.SpritesReferences.RoadElementWidth)), CameraMarker.rectTransform.sizeDelta.y);

            // Takes the first player cyclist found doing the bring-supplies action; that marker is
            // placed directly, without smoothing.
            Cyclist playerCyclistDoingBringSuppliesAction = GameplayController.Instance.PlayerCyclists.Find(c => c.State.GetActionType() == CyclistActionType.RECOVER_BRING_SUPPLIES);
            this.playerCyclistDoingBringSuppliesMarker.gameObject.SetActive(playerCyclistDoingBringSuppliesAction != null);
            if (playerCyclistDoingBringSuppliesAction != null)
            {
                int playerCyclistDoingBringSuppliesActionTile = GameplayController.Instance.Map.GetRoadTile(playerCyclistDoingBringSuppliesAction.Position.x);
                float playerCyclistDoingBringSuppliesActionRoadPosX = playerCyclistDoingBringSuppliesActionTile * ratioWidth;
                this.playerCyclistDoingBringSuppliesMarker.rectTransform.anchoredPosition = new Vector2(-(minimapWidth / 2) + playerCyclistDoingBringSuppliesActionRoadPosX, this.playerCyclistDoingBringSuppliesMarker.rectTransform.anchoredPosition.y);
            }
        }
    }

    private void UpdateGroups()
    {
        List<Group> groups = GameplayController.Instance.Groups;
        Group biggestOtherGroup = null;

        // Picks the largest non-peloton group that still ends before the map length and starts
        // ahead of the peloton; on equal counts the earlier group in the list wins because the
        // comparison is strict.
        for (int i = 0; i < groups.Count; i++)
        {
            Group group = groups[i];
            if (group.GroupEnding < this.mapLengthInSceneValuesCache && group.Type != GroupType.PELOTON && group.GroupBegining > GameplayController.Instance.Peloton.GroupBegining)
            {
                if (biggestOtherGroup == null || biggestOtherGroup.CyclistsCount < group.CyclistsCount)
                {
                    biggestOtherGroup = group;
                }
            }
        }

        // The peloton view is refreshed only while the peloton ends before the live map length;
        // past that point it keeps its last state.
        if (GameplayController.Instance.Map != null && GameplayController.Instance.Peloton.GroupEnding < GameplayController.Instance.Map.LengthInSceneValue)
        {
            pelotonGroupView.SetGroup(GameplayController.Instance.Peloton);
            this.SetPositionOfGroup(pelotonGroupView, GameplayController.Instance.Peloton);
        }

        if (biggestOtherGroup != null)
        {
            otherBiggestGroupView.SetGroup(biggestOtherGroup);
            this.SetPositionOfGroup(otherBiggestGroupView, biggestOtherGroup);
        }
        else
        {
            otherBiggestGroupView.Hide();
        }

        // Every group uses up one marker slot while slots remain, including the peloton, the
        // biggest group and finished groups, which just hide their slot, so slot i follows group
        // i.
        int usedMarkers = 0;
        for (int i = 0; i < groups.Count; i++)
        {
            Group group = groups[i];
            if (group.GroupEnding < this.mapLengthInSceneValuesCache && group != GameplayController.Instance.Peloton && group != biggestOtherGroup)
            {
                if (this.otherGroupsMarkersList.Count > usedMarkers)
                {
                    this.otherGroupsMarkersList[usedMarkers].gameObject.SetActive(true);
                    // Equal anchor x values with y running from 0 to 1 stretch the marker over the
                    // full height at the group's normalized start, eased at the same 5 × dt rate
                    // as the camera marker.
                    float newNormPositionOfBackMost = group.GroupBegining / this.mapLengthInSceneValuesCache;
                    float currentNormPositionX = this.otherGroupsMarkersList[usedMarkers].rectTransform.anchorMax.x;
                    newNormPositionOfBackMost = currentNormPositionX + (newNormPositionOfBackMost - currentNormPositionX) * Time.unscaledDeltaTime * 5;
                    this.otherGroupsMarkersList[usedMarkers].rectTransform.anchorMax = new Vector2(newNormPositionOfBackMost, 1);
                    this.otherGroupsMarkersList[usedMarkers].rectTransform.anchorMin = new Vector2(newNormPositionOfBackMost, 0);
                    this.otherGroupsMarkersList[usedMarkers].rectTransform.anchoredPosition = Vector2.zero;

                    usedMarkers++;
                }
            }
            else
            {
                if (this.otherGroupsMarkersList.Count > usedMarkers)
                {
                    this.otherGroupsMarkersList[usedMarkers].gameObject.SetActive(false);

                    usedMarkers++;
                }
            }
        }

        // Slots beyond the number of groups are hidden.
        for (int j = usedMarkers; j < this.otherGroupsMarkersList.Count; j++)
        {
            this.otherGroupsMarkersList[j].gameObject.SetActive(false);
        }
    }

    private void SetPositionOfGroup(InGameGroupUIController uiController, Group groupReference)
    {
        if (groupReference != null && GameplayController.Instance.Map != null)
        {
            // The x position is the group's start divided by map length; the height is the minimap
            // profile at that start's road tile.
            float normalizedScenePositionOfBackMost = groupReference.GroupBegining / this.mapLengthInSceneValuesCache;
            uiController.SetPosition(normalizedScenePositionOfBackMost, this.MiniMap.GetMinimapHeight(GameplayController.Instance.Map.GetRoadTile(groupReference.GroupBegining)), groupReference.Type == GroupType.PELOTON);
        }
    }

    private void AddInGameObjectives()
    {
        // An objectives panel is built outside tutorials or in tutorials II and III, and only in
        // single-player races.
        if (!GameplayController.Instance.IsTutorial || TutorialController.INGAME_TUTORIAL_II || TutorialController.INGAME_TUTORIAL_III)
        {
            if (!GameplayController.Instance.IsMultiplayer)
            {
                CompetitionStateData competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
                EtapeObjectivesData objectives = competition.GetCurrentStageObjective();
                EtapeObjectivesStaticData etapeStaticForObjective = GameplayController.Instance.Map.EtapeData.StaticData.ObjectivesStaticData;

                // Tutorial II replaces the stage's objectives with a fixed goal of 2 mountain
                // points and nothing else.
                if (TutorialController.INGAME_TUTORIAL_II)
                {
                    etapeStaticForObjective = new EtapeObjectivesStaticData();
                    etapeStaticForObjective.BeTopX = 0;
                    etapeStaticForObjective.SprintPointsToGather = 0;
                    etapeStaticForObjective.MountainPointsToGather = 2;
                }

                GameObject newObject = Instantiate(InGameObjectivePrefab, new Vector3(), Quaternion.identity);
                newObject.SetActive(true);
                InGameObjectives objectiveScript = newObject.GetComponent<InGameObjectives>();
                // Passing false keeps the prefab's local layout instead of its world position when
                // it is reparented.
                newObject.transform.SetParent(this.InGameObjectivesContainer, false);
                objectiveScript.Build(objectives, etapeStaticForObjective, GameplayController.Instance.CompetitionType);
                this.listInGameObjectives.Add(objectiveScript);
            }
        }
    }

    private void UpdateInGameObjectives()
    {
        if (!GameplayController.Instance.IsMultiplayer)
        {
            // In tutorial I, objective values are never updated.
            if (TutorialController.INGAME_TUTORIAL_I)
            {
                return;
            }

            objectivesUpdateTimer -= Time.unscaledDeltaTime;
            if (objectivesUpdateTimer < 0.0f)
            {
                objectivesUpdateTimer += 0.4f;

                int groupSprintPointsResult = 0;
                int groupMountainPointsResult = 0;

                // Points earned during this stage are the virtual totals minus the stored totals;
                // for example, 12 virtual and 8 stored adds 4.
                for (int i = 0; i < GameplayController.Instance.PlayerCyclists.Count; i++)
                {
                    Cyclist cyclist = GameplayController.Instance.PlayerCyclists[i];
                    groupSprintPointsResult +=  cyclist.VirtualSprintPoints - cyclist.Data.SprintPoints;
                    groupMountainPointsResult += cyclist.VirtualMountainPoints - cyclist.Data.MountainPoints;
                }

                // Becomes the 1-based rank of the best-placed player cyclist at the last gate, or
                // stays int.MaxValue if none of them is ranked.
                int lowestPosition = int.MaxValue;

                for (int i = 0; i < GameplayController.Instance.Map.LastGateData.Ranking.Count; i++)
                {
                    if (GameplayController.Instance.PlayerCyclists.Find(c => c.AssignedId == GameplayController.Instance.Map.LastGateData.Ranking[i]) != null)
                    {
                        lowestPosition = i + 1;
                        break;
                    }
                }

                CompetitionStateData competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
                int playerGeneralPosition = int.MaxValue;
                int playerSprintPosition = int.MaxValue;
                int playerMountainPosition = int.MaxValue;
                // Jersey ranks are computed only once the last gate has a ranking; if no player
                // cyclist is found, FindIndex gives −1, so the rank becomes 0.
                if (GameplayController.Instance.Map.LastGateData.Ranking.Count > 0)
                {
                    playerGeneralPosition = RankingsHelpers
                        .OrderForJerseyRanking(GameplayController.Instance.Cyclists, JerseyType.TIME_RANKING_JERSEY, competition.StaticData.Type).ToList()
                        .FindIndex(c => c.IsPlayerCyclist) + 1;
                    playerSprintPosition = RankingsHelpers
                        .OrderForJerseyRanking(GameplayController.Instance.Cyclists, JerseyType.SPRINT_RANKING_JERSEY, competition.StaticData.Type).ToList()
                        .FindIndex(c => c.IsPlayerCyclist) + 1;
                    playerMountainPosition = RankingsHelpers
                        .OrderForJerseyRanking(GameplayController.Instance.Cyclists, JerseyType.MOUNTAIN_RANKING_JERSEY, competition.StaticData.Type).ToList()
                        .FindIndex(c => c.IsPlayerCyclist) + 1;
                }

                if (this.listInGameObjectives != null && this.listInGameObjectives.Count > 0)
                {
                    this.listInGameObjectives[0].UpdateValues(lowestPosition, groupSprintPointsResult, groupMountainPointsResult, playerGeneralPosition, playerSprintPosition, playerMountainPosition);
                }
            }
        }
    }

    private void GenerateGates(EtapeData etape)
    {
        CompetitionStateData competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
        Map map = GameplayController.Instance.Map;
        for (int i = 0; i < etape.EtapeGatesData.Length; i++)
        {
            EtapeGateData gateData = etape.EtapeGatesData[i];
            // Start, finish and restock gates get no pin.
            if (gateData.StaticData.Type == EtapeGateType.GATE_TYPE_FINISH_LINE ||
                gateData.StaticData.Type == EtapeGateType.GATE_TYPE_START_LINE || gateData.StaticData.Type == EtapeGateType.GATE_TYPE_RESTOCK)
            {
                continue;
            }
            // The cast to float avoids integer division; for example, tile 150 on a 600-tile map
            // gives 0.25.
            float normalizedPosition = gateData.StaticData.TilePosition / (float)map.LengthInTiles;
            this.AddPin(normalizedPosition, gateData.StaticData.Type, GameplayController.Instance.CompetitionType);
        }
    }

    private void GenerateGroups(List<Group> groups)
    {
        this.pelotonGroupView = this.CreateGroupUI();
        this.otherBiggestGroupView = this.CreateGroupUI();

        if (GameplayController.Instance.Groups != null && GameplayController.Instance.Groups.Count > 0)
        {
            // Until UpdateGroups runs, the peloton view is bound to the first group in the list.
            this.pelotonGroupView.SetGroup(GameplayController.Instance.Groups[0]);
            this.pelotonGroupView.Show();
        }
    }

    private void AddPin(float normalizedPosition, EtapeGateType type, CompetitionType competitionType)
    {
        GameObject newObject = Instantiate(this.PrefabPin, new Vector3(), Quaternion.identity);
        TopologyPinController script = newObject.GetComponent<TopologyPinController>();

        script.setIcon(type, competitionType);
        newObject.transform.SetParent(RectElementsContainer.transform, false);

        RectTransform rt = newObject.GetComponent<RectTransform>();

        // Both anchors are set to (x, 0), so the pin sits on the container's bottom edge at the
        // normalized x.
        Vector2 norm = Vector2.zero;
        norm.x = normalizedPosition;
        rt.anchorMax = norm;
        rt.anchorMin = norm;
        rt.anchoredPosition = Vector2.zero;

        this.pinsList.Add(script);
    }

    private InGameGroupUIController CreateGroupUI()
    {
        GameObject pelotonObject = Instantiate(this.PrefabPeloton, new Vector3(), Quaternion.identity);
        InGameGroupUIController pelotonScript = pelotonObject.GetComponent<InGameGroupUIController>();

        pelotonObject.transform.SetParent(RectElementsContainer.transform, false);
        // Later siblings draw on top in Unity UI, so group views appear over the pins that
        // GenerateGates created before them.
        pelotonObject.transform.SetAsLastSibling();

        return pelotonScript;
    }

    public void ShowPauseButton(bool show = true)
    {
        bool hasCurrentTutorialData = Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode && GameplayController.Instance.IsMultiplayer && Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData != null;

        // Also stays hidden during head-to-head tutorials and mandatory tutorials, even when show
        // is true.
        RectPauseButton.gameObject.SetActive(show && !hasCurrentTutorialData && ! TutorialController.IsMandatoryTutorialInProgress());
        if (show)
        {
            // The button pops from half size to full size over 1 s with an elastic DOTween ease;
            // this runs even when the line above left it inactive.
            RectPauseButton.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            RectPauseButton.DOScale(1f, 1f).SetEase(Ease.OutElastic);
        }
    }

    public void TogglePause()
    {
        // Uses the same gate as FastForwardTapped: pause is blocked during the faster finish or
        // win animation unless a mandatory tutorial is running.
        if (GameplayController.Instance.Adaptee.EtapeFasterFinishTriggered || GameplayUI.Instance.IsWinAnimationPlaying())
        {
            if (!TutorialController.IsMandatoryTutorialInProgress())
                return;
        }

        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
        // The overlay state changes first, then GameplayController is told to pause or resume.
        if (this.paused)
        {
            this.Unpause();
            GameplayController.Instance.Pause(false);
        }
        else
        {
            this.Pause();
            GameplayController.Instance.Pause(true);
        }

        // While paused, the screen follows the system sleep setting; while playing, it is kept
        // awake.
        if (this.paused)
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
        else
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
    }

    /// <summary>
    /// Changes only the overlay's pause state and icons; GameplayController is not called.
    /// </summary>
    public void HandlePauseUI(bool paused)
    {
        if (paused)
        {
            this.Pause();
        }
        else
        {
            this.Unpause();
        }
    }

    public void Pause()
    {
        this.paused = true;
        // Triggers animations on both the bottom bar and the leave button; Unpause triggers only
        // the bottom bar.
        AnimatorBottonUI.SetTrigger("ToPause");
        AnimatorLeaveButton.SetTrigger("ToCancel");
        this.pauseButtonPauseIcon.gameObject.SetActive(false);
        this.pauseButtonResumeIcon.gameObject.SetActive(true);
    }

    public void Unpause()
    {
        this.paused = false;
        AnimatorBottonUI.SetTrigger("ToPlay");
        this.pauseButtonPauseIcon.gameObject.SetActive(true);
        this.pauseButtonResumeIcon.gameObject.SetActive(false);
    }

    /// <summary>
    /// The fade starts fully transparent and Update raises it to opaque over time seconds; with
    /// time 0 the timer is never positive, so it stays transparent.
    /// </summary>
    public void ShowFade(float time)
    {
        this.Fade.gameObject.SetActive(true);
        this.fadeTime = time;
        this.fadeTimer = this.fadeTime;
        this.Fade.color = new Color(0f, 0f, 0f, 0f);
    }

    public void ShowOneOnOneDistanceFade(float distance, float time)
    {
        this.OneOnOneDistanceParent.gameObject.SetActive(true);
        this.OneOnOneDistanceParent.color = new Color(0f, 0f, 0f, 1f);
        // The distance is converted to miles when required and shown with one decimal; for
        // example, 12.34 km shows as "12.3 km".
        this.OneOnOneDistanceLabel.text = Helpers.KilometersInMilesIfNecessary(distance).ToString("0.0") + " " + (Helpers.ShouldDisplayMilesNotKilometers() ? "miles" : "km");
        this.OneOnOneDistanceLabel.color = new Color(1f, 1f, 1f, 1f);
        // The countdown always starts at 2 while time sets the divisor, so the starting alpha is 2
        // / time.
        this.oneOnOneDistanceFadeTimer = 2f;
        this.oneOnOneDistanceFadeTime = time;
    }

    /// <summary>
    /// The peloton view is checked first; a rider in neither view gives Vector3.zero.
    /// </summary>
    public Vector3 GetPositionOfGroupWithRider(Cyclist cyclist)
    {
        if (this.pelotonGroupView.ContainsCyclist(cyclist))
        {
            return this.pelotonGroupView.GetGroupPosition();
        }
        else if (this.otherBiggestGroupView.ContainsCyclist(cyclist))
        {
            return this.otherBiggestGroupView.GetGroupPosition();
        }

        return Vector3.zero;
    }

    public void SendFastForwardAnalytics()
    {
        // Sends the accumulated totals; nothing here resets them, so a second call resends the
        // same running totals.
        GameAnalytics.NewDesignEvent("Gameplay:FastForwarding:X1", fastForwardingTimerX1);
        GameAnalytics.NewDesignEvent("Gameplay:FastForwarding:X2", fastForwardingTimerX2);
        GameAnalytics.NewDesignEvent("Gameplay:FastForwarding:X4", fastForwardingTimerX4);

        GameAnalytics.NewDesignEvent("Gameplay:AutoplayTime:On", autoplayOnTimer);
        GameAnalytics.NewDesignEvent("Gameplay:AutoplayTime:Off", autoplayOffTimer);

        // The autoplay totals are also split by whether the player has made any in-app purchase.
        if (Singleton<GameDataManager>.Instance.PlayerStateData.InAppPurchasesMade > 0)
        {
            GameAnalytics.NewDesignEvent("Gameplay:AutoplayTime:On-Payer", autoplayOnTimer);
            GameAnalytics.NewDesignEvent("Gameplay:AutoplayTime:Off-Payer", autoplayOffTimer);
        }
        else
        {
            GameAnalytics.NewDesignEvent("Gameplay:AutoplayTime:On-NonPayer", autoplayOnTimer);
            GameAnalytics.NewDesignEvent("Gameplay:AutoplayTime:Off-NonPayer", autoplayOffTimer);
        }

        // Levels map to buckets, for example 20 → XPLevel_16_30; level 0 or below stays
        // XPLevel_Unknown.
        string xpLevelId = "XPLevel_Unknown";
        int playerLevel = Singleton<GameDataManager>.Instance.PlayerStateData.Level;
        if (playerLevel > 45) xpLevelId = "XPLevel_46_Above";
        else if (playerLevel > 30) xpLevelId = "XPLevel_31_45";
        else if (playerLevel > 15) xpLevelId = "XPLevel_16_30";
        else if (playerLevel > 7) xpLevelId = "XPLevel_8_15";
        else if (playerLevel > 4) xpLevelId = "XPLevel_5_7";
        else if (playerLevel == 4) xpLevelId = "XPLevel_4";
        else if (playerLevel == 3) xpLevelId = "XPLevel_3";
        else if (playerLevel == 2) xpLevelId = "XPLevel_2";
        else if (playerLevel == 1) xpLevelId = "XPLevel_1";

        GameAnalytics.NewDesignEvent("Gameplay:AutoplayTimeByXP:" + xpLevelId + "_ON", autoplayOnTimer);
        GameAnalytics.NewDesignEvent("Gameplay:AutoplayTimeByXP:" + xpLevelId + "_OFF", autoplayOffTimer);
        // The level is zero-padded to two digits, for example 7 becomes "07".
        GameAnalytics.NewDesignEvent("Gameplay:AutoplayTimeByXPAll:" + Singleton<GameDataManager>.Instance.PlayerStateData.Level.ToString("00") + "_ON", autoplayOnTimer);
        GameAnalytics.NewDesignEvent("Gameplay:AutoplayTimeByXPAll:" + Singleton<GameDataManager>.Instance.PlayerStateData.Level.ToString("00") + "_OFF", autoplayOffTimer);

    }

    /// <summary>
    /// Restores every section hidden by the other TutorialOnly methods and clears all glows.
    /// </summary>
    public void TutorialOnly_Reset()
    {
        if (pauseContentParent != null)
        {
            pauseContentParent.gameObject.SetActive(true);
        }
        InGameObjectivesContainer.gameObject.SetActive(true);
        fastForwardingImage1.gameObject.SetActive(true);
        fastForwardingImage2.gameObject.SetActive(true);
        MiniMap.transform.parent.gameObject.SetActive(true);
        SetupTutorialGlows(false, false);
    }

    /// <summary>
    /// Hides the pause content, objectives and fast-forward arrows but leaves the minimap in
    /// whatever state it had.
    /// </summary>
    public void TutorialOnly_ShowEverythingExceptGoalAndFF()
    {
        if (pauseContentParent != null)
        {
            pauseContentParent.gameObject.SetActive(false);
        }
        InGameObjectivesContainer.gameObject.SetActive(false);
        fastForwardingImage1.gameObject.SetActive(false);
        fastForwardingImage2.gameObject.SetActive(false);
        SetupTutorialGlows(false, false);
    }

    /// <summary>
    /// Shows only the objectives, with their glow on, and hides the minimap and arrows.
    /// </summary>
    public void TutorialOnly_ShowGoal()
    {
        if (pauseContentParent != null)
        {
            pauseContentParent.gameObject.SetActive(false);
        }
        InGameObjectivesContainer.gameObject.SetActive(true);
        fastForwardingImage1.gameObject.SetActive(false);
        fastForwardingImage2.gameObject.SetActive(false);
        MiniMap.transform.parent.gameObject.SetActive(false);
        SetupTutorialGlows(true, false);
    }

    /// <summary>
    /// Shows the minimap and objectives, with arrows and gate glows optional; the pause content
    /// stays hidden.
    /// </summary>
    public void TutorialOnly_ShowMinimap(bool showFastForward = false, bool glowGates = false)
    {
        if (pauseContentParent != null)
        {
            pauseContentParent.gameObject.SetActive(false);
        }
        InGameObjectivesContainer.gameObject.SetActive(true);
        fastForwardingImage1.gameObject.SetActive(showFastForward);
        fastForwardingImage2.gameObject.SetActive(showFastForward);
        MiniMap.transform.parent.gameObject.SetActive(true);
        SetupTutorialGlows(false, glowGates);
    }

    /// <summary>
    /// Applies one glow flag to every objectives panel and the other to every gate pin, skipping
    /// null pins.
    /// </summary>
    private void SetupTutorialGlows(bool glowObjectives, bool glowGates)
    {
        if (listInGameObjectives != null)
        {
            for (int i = 0; i < listInGameObjectives.Count; i++)
            {
                listInGameObjectives[i].ShowTutorialGlow(glowObjectives);
            }
        }
        if (pinsList != null)
        {
            for (int i = 0; i < pinsList.Count; i++)
            {
                if (pinsList[i] != null)
                {
                    pinsList[i].ShowTutorialGlow(glowGates);
                }
            }
        }
    }
}
