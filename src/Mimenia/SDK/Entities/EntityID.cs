namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// The id an entity of an older profile takes in the town: a default entity keeps its own (the
	/// map's defaults, EntitiesController), another's number is moved above the defaults' ids, so
	/// that it takes none of theirs.
	/// </summary>
	public static class EntityID
	{
		public static ushort GetValue(ushort _value, bool _isDefault = false)
		{
			return _isDefault ? _value : (ushort) (_value + EntitiesController.MaxDefaultID);
		}
	}
}
