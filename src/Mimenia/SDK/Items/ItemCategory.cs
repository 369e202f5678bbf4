namespace Mimenia.SDK.Items
{
	/// <summary>
	/// Item kinds in order: the currencies first, then goods. A storage takes the categories of its
	/// mask, bit (1 &lt;&lt; category).
	/// </summary>
	public enum ItemCategory : byte
	{
		None,
		Currency,
		Exchange,
		Skin,
		Materials,
		Resource,
		Tool,
		Unique,
		Recept,

		/// <summary>
		/// The basic currencies (coins, gems, experience) are the Currency category.
		/// </summary>
		Basic = Currency
	}

	/// <summary>
	/// How an add or remove treats a storage's capacity and the save.
	/// </summary>
	[System.Flags]
	public enum ProcessMethod
	{
		/// <summary>
		/// Refuses the whole add when any part does not fit; the default.
		/// </summary>
		Reject = 1 << 0,

		/// <summary>
		/// Adds only what fits and drops the rest.
		/// </summary>
		Drop = 1 << 1,

		/// <summary>
		/// Adds everything whatever the capacity.
		/// </summary>
		NoCheck = 1 << 2,

		/// <summary>
		/// As NoCheck.
		/// </summary>
		Force = NoCheck,

		/// <summary>
		/// Sets the counts quietly: no capacity check, no events, no level check, no save.
		/// </summary>
		DirectCount = 1 << 3 | NoCheck,

		/// <summary>
		/// Leaves the save to the caller.
		/// </summary>
		NoSave = 1 << 4,

		/// <summary>
		/// Shows the added items as soaring text over the source.
		/// </summary>
		SoaringText = 1 << 5,

		/// <summary>
		/// Asks for room for the full amount.
		/// </summary>
		Full = 1 << 6 | Reject
	}

	/// <summary>
	/// How an item change is shown.
	/// </summary>
	public enum DisplayType
	{
		Normal,
		Drop,
		Popup,
		NoFloatingIcon,
		Hidden
	}
}

namespace Mimenia.SDK
{
	/// <summary>
	/// Category bounds for currencies: categories up to Hard are paid for in the bank.
	/// </summary>
	public static class ItemType
	{
		public const Items.ItemCategory Hard = Items.ItemCategory.Currency;
	}
}
