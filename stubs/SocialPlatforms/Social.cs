// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms (GameCenter): a sign-in stand-in. Nobody is signed
// in, so reports answer false, unless a test calls GameCenterPlatform.SetStandInUser; the platform UIs show nothing.
using System;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

namespace UnityEngine
{
    public static class Social
    {
        public static ILocalUser localUser { get { return GameCenterPlatform.Instance.localUser; } }

        public static void ShowLeaderboardUI() { }

        public static void ShowAchievementsUI() { }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (callback != null) callback(localUser.authenticated);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (callback != null) callback(localUser.authenticated);
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public enum UserState { Online, OnlineAndAway, OnlineAndBusy, Offline, Playing }

    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        UserState state { get; }
        Texture2D image { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    public class LocalUser : ILocalUser
    {
        public string userName { get; internal set; } = "Uninitialized";
        public string id { get; internal set; } = "0";
        public UserState state { get { return authenticated ? UserState.Online : UserState.Offline; } }
        public Texture2D image { get { return null; } }
        public bool authenticated { get; internal set; }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform
    {
        internal static readonly GameCenterPlatform Instance = new GameCenterPlatform();

        readonly Impl.LocalUser user = new Impl.LocalUser();

        public ILocalUser localUser { get { return user; } }

        // The tests' hook: signs the given player in (null signs out).
        public static void SetStandInUser(string id, string userName)
        {
            Instance.user.authenticated = id != null;
            Instance.user.id = id ?? "0";
            Instance.user.userName = userName ?? "Uninitialized";
        }
    }
}
