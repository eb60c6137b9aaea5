/*
 * Scripts a peloton acceleration by stage fraction. Up to 75%, riders reach the front of their
 * group; from 75% to 80% they attack with a train; past 80%, the team's strength index picks the
 * final role. Each action is issued only when it is not already the current one.
 */
using UnityEngine;

namespace Selrolor.FenvaLin {
    public class CyclistScenarioPelotonSpeedUpStrategyHandler : CyclistScenarioStrategyHandler {
        public CyclistScenarioPelotonSpeedUpStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival)
        : base(cyclist, objective, poi, rival) { }

        public override bool IsEscapeScenario() {
            return false;
        }

        /// <summary>
        /// Calls the base revalidation, which refreshes the point of interest and rival; the
        /// parent's escape plan runs only for escape scenarios, so this plan alone acts.
        /// </summary>
        public override void RevalidateAction(bool actionFinished = false) {
            actionRevalidationTimer = actionRevalidationTime;
            base.RevalidateAction(actionFinished);
            TakeAction(actionFinished);
        }

        private void TakeAction(bool actionFinished) {
            int strength = cyclist.Team.StrengthIndex;
            CyclistActionType currentAction = cyclist.State.GetActionType();
            // For example, position 2400 on a 3000-long map is 0.8, which is not above 0.8, so the
            // rider attacks with a train.
            float stageRoad = cyclist.Position.x / GameplayController.Instance.Map.LengthInSceneValue;
            if (stageRoad > 0.8f) {
                // A strength index of 0 attacks, 1 sprints behind, and 2 or 3 give all they have;
                // any other index keeps the current action.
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
            } else if (stageRoad > 0.75f) {
                if (currentAction != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN) {
                    CyclistState.MakeAction(cyclist, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN, true, true);
                }
            } else {
                if (currentAction != CyclistActionType.GROUP_REACH_FRONT) {
                    CyclistState.MakeAction(cyclist, CyclistActionType.GROUP_REACH_FRONT, true, true);
                }
            }
        }
    }
}
