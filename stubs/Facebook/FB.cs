// Stand-in for the Facebook SDK for Unity (Facebook.Unity): a sign-in stand-in. FB.Init succeeds; nobody is logged in,
// so Graph calls answer the error "not logged in", unless a test calls FB.SetStandInUser. Answers come on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface IGraphResult : IResult { }
    public interface IAppRequestResult : IResult { }

    internal class StandInResult : IGraphResult, IAppRequestResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; internal set; }
        public string TokenString { get; internal set; }
    }

    public static class FB
    {
        const string NotLoggedIn = "not logged in";
        static string userName;
        static FacebookAnswers answers;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
        public static string AppId { get; private set; } = string.Empty;

        // The tests' hook: logs in the given user (null logs out). Graph calls then answer for this user.
        public static void SetStandInUser(string userId, string name)
        {
            userName = name;
            AccessToken.CurrentAccessToken = userId == null ? null : new AccessToken { UserId = userId, TokenString = "stand-in-token-" + userId };
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            Later(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null) onInitComplete();
            });
        }

        public static void LogOut() { SetStandInUser(null, null); }

        public static void ActivateApp() { }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) { }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null) { }

        // Answers /me with the user's id and name and /me/friends with no friends; any other query is unsupported.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            StandInResult result = new StandInResult();
            string path = query.TrimStart('/').Split('?')[0];
            if (!IsLoggedIn) result.Error = NotLoggedIn;
            else if (path == "me")
                result.RawResult = JsonText.Write(new Dictionary<string, object> { { "id", AccessToken.CurrentAccessToken.UserId }, { "name", userName } });
            else if (path == "me/friends")
                result.RawResult = JsonText.Write(new Dictionary<string, object> { { "data", new List<object>() } });
            else result.Error = "unsupported by the Facebook stand-in: " + query;
            if (callback != null) Later(() => callback(result));
        }

        // There is no dialog to show: the request answers cancelled (or "not logged in").
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            StandInResult result = IsLoggedIn ? new StandInResult { Cancelled = true, RawResult = "{\"cancelled\":true}" } : new StandInResult { Error = NotLoggedIn };
            if (callback != null) Later(() => callback(result));
        }

        static void Later(Action action)
        {
            if (answers == null)
            {
                GameObject go = new GameObject("[Facebook]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                answers = go.AddComponent<FacebookAnswers>();
            }
            answers.Queue.Add(action);
        }
    }

    // Delivers the SDK's answers on the next frame of the engine loop.
    internal class FacebookAnswers : MonoBehaviour
    {
        internal readonly List<Action> Queue = new List<Action>();

        void Update()
        {
            Action[] due = Queue.ToArray();
            Queue.Clear();
            foreach (Action a in due) a();
        }
    }
}

namespace Facebook.MiniJSON
{
    // Stand-in for Facebook.MiniJSON.Json: objects decode as Dictionary<string, object>, arrays as List<object>,
    // integers as long and other numbers as double.
    public static class Json
    {
        public static object Deserialize(string json)
        {
            return JsonText.Parse(json, false, true);
        }
    }
}
