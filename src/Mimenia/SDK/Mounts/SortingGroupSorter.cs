using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Mimenia.SDK.Mounts
{
	/// <summary>
	/// Draws the objects under it (a yard's animals) in depth order: each frame, the sorting
	/// groups of its children are ordered so that the nearer (lower z) draws over the farther.
	/// </summary>
	public class SortingGroupSorter : MonoBehaviour
	{
		private readonly List<SortingGroup> groups = new List<SortingGroup>();

		private void LateUpdate()
		{
			groups.Clear();
			foreach (Transform child in transform)
			{
				var group = child.GetComponentInChildren<SortingGroup>();
				if (group != null)
					groups.Add(group);
			}

			groups.Sort((_a, _b) => _b.transform.position.z.CompareTo(_a.transform.position.z));
			for (int i = 0; i < groups.Count; i++)
				groups[i].sortingOrder = i;
		}
	}
}
