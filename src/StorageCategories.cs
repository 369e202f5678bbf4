/*
 * Serializable storage category data made of a name, an icon and an array of integer and flag
 * filter settings, one filter by default.
 */
using System;

using UnityEngine;

[Serializable]
public class StorageCategories
{
    public string Name;
    public Sprite Icon;
    public Filter[] Filters = new Filter[1];

	[Serializable]
	public class Filter
	{
		public int EntityFilter = 0;

		public int ItemFilter = 0;

		public int ItemTagInclude = Int32.MaxValue;

		public int ItemTagExclude = 0;

		public bool IncludeUntagged = false;
	}
}
