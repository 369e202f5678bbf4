using UnityEngine;
using System.Collections;

/// <summary>
/// Base class for pooled props. It records the SpawnPool it came from, runs a one-shot onDespawn
/// callback, and returns itself to that pool. Subclasses override DurationRoutine to decide how
/// long ExpireRoutine waits before the automatic despawn.
/// </summary>
public class SpawnableProp : MonoBehaviour
{
	public delegate void EventHandler();

	protected SpawnPool pool;
	/// <summary>
	/// These fields hide the inherited transform and gameObject members and are filled with the
	/// same objects in Awake.
	/// </summary>
	protected Transform transform;
	protected GameObject gameObject;

	public EventHandler onDespawn;

	protected virtual void Awake()
	{
		transform = base.transform;
		gameObject = base.gameObject;
	}

	protected virtual void OnSpawned(SpawnPool pool)
	{
		this.pool = pool;
	}

	protected virtual void OnDespawned() { }

	public virtual void Despawn()
	{
		// The callback is cleared after it runs, so it fires at most once per assignment.
		if (onDespawn != null)
		{
			onDespawn();
			onDespawn = null;
		}

		// The prop is returned to the pool stored in OnSpawned and placed under the pool's own
		// transform.
		pool.Despawn(transform, pool.transform);
	}

	protected virtual IEnumerator ExpireRoutine()
	{
		yield return StartCoroutine(DurationRoutine());
		Despawn();
	}

	protected virtual IEnumerator DurationRoutine()
	{
		// The base duration lasts a single frame.
		yield return null;
	}
}
