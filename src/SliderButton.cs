/*
 * A tab-style controller button bound by index to one page of a DraggedPanel or a DraggedPanelBKP.
 * Build records the index and the panel, and a click calls GoTo on whichever panel is set. Enable
 * and Disable drive the Animator flags and switch the look. When imgActive is assigned they swap
 * images; otherwise they run a DOTween colour fade on the button image. ActiveTab, InactiveTab and
 * DeactiveTab each set one fixed combination of images, icons and label colour.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using TMPro;

public class SliderButton : TwoStatesButton {
    /// <summary>
    /// NONE means neither look has been applied yet, so the next Enable or Disable always runs.
    /// </summary>
    public enum SliderState {
        ENABLED = 0, DISABLED, NONE
    }

    //the slider ID
    protected int id;

    //the dragged panel associated to this slider [V1]
    protected DraggedPanel draggedPanel;
    //the dragged panel associated to this slider [V2]
    protected DraggedPanelBKP draggedPanelBKP;

    protected Text text;

    //the current content percentual
    protected float contentPercent;

    //the current state of the slider button
    public SliderState currentState;

    //controller animator
    protected Animator animator;

    //if slider can controls a scroll
    public bool scrollable;

    //if the scroll is in motion
    public bool moving;

    //image assets for Active, Unactive and Enable states
    public Image imgActive;
    public Image imgUnactive;
    public Image imgEnable;
    public Image icoWhite;
    public Image icBlack;
    public TextMeshProUGUI label;
    public Color activeColor;
    public Color deactiveColor;

    //apply the animtion from tween
    public bool applyTweenColor = true;

    public virtual void Start () {
        currentState = SliderState.NONE;

        button = GetComponent<Button>();
        animator = GetComponent<Animator>();

        // Clicks route to Slide, which subclasses can override.
        button.onClick.AddListener(() => Slide());
    }

    public virtual void UpdateContentValue(float value) {
        contentPercent = value;
    }

    public override void DeactiveTab() {
        Debug.Log("DeactiveTab");
        imgActive.gameObject.SetActive(false);
        imgUnactive.gameObject.SetActive(true);
        imgEnable.gameObject.SetActive(false);
        icoWhite.gameObject.SetActive(false);
        icBlack.gameObject.SetActive(true);
        label.color = deactiveColor;
    }

    public void ForceReset() {
        ActiveTab();
    }

    /// <summary>
    /// Unlike DeactiveTab, shows the white icon with the active label colour and clears
    /// currentState.
    /// </summary>
    public override void InactiveTab() {
        currentState = SliderState.NONE;
        imgActive.gameObject.SetActive(false);
        imgUnactive.gameObject.SetActive(true);
        imgEnable.gameObject.SetActive(false);
        icoWhite.gameObject.SetActive(true);
        icBlack.gameObject.SetActive(false);
        label.color = activeColor;
        }

    public override void ActiveTab() {
        currentState = SliderState.NONE;
        imgActive.gameObject.SetActive(false);
        imgUnactive.gameObject.SetActive(false);
        imgEnable.gameObject.SetActive(true);
        icoWhite.gameObject.SetActive(true);
        icBlack.gameObject.SetActive(false);
        label.color = activeColor;
    }

    /// <summary>
    /// Clearing currentState to NONE makes the next Enable or Disable reapply its look. The
    /// zero-length crossfade snaps the Animator straight to Normal.
    /// </summary>
    public virtual void Reset() {
        currentState = SliderState.NONE;
        if (imgActive != null) {
            imgActive.gameObject.SetActive(false);
            imgUnactive.gameObject.SetActive(true);
        }
        if (animator != null && animator.isInitialized) {
            animator.SetBool("Normal", true);
            animator.CrossFade("Normal", 0f);
        }
    }


    public override void Enable() {
        if (animator != null && animator.isInitialized) {
            animator.SetBool("Highlighted", true);
            animator.SetBool("Normal", false);
        }

        // With imgActive set, the enabled look shows imgActive with the black icon and the
        // deactiveColor label.
        if (currentState != SliderState.ENABLED) {
            if (imgActive != null) {
                imgActive.gameObject.SetActive(true);
                imgUnactive.gameObject.SetActive(false);
                if(imgEnable != null)
                imgEnable.gameObject.SetActive(false);
                if(icoWhite != null)
                icoWhite.gameObject.SetActive(false);
                if (icBlack != null)
                icBlack.gameObject.SetActive(true);
                if (label != null)
                    label.color = deactiveColor;
            } else if (applyTweenColor && button != null) {
                // DOKill stops any colour tween from Disable, so only one fade runs at a time.
                button.image.DOKill();
                button.image.DOColor(Color.white, 0.5f);
            }
            currentState = SliderState.ENABLED;
        }

    }

    public override void Disable() {
        if (animator != null && animator.isInitialized) {
            animator.SetBool("Normal", true);
            animator.SetBool("Highlighted", false);
        }

        if (currentState != SliderState.DISABLED) {
            // Only imgActive and imgUnactive are toggled; the icons and label keep whatever Enable
            // set.
            if (imgActive != null) {
                imgActive.gameObject.SetActive(false);
                imgUnactive.gameObject.SetActive(true);
            } else if (applyTweenColor && button != null) {
                button.image.DOKill();
                button.image.DOColor(Color.grey, 0.5f);
            }
            currentState = SliderState.DISABLED;
        }
    }

    /// <summary>
    /// Build may run before this object's Start, so it fetches Button and Animator itself when they
    /// are missing.
    /// </summary>
    public virtual void Build(int _id, DraggedPanel dragger) {
        if(button == null) {
            button = GetComponent<Button>();
            animator = GetComponent<Animator>();
        }
        this.id = _id;
        this.draggedPanel = dragger;
    }

    /// <summary>
    /// Each panel that is set is moved to this button's page.
    /// </summary>
    public virtual void Slide() {
        if(draggedPanel != null) {
            draggedPanel.GoTo(id);
        }

        if(draggedPanelBKP != null) {
            draggedPanelBKP.GoTo(id);
        }
    }

    internal void Build(int i, DraggedPanelBKP _draggedPanelBKP) {
        if (button == null) {
            button = GetComponent<Button>();
            animator = GetComponent<Animator>();
        }
        this.id = i;
        this.draggedPanelBKP = _draggedPanelBKP;
    }
}
