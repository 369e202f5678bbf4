using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// Shows an image with one sprite when active and another when not.
	/// </summary>
	public class SpriteToggle : MonoBehaviour
	{
		[SerializeField] Image image;
		[SerializeField] Sprite activeSprite;
		[SerializeField] Sprite inactiveSprite;

		bool active = true;

		public bool Active
		{
			get { return active; }
			set
			{
				active = value;
				image.sprite = value ? activeSprite : inactiveSprite;
			}
		}
	}
}
