/*
 * Waits three frames after Start, then sets the sibling ScrollRect's normalized position. It uses
 * (1,1), the top-right, by default, or (0,0), the bottom-left, when ToTheEnd is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.UI
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollAtTheBeginning : MonoBehaviour
    {
        [SerializeField] private bool ToTheEnd = false;

        IEnumerator Start()
        {
            yield return 0;
            yield return 0;
            yield return 0;

            ScrollRect scrollRect = GetComponent<ScrollRect>();
            scrollRect.normalizedPosition = ToTheEnd ? Vector2.zero : Vector2.one;
        }
    }
}
