/*
 * Receives drag start and end events on its object, plays the swipe sound on each drag start, and
 * forwards both events to draggerPanel when one is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollHandler : MonoBehaviour, IBeginDragHandler, IEndDragHandler {
    public DraggedPanel draggerPanel;

    public void OnEndDrag(PointerEventData eventData) {
        if (draggerPanel != null) {
            draggerPanel.OnEndDrag(eventData);
        }
    }

    public void OnBeginDrag(PointerEventData eventData) {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SWIPE");
        if (draggerPanel != null) {
            draggerPanel.OnBeginDrag(eventData);
        }
    }
}
