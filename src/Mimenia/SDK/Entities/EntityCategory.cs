namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Kinds of entities on the map; an entity's data keeps one, saved as a byte.
	/// </summary>
	public enum EntityCategory : byte
	{
		None,
		Building,
		House,
		Factory,
		Farm,
		Paddock,
		Animal,
		Mine,
		Administration,
		Road,
		Fence,
		Clicker,
		Special
	}
}
