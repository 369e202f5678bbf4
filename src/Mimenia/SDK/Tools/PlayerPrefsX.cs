namespace Mimenia.SDK.Tools {
	/// <summary>
	/// The SDK's PlayerPrefs, which a plug-in names in place of Unity's; no caller reads or writes
	/// through it yet.
	/// </summary>
	public static class PlayerPrefsX {
	}
}
