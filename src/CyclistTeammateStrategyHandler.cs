/*
 * Keeps the leader it was given and runs a one-second timer scaled by fast-forward speed; each
 * expiry calls RevalidateAction, which this class overrides with an empty body.
 */
using UnityEngine;

public class CyclistTeammateStrategyHandler : CyclistStrategyHandler {
    protected float updateTime = 1f;
    protected float updateTimer;
    protected Cyclist leader;

    public CyclistTeammateStrategyHandler(
        Cyclist cyclist, 
        CyclistAIObjectiveStaticData objective,
        Gate poi, Cyclist rival,
        Cyclist _leader)
        : base(cyclist, objective, poi, rival) {
        this.leader = _leader;
        updateTimer = updateTime;
    }

    public override void Update() {
        base.Update();
        updateTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        if (updateTimer <= 0f) {
            // Adding the period keeps any overshoot, so a timer at -0.1 restarts at 0.9.
            updateTimer += updateTime;
            RevalidateAction();
        }
    }

    public override void RevalidateAction(bool actionFinished = false) { }
}
