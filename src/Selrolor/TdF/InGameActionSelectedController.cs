/*
 * When an action that can be upgraded is selected, finds its button and the performing cyclist's
 * name bubble, then runs the flying-icon display in the slot that matches the cyclist's index in
 * their team. Nothing is shown when the index has no slot or the button or bubble is missing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Selrolor.TdF
{
    public class InGameActionSelectedController : MonoBehaviour
    {
        [SerializeField]
        private List<InGameActionSelectedUI> uiList;

        public void Show(CyclistActionType action, Cyclist cyclistPerforming, bool fromAutoplay)
        {
            if (CyclistStateHandler.IsActionAvailableForUpgrade(action))
            {
                InGameActionButton actionButton = GameplayUI.Instance.ActionSelection.FindActionButton(action, true);

                int index = cyclistPerforming.Team.Cyclists.IndexOf(cyclistPerforming);

                // IndexOf returns -1 for a cyclist not in the team list, which this range check
                // rejects.
                if (index >= 0 && index < uiList.Count)
                {
                    InGameCyclistNameBubble nameBubble = GameplayUI.Instance.ActionSelection.FindCyclistNameBubble(cyclistPerforming);

                    if (nameBubble != null && actionButton != null)
                    {
                        uiList[index].Show(action, nameBubble.RectTransform, actionButton.RectTransform, cyclistPerforming, fromAutoplay);
                    }
                }
            }
        }
    }
}
