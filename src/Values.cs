/*
 * Chooses a configured value for an item by testing its category bit and tag bitmask against an
 * ordered list of filters. GetByItem returns the first entry whose filter accepts the item, and
 * the derived classes turn a miss into a caller-supplied default. RefreshFilters trims each
 * filter's masks against the category count and tag table.
 */
using System;
using Mimenia.SDK.Items;
using UnityEngine;

[Serializable]
public class ValueByTag
{
	#region Nested Types

	[Serializable]
	public class Filter
	{
		#region Fields

		#region Inspector Variables

		public int CategoryFilter;
		public int TagExclude;
		public bool IncludeUntagged;

		/// <summary>
		/// Defaults to every non-sign bit, so tagged items pass the include test unless it is
		/// narrowed.
		/// </summary>
		public int TagInclude = int.MaxValue;
		#endregion

		#endregion


		#region Methods

		public bool CheckFilter(ItemData _item)
		{
			// Category N needs bit N set, e.g. category 2 needs bit value 4.
			if (((1 << (byte)_item.Category) & CategoryFilter) == 0)
				return false;

			var val = _item.TagMask;
			if (val == 0)
			{
				if (!IncludeUntagged)
					return false;
			}
			else
			{
				// Mask 6 with include 2 and exclude 8 passes, since 6 & 2 = 2 and 6 & 8 = 0.
				if ((val & TagInclude) <= 0 || (val & TagExclude) != 0)
					return false;
			}

			return true;
		}
		#endregion
	}

	[Serializable]
	public class FilteredValueBase
	{
		#region Fields

		#region Inspector Variables

		public Filter Filter;
		#endregion

		#endregion
	}
	#endregion


	#region Methods

	protected void RefreshFilters(FilteredValueBase[] _list)
	{
		// catFilter clears only bit N for N category values; tagFilter keeps the low T bits, e.g.
		// T = 5 gives 31.
		var catFilter = ~(1 << Enum.GetValues(typeof(ItemCategory)).Length);
		var tagFilter = ~(-1 << ItemDatabase.instance.Tags.Length);

		foreach (var v in _list)
		{
			v.Filter.CategoryFilter &= catFilter;
			v.Filter.TagExclude &= tagFilter;
			v.Filter.TagInclude &= tagFilter;
		}
	}

	protected T GetByItem<T>(T[] _list, ItemData _item) where T : FilteredValueBase
	{
		if (_item == null)
			return null;

		// List order is priority: the first accepting entry wins, and a null item or no match
		// yields null.
		foreach (var i in _list)
		{
			if (i.Filter.CheckFilter(_item))
			{
				return i;
			}
		}
		return null;
	}
	#endregion
}

[Serializable]
public class CountByTag : ValueByTag
{
	#region Nested Types

	[Serializable]
	public class FilteredValue : FilteredValueBase
	{
		#region Fields

		#region Inspector Variables

		public int Value;
		#endregion

		#endregion
	}
	#endregion


	#region Fields

	#region Inspector Variables

	public FilteredValue[] Values;
	#endregion

	#endregion


	#region Methods

	public void RefreshFilters()
	{
		RefreshFilters(Values);
	}

	public int GetByItem(ItemData _item, int _defaultValue = 0)
	{
		var val = GetByItem(Values, _item);
		return val != null ? val.Value : _defaultValue;
	}
	#endregion
}

[Serializable]
public class RangeByTag : ValueByTag
{
	#region Nested Types

	[Serializable]
	public class FilteredValue : FilteredValueBase
	{
		#region Fields

		#region Inspector Variables

		public IntPair Value;
		#endregion

		#endregion
	}
	#endregion


	#region Fields

	#region Inspector Variables

	public FilteredValue[] Values;
	#endregion

	#endregion


	#region Methods

	public void RefreshFilters()
	{
		RefreshFilters(Values);
	}

	public IntPair GetByItem(ItemData _item, IntPair _defaultValue = null)
	{
		var val = GetByItem(Values, _item);
		return val != null ? val.Value : _defaultValue;
	}
	#endregion
}
