using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using UnityEngine;

/// <summary>
/// A list of goods set in the inspector.
/// </summary>
[Serializable]
public class ItemDataList
{
	public List<ItemData> Items = new List<ItemData>();

	public List<ItemData> GetItems()
	{
		return Items.FindAll(i => i != null);
	}
}

/// <summary>
/// An order generator of TaskDatabase: the goods its orders may ask for (TaskList) and pay
/// (RewardList); the sizes and prices come from the database's settings of its Category.
/// </summary>
public class TaskData : DatabaseEntry
{
	public QuestType Category;

	/// <summary>
	/// Its orders may be rejected.
	/// </summary>
	public bool Skipable = true;

	public ItemDataList TaskList = new ItemDataList();

	public ItemDataList RewardList = new ItemDataList();

	/// <summary>
	/// The goods a trader of this stock may be asked to bring.
	/// </summary>
	public ItemDataList RequestList = new ItemDataList();

	/// <summary>
	/// Fixed orders of the generator (story orders), beside those it makes.
	/// </summary>
	public List<QuestInfo> PremadeQuests = new List<QuestInfo>();

	public override EntryTypes Type
	{
		get { return EntryTypes.Task; }
	}

	public override byte GetCategoryID()
	{
		return (byte) Category;
	}

	/// <summary>
	/// A new order for the home player: up to TaskPositionsMax goods open at its level (first
	/// _preferedItem, when the list has it), their counts sharing the order's price (TaskPrice)
	/// over its size (TaskSize), the currency rewards priced by the goods, and by chance
	/// (ItemDropProbability) some goods of RewardList.
	/// </summary>
	public QuestInfo Generate(ItemData _preferedItem = null)
	{
		int _level = Player.Current.level;
		TaskDatabase.CategorySettings s = TaskDatabase.instance.Settings.Find(c => c.Category == Category) ?? new TaskDatabase.CategorySettings();
		var quest = new QuestInfo { OwnerID = id, type = Category };
		var L = new Expression.Arg("L", _level);
		var R = new Expression.Arg("R", UnityEngine.Random.value);
		float orderPrice = s.TaskPrice.Evaluate(L, R);
		float size = s.TaskSize.Evaluate(L, R);

		List<ItemData> goods = TaskList.GetItems().FindAll(i => i.Level <= _level);
		int positions = Mathf.Min(goods.Count, Mathf.Max(1, s.TaskPositionsMax.EvaluateToInt(L, R)));
		var rewardCounts = new Dictionary<ItemData, float>();
		for (int p = 0; p < positions; p++)
		{
			ItemData item = p == 0 && goods.Contains(_preferedItem) ? _preferedItem : goods[UnityEngine.Random.Range(0, goods.Count)];
			goods.Remove(item);
			var itemArgs = new[] { L, R, new Expression.Arg("P", item.BasicPrice), new Expression.Arg("S", size / positions),
				new Expression.Arg("SF", size), new Expression.Arg("E", item.ExpOnUse), new Expression.Arg("l", item.Level),
				new Expression.Arg("PF", orderPrice) };
			int count = Mathf.Max(1, Mathf.RoundToInt(s.TaskItemCount.Evaluate(itemArgs)));
			quest.tasks.Add(new QuestTask { itemID = item.id, itemCount = count });

			foreach (TaskDatabase.CurrencyReward currency in s.CurrencyRewards)
			{
				float pay = currency.PriceFormula.Evaluate(L, new Expression.Arg("l", item.Level), new Expression.Arg("C", count),
					new Expression.Arg("E", item.ExpOnUse), new Expression.Arg("P", item.BasicPrice));
				float sum;
				rewardCounts.TryGetValue(currency.Type, out sum);
				rewardCounts[currency.Type] = sum + pay;
			}
		}

		foreach (TaskDatabase.CurrencyReward currency in s.CurrencyRewards)
		{
			int count = Mathf.RoundToInt(rewardCounts.ContainsKey(currency.Type) ? rewardCounts[currency.Type] : 0);
			if (count > 0)
				quest.rewards.Add(new QuestReward { itemID = currency.Type.id, itemCount = count, visibility = currency.Visibility });
		}

		List<ItemData> drops = RewardList.GetItems().FindAll(i => i.Level <= _level);
		if (drops.Count > 0 && UnityEngine.Random.value < s.ItemDropProbability.Evaluate(L, R, new Expression.Arg("P", orderPrice), new Expression.Arg("PF", orderPrice)))
			quest.rewards.Add(new QuestReward { itemID = drops[UnityEngine.Random.Range(0, drops.Count)].id,
				itemCount = Mathf.Max(1, s.RewardSize.EvaluateToInt(L, R)) });
		return quest;
	}
}
