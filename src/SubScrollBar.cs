/*
 * A SliderButton that wraps a Scrollbar to scroll inside a page wider than the screen. While the
 * pointer is down or the object is selected, Update calls Go each frame to move the DraggedPanel
 * to this page at the scrollbar's fraction. UpdateContentValue copies a positive fraction back
 * into the scrollbar. Enable and Disable fade the child image named Handle instead of swapping
 * images, and clicks do nothing.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SubScrollBar : SliderButton, ISelectHandler, IDeselectHandler, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler {

	private Scrollbar scrollbar;
	private Image handle;

	// Use this for initialization
	public override void Start () {
		scrollbar = GetComponent<Scrollbar>();

		Image[] images = GetComponentsInChildren<Image>();

		foreach (var img in images) {
			if (img.name == "Handle") {
				handle = img;
			}
		}

		moving = false;
		// A zero-duration fade hides the handle at once.
		handle.DOFade(0f, 0f);
		Disable();
		scrollable = true;
	}

	public void Go() {
		if (draggedPanel == null) {
			Debug.Log("draggerPanel or ID not setted");
			return;
		}

		draggedPanel.GoTo(id, scrollbar.value);
		Enable();
	}

	public override void UpdateContentValue(float value) {
		base.UpdateContentValue(value);
		// A fraction of zero or below leaves the scrollbar where it is.
		if (contentPercent > 0) {
			scrollbar.value = Mathf.Abs(contentPercent);
		}
	}

	// Update is called once per frame
	void Update () {
        if (moving) {
			Go();
		}
	}
	
	public override void Slide() {

	}

	public void OnPointerDown(PointerEventData eventData) {
		moving = true;
	}

	public void OnPointerEnter(PointerEventData eventData) {
	}

	/// <summary>
	/// Leaving with the pointer, or deselecting, stops the per-frame Go calls.
	/// </summary>
	public void OnPointerExit(PointerEventData eventData) {
		moving = false;
	}

	public void OnSelect(BaseEventData eventData) {
		moving = true;
    }

	public void OnDeselect(BaseEventData eventData) {
		moving = false;
	}

	public override void Enable() {
		if (currentState != SliderState.ENABLED) {
			currentState = SliderState.ENABLED;
			handle.DOKill();
			handle.DOFade(1, 0.2f);
		}
	}

	public override void Disable() {
		if (currentState != SliderState.DISABLED) {
			currentState = SliderState.DISABLED;
			handle.DOKill();
			handle.DOFade(0, 0.2f);
		}
	}
}
