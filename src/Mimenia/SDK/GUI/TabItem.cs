using System;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// One tab of a window: an icon, a name or a count of new things, shown selected or not; a tap
	/// reports the tab's id.
	/// </summary>
	public class TabItem : MonoBehaviour
	{
		public Image tabImage;
		[SerializeField] Image icon;
		[SerializeField] Text label;
		[SerializeField] Text newCountText;
		[SerializeField] GameObject selectedMark;
		[SerializeField] Button button;

		int id;
		Action<int> onClick;

		void Awake()
		{
			button.onClick.AddListener(() =>
			{
				if (onClick != null) onClick(id);
			});
		}

		public void Init(Sprite _icon, string _name, bool _selected, int _id, Action<int> _onClick)
		{
			if (label != null) label.text = Language.Get(_name);
			Init(_icon, 0, _selected, _id, _onClick);
		}

		public void Init(Sprite _icon, int _newCount, bool _selected, int _id, Action<int> _onClick)
		{
			icon.sprite = _icon;
			id = _id;
			onClick = _onClick;
			Reset(_selected, _newCount);
		}

		public void Reset(bool _selected)
		{
			selectedMark.SetActive(_selected);
		}

		/// <summary>
		/// The count shows only when there is something new.
		/// </summary>
		public void Reset(bool _selected, int _newCount)
		{
			Reset(_selected);
			if (newCountText == null) return;
			newCountText.gameObject.SetActive(_newCount > 0);
			newCountText.text = _newCount.ToString();
		}
	}
}
