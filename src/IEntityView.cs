using Mimenia.SDK.Entities;

/// <summary>
/// A script of an entity's view that learns its entity when the view is made.
/// </summary>
public interface IEntityView
{
	void Init(EntityBase _base, EntityData _data);
}
