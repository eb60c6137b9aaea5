/*
 * Welcome overlay used only in the first in-game tutorial: it deactivates itself when that flag is
 * off and plays looping cheering music on start. Once gameplay scene preparation begins, it
 * enables its element, counts down from time and fades out over the last second. At zero it
 * reports the tutorial action as done.
 */
using UnityEngine;

namespace Selrolor.FenvaLin
{
    public class WelcomeScreen : MonoBehaviour
    {
        [SerializeField]
        private GameObject elementToEnable;
        [SerializeField]
        private CanvasGroup canvasGroup;
        private float timer;
        [SerializeField]
        private float time = 4;

        void Awake()
        {
            if (!TutorialController.INGAME_TUTORIAL_I)
            {
                gameObject.SetActive(false);
            }
        }

        void Start()
        {
            SoundManager.Instance.PlayMusic("CHEERING", true, 1.0f);
            timer = time;
        }

        void Update()
        {
            if (elementToEnable.activeSelf)
            {
                // Frames with an unscaled delta of one second or more are skipped, so a long stall
                // does not eat the countdown.
                if (Time.unscaledDeltaTime < 1f)
                {
                    timer -= Time.unscaledDeltaTime;
                }

                // Alpha tracks the remaining time, so the overlay fades from 1 to 0 over the final
                // second; a timer of 0.4 gives alpha 0.4.
                if (timer < 1)
                {
                    canvasGroup.alpha = timer;
                }

                if (timer <= 0)
                {
                    GameplayController.Instance.TutorialActionDone();
                }
            }

            if (!elementToEnable.activeSelf)
            {
                // The countdown only starts after this enables the element, so the time spent
                // waiting for scene preparation does not count.
                if (GameplayController.Instance != null && GameplayController.Instance.ScenePreparationStarted)
                {
                    elementToEnable.SetActive(true);
                }
            }
        }
    }
}
