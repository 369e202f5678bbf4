/// <summary>
/// The physics layers of the scene's objects.
/// </summary>
public static class LayersManager
{
	/// <summary>
	/// Objects the player taps on the map.
	/// </summary>
	public const int clickableLayer = 8;
}
