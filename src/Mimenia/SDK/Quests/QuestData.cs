using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;

namespace Mimenia.SDK
{
	/// <summary>
	/// A story quest of QuestDatabase: from its level, once the quests it requires are complete,
	/// its prefab (a QuestActions with its objectives) runs; met, it pays its rewards.
	/// </summary>
	public class QuestData : DatabaseEntry
	{
		public int Level = 1;

		[Id(typeof(QuestDatabase))]
		public List<int> RequiredQuests = new List<int>();

		public QuestActions prefab;

		public List<Item> Rewards = new List<Item>();

		public override EntryTypes Type
		{
			get { return EntryTypes.Quest; }
		}
	}

	public class QuestDatabase : Database
	{
		public static QuestDatabase Instance
		{
			get { return DataManager.quests; }
		}

		public new QuestData this[int _id]
		{
			get { return (QuestData) base[_id]; }
		}
	}
}
