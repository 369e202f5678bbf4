using System;

namespace Mimenia.SDK.Items
{
	/// <summary>
	/// A count of one kind of item.
	/// </summary>
	[Serializable]
	public class Item : ISerializable<JsonObject>
	{
		[Id(typeof(ItemDatabase))]
		public int id;

		public ProtectedValue Count;

		public Item()
		{
		}

		public Item(int _id, int _count = 0)
		{
			id = _id;
			Count = _count;
		}

		public Item(ItemData _data, int _count = 0) : this(_data != null ? _data.id : 0, _count)
		{
		}

		public Item(Item _item) : this(_item.id, _item.Count)
		{
		}

		public Item(JsonObject _data)
		{
			Deserialize(_data);
		}

		/// <summary>
		/// Null for an id the database has not; setting it makes this a count of that item.
		/// </summary>
		public ItemData Data
		{
			get { return ItemDatabase.instance[id]; }
			set { id = value != null ? value.id : 0; }
		}

		public ItemCategory Category
		{
			get { return Data != null ? Data.Category : ItemCategory.None; }
		}

		public string name
		{
			get { return Data != null ? Data.name : id.ToString(); }
		}

		/// <summary>
		/// The item's data, as Data.
		/// </summary>
		public static implicit operator ItemData(Item _item)
		{
			return _item.Data;
		}

		/// <summary>
		/// The sum of two counts of the same item.
		/// </summary>
		public static Item operator +(Item _a, Item _b)
		{
			if (_a.id != _b.id)
				throw new ArgumentException("Items " + _a.id + " and " + _b.id + " differ");
			return new Item(_a.id, _a.Count + _b.Count);
		}

		/// <summary>
		/// The item with _count more of it.
		/// </summary>
		public static Item operator +(Item _a, int _count)
		{
			return new Item(_a.id, _a.Count + _count);
		}

		public virtual JsonObject Serialize()
		{
			var data = new JsonObject();
			data["i"] = id;
			data["c"] = (int) Count;
			return data;
		}

		public virtual void Deserialize(JsonObject _data)
		{
			id = JSONHelper.Get(_data, "i", 0);
			Count = JSONHelper.Get(_data, "c", 0);
		}
	}
}
