using UnityEngine;
using System.Collections;

/// <summary>
/// Pooled particle effect. It expires when its particles have died out, and it can track a target
/// transform until the target goes away or becomes inactive. The alive flag, set on spawn and
/// cleared on despawn, stops the follow loop of a previous use.
/// </summary>
public class SpawnableShuriken : SpawnableProp
{
	public ParticleSystem particleSystem { get; protected set; }
	protected bool alive;
	protected Transform target;

	[SerializeField]
	protected bool constrainSpecificRotation;

	[SerializeField]
	protected Vector3 targetRotationEulers;
	protected Quaternion targetRotation;

	protected override void Awake()
	{
		base.Awake();
		// Uses the ParticleSystem on this object, or else the one on the first child.
		particleSystem = GetComponent<ParticleSystem>() ? GetComponent<ParticleSystem>() : transform.GetChild(0).GetComponent<ParticleSystem>();
		targetRotation = Quaternion.Euler(targetRotationEulers);
	}

	protected override void OnSpawned(SpawnPool spawnPool)
	{
		base.OnSpawned(spawnPool);
		alive = true;
		StartCoroutine(ExpireRoutine());
	}

	protected override void OnDespawned()
	{
		base.OnDespawned();
		if (particleSystem)
			particleSystem.Clear(true);
		alive = false;
		target = null;
	}

	public void SetTarget(Transform target)
	{
		this.target = target;
		StartCoroutine(FollowTarget());
	}

	protected virtual IEnumerator FollowTarget()
	{
		// The loop ends once the prop is despawned, the target is gone, or the target is inactive
		// in the hierarchy. It then despawns the prop. Rotation is either the fixed Euler rotation
		// or the target's.
		while (alive && target && target.gameObject.activeInHierarchy)
		{
			transform.position = target.position;
			transform.rotation = constrainSpecificRotation ? targetRotation : target.rotation;
			yield return null;
		}
		Despawn();
	}

	protected override IEnumerator DurationRoutine()
	{
		// Checks every 0.5 seconds, children included, so despawn comes up to half a second after
		// the last particle dies.
		while (particleSystem.IsAlive(true))
			yield return new WaitForSeconds(0.5f);
	}
}
