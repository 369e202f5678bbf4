using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// The ripe crop shown on an entity's view: the first drop its job queue holds, which a basket
/// dragged over it claims.
/// </summary>
public class TableItem : MonoBehaviour, IEntityView
{
	private ComponentJobQueueData jobs;

	/// <summary>
	/// The drop shown; null when none waits.
	/// </summary>
	public EntityDrop Drop
	{
		get { return jobs != null && jobs.GotDrop() ? jobs.GetDrop()[0] : null; }
	}

	public void Init(EntityBase _base, EntityData _data)
	{
		jobs = _base.GetData<ComponentJobQueueData>();
	}

	/// <summary>
	/// Puts the drop shown into the player's storage; false when none waits or it doesn't fit.
	/// </summary>
	public bool TryClaim()
	{
		EntityDrop drop = Drop;
		return drop != null && jobs.ClaimDrop(drop, true, gameObject);
	}
}
