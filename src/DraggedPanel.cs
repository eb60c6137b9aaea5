using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Horizontal panel of pages, one screen width each, laid side by side in a container that a
/// ScrollRect drags. GoTo moves the container to a page; after a drag the panel snaps to the page
/// nearest the view. Pages placed in the inspector stay; pages added at run time are destroyed by
/// DestroyContents.
/// </summary>
public class DraggedPanel : MonoBehaviour {
    //pages placed in the inspector, kept across DestroyContents
    public List<RectTransform> fixedContents = new List<RectTransform>();

    //every page, fixed ones first
    public List<RectTransform> contents;

    //the moving container holding the pages; this object's RectTransform when not set
    public RectTransform RectDraggedContainer;

    //tab buttons placed in the inspector, one per page
    public SliderButton[] sliderButtons;

    public ScrollRect scroll;

    //called when a GoTo move ends
    public Action completeGo;

    public bool snapping = true;
    public bool isBuilt;

    private readonly List<GameObject> dynamicContents = new List<GameObject>();
    private int currentID;
    private bool dragging;
    private bool snapPending;
    private bool dragEnabled = true;

    void Awake() {
        // Pages given as contents in the inspector count as fixed pages.
        if (fixedContents.Count == 0 && contents != null) {
            fixedContents.AddRange(contents);
        }
        Init();
    }

    /// <summary>
    /// Finds the scroll and the container, and starts the page list from the fixed pages.
    /// </summary>
    public void Init() {
        if (scroll == null) {
            scroll = GetComponentInParent<ScrollRect>();
        }
        if (RectDraggedContainer == null) {
            RectDraggedContainer = GetComponent<RectTransform>();
        }
        if (contents == null || contents.Count == 0) {
            contents = new List<RectTransform>(fixedContents);
        }
        isBuilt = false;
    }

    public GameObject addDynamicContent(GameObject prefab) {
        Init();
        GameObject cont = Instantiate(prefab, RectDraggedContainer, false);
        RectTransform rectCont = cont.GetComponent<RectTransform>();
        if (rectCont == null) {
            rectCont = cont.AddComponent<RectTransform>();
        }
        // Run-time pages take the whole screen, like every page of the panel.
        rectCont.sizeDelta = new Vector2(Screen.width, Screen.height);
        contents.Add(rectCont);
        dynamicContents.Add(cont);
        return cont;
    }

    /// <summary>
    /// Lays the pages side by side, one screen width apart, and links the tab buttons.
    /// </summary>
    public void Build() {
        Init();
        for (int i = 0; i < contents.Count; i++) {
            if (contents[i] == null) continue;
            if (contents[i].parent != RectDraggedContainer) {
                contents[i].SetParent(RectDraggedContainer, false);
            }
            contents[i].localPosition = new Vector3(i * PageWidth() + PageWidth() / 2f, 0f, 0f);
        }
        UpdateSizeContainer(contents.Count * PageWidth());
        if (sliderButtons != null) {
            for (int i = 0; i < sliderButtons.Length && i < contents.Count; i++) {
                sliderButtons[i].Build(i, this);
            }
        }
        isBuilt = true;
        UpdateControllerButtons();
    }

    public void UpdateSizeContainer(float width) {
        Vector2 size = RectDraggedContainer.sizeDelta;
        size.x = width;
        RectDraggedContainer.sizeDelta = size;
    }

    /// <summary>
    /// Destroys the run-time pages and returns to the fixed pages and the first position.
    /// </summary>
    public void DestroyContents() {
        foreach (GameObject page in dynamicContents) {
            if (page != null) {
                Destroy(page);
            }
        }
        dynamicContents.Clear();
        contents = new List<RectTransform>(fixedContents);
        isBuilt = false;
        currentID = 0;
        if (RectDraggedContainer != null) {
            RectDraggedContainer.DOKill();
            SetContainerX(0f);
        }
    }

