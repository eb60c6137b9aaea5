/*
 * Flies an action icon from a start rectangle toward a target rectangle over 0.6 seconds, then
 * fades and shrinks it over 1 second while the big particles play, and finally deactivates itself.
 * Show resets the position, timers, icon and particles; Update runs the three phases using
 * unscaled time, reading the target position again every frame so the icon follows a moving
 * target. x positions are clamped to ±maxPos.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    public class InGameActionSelectedUI : MonoBehaviour
    {
        [SerializeField]
        private RectTransform rectTransform;
        [SerializeField]
        private Image icon;
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private UnityEngine.UI.CanvasParticleEmitter particlesSmall;
        [SerializeField]
        private UnityEngine.UI.CanvasParticleEmitter particlesBig;

        private Vector3 targetPosition;
        private const float movementTime = 0.6f;
        private float movementTimer;
        private const float bigParticleTime = 1;
        private float bigParticleTimer;
        private Vector3 startPosition;
        private RectTransform targetTransform;

        /// <summary>
        /// Static, so every instance shares the value set in the constructor, the screen width when
        /// that instance was created.
        /// </summary>
        private static float maxPos;

        private CyclistActionType lastActionShown;

        public InGameActionSelectedUI()
        {
            maxPos = Screen.width;
        }

        public void Show(CyclistActionType action, RectTransform _targetTransform, RectTransform startPositionRect, Cyclist cyclist, bool fromAutoplay)
        {
            // Autoplay repeating the last action shown does nothing; a player's choice always
            // restarts the display.
            if (!fromAutoplay || lastActionShown != action)
            {
                lastActionShown = action;

                // During autoplay an instance that is already visible keeps its current animation
                // instead of restarting.
                if (!GameplayController.Instance.AutoplayOn || !gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                    targetTransform = _targetTransform;
                    canvasGroup.alpha = 1;
                    startPosition = startPositionRect.position;
                    rectTransform.position = startPosition;
                    movementTimer = movementTime;
                    bigParticleTimer = bigParticleTime;
                    icon.transform.localScale = Vector3.one;
                    CyclistStateHandler.LoadCorrectIcon(icon, action);
                    particlesBig.StopEmitter();
                    particlesBig.gameObject.SetActive(false);

                    // In performance mode the small particles are stopped and hidden; the big
                    // particles start only in the fade phase.
                    if (Singleton<Controller>.Instance.ShouldOptimizePerformance && particlesSmall != null)
                    {
                        particlesSmall.StopEmitter();
                        particlesSmall.gameObject.SetActive(false);
                    }
                }
            }
        }

        private void Awake()
        {
            gameObject.SetActive(false);
        }

        private void Update()
        {
            // Flight progress from 0 to 1 as movementTimer counts from 0.6 down to 0; e.g. 0.3
            // remaining gives 0.5.
            float movementTimerValue = Mathf.Min(1, Mathf.Max(0, (movementTime - movementTimer) / movementTime));
            targetPosition = new Vector3(Mathf.Min(maxPos, Mathf.Max(-maxPos, targetTransform.position.x)), targetTransform.position.y, targetTransform.position.z);
            Vector3 pos = startPosition + (targetPosition - startPosition) * movementTimerValue;

            // Keeps the icon from rising above the target's y, even after the flight ends.
            if (pos.y > targetPosition.y)
            {
                pos = new Vector3(pos.x, targetPosition.y, pos.z);
            }
            if (pos.x > maxPos)
            {
                pos = new Vector3(maxPos, pos.y, pos.z);
            }
            if (pos.x < -maxPos)
            {
                pos = new Vector3(-maxPos, pos.y, pos.z);
            }

            rectTransform.position = pos;

            // The flight phase runs while movementTimer ≥ 0; then, for 1 second, alpha and scale
            // both follow bigParticleTimer, e.g. 0.5 gives half opacity and half size; after that
            // the object deactivates.
            if (movementTimer >= 0)
            {
                movementTimer -= Time.unscaledDeltaTime;
            }
            else if (bigParticleTimer >= 0)
            {
                if (!Singleton<Controller>.Instance.ShouldOptimizePerformance)
                {
                    particlesBig.gameObject.SetActive(true);
                    if (!particlesBig.IsEmitterActive)
                    {
                        particlesBig.RestartEmitter();
                    }
                }

                bigParticleTimer -= Time.unscaledDeltaTime;
                canvasGroup.alpha = bigParticleTimer;
                icon.transform.localScale = Vector3.one * bigParticleTimer / bigParticleTime;
            }
            else
            {
                gameObject.SetActive(false);
                particlesBig.StopEmitter();
            }
        }
    }
}
