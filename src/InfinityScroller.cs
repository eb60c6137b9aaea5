using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A cards scroller whose pages go round in a cycle (see CardsScroller.snapPage), with its card
/// lanes and its snapping state open to the page's controller.
/// </summary>
public class InfinityScroller : CardsScroller
{
    public new List<List<RectTransform>> lanes
    {
        get { return base.lanes; }
    }

    public new bool snapping
    {
        get { return base.snapping; }
    }
}
