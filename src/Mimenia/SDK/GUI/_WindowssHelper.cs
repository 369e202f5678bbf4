/*
 * Extension methods for WindowBase.WindowSettings, so callers can write settings.IsHideMainUI()
 * instead of masking by hand. Each one ANDs the settings with a single flag and returns true when
 * the result is greater than zero, so with several flags combined, each method reports only on its
 * own flag.
 */
namespace Mimenia.SDK.GUI
{
	public static class _WindowssHelper
	{
		/// <summary>
		/// For example, if ManualCloseOnly and HideMainUI are distinct bits and both are set, this
		/// method and IsHideMainUI return true.
		/// </summary>
		public static bool IsManualCloseOnly( this WindowBase.WindowSettings _settings )
		{return ( _settings & WindowBase.WindowSettings.ManualCloseOnly ) > 0;}
		
		public static bool IsNoCloseallOnOpen( this WindowBase.WindowSettings _settings )
		{return ( _settings & WindowBase.WindowSettings.NoCloseallOnOpen ) > 0;}
		
		public static bool IsHideDarkBack( this WindowBase.WindowSettings _settings )
		{return ( _settings & WindowBase.WindowSettings.HideDarkBack ) > 0;}
		
		public static bool IsTransparentBack( this WindowBase.WindowSettings _settings )
		{return ( _settings & WindowBase.WindowSettings.TransparentBack ) > 0;}
		
		public static bool IsVignetteBack( this WindowBase.WindowSettings _settings )
		{return ( _settings & WindowBase.WindowSettings.VignetteBack ) > 0;}
		
		public static bool IsHideMainUI( this WindowBase.WindowSettings _settings )
		{return ( _settings & WindowBase.WindowSettings.HideMainUI ) > 0;}
		
		public static bool IsCloseByAnyOpen( this WindowBase.WindowSettings _settings )
		{return ( _settings & WindowBase.WindowSettings.CloseByAnyOpen ) > 0;}
	}
}
