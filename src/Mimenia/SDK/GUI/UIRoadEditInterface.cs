using UnityEngine;

namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// The road editing panel; while it is shown, taps on the window background go to the map.
	/// </summary>
	public class UIRoadEditInterface : MonoBehaviour
	{
		public static UIRoadEditInterface Instance { get; private set; }

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			if (Instance == this) Instance = null;
		}
	}
}
