/*
 * Drifts a fog transform each frame at a set speed, scaled by the game's weather fast-forward
 * factor and varied by a slow sine.
 */
using UnityEngine;

namespace Selrolor.FenvaLin
{
    public class Fog : MonoBehaviour
    {
        public Transform fogTransform;
        public bool UnscaledTime;

        public float SpeedX = 1.0f;
        public float SpeedY = 0.05f;
        public float RandomizationFactor = 0.5f;

        private float timer = 0f;

        #region Monobehavior

        private void Update()
        {
            float fastForwarding = Mathf.Max(1f, Mathf.Min(4f, InGameCamera.GetFastForwardForWeather()));
            float deltaTime = (UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * fastForwarding;
            // The multiplier swings between 1 - RandomizationFactor and 1 + RandomizationFactor;
            // with 0.5 that is 0.5 to 1.5.
            float currentRandomizationFactor = 1f + Mathf.Sin(timer * 0.1f) * RandomizationFactor;

            fogTransform.localPosition += new Vector3(
                SpeedX * deltaTime * currentRandomizationFactor,
                SpeedY * deltaTime * currentRandomizationFactor,
                0f
            );

            timer += deltaTime;
        }

        #endregion
    }
}
