namespace Mimenia.SDK.BannerRouter
{
	/// <summary>
	/// What the banner router tells its server; each goes out as its byte value.
	/// </summary>
	public enum RouterEvent : byte
	{
		NONE,
		FIRST,
		LOGIN,
		ASKBANNERS,
		SHOWB,
		CLICK,
		LVL_UP,
		CONFIG
	}

	public static class BannerRouterConfig
	{
		/// <summary>
		/// The banner server; the platform and bundle folders follow.
		/// </summary>
		public const string serverURL = "http://127.0.0.1/twist/";
	}
}
