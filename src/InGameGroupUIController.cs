/*
 * Shows the minimap marker for one group of cyclists. SetGroup binds a Group, shows the marker,
 * sets its label and calls UpdateGroupJerseys. That method draws an average-energy strength bar
 * and up to two leader jerseys. SetPosition is called repeatedly with a normalized x and a minimap
 * y; it smooths x, decides which pointer indicator to show, and places the anchors through
 * UpdatePosition. Update checks every half second and hides the marker when the group is gone or
 * all its cyclists have finished. Pointer down and up make the game camera follow the group for
 * the duration of a press. Visibility is the CanvasGroup alpha, guarded by the shown flag.
 */
using System;
using TdF.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InGameGroupUIController : MonoBehaviour
{
    public Image ImageJersey1;
    public Image ImageJersey2;
    [SerializeField] private Image actionIcon;
    public TextMeshProUGUI LabelID;
    [SerializeField] private GameObject leftContentsParent;
    [SerializeField] private GameObject rightContentParent;
    public CanvasGroup CanvasGroup;

    private Group groupReference;
    
    [SerializeField] private Transform positionIndicator;
    [SerializeField] private Transform positionIndicatorRightUnder;
    [SerializeField] private Image strengthBar;

    private bool shown;
    private bool switchedPositionIndicatorOnOtherSide;

    private JerseyType jersey1CurrentType = JerseyType.UNKNOWN_JERSEY;
    private JerseyType jersey2CurrentType = JerseyType.UNKNOWN_JERSEY;

    private bool firstJerseyAssignedAlready = false;
    private bool secondJerseyAssignedAlready = false;
    private CyclistActionType actionIconActionType;
    private bool deliveringSupplies;
    /// <summary>
    /// The first check comes after one second, and later checks come every 0.5 seconds.
    /// </summary>
    private float updateTimer = 1.0f;

    private RectTransform rectTransform;

    private float groupBoxSize;
    private float interpolatedPosition;

    private void Awake()
    {
        Build();
        rectTransform = GetComponent<RectTransform>();
        // Used as the marker width in normalized anchor units. For example, 1080 by 1920 gives
        // 0.5625 × 0.161 ≈ 0.09.
        groupBoxSize = (float) Screen.height / Screen.width * 0.161f;
    }

    private void Start()
    {
        
    }

    private void Update()
    {
        updateTimer -= Time.deltaTime;
        if (updateTimer <= 0.0f)
        {
            updateTimer = 0.5f;
            UpdateOutline();
            
            // Find returns null when no cyclist is still racing, which hides the marker.
            if (groupReference == null || groupReference.Cyclists.Find(c => c.Finished == false) == null)
            {
                Hide();
            }
        }
    }

    public void Build()
    {
        // Starts invisible with shown still false, so the first Show call will set the alpha.
        CanvasGroup.alpha = 0.0f;
        ImageJersey1.gameObject.SetActive(false);
        ImageJersey2.gameObject.SetActive(false);
        actionIcon.gameObject.SetActive(false);
    }

    public void SetPosition(float posX, float minimapYPos, bool isPeloton)
    {
        // Exponential smoothing moves x by 5 × deltaTime of the remaining gap, about 8% per frame
        // at 60 fps. Because it starts at 0, a new marker slides in from the left.
        interpolatedPosition += (posX - interpolatedPosition) * Time.unscaledDeltaTime * 5;
        float usedPosX = interpolatedPosition;

        // Maps minimap y to the pointer's y scale: 0 gives 1.4, 0.5 gives 0, and 1 gives -1.4. A
        // negative value flips the pointer.
        float verticalOffset = -minimapYPos * 2.8f + 1.4f;

        positionIndicator.localScale = new Vector3(isPeloton ? 1 : -1, verticalOffset, 1);
        positionIndicatorRightUnder.localScale = new Vector3(isPeloton ? 1 : -1, 1, 1);

        // An offset below 0.1 means minimap y is between about 0.464 and 0.536. In that range the
        // flat "under" pointer is used instead.
        bool isUnder = Mathf.Abs(verticalOffset) < 0.1f;
        // Pointers show only inside the usable range. For the peloton that is from 1.5 box widths
        // up to 1; for other groups it is from 0 up to 1 minus 1.5 box widths.
        bool isClampedMap = ((isPeloton && usedPosX >= groupBoxSize * 1.5f)
                            || (isPeloton == false && usedPosX > 0.0f))
                            && ((isPeloton && usedPosX < 1.0f)
                            || (isPeloton == false && usedPosX < 1.0f - groupBoxSize * 1.5f));

        positionIndicator.gameObject.SetActive(!isUnder && isClampedMap && !(TutorialController.INGAME_TUTORIAL_II || TutorialController.INGAME_TUTORIAL_III));
        positionIndicatorRightUnder.gameObject.SetActive(isUnder && isClampedMap && !(TutorialController.INGAME_TUTORIAL_II || TutorialController.INGAME_TUTORIAL_III));

        UpdatePosition(usedPosX, isPeloton);
        
        // Re-anchors both pointers to the left edge for non-peloton groups. The flag limits this
        // to the first such call.
        if (!isPeloton && !switchedPositionIndicatorOnOtherSide)
        {
            var rect = positionIndicator.GetComponent<RectTransform>();
            rect.anchorMax = new Vector2(0, 0.5f);
            rect.anchorMin = new Vector2(0, 0.5f);
            rect.anchoredPosition = new Vector2(0, 0);
            
            var rectBis = positionIndicatorRightUnder.GetComponent<RectTransform>();
            rectBis.anchorMax = new Vector2(0, 0.5f);
            rectBis.anchorMin = new Vector2(0, 0.5f);
            rectBis.anchoredPosition = new Vector2(0, 0);
            switchedPositionIndicatorOnOtherSide = true;
        }
    }

    public void OnClick()
    {
    }

    public void OnPointerDown()
    {
        // The camera follows only a group that still has cyclists, and OnPointerUp clears it
        // again.
        if (groupReference != null && groupReference.Cyclists.Count > 0)
        {
            GameplayController.Instance.GameCamera.TemporaryFollowedGroup = groupReference;
        }
    }

    public void OnPointerUp()
    {
        GameplayController.Instance.GameCamera.TemporaryFollowedGroup = null;
    }

    private void SetID(string id)
    {
        LabelID.text = id;
    }

    public void SetGroup(Group _group)
    {
        groupReference = _group;

        if (groupReference != null)
        {
            Show();
            SetAsPeloton(groupReference.Type == GroupType.PELOTON);
            // The peloton is labelled "P", and any other group shows its cyclist count.
            SetID(groupReference.Type == GroupType.PELOTON ? "P" : groupReference.Cyclists.Count.ToString());
            UpdateGroupJerseys();
        }
    }

    private void UpdateOutline()
    {
    }

    private void SetAsPeloton(bool asPeloton = true)
    {
    }

    private void UpdateGroupJerseys()
    {
        if (groupReference != null && groupReference.Cyclists.Count > 0)
        {
            CompetitionType competitionType = GameplayController.Instance.CompetitionType;

            bool isTimeLeader = false;
            bool isSprintLeader = false;
            bool isMountainLeader = false;
            bool isAdditionalLeader = false;
            float groupEnergy = 0.0f;
            for (int i = 0; i < groupReference.Cyclists.Count; i++)
            {
                Cyclist c = groupReference.Cyclists[i];
                isTimeLeader = isTimeLeader || c.Data.IsTimeRankingJerseyWearer;
                isSprintLeader = isSprintLeader || c.Data.IsSprintRankingJerseyWearer;
                isMountainLeader = isMountainLeader || c.Data.IsMountainRankingJerseyWearer;
                isAdditionalLeader = isAdditionalLeader || c.Data.IsAdditionalRankingJerseyWearer;

                groupEnergy += groupReference.Cyclists[i].VirtualEnergy;
            }

            // Average energy over the group: 9000, 6000 and 3000 give 18000 / 3 / 10000 = 0.6,
            // which is then clamped to the range 0 to 1.
            float p = groupEnergy / groupReference.Cyclists.Count / 10000.0f;
            
            p = Mathf.Min(1.0f, Mathf.Max(0.0f, p));
            strengthBar.rectTransform.anchorMax = new Vector2(p, 1);
            strengthBar.rectTransform.anchorMin = new Vector2(0, 0);
            strengthBar.rectTransform.anchoredPosition = new Vector2(0, 0);
            strengthBar.color = Helpers.GetColorForPercentage(p, true);

            // Resetting the slot flags lets each call refill from slot one. The right panel stays
            // hidden unless some jersey is assigned.
            firstJerseyAssignedAlready = false;
            secondJerseyAssignedAlready = false;
            rightContentParent.SetActive(false);
            
            ImageJersey1.gameObject.SetActive(false);
            ImageJersey2.gameObject.SetActive(false);

            // Only two slots exist, so order is priority: time first, then mountain before sprint
            // on mountain stages, or sprint before mountain otherwise, then additional. On a flat
            // stage, a group holding time, sprint and mountain leaders shows time and sprint.
            bool mountains = GameplayController.Instance.Map != null
                ? GameplayController.Instance.Map.EtapeData.StaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN
                : false;

            if (isTimeLeader)
            {
                AssignJersey(JerseyType.TIME_RANKING_JERSEY, competitionType);
            }

            if (mountains)
            {
                if (isMountainLeader)
                {
                    AssignJersey(JerseyType.MOUNTAIN_RANKING_JERSEY, competitionType);
                }

                if (isSprintLeader)
                {
                    AssignJersey(JerseyType.SPRINT_RANKING_JERSEY, competitionType);
                }
            }
            else
            {
                if (isSprintLeader)
                {
                    AssignJersey(JerseyType.SPRINT_RANKING_JERSEY, competitionType);
                }

                if (isMountainLeader)
                {
                    AssignJersey(JerseyType.MOUNTAIN_RANKING_JERSEY, competitionType);
                }
            }

            if (isAdditionalLeader)
            {
                AssignJersey(JerseyType.ADDITIONAL_RANKING_JERSEY, competitionType);
            }
        }
    }

    /// <summary>
    /// Fills slot one, then slot two. A third or later jersey is dropped but still activates the
    /// right panel.
    /// </summary>
    private void AssignJersey(JerseyType jerseyType, CompetitionType competitionType)
    {
        if (!firstJerseyAssignedAlready)
        {
            // The sprite is reloaded only when the requested type differs from the stored current
            // type.
            if (jersey1CurrentType != jerseyType)
            {
                Helpers.SetCorrectIngameJersey(ImageJersey1, competitionType, jerseyType, true, true);
            }

            firstJerseyAssignedAlready = true;
        }
        else if (!secondJerseyAssignedAlready)
        {
            if (jersey2CurrentType != jerseyType)
            {
                Helpers.SetCorrectIngameJersey(ImageJersey2, competitionType, jerseyType, true, true);
            }

            secondJerseyAssignedAlready = true;
        }
        rightContentParent.SetActive(true);
    }

    /// <summary>
    /// The shown flag avoids writing the alpha again when the state has not changed.
    /// </summary>
    public void Show()
    {
        if (!shown)
        {
            CanvasGroup.alpha = 1.0f;

            shown = true;
        }
    }
    public void Hide()
    {
        if (shown)
        {
            CanvasGroup.alpha = 0.0f;

            shown = false;
        }
    }

    private void UpdatePosition(float normalizedPositionX, bool isPeloton)
    {
        // Shifts the peloton box left by one box width and other groups right by one. The result
        // is clamped to between half a box and 1 minus half a box. For example, with a box of 0.09
        // a peloton at 0.05 gives -0.04, which is clamped to 0.045.
        float posX = normalizedPositionX - (isPeloton ? groupBoxSize : -groupBoxSize);
        if (posX < groupBoxSize * 0.5f)
        {
            posX = groupBoxSize * 0.5f;
        }
        if (posX > 1 - groupBoxSize * 0.5f)
        {
            posX = 1 - groupBoxSize * 0.5f;
        }
        
        rectTransform.anchorMax = new Vector2(posX, rectTransform.anchorMax.y);
        rectTransform.anchorMin = new Vector2(posX, rectTransform.anchorMin.y);
        // Both anchors are set to the same x and the offset is zeroed, so the marker sits exactly
        // on the computed position.
        rectTransform.anchoredPosition = new Vector2(0, 0);
    }
    
    /// <summary>
    /// The mean of the four world corners is the marker's centre in world space.
    /// </summary>
    public Vector3 GetGroupPosition()
    {
        var corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        var result = Vector3.zero;
        for (var i = 0; i < corners.Length; ++i)
        {
            result += corners[i];
        }   

        return result / corners.Length;
    }

    public bool ContainsCyclist(Cyclist cyclist)
    {
        // Returns false when there is no group or no cyclist list.
        return groupReference != null && groupReference.Cyclists != null && groupReference.Cyclists.Contains(cyclist);
    }
}
