/// <summary>
/// A tappable object on the map, such as a mob or a gift; the windows that show one as a model
/// switch it off.
/// </summary>
public class ClickerObject : ClickerObjectBase
{
}
