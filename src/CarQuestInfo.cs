using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;

/// <summary>
/// An order of the delivery station (EntityDelivery): its positions (each good asked for with its
/// own rewards), the quest it was generated from (none for a special order), its name (a key
/// "quest_name#") and its number, unique among the orders.
/// </summary>
public class CarQuestInfo
{
	private static int lastNumber;

	/// <summary>
	/// The quest it was generated from; null for a special order.
	/// </summary>
	public QuestInfo quest;

	public OtherQuestTask[] tasks = new OtherQuestTask[0];

	/// <summary>
	/// Made of the goods the player holds too many of.
	/// </summary>
	public bool IsSpecialQuest;

	public string Name;

	public int Number;

	public CarQuestInfo()
	{
		Number = ++lastNumber;
	}

	/// <summary>
	/// The home player holds every good its positions ask for.
	/// </summary>
	public bool IsReady()
	{
		var items = Player.Current.Items;
		foreach (var task in tasks)
		{
			if (task.Item != null && items.ItemCount(task.Item.id) < task.Item.Count)
				return false;
		}
		return true;
	}

	/// <summary>
	/// The coins all its positions pay.
	/// </summary>
	public int GetCoinReward()
	{
		return GetReward(Player.Current.Items.Coins.id);
	}

	/// <summary>
	/// The experience all its positions pay.
	/// </summary>
	public int GetExpReward()
	{
		return GetReward(Player.Current.Items.Experience.id);
	}

	private int GetReward(int _id)
	{
		var sum = 0;
		foreach (var task in tasks)
		{
			foreach (var reward in task.Rewards)
			{
				if (reward.id == _id)
					sum += reward.Count;
			}
		}
		return sum;
	}

	public JsonObject Serialize()
	{
		var data = new JsonObject();
		data["n"] = Number;
		if (Name != null)
			data["nm"] = Name;
		if (IsSpecialQuest)
			data["sp"] = true;
		if (quest != null)
			data["q"] = quest.Serialize();
		var array = new JsonArray(tasks.Length);
		foreach (var task in tasks)
			array.Add(task.Serialize());
		data["ts"] = array;
		return data;
	}

	/// <summary>
	/// Its quest goes back to _player's orders (Tasks.AddQuest), as the other owners of quests do.
	/// </summary>
	public void Deserialize(JsonObject _data, Player _player)
	{
		Number = JSONHelper.Get(_data, "n", Number);
		if (Number > lastNumber)
			lastNumber = Number;
		Name = JSONHelper.Get(_data, "nm", (string) null);
		IsSpecialQuest = JSONHelper.Get(_data, "sp", false);
		var questData = JSONHelper.Get(_data, "q", (JsonObject) null);
		quest = questData != null ? _player.Tasks.AddQuest(questData) : null;
		var array = JSONHelper.Get(_data, "ts", (JsonArray) null);
		tasks = new OtherQuestTask[array != null ? array.Count : 0];
		for (var i = 0; i < tasks.Length; i++)
		{
			tasks[i] = new OtherQuestTask(this, null, new Item[0]);
			tasks[i].Deserialize((JsonObject) array[i]);
		}
	}
}

/// <summary>
/// A position of a delivery order: the goods asked for and what they pay.
/// </summary>
public class OtherQuestTask
{
	public CarQuestInfo Owner;

	public Item Item;

	public Item[] Rewards;

	public OtherQuestTask(CarQuestInfo _owner, Item _item, Item[] _rewards)
	{
		Owner = _owner;
		Item = _item;
		Rewards = _rewards ?? new Item[0];
	}

	public JsonObject Serialize()
	{
		var data = new JsonObject();
		if (Item != null)
			data["i"] = Item.Serialize();
		var array = new JsonArray(Rewards.Length);
		foreach (var reward in Rewards)
			array.Add(reward.Serialize());
		data["r"] = array;
		return data;
	}

	public void Deserialize(JsonObject _data)
	{
		var item = JSONHelper.Get(_data, "i", (JsonObject) null);
		Item = item != null ? new Item(item) : null;
		var array = JSONHelper.Get(_data, "r", (JsonArray) null);
		Rewards = new Item[array != null ? array.Count : 0];
		for (var i = 0; i < Rewards.Length; i++)
			Rewards[i] = new Item((JsonObject) array[i]);
	}
}
