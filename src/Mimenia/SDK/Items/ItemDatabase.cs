using System.Collections.Generic;
using Mimenia.SDK.Items;

/// <summary>
/// Every item of the game, and which of them are the currencies.
/// </summary>
public class ItemDatabase : Database
{
	public static ItemDatabase instance
	{
		get { return DataManager.items; }
	}

	/// <summary>
	/// The names of the tag bits of ItemData.TagMask.
	/// </summary>
	public string[] Tags = new string[0];

	[Id(typeof(ItemDatabase))]
	public int basicCurrencyId;

	[Id(typeof(ItemDatabase))]
	public int bankCurrencyId;

	[Id(typeof(ItemDatabase))]
	public int secondaryCurrencyId;

	[Id(typeof(ItemDatabase))]
	public int expId;

	public new ItemData this[int _id]
	{
		get { return (ItemData) base[_id]; }
	}

	/// <summary>
	/// Coins.
	/// </summary>
	public ItemData basicCurrency
	{
		get { return this[basicCurrencyId]; }
	}

	/// <summary>
	/// Gems, bought in the bank.
	/// </summary>
	public ItemData bankCurrency
	{
		get { return this[bankCurrencyId]; }
	}

	public ItemData secondaryCurrency
	{
		get { return this[secondaryCurrencyId]; }
	}

	public ItemData exp
	{
		get { return this[expId]; }
	}

	public List<DatabaseEntry> GetByCategory(ItemCategory _category)
	{
		return GetByCategory((byte) _category);
	}

	/// <summary>
	/// Null when no item has the name.
	/// </summary>
	public ItemData GetByName(string _name)
	{
		return (ItemData) entries.Find(e => e != null && e.name == _name);
	}
}
