/*
 * Lays out a grid of card prefabs in horizontal lanes under a scroll panel and moves them either
 * by paging buttons or by a free velocity. Start creates rows × cols cards, keeps each row as a
 * lane of RectTransforms, wires the next and previous buttons to snapPage and calls
 * resetPositions, which sizes and stacks the lanes and then centers them through centerCards. Each
 * Update shifts every card by velocity. With snap off, updateCardPositions recycles cards that
 * leave the panel, either to the other end of their lane or by moving a whole lane above or below
 * the others, and velocity then decays. Update also re-runs resetPositions whenever the card size
 * derived from the panel changes, and on every frame during a three-second window after Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CardsScroller : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    /// <summary>
    /// Minimum change of the recomputed card width or height, in rect units, before Update rebuilds
    /// the layout.
    /// </summary>
    private const float recalculationSizeTrigger = 2f;

    public GameObject cardPrefab;
    public List<GameObject> cardPrefabList;
    public RectTransform parentPanel; // "Content" object in demo
    public RectTransform parentRectTransform; // Used to determine card dimensions etc.
    public ScrollRect scroll;
    public bool snap;                   // if enabled, scroller snaps to items as normal, if disabled will keep moving infinitely
    /// <summary>
    /// Added to each card's world position once per frame; when snap is off it shrinks by
    /// scroll.decelerationRate each frame.
    /// </summary>
    public Vector2 velocity = new Vector2();
    public Vector2 spacing = new Vector2();
    public Vector2 plusPosition = new Vector2();
    /// <summary>
    /// One list per row holding that row's cards. Movement and wrapping work lane by lane, and
    /// toTop and toBottom read each lane's middle card, so every lane needs at least one card.
    /// </summary>
    protected List<List<RectTransform>> lanes = new List<List<RectTransform>>();
    /// <summary>
    /// Scratch reference that several methods point at the lane they are processing; it carries
    /// nothing between calls.
    /// </summary>
    protected List<RectTransform> cardList;
    protected float cardWidth;
    protected float cardHeight;
    /// <summary>
    /// snapPage keeps this in 0..2, wrapping past either end.
    /// </summary>
    public int page = 0; // the page the grid is currently on, page 0 means highest up on touch scroll

    public int rows = 1, cols = 10;
    public int cardsOnScreenHorizontal = 4;
    public int cardsOnScreenVertical = 4;
    public bool horizontal = true;
    public bool vertical = true;

    protected bool snapping;

    public Action changePageCallback;

    /// <summary>
    /// Direction of the last page change: -1 for previous, 1 for next, 0 after resetPositions. It
    /// is set before changePageCallback runs so the callback can read it.
    /// </summary>
    public int currentSideScroll;

    public bool blockDrag;

    /// <summary>
    /// aspect becomes this fixed height divided by the real screen height.
    /// </summary>
    private int VIRTUAL_HEIGHT = 1536;
    private int VIRTUAL_WIDTH;

    private float aspect;

    public float rowSpacingPercent = 1f;

    public Button nextButton;
    public Button prevButton;

    /// <summary>
    /// Seconds of unscaled time during which Update calls resetPositions on every frame, whatever
    /// the sizes.
    /// </summary>
    float positionFixWorkaroundTimer = 3f;

    /// <summary>
    /// Lets ForceStart run the setup early; the later Unity Start call then returns at once, so
    /// cards are not created twice.
    /// </summary>
    private bool wasStarted = false;

    private void Start()
    {
        if (wasStarted)
            return;

        wasStarted = true;

        // Example: on a 768-pixel-high screen aspect is 2, and VIRTUAL_WIDTH is twice the screen
        // width.
        aspect = (float)VIRTUAL_HEIGHT / Screen.height;

        VIRTUAL_WIDTH = (int)(Screen.width * aspect);

        // Splits the reference rect by the number of cards wanted on screen; e.g. a 1600-wide rect
        // with 4 cards and spacing.x 10 gives cardWidth 410.
        cardWidth = parentRectTransform.rect.width / cardsOnScreenHorizontal + spacing.x;
        cardHeight = (parentRectTransform.rect.height / cardsOnScreenVertical) - spacing.y;

        cardPrefabList = new List<GameObject>();

        // Cards are neatly aligned in lanes, each lane is separate
        List<RectTransform> c;


        for (int i = 0; i < rows; i++) // for each row
        {
            c = new List<RectTransform>();
            for (int j = 0; j < cols; j++) // for each column
            {
                GameObject g = GameObject.Instantiate(cardPrefab, Vector2.zero, Quaternion.identity);

                Helpers.ResetAnchorsPositionAndSize(g.GetComponent<RectTransform>());

                cardPrefabList.Add(g);

                g.transform.SetParent(parentPanel.transform, false);
                RectTransform rct = g.GetComponentInChildren<RectTransform>();

                rct.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, cardWidth);
                rct.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, cardHeight);

                Vector2 pos = g.transform.position;
                // The initial x steps by cardWidth + spacing.x per column in world space, divided
                // by aspect; resetPositions and centerCards replace this layout afterwards.
                pos.x = (cardWidth + spacing.x) * j / aspect;


                g.transform.position = pos;

                Vector2 localPos = g.transform.localPosition;

                // Row 0 starts one and a half card heights plus spacing.y below the top of the
                // reference rect, and each further row sits one cardHeight lower.
                localPos.y = (parentRectTransform.rect.height - (cardHeight * 1.5f + spacing.y) - (cardHeight * i + plusPosition.y));
                g.transform.localPosition = localPos;

                c.Add(rct);
            }
            lanes.Add(c);
        }


        // Next and previous page buttons
        if (nextButton != null)
        {
            // Next steps the page forward and previous steps it back; snapPage ignores both while
            // snap is off or blockDrag is set.
            nextButton.onClick.AddListener(() =>
            {
                SoundManager.Instance.PlaySound("MENU_SELECT");

                snapPage(false);
            });
        }

        if (prevButton != null)
        {
            prevButton.onClick.AddListener(() =>
            {
                SoundManager.Instance.PlaySound("MENU_SELECT");

                snapPage(true);
            });
        }

        resetPositions();

        positionFixWorkaroundTimer = 3f;
    }


    /// <summary>
    /// Runs Start at once, for callers that need the lanes and card sizes before Unity calls Start;
    /// later calls do nothing.
    /// </summary>
    public void ForceStart()
    {
        Start();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // If snap is disabled, function is not used
        if (!snap || snapping || blockDrag)
            return;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    void ableSnapping()
    {
        snapping = false;
    }

    /// <summary>
    /// Moves the page by one in the given direction, with front meaning previous, and then calls
    /// changePageCallback. No card is moved here; filling the new page is left to the callback.
    /// </summary>
    public void snapPage(bool front) // or next page
    {
        // if snap is disabled or snapping in progress, cannot snap to new page
        if (!snap || snapping || blockDrag)
            return;

        snapping = true;

        int direction = front ? -1 : 1;

        currentSideScroll = direction;

        page += direction;

        // Example: going next from page 2 gives 0, and going previous from page 0 gives 2.
        if (page >= 3)
        {
            page = 0;

        }
        else if (page < 0)
        {
            page = 2;

        }

        // snapping is cleared straight away, so the next page change is accepted at once.
        ableSnapping();

        if (changePageCallback != null)
        {
            changePageCallback();
        }
    }

    internal void resetPositions()
    {
        if (GetComponentInParent<CanvasScaler>() != null)
        {
            // SendMessage calls the scaler's Handle method by name, so the canvas scale is updated
            // before card sizes are applied.
            GetComponentInParent<CanvasScaler>().SendMessage("Handle");
        }

        int counter = 0;

        for (int i = 0; i < lanes.Count; i++) // for each row
        {
            for (int j = 0; j < lanes[i].Count; j++) // for each column
            {
                Vector2 pos = lanes[i][j].transform.position;
                Vector2 localPos = lanes[i][j].transform.localPosition;

                var corner = lanes[i][j].transform.GetComponentInChildren<RectTransform>().pivot;

                // With the pivot on the bottom edge, each card's local y marks its bottom, so rows
                // stack downward from 0.
                corner.y = 0;

                lanes[i][j].transform.GetComponentInChildren<RectTransform>().pivot = corner;

                RectTransform rct = lanes[i][j].transform.GetComponentInChildren<RectTransform>();

                rct.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, cardWidth);
                rct.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, cardHeight);

                pos.x = (cardWidth + spacing.x) * j / aspect;

                // Row 0 sits at local y 0 and each later row one card height lower, scaled by
                // rowSpacingPercent; e.g. height 300 at 1.0 puts row 2 at -600.
                localPos.y = -(rct.rect.height * i) * rowSpacingPercent;

                lanes[i][j].transform.position = pos;
                lanes[i][j].transform.localPosition = localPos;

                counter++;
            }
        }

        currentSideScroll = 0;

        // The final local x of each card comes from centerCards, which runs after this loop.
        centerCards();
    }

    //Center on current page
    //Allign along the horizontal
    public void centerCards()
    {
        Vector2 pos;


        // This local shadows the public cols field and holds half the on-screen card count.
        float cols = cardsOnScreenHorizontal * 0.5f;
        // Shifts the lane start so the first cardsOnScreenHorizontal cards sit symmetric around
        // local x 0; e.g. 4 cards with a step of 420 land at -630, -210, 210 and 630, and any
        // further cards continue to the right.
        float currentPosition = -(cardWidth + spacing.x) * (cols - 0.5f);

        for (int i = 0; i < lanes.Count; i++) // for each row
        {
            cardList = lanes[i];

            for (int j = 0; j < cardList.Count; j++) // for each card
            {
                pos = cardList[j].localPosition;

                pos.x = currentPosition + (cardWidth + spacing.x) * j;

                cardList[j].localPosition = pos;
            }
        }

    }

    void Update()
    {
        //Moving
        for (int i = 0; i < lanes.Count; i++) // for each row
        {
            for (int j = 0; j < lanes[i].Count; j++) // for each column
            {
                Vector2 pos = lanes[i][j].transform.position;
                pos += velocity;

                lanes[i][j].transform.position = pos;
            }
        }

        // Only update movement calculations if snap is disabled
        if (!snap)
        {
            updateCardPositions();

            // A Lerp toward 0 keeps (1 - decelerationRate) of the speed each frame; e.g. a rate of
            // 0.135 turns a speed of 10 into about 8.65.
            velocity.x = Mathf.Lerp(velocity.x, 0f, scroll.decelerationRate);
            velocity.y = Mathf.Lerp(velocity.y, 0f, scroll.decelerationRate);
        }



        // If screen changes aspect ratio, need to recalculate card positions
        float temp_cardWidth = parentRectTransform.rect.width / cardsOnScreenHorizontal + spacing.x;
        float temp_cardHeight = (parentRectTransform.rect.height / cardsOnScreenVertical) - spacing.y;

        positionFixWorkaroundTimer -= Time.unscaledDeltaTime;

        // Rebuilds when the width or height drifts by more than 2 units, or on every frame while
        // the startup timer is still positive.
        if ((Mathf.Abs(temp_cardWidth - cardWidth) > recalculationSizeTrigger || Mathf.Abs(temp_cardHeight - cardHeight) > recalculationSizeTrigger || positionFixWorkaroundTimer > 0f))
        {
            cardWidth = temp_cardWidth;
            cardHeight = temp_cardHeight;

            resetPositions();
        }

    }

    /// <summary>
    /// Recycles cards that have moved out of range so that lanes appear endless. Horizontally,
    /// single cards jump to the opposite end of their own lane; vertically, a whole lane jumps
    /// above or below the others.
    /// </summary>
    private void updateCardPositions()
    {
        // Below a combined speed of 0.1 nothing is checked, so a grid at rest is left alone.
        if (Math.Abs(velocity.x) + Math.Abs(velocity.y) < 0.1f) { return; }

        Vector2 pos;

        if (horizontal)
        {
            for (int i = 0; i < lanes.Count; i++)
            {
                cardList = lanes[i];

                // if true loop has to be inverted
                if (velocity.x > 0)
                {
                    // When moving right, the lane is walked from its last card to its first;
                    // otherwise from first to last.
                    for (int j = cardList.Count - 1; j >= 0; j--)
                    {
                        pos = cardList[j].transform.position;

                        // Coming from top left velocity is on x and +, coming from bottom right it is on x and -, 
                        // either going back to front or front to back

                        if (velocity.x > 0)
                        {
                            // Compares world x with twice the panel rect width; a card past that
                            // point moves to the left end of its lane.
                            if (pos.x > parentPanel.rect.width * 2)
                            {
                                toBack(cardList[j], i);
                            }
                        }
                        else if (velocity.x < 0)
                        {
                            // A card left of minus half the panel width moves to the right end of
                            // its lane.
                            if (pos.x < -parentPanel.rect.width / 2)
                            {
                                toFront(cardList[j], i);
                            }
                        }
                    }
                }
                else
                {

                    for (int j = 0; j < cardList.Count; j++)
                    {
                        pos = cardList[j].transform.position;

                        // Coming from top left velocity is on x and +, coming from bottom right it is on x and -, 
                        // either going back to front or front to back

                        if (velocity.x > 0)
                        {
                            if (pos.x > parentPanel.rect.width * 2)
                            {
                                toBack(cardList[j], i);
                            }
                        }
                        else if (velocity.x < 0)
                        {
                            if (pos.x < -parentPanel.rect.width / 2)
                            {
                                toFront(cardList[j], i);
                            }
                        }




                    }
                }

            }
        }

        if (vertical)
        {
            for (int i = 0; i < lanes.Count; i++)
            {
                cardList = lanes[i];

                // if true loop has to be inverted
                if (velocity.y > 0)
                {
                    for (int j = cardList.Count - 1; j >= 0; j--)
                    {
                        pos = cardList[j].transform.position;

                        if (velocity.y > 0)
                        {
                            // A card above twice the panel height sends its whole lane below the
                            // lowest lane; a card below y 0 sends its lane above the highest.
                            if (pos.y > parentPanel.rect.height * 2)
                            {
                                toBottom(i);
                            }
                        }
                        else if (velocity.y < 0)
                        {
                            if (pos.y < 0)
                            {
                                toTop(i);
                            }
                        }
                    }
                }
                else
                {

                    for (int j = 0; j < cardList.Count; j++)
                    {
                        pos = cardList[j].transform.position;

                        if (velocity.y > 0)
                        {
                            if (pos.y > parentPanel.rect.height * 2)
                            {
                                toBottom(i);
                            }
                        }
                        else if (velocity.y < 0)
                        {
                            if (pos.y < 0)
                            {
                                toTop(i);

                            }

                        }

                    }

                }
            }
        }

    }

    // in lane

    float getMinCardPositionHorizontal(int laneID)
    {
        // Smallest world x in the lane, or this 1e8 value if the lane is empty.
        float minValue = 100000000f;
        List<RectTransform> rectList = lanes[laneID];
        for (int i = 0; i < rectList.Count; i++)
        {
            if (rectList[i].position.x < minValue)
            {
                minValue = rectList[i].position.x;
            }
        }

        return minValue;
    }

    float getMaxCardPositionHorizontal(int laneID)
    {
        // Largest world x in the lane, or -1e8 if the lane is empty.
        float maxValue = -100000000f;
        List<RectTransform> rectList = lanes[laneID];
        for (int i = 0; i < rectList.Count; i++)
        {
            if (rectList[i].position.x > maxValue)
            {
                maxValue = rectList[i].position.x;
            }
        }

        return maxValue;
    }

    public void toBack(RectTransform rect, int laneID)
    {
        float minPosition = getMinCardPositionHorizontal(laneID);
        Vector2 pos = rect.position;
        // Places the card one card width plus spacing left of the lane's leftmost card.
        pos.x = minPosition - (cardWidth) - spacing.x;
        rect.position = pos;

    }

    public void toFront(RectTransform rect, int laneID)
    {
        float maxPosition = getMaxCardPositionHorizontal(laneID);
        Vector2 pos = rect.position;
        // Example: a rightmost card at 1200 with width 410 and spacing 10 puts this card at 1620.
        pos.x = maxPosition + (cardWidth) + spacing.x;

        rect.position = pos;
    }

    /// <summary>
    /// Moves every card of the lane just below the lowest lane, judged by each lane's middle card;
    /// the lane being moved is included in the search.
    /// </summary>
    public void toBottom(int laneID)
    {
        float minValue = 100000000f;
        for (int i = 0; i < lanes.Count; i++)
        {
            // Count / 2 is already integer division, so a 5-card lane uses index 2. The stored
            // minimum is the middle card's y minus spacing.y; e.g. middle cards at 300 and 100
            // with spacing 10 leave 90, and the lane lands at 90 - cardHeight.
            if (lanes[i][(int)Mathf.Floor(lanes[i].Count / 2)].position.y < minValue)
            {
                minValue = lanes[i][(int)Mathf.Floor(lanes[i].Count / 2)].position.y - spacing.y;
            }
        }

        cardList = lanes[laneID];

        for (int i = 0; i < cardList.Count; i++)
        {
            Vector2 pos = cardList[i].position;
            pos.y = minValue - cardHeight;
            cardList[i].position = pos;
        }
    }

    /// <summary>
    /// Mirror of toBottom: the lane is placed one cardHeight above the highest middle card plus
    /// spacing.y.
    /// </summary>
    public void toTop(int laneID)
    {
        float maxValue = -100000000f;
        for (int i = 0; i < lanes.Count; i++)
        {
            if (lanes[i][(int)Mathf.Floor(lanes[i].Count / 2)].position.y > maxValue)
            {
                maxValue = lanes[i][(int)Mathf.Floor(lanes[i].Count / 2)].position.y + spacing.y;
            }
        }

        cardList = lanes[laneID];

        for (int i = 0; i < cardList.Count; i++)
        {
            Vector2 pos = cardList[i].position;
            pos.y = maxValue + cardHeight;
            cardList[i].position = pos;
        }
    }

    /// <summary>
    /// Shows the page buttons; either one may be unassigned.
    /// </summary>
    internal void EnableControllers()
    {
        if (nextButton != null)
        {
            nextButton.gameObject.SetActive(true);

        }

        if (prevButton != null)
        {
            prevButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Hides the page buttons; AbstractCardPageView does this when there is at most one page.
    /// </summary>
    internal void DisableControllers()
    {
        if (nextButton != null)
        {
            nextButton.gameObject.SetActive(false);

        }

        if (prevButton != null)
        {
            prevButton.gameObject.SetActive(false);
        }

    }
}
