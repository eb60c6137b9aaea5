/*
 * Tints a set of UI images together: SetCurrentProgress passes one progress value to each light,
 * and each light lerps its image from its start colour to its end colour through its own curve.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    public class WoFLightsAnimator : MonoBehaviour
    {
        [System.Serializable]
        private class LightObject
        {
            [SerializeField] private Image lightImage;
            [SerializeField] private Color startColor;
            [SerializeField] private Color endColor;
            /// <summary>
            /// Defaults to ease-in-out over 0..1, so a progress of 0.5 gives the midpoint colour.
            /// Color.Lerp clamps its factor, so curve values outside 0..1 give the end colours.
            /// </summary>
            [SerializeField] private AnimationCurve lightAnimationPace = AnimationCurve.EaseInOut(0, 0, 1, 1);

            public void SetProgress(float progress)
            {
                lightImage.color = Color.Lerp(startColor, endColor, lightAnimationPace.Evaluate(progress));
            }
        }

        [SerializeField] private LightObject[] LightObjects;

        public void SetCurrentProgress(float progress)
        {
            for(int i = 0; i < LightObjects.Length; i++)
            {
                LightObjects[i].SetProgress(progress);
            }
        }

    }
}
