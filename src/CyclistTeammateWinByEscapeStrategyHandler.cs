/// <summary>
/// Teammate of a rider going for the stage from an escape: the first two teammates go with the
/// escape and work in it, the others stay in the peloton and do not chase.
/// </summary>
public class CyclistTeammateWinByEscapeStrategyHandler : CyclistTeammateObjectiveStrategyHandler
{
    private int indexInTeam;

    public CyclistTeammateWinByEscapeStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, Cyclist _leader, int _indexInTeam)
        : base(cyclist, objective, poi, rival, _leader)
    {
        indexInTeam = _indexInTeam;
    }

    protected override CyclistActionType ChooseAction()
    {
        bool leaderAhead = leader.Group != cyclist.Group && leader.Position.x > cyclist.Position.x;
        if (leader.Group == cyclist.Group)
            return cyclist.Group.Type > GroupType.PELOTON ? CyclistActionType.GROUP_SHARE_EFFORT : CyclistActionType.GROUP_MATCH_PACE;
        if (leaderAhead && indexInTeam >= 0 && indexInTeam <= 2 && cyclist.Group.Type == GroupType.PELOTON)
            return CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE;
        return RideWithGroup();
    }
}
