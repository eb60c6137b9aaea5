/*
 * Base for scripted scenario handlers, which follow a fixed plan by stage fraction instead of a
 * network. Update counts down a two-second timer scaled by fast-forward speed and revalidates
 * early once an offensive cyclist passes its point of interest. RevalidateAction resets the timer,
 * refreshes the point of interest and rival, and runs the escape plan only when IsEscapeScenario
 * is true, which subclasses can turn off. Each rider draws its own escape point and whether to
 * build a train beforehand.
 */
using UnityEngine;

namespace Selrolor.FenvaLin {
    public class CyclistScenarioStrategyHandler : CyclistStrategyHandler {
        protected float actionRevalidationTime;
        protected float actionRevalidationTimer;
        /// <summary>
        /// Fraction of the stage after which the escape begins; redrawn in [0.02, 0.4] by the
        /// constructor.
        /// </summary>
        private float stagePercentWhenToEscape = 0.02f;
        /// <summary>
        /// True for about 30% of riders, drawn once in the constructor.
        /// </summary>
        private bool shouldCreateTrainWhileInPelotonBeforeEscaping;

        public CyclistScenarioStrategyHandler(
            Cyclist cyclist,
            CyclistAIObjectiveStaticData objective,
            Gate poi, Cyclist rival)
            : base(cyclist, objective, poi, rival) {
            actionRevalidationTime = 2f;
            // A random start in [0, 2) staggers the first revalidation of handlers created
            // together.
            actionRevalidationTimer = Random.Range(0f, actionRevalidationTime);
            this.stagePercentWhenToEscape = Random.Range(0.02f, 0.4f);
            shouldCreateTrainWhileInPelotonBeforeEscaping = Random.Range(0f, 1f) <= 0.3f;
        }

        public override void Setup() {
            base.Setup();
            IsStrategyExecutor = true;
        }

        public override void Reset() {
            base.Reset();
            actionRevalidationTimer = actionRevalidationTime;
        }

        public override void Update() {
            base.Update();
            actionRevalidationTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
            if (actionRevalidationTimer <= 0f) {
                RevalidateAction();
            } else if (this.Poi != null) {
                float distance = this.Poi.GetPosition().x - this.cyclist.Position.x;
                // Reaching or passing the point of interest while offensive clears it and
                // revalidates at once.
                if (cyclist.IsOffensive() && distance <= 0f) {
                    this.Poi = null;
                    actionRevalidationTimer = actionRevalidationTime;
                    RevalidateAction();
                }
            }
        }

        /// <summary>
        /// A finite action triggers an immediate revalidation and returns true; an infinite one
        /// returns false and waits for the timer.
        /// </summary>
        public override bool ActionFinished(CyclistActionType action) {
            if (!cyclist.IsDoingInfiniteAction()) {
                RevalidateAction(true);
                return true;
            }
            return false;
        }

        public override void RevalidateAction(bool actionFinished = false) {
            this.actionRevalidationTimer = actionRevalidationTime;
            base.RevalidateAction(actionFinished);
            this.Poi = AIManager.GetPointOfInterest(this.Objective, cyclist);
            this.Rival = AIManager.GetRival(this.Objective, cyclist);
            // Subclasses returning false still get the refreshed point of interest and rival, but
            // no action from this plan.
            if (IsEscapeScenario()) {
                TakeAction(actionFinished);
            }
        }

        public override bool IsEscapeScenario() {
            return true;
        }

        private void TakeAction(bool actionFinished) {
            CyclistActionType currentAction = cyclist.State.GetActionType();

            float stageRoad = cyclist.Position.x / GameplayController.Instance.Map.LengthInSceneValue;
            // On NORMAL_MOUNTAIN stages, the last 10% is an attack with a train. On other stages,
            // riders sprint behind someone from 90% and give all they have past 95%.
            if (stageRoad > 0.95f) {
                if (GameplayController.Instance.Map.EtapeData.StaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN) {
                    if (currentAction != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN) {
                        CyclistState.MakeAction(cyclist, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN, true);
                    }
                } else {
                    if (currentAction != CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE) {
                        CyclistState.MakeAction(cyclist, CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE, true);
                    }
                }
            } else if (stageRoad > 0.9f) {
                if (GameplayController.Instance.Map.EtapeData.StaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN) {
                    if (currentAction != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN) {
                        CyclistState.MakeAction(cyclist, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN, true);
                    }
                } else {
                    if (currentAction != CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE) {
                        CyclistState.MakeAction(cyclist, CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, true);
                    }
                }
            } else if (stageRoad > stagePercentWhenToEscape) {
                if (currentAction != CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON) {
                    CyclistState.MakeAction(cyclist, CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON, true, true);
                }
            } else {
                // Before the escape point, riders drawn to build a train start one, unless they
                // are already building one or escaping.
                if (shouldCreateTrainWhileInPelotonBeforeEscaping && 
                    currentAction != CyclistActionType.SPRINTING_CREATE_TRAIN && currentAction != CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON) {
                    CyclistState.MakeAction(cyclist, CyclistActionType.SPRINTING_CREATE_TRAIN, true);
                }
            }
        }
    }
}
