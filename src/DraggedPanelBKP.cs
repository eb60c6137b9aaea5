/*
 * Lays out full-screen pages side by side in a horizontally dragged panel, gives each page a
 * controller button, and keeps the current page, the buttons and an optional parallax background
 * in step with the scroll. Build places the pages one screen width apart, sizes the panel to their
 * total width and then parents them under parentPanel. Each Update does one of two things: after a
 * drag ends it eases the panel onto the current page, otherwise it works out which page is in
 * view. It then enables that page's button and disables the rest. GoTo and Reset move to a page by
 * index, either with a DOTween move or instantly.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DraggedPanelBKP : MonoBehaviour {
    /// <summary>
    /// DOWN lasts from OnBeginDrag to OnEndDrag, and snapping runs only while the state is UP.
    /// </summary>
    enum PointerState {
        DOWN = 0,
        UP,
    };

    //list of content to swipe
    public List<RectTransform> contents;

    //list of subscroll contents
    public RectTransform[] contentsScroll;

    //if has controllers, you can build from the inspetor
    public RectTransform[] placedControllers;

    //if wants a background, the background can be show in []
    public RectTransform background;

    //content parent, if it's null, everything will be used as parent object
    public Transform parentPanel;

    //pre-setted margin between the content controllers 
    public Rect buttonsMargin;

    //container's buttons controllers
    public Transform controllersContainer;

    //prefab of buttons controller
    public GameObject buttonPrefab;

    //prefab of scrollbars buttons controllers
    public GameObject subScrollPrefab;

    //used for run-time content setting [only for testing]
    public GameObject testeContent;

    //the first content showed [deprecated]
    public int initContentID;

    //center the content controllers
    public bool centerControllers;

    //private old max width
    private float maxWidth;

    /// <summary>
    /// Range of x for the background: at min its left edge meets the screen's left edge, and at max
    /// its right edge meets the screen's right edge. Both are set in initBackground.
    /// </summary>
    private Vector3 minPosition;
    private Vector3 maxPosition;

    /// <summary>
    /// Parent ScrollRect; only its velocity is read, to detect a flick in snap.
    /// </summary>
    private ScrollRect scroll;
    /// <summary>
    /// This panel's RectTransform. It is first assigned in initBackground, so GoTo and
    /// DestroyContents need Build to have run.
    /// </summary>
    private RectTransform rect;

    private List<SliderButton> sliderButtons = null;

    private RectTransform currentRect = null;

    private PointerState pointerState;

    /// <summary>
    /// snapping is the setting for users. auxSnapping turns off while a GoTo tween runs, so that
    /// snap's lerp doesn't pull against the tween. snapChanged allows only one page change from a
    /// flick per drag.
    /// </summary>
    public bool snapping = true;
    private bool auxSnapping = true;
    private bool snapChanged;

    /// <summary>
    /// Scratch values written by getCurrentContent and updateControllerButtons.
    /// </summary>
    private float scrollPosition;
    private float contentPosition;
    public bool isBuilt;
    public bool autoBuild = true;

    // Use this for initialization
    void Start() {
        pointerState = PointerState.UP;
        scroll = GetComponentInParent<ScrollRect>();

        // initContentID must be below contents.Count here.
        if (contents.Count > 0 && initContentID >= 0) {
            currentRect = contents[initContentID];
        }

        if (autoBuild) {
            Build();
        }
    }

    public void DestroyContents() {
        foreach (Transform child in parentPanel.transform) {
            Destroy(child.gameObject);
        }
        foreach (Transform child in controllersContainer.transform) {
            Destroy(child.gameObject);
        }
        // Clearing the lists and isBuilt lets Build run again. Unity destroys the child objects at
        // the end of the frame.
        sliderButtons = new List<SliderButton>();
        contents = new List<RectTransform>();
        isBuilt = false;
        maxWidth = 0f;
        // Returns the panel to x 0 so that a later Build lays out from the origin.
        Vector2 resetPos = rect.position;
        resetPos.x = 0f;
        rect.position = resetPos;
    }

    public void Reset(int id = -1) {
        if (sliderButtons != null) {
            foreach (SliderButton button in sliderButtons) {
                button.Reset();
            }
        }

        // An id below zero falls back to page 0 for the jump, but to initContentID for
        // currentRect.
        if (id >= 0) {
            GoTo(id, 0f, true);
        } else {
            GoTo(0, 0f, true);
        }

        if (contents.Count > 0) {
            if (id >= 0) {
                currentRect = contents[id];
            } else if(initContentID >= 0) {
                currentRect = contents[initContentID];
            }
        }

        updateControllerButtons();
    }

    public void Build() {
        // Build runs once, until DestroyContents clears isBuilt.
        if (isBuilt)
            return;
        isBuilt = true;
        GameObject prefab = buttonPrefab;
        GameObject lastObj = null;

        sliderButtons = new List<SliderButton>();

        // Adds twelve copies of testeContent as pages before the layout runs, so they also get
        // positions and controllers.
        if (testeContent != null) {
            addDynamicContent(testeContent);
            addDynamicContent(testeContent);
            addDynamicContent(testeContent);
            addDynamicContent(testeContent);
            addDynamicContent(testeContent);
            addDynamicContent(testeContent);
            addDynamicContent(testeContent);
            addDynamicContent(testeContent);
            addDynamicContent(testeContent);
            addDynamicContent(testeContent);
            addDynamicContent(testeContent);
            addDynamicContent(testeContent);
        }

        bool hasPlacedControllers = false;
        // Controllers from the inspector are used only when there is exactly one per page,
        // counting any test pages just added.
        if (placedControllers != null && placedControllers.Length == contents.Count) {
            //the controllers are placed by inspector

            for (int i = 0; i < placedControllers.Length; i++) {
                SliderButton sld = placedControllers[i].GetComponent<SliderButton>();
                sld.Build(i, this);
                sld.Enable();
                sliderButtons.Add(sld);
            }
            hasPlacedControllers = true;
        }

        Debug.Log(Screen.width);
        Debug.Log(Screen.currentResolution.width);
        for (int i = 0; i < contents.Count; i++) {
            Vector2 pos = contents[i].transform.position;
            // Page i is centred at i*Screen.width + Screen.width/2, using integer division. For
            // example, width 1080 gives centres 540, 1620 and 2700, and maxWidth ends at 3240 for
            // three pages.
            pos.x = maxWidth + Screen.width / 2;
            maxWidth += Screen.width;
            contents[i].transform.position = pos;

            if (hasPlacedControllers == false) {
                //if it doesn't have manually placed controllers

                if (wantScroll(contents[i])) {
                    prefab = subScrollPrefab;
                } else {
                    prefab = buttonPrefab;
                }

                // A null prefab leaves that page without a controller.
                if (prefab != null) {
                    RectTransform controllerContainerRect = controllersContainer.GetComponent<RectTransform>();
                    // With pivot x at 0, the container's position is its left edge, and the first
                    // button is offset from there.
                    if (controllerContainerRect.pivot.x != 0f) {
                        Debug.Log("controllersContainer pivot.x is different then 0, maybe something weird will be happen");
                        controllerContainerRect.pivot = new Vector2(0f, 0.5f);
                    }

                    GameObject obj = Instantiate(prefab, new Vector3(), Quaternion.identity);
                    obj.transform.SetParent(controllersContainer);
                    var rectTransform = obj.GetComponent<RectTransform>();

                    SliderButton slider = obj.GetComponent<SliderButton>();
                    slider.Build(i, this);

                    Vector2 posController = controllersContainer.transform.position;
                    if (lastObj != null) {
                        RectTransform lastRect = lastObj.GetComponent<RectTransform>();
                        // Places this button after the previous one: the distance between centres
                        // is half of each width plus margin.width plus margin.x. For example,
                        // widths of 100, margin.x 10 and margin.width 20 give centres 60 and 190
                        // from the container's left edge.
                        posController.x = lastObj.transform.position.x + lastRect.rect.width / 2 + buttonsMargin.width + rectTransform.rect.width / 2 + buttonsMargin.x;
                    } else {
                        posController.x = posController.x + rectTransform.rect.width / 2 + buttonsMargin.x;

                    }

                    obj.transform.position = posController;

                    slider.Enable();
                    sliderButtons.Add(slider);
                    lastObj = obj;
                }
            }
        }

        //If centralized, recalculates the position of the controllers
        if (centerControllers) {
            // Runs only after every button is placed, because it needs their total width.
            centerButtons();
        }

        initBackground();

        // Pages are reparented last, after their world positions are set; SetParent keeps the
        // world position by default.
        foreach (RectTransform item in contents) {
            item.transform.SetParent(parentPanel);
        }
    }

    public GameObject addDynamicContent(GameObject prefab) {
        var cont = Instantiate(prefab, new Vector2(), Quaternion.identity);
        var rectCont = cont.GetComponent<RectTransform>();
        // The page fills the screen, and anchoredPosition.y becomes Screen.height * pivot.y, for
        // example 960 for height 1920 and pivot 0.5. Call this before Build so the page is laid
        // out.
        rectCont.sizeDelta = new Vector2(Screen.width, Screen.height);

        var anchorPos = rectCont.anchoredPosition;

        anchorPos.y = Screen.height * rectCont.pivot.y;

        rectCont.anchoredPosition = anchorPos;

        contents.Add(rectCont);

        return cont;
    }

    /// <summary>
    /// Shifts every button by half the container's width minus half the buttons' total width. The
    /// total is the sum of each width plus margin.width, minus one trailing margin. For example,
    /// three 100-wide buttons with margin.width 20 in an 800-wide container give a total of 340 and
    /// a shift of 230.
    /// </summary>
    private void centerButtons() {
        RectTransform rect;
        float width = controllersContainer.GetComponent<RectTransform>().rect.width / 2;
        float totalWidth = 0;

        for (int i = 0; i < sliderButtons.Count; i++) {
            rect = sliderButtons[i].GetComponent<RectTransform>();
            totalWidth += rect.rect.width + buttonsMargin.width;
        }
        totalWidth -= buttonsMargin.width;

        for (int i = 0; i < sliderButtons.Count; i++) {
            rect = sliderButtons[i].GetComponent<RectTransform>();
            Vector2 posSld = sliderButtons[i].transform.position;
            posSld.x += width - totalWidth / 2;
            sliderButtons[i].transform.position = posSld;
        }
    }

    private void initBackground() {
        if (background != null) {
            minPosition = new Vector2(background.rect.width * background.transform.localScale.x / 2, Screen.height / 2);
            maxPosition = new Vector2(Screen.width - background.rect.width * background.transform.localScale.x / 2, Screen.height / 2);
            background.transform.position = minPosition;
        }

        rect = GetComponent<RectTransform>();
        var rectOffMax = rect.rect;
        rectOffMax.width = rect.rect.width * 2;

        var rectSaleDelta = rect.sizeDelta;
        // The panel spans all pages, so the ScrollRect can scroll from the first page to the last.
        rectSaleDelta.x = maxWidth;
        rect.sizeDelta = rectSaleDelta;

        // Pivot x 0 makes rect.position.x the panel's left edge, which GoTo and the page maths
        // measure from.
        if(rect.pivot.x != 0f) {
            Debug.Log("main panel pivot.x is different then 0, maybe something weird will be happen");
            rect.pivot = new Vector2(0f, 0.5f);
        }
    }

    public void OnEndDrag(PointerEventData eventData) {
        pointerState = PointerState.UP;
    }

    public void OnBeginDrag(PointerEventData eventData) {
        snapChanged = false;
        pointerState = PointerState.DOWN;
    }

    /// <summary>
    /// Returns the last matching index, or -1 when target is not a page.
    /// </summary>
    private int getContentID(RectTransform target) {
        int i = -1;
        for (int n = 0; n < contents.Count; n++) {
            if (contents[n] == target) {
                i = n;
            }
        }
        return i;
    }

    private bool wantScroll(RectTransform target) {
        if (contentsScroll == null || contentsScroll.Length <= 0)
            return false;

        foreach (var item in contentsScroll) {
            if (item == target) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// element must be one of contents; otherwise the -1 from getContentID reaches GoTo as an
    /// index.
    /// </summary>
    public void GoToElement(RectTransform element) {
        GoTo(getContentID(element));
    }

    /// <summary>
    /// percent picks a point inside a page wider than the screen: 0 aligns the page's left edge
    /// with the screen, and 1 aligns the page's right edge with the screen's right edge. force
    /// jumps at once and leaves auxSnapping alone. Without force, a 0.5 s DOTween move runs and
    /// snapping stays paused until completeGoTo.
    /// </summary>
    public void GoTo(int id, float percent = 0f, bool force = false) {
        if (contents == null || contents.Count <= 0)
            return;

        if (snapping && ! force)
            auxSnapping = false;
        currentRect = contents[id];
        Vector2 final = rect.position;

        // For example, with the panel at 0 and a 1080-wide page centred at 1620 and percent 0, x
        // becomes -1080.
        final.x = -Mathf.Abs(final.x - contents[id].transform.position.x + contents[id].rect.width / 2 - percent * (contents[id].rect.width - Screen.width));

        if (force) {
            rect.position = final;
            return;
        }
        rect.DOMove(final, 0.5f).OnComplete(completeGoTo);
    }

    public void completeGoTo() {
        auxSnapping = true;
    }

    /// <summary>
    /// Picks the last page whose left edge, less half a screen, is at or before the scroll offset,
    /// so a screen-wide page becomes current once half of it is in view. For example, a page
    /// starting at 1080 becomes current from scroll 540.
    /// </summary>
    public void getCurrentContent() {
        if (contents == null || contents.Count <= 0)
            return;

        scrollPosition = 0;
        contentPosition = 0;
        for (int n = 0; n < contents.Count; n++) {
            contentPosition = contents[n].transform.position.x - contents[n].rect.width / 2 - rect.position.x - Screen.width / 2;
            scrollPosition = -rect.position.x;
            if (contentPosition <= scrollPosition) {
                currentRect = contents[n];

            }
        }
    }

    private void updateControllerButtons() {
        if (sliderButtons != null && sliderButtons.Count > 0) {

            // Buttons are paired with pages by index.
            for (int n = 0; n < contents.Count && n < sliderButtons.Count; n++) {
                if (contents[n] == currentRect) {
                    if (sliderButtons[n].scrollable && !sliderButtons[n].moving) {
                        contentPosition = contents[n].transform.position.x - contents[n].rect.width / 2 - rect.position.x;
                        scrollPosition = -rect.position.x;
                        // The fraction through a wider page is 0 when the view's left edge meets
                        // the page's left edge, and 1 when their right edges meet. For example, a
                        // 2160-wide page viewed 540 in gives 540/1080 = 0.5.
                        float limit = contentPosition + contents[n].rect.width - Screen.width;
                        sliderButtons[n].UpdateContentValue((scrollPosition - contentPosition) / (limit - contentPosition));
                    }
                    sliderButtons[n].Enable();
                } else {
                    sliderButtons[n].Disable();
                }
            }
        }
    }

    private void snap() {
        // Pages that have a sub-scroll bar are not snapped, and neither is anything when there is
        // no current page.
        if (wantScroll(currentRect) || currentRect == null) return;

        if (snapChanged == false) {
            // A flick faster than half a screen width per second moves one page: positive velocity
            // goes back and negative goes forward, clamped to the first and last page.
            if (Mathf.Abs(scroll.velocity.x) > Screen.width / 2) {
                int xAxis = 1;
                if (scroll.velocity.x > 0) {
                    xAxis = -1;
                }
                int id = getContentID(currentRect) + xAxis;
                if (id < 0) {
                    id = 0;
                } else if (id >= contents.Count) {
                    id = contents.Count - 1;
                }
                currentRect = contents[id];

                snapChanged = true;
            }
        }

        Vector2 final = rect.position;
        final.y = 0;
        final.x = -Mathf.Abs(final.x - currentRect.transform.position.x + currentRect.rect.width / 2) - Screen.width / 2;
        // Moves deltaTime*12 of the remaining distance each frame, about a fifth at 60 fps, so the
        // panel eases in rather than jumping.
        rect.localPosition = Vector3.Lerp(rect.localPosition, final, Time.deltaTime * 12f);
    }

    // Update is called once per frame
    void Update() {
        if (!isBuilt)
            return;

        // Progress through the panel, clamped to 0..1, places the background below. For example, a
        // 1080 screen and a 1200-wide background give min 600 and max 480, so 0.5 puts the
        // background's centre at 540.
        float percentual = Mathf.Abs((transform.position.x - Screen.width + minPosition.x) / maxWidth);
        if (percentual > 1f) {
            percentual = 1f;
        } else if (percentual < 0f) {
            percentual = 0f;
        }

        // While a drag is in progress, or during a GoTo tween, Update only tracks which page is in
        // view.
        if (pointerState == PointerState.UP && snapping && auxSnapping) {
            snap();
        } else {
            getCurrentContent();
        }

        updateControllerButtons();

        if (background == null)
            return;
        Vector2 diff = background.transform.position;
        diff.x = (maxPosition.x - minPosition.x) * percentual + minPosition.x;

        background.transform.position = diff;
    }
}
