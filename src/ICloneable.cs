/// <summary>
/// A value that makes a copy of itself of its own type.
/// </summary>
public interface ICloneable<T>
{
	T Clone();
}
