using System;
using UnityEngine;

namespace Mimenia.SDK.Quests
{
	/// <summary>
	/// Marks an int field as the id of a giver of quests of one type (its questGiver).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class QuestGiverAttribute : PropertyAttribute
	{
		public readonly QuestType Type;

		public QuestGiverAttribute(QuestType _type)
		{
			Type = _type;
		}
	}
}
