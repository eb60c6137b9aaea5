/*
 * Sizes the cells of the sibling GridLayoutGroup from its own rect each time the object is
 * enabled, in the editor too. It then reveals an optional CanvasGroup by setting its alpha to 1.
 * Cell width and spacing come from rect width divided by columnCount. Cell height comes from rect
 * height divided by columnCount.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    // This script should be on a parent object which has GridLayoutGroup attached to it.
    [ExecuteInEditMode]
    [RequireComponent(typeof(GridLayoutGroup))]
    public class DynamicFillOnGridLayoutElements : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup = null;
        
        [SerializeField] private int columnCount = 0;

        [Range(0, 0.5f)]
        [SerializeField] private float spacingPercentage = 0;

        [Range(0.2f, 1.8f)]
        [SerializeField] private float heightRatio = 1;

        private void OnEnable()
        {
            StartCoroutine(Setup());
        }

        private IEnumerator Setup()
        {
            // Waits one frame before reading the rect size.
            yield return 0;
            var rect = GetComponent<RectTransform>();
            var grid = GetComponent<GridLayoutGroup>();

            float elementSize = rect.rect.width / columnCount;

            // E.g. width 600, 3 columns and spacing 0.1 give an element size of 200, a cell width
            // of 180 and a spacing of 20 on both axes.
            grid.cellSize = (new Vector2(1, heightRatio) * elementSize) * (1 - spacingPercentage);
            // Replaces the height computed on the line above, so heightRatio does not reach the
            // final cell. E.g. rect height 400 with 3 columns and spacing 0.1 gives a height of
            // 400/3*0.9 = 120.
            grid.cellSize = new Vector2(grid.cellSize.x, ((rect.rect.height / columnCount)*(1 - spacingPercentage)));
            grid.spacing = Vector2.one * elementSize * spacingPercentage;
            grid.constraintCount = columnCount;

            if (canvasGroup)
                canvasGroup.alpha = 1;

            yield return 0;
        }
    }
}
