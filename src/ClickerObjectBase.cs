using UnityEngine;

/// <summary>
/// An object on the map the player taps; its effects come from the "particles" pool.
/// </summary>
public class ClickerObjectBase : MonoBehaviour
{
    /// <summary>
    /// Plays the pooled effect _effect at _position; it goes back to the pool after four seconds.
    /// </summary>
    public static void PlayPuff(Vector3 _position, string _effect = "Puff")
    {
        SpawnPool pool;
        if (!PoolManager.Pools.TryGetValue("particles", out pool))
            return;

        Transform puff = pool.Spawn(_effect);
        if (puff == null)
            return;

        puff.position = _position;
        foreach (ParticleSystem particle in puff.GetComponentsInChildren<ParticleSystem>(true))
            particle.Play();
        pool.Despawn(puff, 4f);
    }
}
