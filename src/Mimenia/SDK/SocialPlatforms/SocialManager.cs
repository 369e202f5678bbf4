using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Mimenia.SDK.Config;
using UnityEngine;

namespace Mimenia.SDK.SocialPlatforms
{
	/// <summary>
	/// The player's social account (Facebook): sign-in, the friends who play, their icons and saves
	/// on the game's server, and the invites and posts sent in the player's name.
	/// </summary>
	public class SocialManager : MonoBehaviour
	{
		/// <summary>
		/// A friend: the social id and name, and the level of the save the server keeps for them.
		/// </summary>
		public class SocialData
		{
			public enum SaveStatus
			{
				StillDownloading,
				WaitingForResponse,
				Available
			}

			public string id;
			public string name;
			public int level;
			public SaveStatus Status = SaveStatus.StillDownloading;

			/// <summary>
			/// Raised when the server answers about the save: Available, or StillDownloading to ask again.
			/// </summary>
			public event Action<SocialData, SaveStatus> OnServerResponse;

			internal void Respond(SaveStatus _status)
			{
				Status = _status;
				if (OnServerResponse != null)
					OnServerResponse(this, _status);
			}
		}

		public static SocialManager instance;

		public static List<SocialData> friends = new List<SocialData>();

		public static event Action<List<SocialData>> OnFriendsLoaded;

		/// <summary>
		/// (signed in): after each sign-in attempt.
		/// </summary>
		public static event Action<bool> OnLogin;

		[Tooltip("The game's server that answers whether a player has a save, and its level")]
		[SerializeField] private string profileServer = string.Empty;

		private readonly Dictionary<string, Texture2D> icons = new Dictionary<string, Texture2D>();

		public static bool facebookLoggedIn
		{
			get { return FB.IsLoggedIn; }
		}

		/// <summary>
		/// The player's social id, or null while not signed in.
		/// </summary>
		public static string id
		{
			get { return FB.IsLoggedIn ? AccessToken.CurrentAccessToken.UserId : null; }
		}

		private void Awake()
		{
			instance = this;
		}

		/// <summary>
		/// Signs in (the friends load on success), then runs _onDone whatever the answer.
		/// </summary>
		public static void FacebookLogin(Action _onDone)
		{
			FB.LogInWithReadPermissions(new[] {"public_profile", "user_friends"}, _result =>
			{
				bool signedIn = FB.IsLoggedIn && string.IsNullOrEmpty(_result.Error);
				if (OnLogin != null)
					OnLogin(signedIn);
				if (signedIn)
					FB.API("me/friends?fields=id,name", HttpMethod.GET, OnFriends);
				if (_onDone != null)
					_onDone();
			});
		}

		/// <summary>
		/// Keeps the friend already known under each id, so its status and level stay.
		/// </summary>
		private static void OnFriends(IGraphResult _result)
		{
			object data;
			if (_result.ResultDictionary == null || !_result.ResultDictionary.TryGetValue("data", out data) || !(data is JsonArray))
				return;

			var loaded = new List<SocialData>();
			foreach (JsonObject entry in (JsonArray) data)
			{
				string friendId = JSONHelper.Get(entry, "id", string.Empty);
				SocialData friend = friends.Find(f => f.id == friendId) ?? new SocialData {id = friendId};
				friend.name = JSONHelper.Get(entry, "name", friendId);
				loaded.Add(friend);
			}

			friends = loaded;
			if (OnFriendsLoaded != null)
				OnFriendsLoaded(friends);
		}

		public static void AppRequest()
		{
			FB.AppRequest(Language.Get("fb_invite"), title: Language.Get("fb_invite_title"));
		}

		public static void FacebookPostLevelUp(int _level)
		{
			FB.FeedShare(string.Empty, new Uri(BundleManager.AppLink()), Language.Get("fb_level_up", _level.ToString()));
		}

		/// <summary>
		/// Posts on the friend's wall a reminder to come back to the game.
		/// </summary>
		public static void FacebookPostFriendReminder(string _friendId)
		{
			FB.FeedShare(_friendId, new Uri(BundleManager.AppLink()), Language.Get("fb_remind"));
		}

		/// <summary>
		/// Asks the server for the friend's save; the answer comes through the friend's
		/// OnServerResponse.
		/// </summary>
		public static void DownLoadProfile(SocialData _friend)
		{
			_friend.Status = SocialData.SaveStatus.WaitingForResponse;
			instance.StartCoroutine(instance.AskProfile(_friend));
		}

		private IEnumerator AskProfile(SocialData _friend)
		{
			var form = new WWWForm();
			form.AddField("id", _friend.id);
			var www = new WWW(profileServer, form);
			yield return www;

			JsonObject answer = string.IsNullOrEmpty(www.error) ? JsonObject.FromJson(www.text) : null;
			if (answer == null)
			{
				_friend.Respond(SocialData.SaveStatus.StillDownloading);
				yield break;
			}

			_friend.level = JSONHelper.Get(answer, "lv", 0);
			_friend.Respond(SocialData.SaveStatus.Available);
		}

		/// <summary>
		/// Sends the player's save to the server, which keeps it under the id with its level and time.
		/// </summary>
		public static void UploadProfile(string _id, int _level, long _time, string _data)
		{
			var form = new WWWForm();
			form.AddField("id", _id);
			form.AddField("lv", _level);
			form.AddField("t", _time.ToString());
			form.AddField("data", _data);
			new WWW(instance.profileServer, form);
		}

		/// <summary>
		/// Asks the server for the save kept under the id: _onAnswer hears its level "lv", time "t"
		/// and save "data", or null when the server cannot be reached.
		/// </summary>
		public static IEnumerator AskSave(string _id, Action<JsonObject> _onAnswer)
		{
			var form = new WWWForm();
			form.AddField("id", _id);
			var www = new WWW(instance.profileServer, form);
			yield return www;
			_onAnswer(string.IsNullOrEmpty(www.error) ? JsonObject.FromJson(www.text) : null);
		}

		/// <summary>
		/// The friend's picture, downloaded once; _onLoaded hears nothing if it cannot be had.
		/// </summary>
		public void LoadIcon(SocialData _friend, Action<Texture2D> _onLoaded)
		{
			Texture2D icon;
			if (icons.TryGetValue(_friend.id, out icon))
				_onLoaded(icon);
			else
				StartCoroutine(DownloadIcon(_friend.id, _onLoaded));
		}

		private IEnumerator DownloadIcon(string _friendId, Action<Texture2D> _onLoaded)
		{
			var www = new WWW("https://graph.facebook.com/" + _friendId + "/picture", null);
			yield return www;
			if (!string.IsNullOrEmpty(www.error))
				yield break;

			var icon = new Texture2D(1, 1) {name = _friendId};
			icons[_friendId] = icon;
			_onLoaded(icon);
		}
	}
}
