/*
 * Shows a label with the name and icon of an action that can be upgraded, by activating the object
 * and playing the IngameActionLabel animation. The object starts inactive in Awake. An autoplay
 * choice that repeats the last action shown is ignored, while a player's choice always plays
 * again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    public class InGameActionSelectedNotification : MonoBehaviour
    {
        [SerializeField]
        private Animator animator;
        [SerializeField]
        private TextMeshProUGUI label;
        [SerializeField]
        private Image icon;

        private void Awake()
        {
            gameObject.SetActive(false);
        }

        private CyclistActionType lastActionShown;

        public void ShowNotification(CyclistActionType action, bool isAlone, bool fromAutoplay)
        {
            if (CyclistStateHandler.IsActionAvailableForUpgrade(action))
            {
                if (!fromAutoplay || lastActionShown != action)
                {
                    lastActionShown = action;

                    gameObject.SetActive(true);
                    animator.Play("IngameActionLabel");
                    label.text = CyclistStateHandler.GetActionName(action, isAlone);
                    CyclistStateHandler.LoadCorrectIcon(icon, action);
                }
            }
        }
    }
}