    public void Reset(int id = -1) {
        if (sliderButtons != null) {
            foreach (SliderButton button in sliderButtons) {
                button.Reset();
            }
        }
        GoTo(id >= 0 ? id : 0, 0f, true);
        UpdateControllerButtons();
    }

    public int GetCurrentID() {
        return currentID;
    }

    public void GoToElement(RectTransform element) {
        int id = contents.IndexOf(element);
        if (id >= 0) {
            GoTo(id);
        }
    }

    /// <summary>
    /// Moves to page id (clamped to the pages). percent 0 to 1 picks a point inside a page wider
    /// than the screen. force places the container at once without the end callback; immediate
    /// places it at once and runs the callback; otherwise it moves over half a second.
    /// </summary>
    public void GoTo(int id, float percent = 0f, bool force = false, bool immediate = false) {
        if (contents == null || contents.Count == 0 || RectDraggedContainer == null) return;
        id = Mathf.Clamp(id, 0, contents.Count - 1);
        currentID = id;
        snapPending = false;
        float pageExtra = Mathf.Max(0f, contents[id].rect.width - PageWidth());
        float target = -(id * PageWidth() + percent * pageExtra);

        RectDraggedContainer.DOKill();
        if (scroll != null) {
            scroll.velocity = Vector2.zero;
        }
        UpdateControllerButtons();
        if (force) {
            SetContainerX(target);
            return;
        }
        if (immediate) {
            SetContainerX(target);
            completeGoTo();
            return;
        }
        RectDraggedContainer.DOLocalMoveX(target, 0.5f).OnComplete(completeGoTo);
    }

    public void completeGoTo() {
        if (completeGo != null) {
            completeGo();
        }
    }

    /// <summary>
    /// Fades the panel's canvas group from one alpha to another after a delay.
    /// </summary>
    public void Fade(float from, float to, float duration, float delay) {
        CanvasGroup group = GetComponent<CanvasGroup>();
        if (group == null) {
            group = gameObject.AddComponent<CanvasGroup>();
        }
        group.DOKill();
        group.alpha = from;
        group.DOFade(to, duration).SetDelay(delay);
    }

    /// <summary>
    /// Pages then change only through GoTo (buttons), not by dragging.
    /// </summary>
    public void DeativeDrag() {
        dragEnabled = false;
        if (scroll != null) {
            scroll.velocity = Vector2.zero;
            scroll.enabled = false;
        }
    }

    public void OnBeginDrag(PointerEventData eventData) {
        if (!dragEnabled) return;
        dragging = true;
        snapPending = false;
        RectDraggedContainer.DOKill();
    }

    public void OnEndDrag(PointerEventData eventData) {
        if (!dragEnabled) return;
        dragging = false;
        snapPending = snapping;
    }

    /// <summary>
    /// Moves to the page nearest the view, a flick taking it one page further, and returns its id.
    /// </summary>
    public virtual int Snap() {
        float x = -RectDraggedContainer.localPosition.x;
        int id = Mathf.RoundToInt(x / PageWidth());
        if (scroll != null && Mathf.Abs(scroll.velocity.x) > Screen.width / 2) {
            id = currentID + (scroll.velocity.x > 0 ? -1 : 1);
        }
        id = Mathf.Clamp(id, 0, contents.Count - 1);
        GoTo(id);
        return id;
    }

    void Update() {
        if (!isBuilt || contents == null || contents.Count == 0) return;
        if (snapPending && !dragging) {
            snapPending = false;
            Snap();
        }
    }

    private float PageWidth() {
        return Screen.width;
    }

    private void SetContainerX(float x) {
        Vector3 pos = RectDraggedContainer.localPosition;
        pos.x = x;
        RectDraggedContainer.localPosition = pos;
    }

    private void UpdateControllerButtons() {
        if (sliderButtons == null) return;
        for (int i = 0; i < sliderButtons.Length; i++) {
            if (i == currentID) {
                sliderButtons[i].Enable();
            } else {
                sliderButtons[i].Disable();
            }
        }
    }
}
