// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms (GameCenter): a sign-in stand-in. Nobody is signed
// in, so sign-in and reports answer false, unless a test calls GameCenterPlatform.SetStandInUser; a signed-in player's
// reports are kept (GameCenterPlatform.StandInReported); the platform UIs show nothing.
using System;
using System.Collections.Generic;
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
            bool reported = GameCenterPlatform.Report(board, score);
            if (callback != null) callback(reported);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool reported = GameCenterPlatform.Report(achievementID, progress);
            if (callback != null) callback(reported);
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
        void Authenticate(Action<bool> callback);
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

        // Nobody signs in here: the answer is whether a test has set a user.
        public void Authenticate(Action<bool> callback) { callback(authenticated); }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform
    {
        internal static readonly GameCenterPlatform Instance = new GameCenterPlatform();

        readonly Impl.LocalUser user = new Impl.LocalUser();

        readonly Dictionary<string, double> reported = new Dictionary<string, double>();

        public ILocalUser localUser { get { return user; } }

        // Keeps a signed-in player's score or achievement progress; false when nobody is signed in.
        internal static bool Report(string id, double value)
        {
            if (Instance.user.authenticated) Instance.reported[id] = value;
            return Instance.user.authenticated;
        }

        // The tests' hook: the last score or progress reported under the id (null if none).
        public static double? StandInReported(string id)
        {
            double value;
            return Instance.reported.TryGetValue(id, out value) ? value : (double?)null;
        }

        // The tests' hook: signs the given player in (null signs out) and forgets what was reported.
        public static void SetStandInUser(string id, string userName)
        {
            Instance.reported.Clear();
            Instance.user.authenticated = id != null;
            Instance.user.id = id ?? "0";
            Instance.user.userName = userName ?? "Uninitialized";
        }
    }
}
