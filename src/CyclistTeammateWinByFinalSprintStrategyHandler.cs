/// <summary>
/// Teammate of the team's sprinter: keeps the sprinter company, moves to the front of the peloton
/// for the last third of the stage and chases an escape that is still ahead late in the stage.
/// </summary>
public class CyclistTeammateWinByFinalSprintStrategyHandler : CyclistTeammateObjectiveStrategyHandler
{
    public CyclistTeammateWinByFinalSprintStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, Cyclist _leader)
        : base(cyclist, objective, poi, rival, _leader)
    {
    }

    protected override CyclistActionType ChooseAction()
    {
        float progress = StageProgress();
        bool escapeAhead = GameplayController.Instance.Groups.Count > 0 && GameplayController.Instance.Groups[0] != cyclist.Group && cyclist.Group.Type == GroupType.PELOTON;
        if (escapeAhead && progress > 0.5f)
            return CyclistActionType.GROUP_REACH_FRONT;
        if (leader.Group == cyclist.Group && progress > 0.66f && cyclist.Group.Type == GroupType.PELOTON)
            return CyclistActionType.GROUP_REACH_FRONT;
        if (leader.Group != cyclist.Group && leader.Position.x < cyclist.Position.x)
            return CyclistActionType.RECOVER_AWAIT_NEXT_GROUP;
        return RideWithGroup();
    }
}
