/// <summary>
/// Points a gate gives by place (0 is first): sprint points at intermediate sprints and at the
/// finish (whose scale follows the stage's finish), mountain points at climbs by category.
/// </summary>
public static class GatePoints
{
    /// <summary>
    /// Each table gives points by place, with index 0 for the winner. Places past the end of a
    /// table score 0.
    /// </summary>
    static readonly int[] IntermediateSprint = { 20, 17, 15, 13, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1 };
    static readonly int[] FlatFinish = { 50, 30, 20, 18, 16, 14, 12, 10, 8, 7, 6, 5, 4, 3, 2 };
    static readonly int[] MediumMountainFinish = { 30, 25, 22, 19, 17, 15, 13, 11, 9, 7, 6, 5, 4, 3, 2 };
    static readonly int[] HighMountainFinish = { 20, 17, 15, 13, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1 };
    static readonly int[] MountainHC = { 20, 15, 12, 10, 8, 6, 4, 2 };
    static readonly int[] Mountain1 = { 10, 8, 6, 4, 2, 1 };
    static readonly int[] Mountain2 = { 5, 3, 2, 1 };
    static readonly int[] Mountain3 = { 2, 1 };
    static readonly int[] Mountain4 = { 1 };

    public static int Sprint(EtapeGateType gateType, bool isFinishLine, EtapeFinishType finishType, int place)
    {
        // A finish line uses the stage's finish scale whatever the gate type: high mountain,
        // medium mountain, or flat for any other finish. Example: place 1, which is second, on a
        // flat finish gives 30.
        if (isFinishLine || gateType == EtapeGateType.GATE_TYPE_FINISH_LINE)
            return At(finishType == EtapeFinishType.ETAPE_FINISH_HIGH_MOUNTAIN ? HighMountainFinish : finishType == EtapeFinishType.ETAPE_FINISH_MEDIUM_MOUNTAIN ? MediumMountainFinish : FlatFinish, place);
        // Away from the finish, only intermediate sprints give sprint points.
        return gateType == EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT ? At(IntermediateSprint, place) : 0;
    }

    public static int Mountain(EtapeGateType gateType, int place)
    {
        switch (gateType)
        {
            // Higher categories pay more places: HC pays the first eight, while category 4 pays
            // only the winner.
            case EtapeGateType.GATE_TYPE_MOUNTAIN_HC: return At(MountainHC, place);
            case EtapeGateType.GATE_TYPE_MOUNTAIN_1: return At(Mountain1, place);
            case EtapeGateType.GATE_TYPE_MOUNTAIN_2: return At(Mountain2, place);
            case EtapeGateType.GATE_TYPE_MOUNTAIN_3: return At(Mountain3, place);
            case EtapeGateType.GATE_TYPE_MOUNTAIN_4: return At(Mountain4, place);
        }
        return 0;
    }

    static int At(int[] table, int place)
    {
        // A negative place is read as first.
        if (place < 0)
            place = 0;
        return place < table.Length ? table[place] : 0;
    }
}
