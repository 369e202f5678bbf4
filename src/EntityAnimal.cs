using Mimenia.SDK.Entities;

/// <summary>
/// An animal of a yard (EntityYard): fed through its job queue, it makes its yard's product. The
/// yard keeps it, and its view walks in the yard's view.
/// </summary>
[UnityEngine.RequireComponent(typeof(ComponentJobQueue))]
public class EntityAnimal : EntityBase
{
	/// <summary>
	/// The yard that keeps the animal; set by EntityYard.UnitAdd.
	/// </summary>
	public EntityYard Yard;

	/// <summary>
	/// The walker of the animal's view; null while it is not shown.
	/// </summary>
	public YardUnit unit;

	/// <summary>
	/// It walks about its yard: the map files it in no cell.
	/// </summary>
	protected override void Init()
	{
		GetData<ComponentMapObjectData>().IsDynamic = true;
	}

	protected override void OnViewEnable()
	{
		unit = ViewObject.GetComponentInChildren<YardUnit>();
	}

	protected override void OnViewDisable()
	{
		unit = null;
	}
}
