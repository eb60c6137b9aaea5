/*
 * Maps challenges and jersey or stage rankings to the string ids used for social platform
 * achievements and leaderboards. It returns null where no id exists so callers can detect it.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

public static class SocialLeaderboardsAndAchievementsIDs
{
    /// <summary>
    /// Each challenge has its own achievement; UNKNOWN has none.
    /// </summary>
    public static string GetAchievementId(ChallengeType challengeType)
    {
        // The id is built from the enum value's name, so renaming a ChallengeType value changes
        // its achievement id.
        return challengeType == ChallengeType.UNKNOWN ? null : "ACHIEVEMENT_ID_" + challengeType;
    }

    public static string GetLeaderboardId(JerseyType type = JerseyType.UNKNOWN_JERSEY, int stageId = -1)
    {
        // A positive stageId wins over type: stageId 3 with any jersey gives the stage 3 board,
        // while stageId 0 or -1 falls through to the jersey switch.
        if (stageId > 0)
        {
            // Only stages 1 to 21 have boards; stageId 22 matches no case and reaches the final
            // null without the jersey being checked.
            switch (stageId)
            {
                case 1: return "LEADERBOARD_ID_STAGE_1";
                case 2: return "LEADERBOARD_ID_STAGE_2";
                case 3: return "LEADERBOARD_ID_STAGE_3";
                case 4: return "LEADERBOARD_ID_STAGE_4";
                case 5: return "LEADERBOARD_ID_STAGE_5";
                case 6: return "LEADERBOARD_ID_STAGE_6";
                case 7: return "LEADERBOARD_ID_STAGE_7";
                case 8: return "LEADERBOARD_ID_STAGE_8";
                case 9: return "LEADERBOARD_ID_STAGE_9";
                case 10: return "LEADERBOARD_ID_STAGE_10";
                case 11: return "LEADERBOARD_ID_STAGE_11";
                case 12: return "LEADERBOARD_ID_STAGE_12";
                case 13: return "LEADERBOARD_ID_STAGE_13";
                case 14: return "LEADERBOARD_ID_STAGE_14";
                case 15: return "LEADERBOARD_ID_STAGE_15";
                case 16: return "LEADERBOARD_ID_STAGE_16";
                case 17: return "LEADERBOARD_ID_STAGE_17";
                case 18: return "LEADERBOARD_ID_STAGE_18";
                case 19: return "LEADERBOARD_ID_STAGE_19";
                case 20: return "LEADERBOARD_ID_STAGE_20";
                case 21: return "LEADERBOARD_ID_STAGE_21";
            }
        }
        else
        {
            switch (type)
            {
                case JerseyType.TIME_RANKING_JERSEY: return "LEADERBOARD_ID_COMPETITION_GENERAL";
                case JerseyType.SPRINT_RANKING_JERSEY: return "LEADERBOARD_ID_COMPETITION_POINTS";
                case JerseyType.MOUNTAIN_RANKING_JERSEY: return "LEADERBOARD_ID_COMPETITION_MOUNTAIN";
                // The additional ranking jersey and an unknown jersey both produce null.
                case JerseyType.ADDITIONAL_RANKING_JERSEY: return null;
                case JerseyType.TEAM_JERSEY: return "LEADERBOARD_ID_COMPETITION_TEAM";
            }
        }

        return null;
    }
}
