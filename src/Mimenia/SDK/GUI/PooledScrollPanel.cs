using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// A scrolling list of many entries drawn with a few rows: only the entries in view have a row;
	/// rows that leave the view are hidden and reused for the entries that come into it.
	/// </summary>
	public class PooledScrollPanel : MonoBehaviour
	{
		[SerializeField] GameObject prefab;
		[SerializeField] int visibleCount = 6;

		public event Action<IPooledScrollPanelItem> OnItemShow;
		public event Action<IPooledScrollPanelItem> OnItemHide;

		IList data = new object[0];
		int first;
		readonly Dictionary<int, IPooledScrollPanelItem> shown = new Dictionary<int, IPooledScrollPanelItem>();
		readonly List<IPooledScrollPanelItem> free = new List<IPooledScrollPanelItem>();

		void Awake()
		{
			prefab.SetActive(false);
		}

		public void Set(IList _data)
		{
			Clear();
			data = _data;
			ScrollTo(0);
		}

		public void Clear()
		{
			foreach (var index in shown.Keys.ToArray()) Hide(index);
			data = new object[0];
		}

		/// <summary>
		/// Brings the entry at the index into view, as near the top as the list allows.
		/// </summary>
		public void ScrollTo(int _index)
		{
			first = Mathf.Clamp(_index, 0, Mathf.Max(0, data.Count - visibleCount));
			foreach (var index in shown.Keys.ToArray())
			{
				if (index < first || index >= first + visibleCount) Hide(index);
			}
			for (int i = first; i < Mathf.Min(data.Count, first + visibleCount); i++)
			{
				if (!shown.ContainsKey(i)) Show(i);
				shown[i].transform.SetSiblingIndex(i - first + 1);
			}
		}

		public void ScrollTo(object _entry)
		{
			ScrollTo(data.IndexOf(_entry));
		}

		/// <summary>
		/// The row in view whose entry matches; null if none does.
		/// </summary>
		public IPooledScrollPanelItem Find(Predicate<object> _match)
		{
			return shown.Values.FirstOrDefault(item => _match(item.Data));
		}

		void Show(int _index)
		{
			IPooledScrollPanelItem item;
			if (free.Count > 0)
			{
				item = free[free.Count - 1];
				free.RemoveAt(free.Count - 1);
			}
			else
			{
				item = Instantiate(prefab, transform, false).GetComponent<IPooledScrollPanelItem>();
				item.gameObject.name = prefab.name + (shown.Count + free.Count);
			}
			item.Data = data[_index];
			item.gameObject.SetActive(true);
			item.OnShow();
			shown[_index] = item;
			if (OnItemShow != null) OnItemShow(item);
		}

		void Hide(int _index)
		{
			var item = shown[_index];
			shown.Remove(_index);
			item.OnHide();
			item.gameObject.SetActive(false);
			free.Add(item);
			if (OnItemHide != null) OnItemHide(item);
		}
	}
}
