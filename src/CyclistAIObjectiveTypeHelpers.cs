/*
 * Translates AI objective types into their static strategy data names, and numeric strategy
 * indices into objective types. The index mapping accepts 1 to 8 and falls back for anything else.
 */
using UnityEngine;

public static class CyclistAIObjectiveTypeHelpers
{
    #region helper functions

    /// <summary>
    /// Only four types have a name. Any other value returns the literal "error" instead of
    /// throwing, so the caller gets a string unlike the four listed ones.
    /// </summary>
    public static string GetCyclistAIObjectiveFileName(CyclistAIObjectiveType type)
    {
            switch (type)
        {
            case CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT:
                    return "tdf2016_static_cyclist_strategy_final_sprint";
            case CyclistAIObjectiveType.WIN_BY_ESCAPE:
                    return "tdf2016_static_cyclist_strategy_escape";
            case CyclistAIObjectiveType.FOCUS_ON_POINTS:
                    return "tdf2016_static_cyclist_strategy_points";
            case CyclistAIObjectiveType.FOCUS_ON_MOUNTAIN_POINTS:
                    return "tdf2016_static_cyclist_strategy_mountain_points";
            default:
                    return "error";
        }
    }

        /// <summary>
        /// Two indices lead to each objective, e.g. 1 and 5 both give WIN_BY_ESCAPE, and 7 and 8
        /// both give FOCUS_ON_MOUNTAIN_POINTS. Index 0, negatives and anything above 8 reach the
        /// default.
        /// </summary>
        public static CyclistAIObjectiveType GetCyclistAIObjectiveFromIndex(int index)
        {
                switch (index)
                {
                        case 1:
                        case 5:
                                return CyclistAIObjectiveType.WIN_BY_ESCAPE;
                        case 2:
                        case 6:
                                return CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT;
                        case 3:
                        case 4:
                                return CyclistAIObjectiveType.FOCUS_ON_POINTS;
                        case 7:
                        case 8:
                                return CyclistAIObjectiveType.FOCUS_ON_MOUNTAIN_POINTS;
                        default:
                                // Passes false and a message naming the index to
                                // Helpers.AssertError. It then falls back to WIN_BY_ESCAPE, the
                                // same result as index 1 or 5, so callers always receive a valid
                                // objective.
                                Helpers.AssertError(false, "CyclistAIObjectiveTypeHelpers::GetCyclistAIObjectiveFromIndex - not supported strategy index: " + index);
                                return CyclistAIObjectiveType.WIN_BY_ESCAPE;
                }
        }
        #endregion
}
