using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK
{
	/// <summary>
	/// Shows one image when active and another when not.
	/// </summary>
	public class ImageToggle : MonoBehaviour
	{
		[SerializeField] Image activeImage;
		[SerializeField] Image inactiveImage;

		public bool Active
		{
			get { return activeImage.enabled; }
			set
			{
				activeImage.enabled = value;
				if (inactiveImage != null) inactiveImage.enabled = !value;
			}
		}
	}
}
