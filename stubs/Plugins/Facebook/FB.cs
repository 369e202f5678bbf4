// Stands in for the Facebook SDK for Unity (Facebook.Unity): no network; sign-in logs in as the local user of FacebookUser.json beside this file (or a test's FB.TestUserId; null refuses), graph queries answer from FB.TestGraph, else the local user's friends ("me/friends") from that file, and shares and requests are kept in FB.Sent.
using System;
using System.Collections.Generic;
using System.IO;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult { }

    public interface IAppRequestResult : IResult { }

    public interface IShareResult : IResult { }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; internal set; }
        public string TokenString { get; internal set; }
    }

    /// <summary>One answer: an error, or the raw JSON with its top-level object.</summary>
    class Result : ILoginResult, IGraphResult, IAppRequestResult, IShareResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }

        public static Result From(string _raw)
        {
            if (_raw == null)
                return new Result { Error = FB.IsLoggedIn ? "No network" : "Not logged in" };
            return new Result { RawResult = _raw, ResultDictionary = MiniJson.Deserialize(_raw) as IDictionary<string, object> };
        }
    }

    public static class FB
    {
        /// <summary>The local user: "id", "name" and "friends" (each an "id" and "name").</summary>
        static readonly IDictionary<string, object> LocalUser = (IDictionary<string, object>) MiniJson.Deserialize(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Facebook", "FacebookUser.json")));

        /// <summary>The user id a sign-in logs in as: the local user's unless a test sets another; null refuses every sign-in.</summary>
        public static string TestUserId = (string) LocalUser["id"];

        /// <summary>Graph answers by query (the path before '?'), as raw JSON; set by a test.</summary>
        public static readonly Dictionary<string, string> TestGraph = new Dictionary<string, string>();

        /// <summary>What the game shared or requested while logged in: "feed:toId", "request:message".</summary>
        public static readonly List<string> Sent = new List<string>();

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (TestUserId != null)
                AccessToken.CurrentAccessToken = new AccessToken { UserId = TestUserId, TokenString = "token-" + TestUserId };
            var result = IsLoggedIn ? Result.From("{\"user_id\":\"" + TestUserId + "\"}") : new Result { Cancelled = true, Error = "Not logged in" };
            if (callback != null)
                callback(result);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>Back to a fresh install: signed out, a sign-in as the local user, nothing sent or set by a test.</summary>
        public static void Reset()
        {
            LogOut();
            TestUserId = (string) LocalUser["id"];
            Sent.Clear();
            TestGraph.Clear();
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            string raw, path = query.Split('?')[0].Trim('/');
            if (!TestGraph.TryGetValue(path, out raw) && path == "me/friends" && IsLoggedIn && AccessToken.CurrentAccessToken.UserId == (string) LocalUser["id"])
                raw = MiniJson.Serialize(new Dictionary<string, object> { { "data", LocalUser["friends"] } });
            if (callback != null)
                callback(Result.From(IsLoggedIn ? raw : null));
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Send("request:" + message, callback);
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            Send("feed:" + toId + ":" + linkName, callback);
        }

        static void Send<T>(string _what, FacebookDelegate<T> _callback) where T : IResult
        {
            if (IsLoggedIn)
                Sent.Add(_what);
            if (_callback != null)
                _callback((T) (IResult) Result.From(IsLoggedIn ? "{}" : null));
        }
    }
}
