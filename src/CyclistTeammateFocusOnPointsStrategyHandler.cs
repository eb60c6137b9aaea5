/// <summary>
/// Teammate of a rider collecting sprint or mountain points: stays in the rider's group and, while
/// a scoring gate is near, takes the rider to the front.
/// </summary>
public class CyclistTeammateFocusOnPointsStrategyHandler : CyclistTeammateObjectiveStrategyHandler
{
    public CyclistTeammateFocusOnPointsStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, Cyclist _leader)
        : base(cyclist, objective, poi, rival, _leader)
    {
    }

    protected override CyclistActionType ChooseAction()
    {
        if (leader.Group == cyclist.Group && leader.IsApproachingAGate() && cyclist.Group.Type == GroupType.PELOTON)
            return CyclistActionType.GROUP_REACH_FRONT;
        if (leader.Group != cyclist.Group && leader.Position.x < cyclist.Position.x)
            return CyclistActionType.RECOVER_AWAIT_NEXT_GROUP;
        return RideWithGroup();
    }
}
