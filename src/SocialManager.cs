/*
 * Authenticates the local user with Unity's Social API and, once logged in, reports leaderboard
 * scores and achievements and opens the platform UIs. The user field stays null until
 * authentication succeeds and serves as the login flag. Report calls do nothing while it is null,
 * and IsLoggedIn checks it on the singleton instance. Ids come from
 * SocialLeaderboardsAndAchievementsIDs.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

public class SocialManager : Singleton<SocialManager>
{
    ILocalUser User = null;

    private void Start()
    {
        // Automatic sign-in at start is skipped while a mandatory tutorial runs; Auth can still be
        // reached later through the button handler.
        if (TutorialController.IsMandatoryTutorialInProgress())
            return;

        Auth(true);      
    }

    public void Init()
    {
        
    }

    public void Auth( bool silent = false )
    {
        // Authentication completes asynchronously, and its result arrives in
        // ProcessAuthentication.
        Social.localUser.Authenticate(ProcessAuthentication);
    }
    
    private void ProcessAuthentication(bool success)
    {
        if (success)
        {
            // Storing the user is what marks the session as logged in for every other method.
            User = Social.localUser;
            Debug.Log("User logged in - id: " + User.id);
            Debug.Log("User logged in - state: " + User.state);
            Debug.Log("User logged in - userName: " + User.userName);
            Debug.Log("User logged in - image format: " + (User.image != null ? User.image.format.ToString() : "NULL"));
        }
        else
        {
            Helpers.AssertWarning(false, "SocialManager - Failed to authenticate social platform.");
        }
    }

    public void ShowLeaderboard( JerseyType type = JerseyType.UNKNOWN_JERSEY, int stageId = -1 )
    {
        string leaderboardId = SocialLeaderboardsAndAchievementsIDs.GetLeaderboardId(type, stageId);
        if (leaderboardId != null)
        {
            
        }
        else
        {
            // With no id, as for the default arguments or an unmapped stage, the general
            // leaderboard list is shown.
            Social.ShowLeaderboardUI();
        }
    }

    public void ReportLeaderboardScore( long score, JerseyType type = JerseyType.UNKNOWN_JERSEY, int stageId = -1 )
    {
        if( User != null )
        {
            string leaderboardId = SocialLeaderboardsAndAchievementsIDs.GetLeaderboardId(type, stageId);
            if (leaderboardId != null)
            {
                Social.ReportScore(score, leaderboardId, ReportLeaderboardScoreCallback);
            }
            else
            {
                // A missing id is raised as an assertion error carrying the jersey and stage, so
                // the bad combination can be traced.
                Helpers.AssertError(false, "SocialManager::ReportLeaderboardScore - Couldnt report leaderboard score because leaderboardId is NULL - JerseyType: " + type.ToString() + ", stageId: " + stageId.ToString());
            }
        }
    }

    private void ReportLeaderboardScoreCallback(bool result)
    {
    }

    private void SubmitScoreSucceeded( string leaderboardId )
    {
    }

    private void SubmitScoreFailed( string leaderboardId, string error )
    {
    }

    public void ShowAchievements()
    {
        Social.ShowAchievementsUI();
    }

    public void ReportAchievement( ChallengeType challengeType )
    {
        if (User != null)
        {
            string leaderboardId = SocialLeaderboardsAndAchievementsIDs.GetAchievementId(challengeType);
            if (leaderboardId != null)
            {
                // Progress 100 reports the achievement as fully completed.
                Social.ReportProgress(leaderboardId, 100f, ReportAchievementCallback);
            }
            else
            {
                
            }
        }
    }

    private void ReportAchievementCallback(bool result)
    {
    }

    private void UpdateAchievementSucceeded(string achievementId)
    {
    }

    private void UpdateAchievementFailed(string achievementId, string error)
    {
    }
    
    public void OnGameCenterButtonClick( JerseyType type = JerseyType.UNKNOWN_JERSEY, int stageId = -1 )
    {
        bool isLoggedIn = IsLoggedIn();
        // If not logged in, the button signs in first. Otherwise the default arguments open
        // achievements and anything else opens a leaderboard. So UNKNOWN_JERSEY with stageId 0
        // still goes to ShowLeaderboard, and because it has no id, the general list is shown.
        if (!isLoggedIn)
        {
            Auth();
        }
        else if (type == JerseyType.UNKNOWN_JERSEY && stageId == -1)
        {
            ShowAchievements();
        }
        else
        {
            ShowLeaderboard(type, stageId);
        }
    }        

    public static bool IsLoggedIn()
    {
        return Singleton<SocialManager>.Instance.User != null;
    }
}
