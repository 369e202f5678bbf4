using UnityEngine;

namespace Mimenia.SDK
{
	/// <summary>
	/// The player's sound setting, kept in PlayerPrefs.
	/// </summary>
	public static class SoundManager
	{
		/// <summary>
		/// Sound effects play; on until the player turns them off (PlayerPrefs key "sfx").
		/// </summary>
		public static bool sfx
		{
			get { return PlayerPrefs.GetInt("sfx", 1) != 0; }
		}
	}
}
