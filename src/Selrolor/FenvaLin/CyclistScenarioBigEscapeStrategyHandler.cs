/*
 * Drives a scripted escape for a cyclist by the fraction of the stage covered. Revalidation here
 * skips the base class, and with it the point-of-interest and rival refresh, and goes straight to
 * this class's own TakeAction. TakeAction picks a reach-front, escape or final-sprint action and
 * issues it only when it differs from the current one.
 */
using UnityEngine;

namespace Selrolor.FenvaLin {
    public class CyclistScenarioBigEscapeStrategyHandler : CyclistScenarioStrategyHandler {
        /// <summary>
        /// Static, so one value is shared by every instance; each constructor draws a new value in
        /// [0.35, 0.45], and the latest draw applies to all.
        /// </summary>
        private static float whenToEscapeStageLengthPercentage = 0.4f;

        public CyclistScenarioBigEscapeStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival)
        : base(cyclist, objective, poi, rival)  {
            whenToEscapeStageLengthPercentage = Random.Range(0.35f, 0.45f);
        }

        public override bool IsEscapeScenario() {
            return true;
        }

        public override void RevalidateAction(bool actionFinished = false) {
            // Resets the inherited timer so the next timed revalidation is a full period away.
            actionRevalidationTimer = actionRevalidationTime;
            TakeAction(actionFinished);
        }

        private void TakeAction(bool actionFinished) {
            // Past 90% of the stage, the team's strength index picks the role: 0 attacks with a
            // train, 1 sprints behind, 2 or 3 give all they have, and any other index keeps the
            // current action.
            int strength = cyclist.Team.StrengthIndex;
            CyclistActionType currentAction = cyclist.State.GetActionType();
            float stageRoad = cyclist.Position.x / GameplayController.Instance.Map.LengthInSceneValue;
            if (stageRoad > 0.9f) {
                if (strength == 0) { // sprint for victory
                    if (currentAction != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN) {
                        CyclistState.MakeAction(cyclist, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN, true, true);
                    }
                } else if (strength == 1) { // sprint behind the leader
                    if (currentAction != CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE) {
                        CyclistState.MakeAction(cyclist, CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, true, true);
                    }
                } else if (strength == 2 || strength == 3) { // give all you have
                    if (currentAction != CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE) {
                        CyclistState.MakeAction(cyclist, CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE, true, true);
                    }
                }
            } else if (stageRoad > whenToEscapeStageLengthPercentage) {
                // In the middle section, riders already in an ECHAPE group share the effort and
                // the others attack with a train.
                if (cyclist.Group.Type == GroupType.ECHAPE) {
                    if (currentAction != CyclistActionType.GROUP_SHARE_EFFORT) {
                        CyclistState.MakeAction(cyclist, CyclistActionType.GROUP_SHARE_EFFORT, true, true);
                    }
                } else {
                    if (currentAction != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN) {
                        CyclistState.MakeAction(cyclist, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN, true, true);
                    }
                }
            } else {
                if (currentAction != CyclistActionType.GROUP_REACH_FRONT) {
                    CyclistState.MakeAction(cyclist, CyclistActionType.GROUP_REACH_FRONT, true, true);
                }
            }
        }
    }
}
