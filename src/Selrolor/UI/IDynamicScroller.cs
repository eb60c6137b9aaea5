/*
 * Scrolling list contract that has its caller fill each created element through a callback, within
 * a minimum-to-maximum element number range.
 */
using UnityEngine;

namespace Selrolor.UI {
    public delegate void OnNewElementCreated(BScrollElementView item,int elementNumber, bool atTheEnd);
    public delegate void OnListInitialized(int elementCount);

    public interface IDynamicScroller
    {
        /// <summary>
        /// The callback gets the element, its number and whether it was added at the end;
        /// onListInitialized receives the element count.
        /// </summary>
        void Init(OnNewElementCreated onNewElementCreated, int minElementNumber, int maxElementNumber, OnListInitialized onListInitialized, bool _reversed);
        /// <summary>
        /// Changes the range after Init without supplying new callbacks.
        /// </summary>
        void SetElementRange(int minElementNumber, int maxElementNumber);
        void ScrollToTheListEdge();
        void Clear();
    }
}
