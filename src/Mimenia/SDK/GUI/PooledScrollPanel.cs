using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// A scrolling list of many entries drawn with a few rows: only the entries in view have a row;
	/// rows that leave the view are hidden and reused for the entries that come into it. The list is
	/// the content of its ScrollRect, as long as all its entries, and follows its scrolling; a row is
	/// named after its entry's place in the list.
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

		ScrollRect scroll;

		void Awake()
		{
			prefab.SetActive(false);
			scroll = GetComponentInParent<ScrollRect>();
			if (scroll != null)
				scroll.onValueChanged.AddListener(_position => Follow());
		}

		/// <summary>
		/// From one row to the next: down a vertical list, right along a horizontal one.
		/// </summary>
		Vector2 Step
		{
			get
			{
				Vector2 size = ((RectTransform) prefab.transform).rect.size;
				return scroll != null && !scroll.vertical ? new Vector2(size.x, 0) : new Vector2(0, -size.y);
			}
		}

		/// <summary>
		/// Where the scroll stands along the list, from 0 at its start to 1 at its end.
		/// </summary>
		float Position
		{
			get { return scroll.vertical ? 1 - scroll.verticalNormalizedPosition : scroll.horizontalNormalizedPosition; }
			set
			{
				if (scroll.vertical) scroll.verticalNormalizedPosition = 1 - value;
				else scroll.horizontalNormalizedPosition = value;
			}
		}

		public void Set(IList _data)
		{
			Clear();
			data = _data;
			var content = (RectTransform) transform;
			Vector2 length = Step * data.Count;
			content.sizeDelta = new Vector2(length.x != 0 ? Mathf.Abs(length.x) : content.sizeDelta.x, length.y != 0 ? Mathf.Abs(length.y) : content.sizeDelta.y);
			ScrollTo(0);
		}

		void Follow()
		{
			int shownFirst = Mathf.RoundToInt(Position * Mathf.Max(0, data.Count - visibleCount));
			if (shownFirst != first)
				Place(shownFirst);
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
			Place(_index);
			if (scroll != null && data.Count > visibleCount)
				Position = (float) first / (data.Count - visibleCount);
		}

		/// <summary>
		/// Gives the entries from that index on the rows in view, each at its place in the list.
		/// </summary>
		void Place(int _first)
		{
			first = Mathf.Clamp(_first, 0, Mathf.Max(0, data.Count - visibleCount));
			foreach (var index in shown.Keys.ToArray())
			{
				if (index < first || index >= first + visibleCount) Hide(index);
			}
			for (int i = first; i < Mathf.Min(data.Count, first + visibleCount); i++)
			{
				if (!shown.ContainsKey(i)) Show(i);
				shown[i].transform.SetSiblingIndex(i - first + 1);
				((RectTransform) shown[i].transform).anchoredPosition = Step * i;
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
			}
			item.gameObject.name = prefab.name + _index;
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
