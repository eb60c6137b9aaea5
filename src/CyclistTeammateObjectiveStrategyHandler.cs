/// <summary>
/// A teammate riding for the team's objective: every second it looks at its executor and picks the
/// action that serves the objective, unless it is already working in a teammate's train or
/// lead-out, or is too tired.
/// </summary>
public abstract class CyclistTeammateObjectiveStrategyHandler : CyclistTeammateStrategyHandler
{
    public CyclistTeammateObjectiveStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, Cyclist _leader)
        : base(cyclist, objective, poi, rival, _leader)
    {
    }

    public override void RevalidateAction(bool actionFinished = false)
    {
        if (cyclist.Finished || leader == null || leader == cyclist)
            return;
        CyclistActionType current = cyclist.State.GetActionType();
        switch (current)
        {
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                return;
        }
        if (cyclist.VirtualEnergy < Globals.CYCLIST_MAX_ENERGY * 0.1f)
        {
            Take(CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE);
            return;
        }
        Take(ChooseAction());
    }

    protected abstract CyclistActionType ChooseAction();

    /// <summary>
    /// Share of the stage already ridden.
    /// </summary>
    protected float StageProgress()
    {
        Map map = GameplayController.Instance.Map;
        return map != null && map.LengthInSceneValue > 0f ? cyclist.Position.x / map.LengthInSceneValue : 0f;
    }

    /// <summary>
    /// Riding in the executor's group: match the pace in the peloton, share the work elsewhere.
    /// </summary>
    protected CyclistActionType RideWithGroup()
    {
        return cyclist.Group.Type == GroupType.PELOTON ? CyclistActionType.GROUP_MATCH_PACE : CyclistActionType.GROUP_SHARE_EFFORT;
    }

    void Take(CyclistActionType action)
    {
        if (action != cyclist.State.GetActionType() && CyclistState.IsPossible(cyclist, action))
            CyclistState.MakeAction(cyclist, action, false, false, false, false);
    }
}
