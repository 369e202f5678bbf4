using System;

namespace Mimenia.SDK.Items
{
	/// <summary>
	/// An item and its count as data keeps them (a price in the inspector): the item's entry and a
	/// plain count. It stands for an Item wherever one is asked.
	/// </summary>
	[Serializable]
	public class ItemLight
	{
		public ItemData Data;
		public int Count;

		public static implicit operator Item(ItemLight _item)
		{
			return _item != null ? new Item(_item.Data, _item.Count) : null;
		}
	}
}
