using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// The player's experience against what the current level needs: the fill, the count and the
	/// level, kept up as the player's items change and as the player levels up.
	/// </summary>
	public class UIItemCountSlider : MonoBehaviour
	{
		[SerializeField] ExpSlider slider;
		[SerializeField] Text countText;
		[SerializeField] Text levelText;

		public void Init()
		{
			Player.Current.Items.ItemsUpdatedEvent -= OnItemsUpdated;
			Player.Current.Items.ItemsUpdatedEvent += OnItemsUpdated;
			Player.OnLevelUp -= OnLevelUp;
			Player.OnLevelUp += OnLevelUp;
			Refresh();
		}

		void OnDestroy()
		{
			Player.OnLevelUp -= OnLevelUp;
		}

		void OnLevelUp(Player _player)
		{
			if (_player.IsCurrent()) Refresh();
		}

		void OnItemsUpdated(int _id, int _count, StatisticTag _tag)
		{
			Refresh();
		}

		void Refresh()
		{
			Player player = Player.Current;
			int count = (int)player.Items.Experience.Count;
			int needed = count + player.ExpNeedToLevel();
			slider.value = needed > 0 ? (float)count / needed : 1f;
			countText.text = count + "/" + needed;
			levelText.text = player.level.ToString();
		}
	}
}
