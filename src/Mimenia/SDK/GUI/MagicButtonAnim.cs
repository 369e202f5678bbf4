using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// A main-screen button that shows one sprite in the player's own town and another while
	/// visiting, with a small jump when it changes.
	/// </summary>
	public class MagicButtonAnim : MonoBehaviour
	{
		[SerializeField] Image image;
		[SerializeField] Sprite homeSprite;
		[SerializeField] Sprite awaySprite;

		public void SetSprite(bool _isHome)
		{
			Sprite sprite = _isHome ? homeSprite : awaySprite;
			if (image.sprite == sprite) return;
			image.sprite = sprite;
			TweenScaleMulti.Begin(gameObject, 0.3f, Vector3.one, Vector3.one, Vector3.one * 1.2f, Vector3.one);
		}
	}
}
