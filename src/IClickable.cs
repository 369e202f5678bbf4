/// <summary>
/// An object on the map that answers a tap: the map camera calls OnTap on the object it hits.
/// </summary>
public interface IClickable
{
    void OnTap();
}
