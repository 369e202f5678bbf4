/*
 * Pooled UI element that records the SpawnPool it was spawned from and returns itself to it.
 */
using UnityEngine;

public class SpawnableUI : MonoBehaviour {

	protected SpawnPool pool;

	protected virtual void OnSpawned(SpawnPool pool)
	{
		this.pool = pool;
	}

	protected virtual void OnDespawned() { }

	public virtual void Despawn()
	{
		// OnSpawned must have run first, since the stored pool is used here.
		pool.Despawn(transform, pool.transform);
	}
}
