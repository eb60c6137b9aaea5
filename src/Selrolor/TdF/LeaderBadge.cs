/*
 * Passes a pointer-down on the badge to the team controller to start leader selection. Pointer-up
 * does nothing.
 */
using UnityEngine;

namespace Selrolor.TdF
{
    public class LeaderBadge : MonoBehaviour
    {
        [SerializeField]
        CareerTeamController controller;

        public void OnPointerDown() => controller.SetLeaderIsBeingSelected();

        public void OnPointerUp() { }
    }
}
