/*
 * Sizes the sibling GridLayoutGroup's cells once, in Start after a one-frame wait. Width, height
 * and spacing all scale from rect width divided by columnCount, with cell height set to
 * heightRatio times the width. It then shows an optional CanvasGroup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.UI
{
    // This script should be on a parent object which has GridLayoutGroup attached to it.
    [RequireComponent(typeof(GridLayoutGroup))]
    public class DynamicWidthOnGridLayoutElements : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup = null;

        [SerializeField] private int columnCount = 0;

        [Range(0, 0.5f)]
        [SerializeField] private float spacingPercentage = 0;

        [Range(0.2f, 1.8f)]
        [SerializeField] private float heightRatio = 1;

        IEnumerator Start()
        {
            yield return 0;
            var rect = GetComponent<RectTransform>();
            var grid = GetComponent<GridLayoutGroup>();

            float elementSize = rect.rect.width / columnCount;
            // E.g. width 500, 5 columns, spacing 0.2 and ratio 1.5 give an element of 100, a cell
            // of (80, 120) and a spacing of 20.
            grid.cellSize = (new Vector2(1, heightRatio) * elementSize) * (1 - spacingPercentage);
            grid.spacing = Vector2.one * elementSize * spacingPercentage;
            grid.constraintCount = columnCount;

            if (canvasGroup)
                canvasGroup.alpha = 1;

            yield return 0;
        }
    }
}
