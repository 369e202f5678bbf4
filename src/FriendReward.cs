/*
 * Gives the current player a one-time reward per visited player. After colliders activate, a
 * clickable object appears on a visited map unless that owner was already rewarded. Clicking pays
 * a random item pack with basic currency capped per day, records the owner's id and posts a feed
 * share two seconds later. Player loads reset the spawn gate, and the ids and coin total are kept
 * for the day.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Config;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Facebook.Unity;
using Pathfinding;
using UnityEngine;

public class FriendReward : PlayerStored
{
	public const string NameShort = "frew";
	public const string NameFull = "Friend Reward";

	[Tooltip("Максимальное количество монет, которые можно получить у друзей в день")]
	public Expression CoinLimit = new Expression("50 + L * 25");

	[HideInInspector]
	public ClickerObject Prefab;

	[HideInInspector]
	public List<ItemPack> Packs;

	[Serializable]
	public class ItemPack
	{
		public List<Item> Rewards = new List<Item>();
	}

	private class RewardInfo : ISerializable<JsonObject>
	{
		public string PlayerID = String.Empty;

		public RewardInfo()
		{
		}

		public RewardInfo(JsonObject _data)
		{
			Deserialize(_data);
		}

		public JsonObject Serialize()
		{
			if (String.IsNullOrEmpty(PlayerID))
				return null;

			var data = new JsonObject();
			data["id"] = PlayerID;
			return data;
		}

		public void Deserialize(JsonObject _data)
		{
			PlayerID = JSONHelper.Get(_data, "id", (string) null);
		}
	}

	/// <summary>
	/// Lets OnLoad() spawn only once, since it is cleared there and set again only by the
	/// player-load handler.
	/// </summary>
	bool IsReady = true;
	int coinCollected;
	List<RewardInfo> collectInfo = new List<RewardInfo>();

	public string[] PictureLinks;

	public static FriendReward Instance;

	public FriendReward()
	{
	}

	public override bool CanSave()
	{
		return true;
	}

	void Awake()
	{
		Instance = this;

		MapObject.OnAllCollidersActivated += OnLoad;
		Player.OnAfterLoaded += OnLoad;
	}

	void OnDestroy()
	{
		MapObject.OnAllCollidersActivated -= OnLoad;
		Player.OnAfterLoaded -= OnLoad;
	}

	public bool CanCollectReward(string _id)
	{
		if (string.IsNullOrEmpty(_id))
			return false;

		return collectInfo.Find(t => t.PlayerID == _id) == null;
	}

	ClickerObject existing;
	void OnLoad()
	{
		// When the static Player.IsCurrent() check fails, the handler unsubscribes from collider
		// activation.
		if (!Player.IsCurrent())
		{
			MapObject.OnAllCollidersActivated -= OnLoad;
			return;
		}

		if (!IsReady)
			return;

		IsReady = false;

		if (existing != null)
		{
			Destroy(existing.gameObject);
			existing = null;
		}

		if (Player.Active.IsCurrent())
			return;

		var reward = collectInfo.Find(t => t.PlayerID == Player.Active.UserId);
		if (reward != null)
			return;

		existing = Instantiate(Prefab.gameObject).GetComponent<ClickerObject>();
		existing.ClickableForOtherPlayer = true;

		var zone = Extensions.GetRandom(AreaManager.instance.AreasUnlocked, null);

		// A free node has no map object, no safety zones and tag 0. With none, a random point
		// inside the area border is used.
		var nodes = zone.Nodes.FindAll(n => n.mapObject == null && (n.SafetyZones == null || n.SafetyZones.Count == 0) && n.Tag == 0);
		if (nodes.Count > 0)
			existing.transform.position = (Vector3) Extensions.GetRandom(nodes, null).position;
		else
			existing.transform.position = Extensions.GetRandomPoint(zone.ZoneBorder, true);

		existing.OnCollectThis += () =>
		{
			var items = Extensions.GetRandom(Packs, null).Rewards.Select(r => new Item(r)).ToArray();
			var limit = CoinLimit.EvaluateToInt(new[] {new Expression.Arg("L", Player.level)});

			// Only basic currency is capped. With limit 100 and 90 collected, a 25-coin item drops
			// to 10 and the total reaches 100, so later coin items become 0.
			for (var i = items.Length - 1; i >= 0; i--)
			{
				var item = items[i];
				if (item.id != ItemDatabase.instance.basicCurrencyId)
					continue;

				if (coinCollected + (int) item.Count > limit)
					item.Count = (ProtectedValue) Math.Max(0, limit - coinCollected);

				coinCollected += (int) item.Count;
			}

			// Recorded before the pay, whose save keeps today's coins, and the post, so a second click on this map cannot pay again.
			collectInfo.Add(new RewardInfo {PlayerID = Player.Active.UserId});
			Player.Current.Items.AddItems(items, existing.gameObject, StatisticTag.FRIEND_REWARD, ProcessMethod.NoCheck, DisplayType.Drop);

			StartCoroutine(PostMessage());
		};
	}

	private IEnumerator PostMessage()
	{
		yield return new WaitForSeconds(2.0f);

		FB.FeedShare(
			Player.Active.UserId,
			new Uri(BundleManager.forumLink),
			Language.Get("friendRewardName"),
			Language.Get("friendRewardCaption"),
			Language.Get("friendRewardDescription"),
			new Uri(Extensions.GetRandom(PictureLinks, null))
		);
	}

	private void PostResult(IGraphResult _result)
	{
		Debug.Log(_result.RawResult);
	}

	void OnLoad(Player _player, bool _b)
	{
		if (!Player.IsCurrent())
		{
			Player.OnAfterLoaded -= OnLoad;
			return;
		}

		if (existing != null)
		{
			Destroy(existing.gameObject);
			existing = null;
		}

		IsReady = true;
	}

	public override JsonObject Serialize()
	{
		// A date change or an empty list resets both counters and saves nothing.
		if (Player.IsDateChangedNow || collectInfo.Count == 0)
		{
			coinCollected = 0;
			collectInfo.Clear();

			return null;
		}

		var data = new JsonObject();

		var ids = new JsonArray();
		foreach (var info in collectInfo)
			ids.Add(info.Serialize());

		data["l"] = ids;
		data["c"] = coinCollected;

		return data;
	}

	public override void Deserialize(JsonObject _data)
	{
		collectInfo.Clear();
		coinCollected = 0;

		// Data from an earlier day is ignored, leaving both counters at zero.
		if (Player.IsDateChanged)
			return;

		var ids = JSONHelper.Get(_data, "l", (JsonArray) null);
		if (ids != null)
		{
			foreach (JsonObject data in ids)
				collectInfo.Add(new RewardInfo(data));
		}

		coinCollected = JSONHelper.Get(_data, "c", 0);
	}
}
