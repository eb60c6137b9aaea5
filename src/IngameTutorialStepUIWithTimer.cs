/*
 * Runs a tutorial step that counts down waitingTime in unscaled seconds and shows the time left.
 * When the time runs out, it either stops fast-forwarding or acts as a tap, depending on
 * pauseAfterTimeEnds. When tutorialStepForRectanglePositioning is positive, it also frames a
 * rectangle and side fades around a UI element chosen by the active tutorial and that step number.
 * It lays them out again when the element moves. The timer restarts on every enable and on
 * ResetTimer.
 */
using TMPro;
using UnityEngine;

public class IngameTutorialStepUIWithTimer : IngameTutorialStepUI
{
    /// <summary>
    /// The default -1, like any value not above zero, turns rectangle tracking off.
    /// </summary>
    [SerializeField]
    private int tutorialStepForRectanglePositioning = -1;
    [SerializeField]
    private bool pauseAfterTimeEnds = true;
    [SerializeField]
    private TextMeshProUGUI timeToEndLabel;
    [SerializeField]
    private RectTransform LeftFade;
    [SerializeField]
    private RectTransform RightFade;
    [SerializeField]
    private RectTransform Rectangle;
    [SerializeField]
    private float waitingTime;
    private float timer;
    /// <summary>
    /// Half the rectangle's width in 0..1 screen units. GetPositionOfObject writes it as an out
    /// value, and SetRectangleAndFades reads it.
    /// </summary>
    private float halfWidth;

    private Vector3 lastPositionOfObject = Vector3.zero;

    void OnEnable()
    {
        timer = 0;
    }

    void Update()
    {
        if (tutorialStepForRectanglePositioning > 0 && lastPositionOfObject != GetPositionOfObject())
        {
            SetRectangleAndFades();
        }

        timer += Time.unscaledDeltaTime;

        // Nothing resets the timer here, so this branch runs again on every later frame until
        // ResetTimer is called or the object is re-enabled.
        if (timer >= waitingTime)
        {
            if (pauseAfterTimeEnds)
            {
                GameplayController.Instance.SetFastForwardingSpeed(0);
            }
            else
            {
                Tapped();
            }
        }

        if (timeToEndLabel != null)
        {
            timeToEndLabel.text = GetTimeLeft();
        }
    }

    public void ResetTimer()
    {
        timer = 0;
        if (timeToEndLabel != null)
        {
            timeToEndLabel.text = GetTimeLeft();
        }
    }

    string GetTimeLeft()
    {
        // The time left is clamped at 0 and shown with two decimals after the localized prefix.
        // For example, waitingTime 5 with 3.456 s gone shows 1.54.
        return Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_INGAME_TUTORIAL_DISAPPEAR_IN") + " " + Mathf.Max(0, waitingTime - timer).ToString("F2") + " s";
    }

    public void SetRectangleAndFades()
    {
        Vector3 position = GetPositionOfObject();

        // Screen pixels become 0..1 anchors along x only. For example, x 540 on a 1080-wide screen
        // with halfWidth 0.1 gives the rectangle 0.4 to 0.6, the left fade ending at 0.4 and the
        // right fade starting at 0.6.
        Vector2 realPosition = new Vector2(position.x / Screen.width, position.y / Screen.height);

        Rectangle.anchorMin = new Vector2(realPosition.x - halfWidth, Rectangle.anchorMin.y);
        Rectangle.anchorMax = new Vector2(realPosition.x + halfWidth, Rectangle.anchorMax.y);

        if (LeftFade != null)
        {
            LeftFade.anchorMax = new Vector2(realPosition.x - halfWidth, LeftFade.anchorMax.y);
        }
        if (RightFade != null)
        {
            RightFade.anchorMin = new Vector2(realPosition.x + halfWidth, RightFade.anchorMin.y);
        }

        lastPositionOfObject = position;
    }

    Vector3 GetPositionOfObject()
    {
        // Reset first, so a step that matches no case, or returns only a bubble position, is
        // framed with zero half-width.
        halfWidth = 0;

        // The tutorial flags are tried in order, and the first one set decides which step numbers
        // apply. An unmatched step returns Vector3.zero.
        if (TutorialController.INGAME_TUTORIAL_I)
        {
            switch (tutorialStepForRectanglePositioning)
            {
                case 5: return GameplayUI.Instance.ActionSelection.GetPositionOfAction(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON, out halfWidth);
                case 8: return GameplayUI.Instance.ActionSelection.GetPositionOfAction(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, out halfWidth);
            }
        }
        else if (TutorialController.INGAME_TUTORIAL_II)
        {
            switch (tutorialStepForRectanglePositioning)
            {
                case 3: return GameplayUI.Instance.ActionSelection.GetPositionOfAction(CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD, out halfWidth);
                case 6: return GameplayUI.Instance.ActionSelection.GetPositionOfAction(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON, out halfWidth);
                case 9: return GameplayUI.Instance.ActionSelection.GetPositionOfAction(CyclistActionType.RECOVER_AWAIT_NEXT_GROUP, out halfWidth);
                case 11: return GameplayUI.Instance.ActionSelection.GetPositionOfAction(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, out halfWidth);
            }
        }
        else if (TutorialController.INGAME_TUTORIAL_III)
        {
            switch (tutorialStepForRectanglePositioning)
            {
                case 9: return GameplayUI.Instance.OverlayUI.GetFFButtonPosition(out halfWidth);
                case 13: return GameplayUI.Instance.ActionSelection.GetPositionOfAction(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, out halfWidth);
                case 100: return GameplayUI.Instance.ActionSelection.GetPositionOfAction(CyclistActionType.RECOVER_AWAIT_NEXT_GROUP, out halfWidth);
                case 101: return GameplayUI.Instance.ActionSelection.GetPositionOfAction(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON, out halfWidth);
                case 2: return GameplayUI.Instance.ActionSelection.GetPositionOfAction(CyclistActionType.RECOVER_BRING_SUPPLIES, out halfWidth);
                case 4:
                // Steps 4 and 6 frame the bubble of the first player cyclist whose action is
                // RECOVER_BRING_SUPPLIES. Find returns null when no cyclist matches, and
                // GetBubblePosition gives no half-width.
                case 6: Cyclist tmp = GameplayController.Instance.PlayerCyclists.Find((c) => { return c.State.GetActionType() == CyclistActionType.RECOVER_BRING_SUPPLIES; });
                        return GameplayUI.Instance.ActionSelection.GetBubblePosition(tmp);
                case 12: return GameplayUI.Instance.ActionSelection.GetPositionOfAction(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, out halfWidth);
            }
        }
        else if (TutorialController.INGAME_TUTORIAL_IV)
        {
            switch (tutorialStepForRectanglePositioning)
            {
                case 9: return GameplayUI.Instance.OverlayUI.GetFFButtonPosition(out halfWidth);
                case 13: return GameplayUI.Instance.ActionSelection.GetPositionOfAction(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, out halfWidth);
            }
        }
        return Vector3.zero;
    }
}
