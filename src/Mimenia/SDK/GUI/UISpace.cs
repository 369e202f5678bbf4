namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// Where a floating element's target lives: on the canvas, or in the world seen by the camera.
	/// </summary>
	public enum UISpace
	{
		GuiSpace,
		WorldSpace
	}
}
