using UnityEngine;

/// <summary>
/// A rider sprints all out for the next gate behind a teammate who leads him out (the teammate
/// reuses this class with the sprinter set: sprinting for someone). The sprint ends at the gate.
/// </summary>
public class CyclistStateSprintingSprintWithSomeone : CyclistState
{
    private Cyclist sprinter;
    private Cyclist leadOut;
    private float targetGatePosition = -1f;

    public CyclistStateSprintingSprintWithSomeone(Cyclist cyclistReference, Cyclist _sprinter = null) : base(cyclistReference)
    {
        sprinter = _sprinter;
        action = sprinter == null ? CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE : CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE;
        forceFactor = 1f;
        Map map = GameplayController.Instance.Map;
        Gate gate = map.Gates.Find(g => g.Position.x > cyclistReference.Position.x);
        targetGatePosition = gate != null ? gate.Position.x : map.LengthInSceneValue;
    }

    public override void OnEnterState()
    {
        if (sprinter == null && cyclist.Team != null)
        {
            // The strongest teammate close by leads the sprint out.
            float range = Globals.GROUPS_MERGING_GAP;
            Cyclist best = null;
            for (int i = 0; i < cyclist.Team.Cyclists.Count; i++)
            {
                Cyclist c = cyclist.Team.Cyclists[i];
                if (c != cyclist && !c.Finished && Mathf.Abs(c.Position.x - cyclist.Position.x) < range && c.EnoughEnergyForAction(CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE)
                    && (best == null || c.VirtualEnergy > best.VirtualEnergy))
                    best = c;
            }
            leadOut = best;
            if (leadOut != null)
                leadOut.State = new CyclistStateSprintingSprintWithSomeone(leadOut, cyclist);
        }
    }

    public override void UpdateState()
    {
        // The sprinter saves a little while his lead-out is still in front of him.
        if (sprinter == null)
            forceFactor = leadOut != null && leadOut.State is CyclistStateSprintingSprintWithSomeone && leadOut.Position.x > cyclist.Position.x ? 0.95f : 1f;
        base.UpdateState();
    }

    public override bool IsPossible()
    {
        return cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsFailed()
    {
        return !cyclist.EnoughEnergyForAction(action) || (sprinter != null && (sprinter.Finished || !(sprinter.State is CyclistStateSprintingSprintWithSomeone)));
    }

    protected override bool IsCompleted()
    {
        return cyclist.Position.x >= targetGatePosition;
    }

    protected override CyclistState GetFallbackState()
    {
        if (cyclist.Group.Type == GroupType.PELOTON)
            return new CyclistStateGroupMatchPace(cyclist);
        return new CyclistStateGroupShareEffort(cyclist, false);
    }

    protected override CyclistState GetFallbackStateInCaseOfFailure()
    {
        if (sprinter != null)
            return new CyclistStateRecoveryTryToFinishTheStage(cyclist);
        return GetFallbackState();
    }
}
