// Stand-in for Unity's UnityEngine.WWW and WWWForm: Unity's URL escaping, and requests that reach no network: the stand-in servers on this machine (StandIn.WebRequests.Servers) answer those sent to their address, or a test's own StandIn.WebRequests.Responder answers them all.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine {
    public class WWWForm {
        readonly List<KeyValuePair<string, byte[]>> fields = new List<KeyValuePair<string, byte[]>>();
        public WWWForm() { }
        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
        public void AddField(string fieldName, string value, Encoding e) { fields.Add(new KeyValuePair<string, byte[]>(fieldName, e.GetBytes(value ?? ""))); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        /// <summary>The fields as "name=value&amp;…", escaped as Unity escapes a form.</summary>
        public byte[] data {
            get {
                var sb = new StringBuilder();
                foreach (var f in fields) {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(WWW.Escape(Encoding.UTF8.GetBytes(f.Key))).Append('=').Append(WWW.Escape(f.Value));
                }
                return Encoding.ASCII.GetBytes(sb.ToString());
            }
        }
        /// <summary>The fields as text, for a stand-in server to read.</summary>
        public IEnumerable<KeyValuePair<string, string>> Fields { get { foreach (var f in fields) yield return new KeyValuePair<string, string>(f.Key, Encoding.UTF8.GetString(f.Value)); } }
    }

    /// <summary>Done at once: answered by StandIn.WebRequests.Responder if a test set one, else by the server at its address; otherwise failed as with no network.</summary>
    public class WWW : CustomYieldInstruction, IDisposable {
        readonly string urlValue;
        readonly byte[] response;
        readonly string errorValue;

        public WWW(string url, WWWForm form) : this(url, form?.data, form) { }
        WWW(string url, byte[] postData, WWWForm form) {
            urlValue = url;
            PostData = postData;
            Form = form;
            var answer = StandIn.WebRequests.Responder != null ? StandIn.WebRequests.Bytes(StandIn.WebRequests.Responder(this)) : StandIn.WebRequests.Serve(this);
            if (answer != null) response = answer;
            else { response = new byte[0]; errorValue = "Cannot resolve destination host"; }
        }

        /// <summary>The form it was made with, if any, for a stand-in server to read.</summary>
        public WWWForm Form { get; }
        public byte[] PostData { get; }
        public string url { get { return urlValue; } }
        public bool isDone { get { return true; } }
        public string error { get { return errorValue; } }
        public string text { get { return Encoding.UTF8.GetString(response); } }
        public byte[] bytes { get { return response; } }
        public override bool keepWaiting { get { return !isDone; } }
        public void Dispose() { }

        // ---- Unity's escaping: space as '+', the other reserved and non-printable bytes as lower-case %xx ----
        const string Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
        internal static string Escape(byte[] input) {
            var sb = new StringBuilder(input.Length * 2);
            foreach (var b in input) {
                if (b == 32) sb.Append('+');
                else if (b < 32 || b > 126 || Forbidden.IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("x2"));
                else sb.Append((char)b);
            }
            return sb.ToString();
        }
        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
        public static string EscapeURL(string s, Encoding e) {
            if (s == null) return null;
            if (s == "") return "";
            return Escape(e.GetBytes(s));
        }
    }
}

namespace UnityEngine.StandIn {
    /// <summary>Where a test may answer the scripts' WWW requests: return the reply's text, or null to fail as with no network.</summary>
    public static class WebRequests {
        public static Func<WWW, string> Responder;

        /// <summary>The stand-in servers the host brings up, by the address each listens at: a request to a URL under it is its, answered with bytes.</summary>
        public static readonly Dictionary<string, Func<WWW, byte[]>> Servers = new Dictionary<string, Func<WWW, byte[]>>();

        /// <summary>A text answer's bytes; null stays null, a failure.</summary>
        public static byte[] Bytes(string _text) { return _text != null ? Encoding.UTF8.GetBytes(_text) : null; }

        internal static byte[] Serve(WWW www) {
            foreach (var server in Servers)
                if (www.url.StartsWith(server.Key)) return server.Value(www);
            return null;
        }
    }
}
