/// <summary>
/// One objective of a competition with the player's progress: the kind, the current value, the
/// target and, for ranking objectives, the place to reach.
/// </summary>
public class CompetitionObjectivesSingleData
{
    public CareerObjectiveType Type;
    public int CurrentValue;
    public int TargetValue;
    public int TargetValueSpecial;

    public bool IsDone { get { return CurrentValue >= TargetValue; } }

    /// <summary>
    /// Icon name in the objectives atlas, by kind.
    /// </summary>
    public string ImageName
    {
        get
        {
            switch (Type)
            {
                case CareerObjectiveType.BE_TOP_1_STAGE_RANKING:
                case CareerObjectiveType.OBJECTIVE_TUTORIAL_1:
                    return "1";
                case CareerObjectiveType.BE_TOP_X_STAGE_RANKING:
                case CareerObjectiveType.OBJECTIVE_TUTORIAL_2:
                    return "2";
                case CareerObjectiveType.BE_TOP_X_TIME_RANKING:
                case CareerObjectiveType.DEFEND_TIME_RANKING_JERSEY:
                case CareerObjectiveType.OBJECTIVE_TUTORIAL_3:
                    return "3";
                case CareerObjectiveType.SPRINT_POINTS:
                case CareerObjectiveType.BE_TOP_X_SPRINT_RANKING:
                case CareerObjectiveType.DEFEND_SPRINT_RANKING_JERSEY:
                    return "4";
                case CareerObjectiveType.MOUNTAIN_POINTS:
                case CareerObjectiveType.BE_TOP_X_MOUNTAIN_RANKING:
                case CareerObjectiveType.DEFEND_MOUNTAIN_RANKING_JERSEY:
                    return "5";
            }
            return "1";
        }
    }
}
