using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// A small hint over the other windows while a recipe is held: what it makes, in what time, and
	/// the components it takes with how many of each the player has.
	/// </summary>
	public class UIReceipeHint : WindowBase
	{
		[SerializeField] Image icon;
		[SerializeField] Text nameText;
		[SerializeField] Text timeText;
		[SerializeField] GroupLayoutPool components;

		public void Init(ItemCraftData _recipe)
		{
			if (_recipe == null || !Open()) return;
			ItemData data = _recipe.Item.Data;
			icon.sprite = data != null ? data.icon : null;
			nameText.text = data != null ? Language.Get(data.name) : string.Empty;
			timeText.text = Clocks.SecToTime(_recipe.Time);
			components.Clear();
			for (int i = 0; i < _recipe.Components.Count; i++)
			{
				Item component = _recipe.Components[i];
				GameObject element = components.getElement(i);
				element.GetComponentInChildren<Image>().sprite = component.Data != null ? component.Data.icon : null;
				element.GetComponentInChildren<Text>().text = Player.Current.Items.ItemCount(component.id) + "/" + (int)component.Count;
			}
		}
	}
}
