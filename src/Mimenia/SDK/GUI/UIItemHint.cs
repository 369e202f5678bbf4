using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// A small hint over the other windows while an item is held: its icon, its name and how many
	/// the player has; over the storage window, a button to sell the goods.
	/// </summary>
	public class UIItemHint : WindowBase
	{
		[SerializeField] Image icon;
		[SerializeField] Text nameText;
		[SerializeField] Text countText;
		[SerializeField] Button sellButton;

		ItemData item;

		protected override void Awake()
		{
			base.Awake();
			sellButton.onClick.AddListener(() => GUIManager.Instance.OpenWindow<UISaleItem>().Init(new Item(item.id, Player.Current.Items.ItemCount(item.id))));
		}

		public void Init(Item _item)
		{
			Init(_item.Data);
		}

		/// <summary>
		/// For an entity: how many of it the player has.
		/// </summary>
		public void Init(EntityData _data)
		{
			if (_data == null || !Open()) return;
			icon.sprite = _data.icon;
			nameText.text = Language.Get(_data.name);
			countText.text = Player.Current.Entities.GetEntities(_data).Count.ToString();
			sellButton.gameObject.SetActive(false);
		}

		public void Init(ItemData _data)
		{
			if (_data == null || !Open()) return;
			icon.sprite = _data.icon;
			nameText.text = Language.Get(_data.name);
			countText.text = Player.Current.Items.ItemCount(_data.id).ToString();
			item = _data;
			sellButton.gameObject.SetActive(GUIManager.IsWindowOpened<UINewStorage>() && Player.Current.Items.ItemCount(_data.id) > 0);
		}
	}
}
