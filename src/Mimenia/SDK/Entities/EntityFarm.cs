namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// A field: a producer whose crop shows on the field itself, with no bubble over it.
	/// </summary>
	public class EntityFarm : EntityProducer
	{
	}
}
