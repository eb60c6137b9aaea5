/*
 * Drives the per-cyclist name bubble in the race HUD. Init binds a Cyclist, a tap callback and the
 * weather, then sets the name, name colour, league materials and speciality icon, and hides parts
 * of the bubble during the first tutorial. Update refreshes rank, energy and the action icon once
 * per second. Every frame it also drives the booster glow, the drop-target shake while dragging,
 * the active-action marker, a decaying scale pulse started by StartActionReceivedAnimation, and
 * the camera indicator. HoveredOver and Tapped are the input entry points, and Tapped forwards to
 * the callback given to Init.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Selrolor.TdF;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InGameCyclistNameBubble : MonoBehaviour
{
    public static float BubbleWidth = 310;
    public Cyclist Cyclist;
    [SerializeField] private Image mainbackgroundImage;
    [SerializeField] private Image actionIconImage;
    [SerializeField] private List<Image> backgroundImages;

    [SerializeField] private RectTransform energyBar;
    [SerializeField] private TextMeshProUGUI labelValue;
    [SerializeField] private TextMeshProUGUI labelName;
    [SerializeField] private Image specialityIcon;
    
    /// <summary>
    /// Name colour for MASTER league cyclists, and every other league gets white.
    /// </summary>
    [SerializeField] private Color masterColor = new Color(1, 0.91f, 0.38f, 1);
    
    /// <summary>
    /// Indexed by league level minus one, so the list needs an entry for every league level that
    /// can occur.
    /// </summary>
    [SerializeField] private List<Material> leagueDependantMaterials;

    [SerializeField] private GameObject tutorialGlow;
    
    [SerializeField] private GameObject droppableAnimationObject;
    [SerializeField] private GenericAnimationScaleChange hoverAnimationComponent;
    [SerializeField] private GenericAnimationShake droppableAnimationShake;
    [SerializeField] private GameObject ongoingDraggedAction;

    [SerializeField] private Image cameraIndicator;

    [SerializeField] private Image weatherTypeIcon;

    [SerializeField] private Sprite sunnyWeatherIcon;
    [SerializeField] private Sprite fogWeatherIcon;
    [SerializeField] private Sprite rainWeatherIcon;
    [SerializeField] private Sprite snowWeatherIcon;

    [SerializeField] private GameObject boosterGlow;
    
    public RectTransform RectTransform;
    public int BubblePositionIndex;
    /// <summary>
    /// Starts at 0, so the first Update refreshes the bubble immediately.
    /// </summary>
    private float updateTimer;

    private Action<InGameCyclistNameBubble> tappedCallback;

    public bool IsDoingSingularAction;
    /// <summary>
    /// A value of 1 means no pulse. StartActionReceivedAnimation raises it to 1.2, and Update
    /// decays it back.
    /// </summary>
    private float sprintAnimationScale = 1.0f;

    /// <summary>
    /// Update and HoveredOver read Cyclist, so Init is expected to run before the first frame.
    /// </summary>
    public void Init(Cyclist cyclist, Action<InGameCyclistNameBubble> _tappedCallback, WeatherType weatherType)
    {
        Cyclist = cyclist;
        tappedCallback = _tappedCallback;
        labelName.text = Cyclist.Data.Name;
        labelName.color = Cyclist.Data.StaticData.LeagueLevel == LeagueCategory.MASTER ? masterColor : Color.white;

        for (int i = 0; i < backgroundImages.Count; ++i)
        {
            // For example, LeagueLevel value 3 uses leagueDependantMaterials[2] for every
            // background image and for the main background.
            backgroundImages[i].material = leagueDependantMaterials[(int) Cyclist.Data.StaticData.LeagueLevel - 1];
        }
        mainbackgroundImage.material = leagueDependantMaterials[(int) Cyclist.Data.StaticData.LeagueLevel - 1];

        Helpers.SetSpecialityImage(Cyclist.Data.StaticData.Type, specialityIcon);

        if (TutorialController.INGAME_TUTORIAL_I)
        {
            energyBar.gameObject.transform.parent.gameObject.SetActive(false);
        }

        if (TutorialController.INGAME_TUTORIAL_I)
        {
            specialityIcon.transform.parent.gameObject.SetActive(false);
            labelValue.gameObject.transform.parent.gameObject.SetActive(false);
            actionIconImage.gameObject.transform.parent.gameObject.SetActive(false);
            weatherTypeIcon.gameObject.SetActive(false);
        }

        if (cameraIndicator != null)
        {
            cameraIndicator.gameObject.SetActive(false);
        }

        // Disables the hover animation and resets the scale to one.
        HoveredOver(false);

        // Weather values not listed here keep whatever sprite the prefab already has.
        switch (weatherType)
        {
            case WeatherType.SUN:
                weatherTypeIcon.sprite = sunnyWeatherIcon;
                break;
            case WeatherType.FOG:
                weatherTypeIcon.sprite = fogWeatherIcon;
                break;
            case WeatherType.RAIN:
                weatherTypeIcon.sprite = rainWeatherIcon;
                break;
            case WeatherType.SNOW:
                weatherTypeIcon.sprite = snowWeatherIcon;
                break;
        }
    }

    private void Update()
    {
        if (!Cyclist.Finished)
        {
            updateTimer -= Time.deltaTime;
            // Adding 1 rather than setting it keeps the refresh on a steady one-second rhythm.
            if (updateTimer <= 0)
            {
                // for some reason cyclists kept switching places in gameplay so I decided to go with this a bit lazy approach
                updateTimer += 1.0f;

                // The rank is the list index plus one, so index 0 shows "1" with its suffix. A
                // cyclist missing from the list gets IndexOf -1, which shows as 0.
                int position = GameplayController.Instance.Cyclists.IndexOf(Cyclist) + 1;
                labelValue.text = position.ToString() + Helpers.GetRankSuffix(position);

                // 10000 virtual energy fills the bar, so 7500 gives 0.75.
                UpdateEnergyBar(Cyclist.VirtualEnergy / 10000.0f);

                CyclistActionType currentAction = Cyclist.GetMainActionType();
                // The icon is shown only for action types that have an entry in the leveling data
                // list.
                var actionStaticData = Singleton<GameDataManager>.Instance.ActionsLevelingDataList.Find(a => a.ActionType == currentAction);
                if (actionStaticData != null)
                {
                    actionIconImage.gameObject.SetActive(true);
                    CyclistStateHandler.LoadCorrectIcon(actionIconImage, currentAction);
                }
                else
                {
                    actionIconImage.gameObject.SetActive(false);
                }
            }
        }

        // The glow is on if either selected booster targets this cyclist.
        boosterGlow.SetActive(IsBoosterGlowNeeded(GameplayController.Instance.Adaptee.selectedBooster1) || IsBoosterGlowNeeded(GameplayController.Instance.Adaptee.selectedBooster2));

        // The shake and drop highlight show only while something is dragged, this cyclist can
        // sprint in its current action, and it has not finished. Turning them off also zeroes the
        // rotation, so the shake does not leave the bubble tilted.
        bool shouldShowAnimationObject = UIObjectDrag.IsDragging && CyclistStrategyHandler.CanCyclistSprint(Cyclist, Cyclist.State.GetActionType()) && !Cyclist.Finished;
        droppableAnimationShake.enabled = shouldShowAnimationObject;
        droppableAnimationObject.SetActive(shouldShowAnimationObject);
        if (!shouldShowAnimationObject)
        {
            RectTransform.localEulerAngles = Vector3.zero;
        }

        // The fallback GROUP_MATCH_PACE is not among the three types below, so without a state the
        // marker stays off.
        CyclistActionType cyclistActionType = Cyclist != null && Cyclist.State != null ? Cyclist.State.GetActionType() : CyclistActionType.GROUP_MATCH_PACE;
        bool canShowActivatedActionAnimationObject = IsDoingSingularAction &&
                                                     (cyclistActionType == CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE ||
                                                      cyclistActionType == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE ||
                                                      cyclistActionType == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE);
        ongoingDraggedAction.SetActive(canShowActivatedActionAnimationObject);

        // Decays at 0.05 per unscaled second, so a pulse of 1.2 lasts about four seconds. It snaps
        // to 1 early if the cyclist finishes or leaves the three sprint or attack actions.
        if (sprintAnimationScale > 1.0f)
        {
            sprintAnimationScale -= Time.unscaledDeltaTime * 0.05f;
            CyclistActionType actionType = Cyclist.State.GetActionType();
            if (sprintAnimationScale < 1.0f || Cyclist == null || Cyclist.Finished || (actionType != CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE
                && actionType != CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE
                && actionType != CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE))
            {
                sprintAnimationScale = 1.0f;
            }
        }

        // While the hover animation runs, it owns the scale, so the pulse is written only when
        // that animation is absent or disabled.
        if (hoverAnimationComponent == null || !hoverAnimationComponent.enabled)
        {
            RectTransform.localScale = new Vector3(sprintAnimationScale, sprintAnimationScale, sprintAnimationScale);
        }

        // Marks the cyclist the camera follows as special. During a mandatory tutorial it shows
        // only in tutorial III, and never for the player leader.
        if (cameraIndicator != null)
        {
            cameraIndicator.gameObject.SetActive((Cyclist == GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial));
            if (TutorialController.IsMandatoryTutorialInProgress())
            {
                cameraIndicator.gameObject.SetActive(TutorialController.INGAME_TUTORIAL_III && (Cyclist != GameplayController.Instance.PlayerLeader) && (Cyclist == GameplayController.Instance.GameCamera.CameraFollowedCyclistSpecial));
            }
        }
    }

    /// <summary>
    /// Hover animation runs only when hovering is requested and the cyclist can sprint. Un-hovering
    /// snaps the scale back to one.
    /// </summary>
    public void HoveredOver(bool enable = true)
    {
        bool canDragEnable = CyclistStrategyHandler.CanCyclistSprint(Cyclist, Cyclist.State.GetActionType());
        if (hoverAnimationComponent != null)
        {
            hoverAnimationComponent.enabled = enable && canDragEnable;
        }

        if (!enable)
        {
            RectTransform.localScale = Vector3.one;
        }
    }

    public void UpdateEnergyBar(float normalValue)
    {
        // Clamps to the range 0 to 1, then tweens only the x of anchorMax over 0.5 seconds and
        // keeps its y.
        normalValue = Mathf.Min(1.0f, Mathf.Max(0.0f, normalValue));
        DOTween.To(() => energyBar.anchorMax, x => energyBar.anchorMax = x, new Vector2(normalValue, energyBar.anchorMax.y), 0.5f);
    }

    /// <summary>
    /// Returns false for NONE or for a booster that is not ongoing. The policeman booster lights
    /// the first player cyclist slowing the group ahead. Any other booster lights its target
    /// cyclist, or every bubble when it reports no target.
    /// </summary>
    private bool IsBoosterGlowNeeded(BoosterType boosterType)
    {
        bool shouldTargetThisCyclist = boosterType != BoosterType.NONE && 
                                       GameplayController.Instance.Adaptee.IsBoosterTypeOngoing(boosterType);

        if (shouldTargetThisCyclist)
        {
            if (boosterType == BoosterType.BOOSTER_TYPE_8_POLICEMAN)
            {
                Cyclist cyclistSlowingDownPackAhead = GameplayController.Instance.PlayerCyclists.Find(c => c.State.GetActionType() == CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD);
                shouldTargetThisCyclist = Cyclist == cyclistSlowingDownPackAhead; 
            }
            else
            {
                Cyclist boosterTargetCyclist = GameplayController.Instance.Adaptee.GetBoosterTargetCyclist(boosterType);
                shouldTargetThisCyclist &= Cyclist == boosterTargetCyclist || boosterTargetCyclist == null; 
            }
        }
        
        return shouldTargetThisCyclist;
    }

    public void ShowTutorialGlow(bool show)
    {
        if (tutorialGlow != null)
        {
            tutorialGlow.SetActive(show);
        }
    }

    public void Tapped()
    {
        // Taps are ignored once the faster finish has triggered or the win animation is playing.
        if (GameplayController.Instance.Adaptee.EtapeFasterFinishTriggered || GameplayUI.Instance.IsWinAnimationPlaying())
        {
            return;
        }

        if (!TutorialController.IsMandatoryTutorialInProgress() && tappedCallback != null)
        {
            tappedCallback(this);
        }
    }

    public void StartActionReceivedAnimation()
    {
        // Starts the pulse that Update decays back to 1.
        sprintAnimationScale = 1.2f;
    }
}
