// Stands in for the PoolManager asset: named pools that spawn instances of prefabs, despawn them (at once or after a delay) and reuse the despawned ones.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class PoolManager
{
    /// <summary>The pools in the scene, by name.</summary>
    public static readonly Dictionary<string, SpawnPool> Pools = new Dictionary<string, SpawnPool>();
}

/// <summary>
/// A pool on its own object: instances are its children; despawned ones wait inactive for reuse.
/// Spawned and despawned instances hear OnSpawned(pool) and OnDespawned.
/// </summary>
public class SpawnPool : MonoBehaviour
{
    /// <summary>The name the pool is found by; the object's name when empty.</summary>
    public string poolName = "";

    /// <summary>The prefabs that Spawn(name) finds by their names.</summary>
    public List<Transform> prefabs = new List<Transform>();

    readonly Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>();
    readonly List<Transform> despawned = new List<Transform>();

    string Key { get { return poolName.Length > 0 ? poolName : name; } }

    void Awake()
    {
        PoolManager.Pools[Key] = this;
    }

    void OnDestroy()
    {
        SpawnPool pool;
        if (PoolManager.Pools.TryGetValue(Key, out pool) && pool == this)
            PoolManager.Pools.Remove(Key);
    }

    public Transform Spawn(string _prefabName)
    {
        Transform prefab = prefabs.Find(_p => _p.name == _prefabName);
        if (prefab == null)
        {
            Debug.LogError("Pool " + Key + " has no prefab " + _prefabName);
            return null;
        }
        return Spawn(prefab, prefab.position, prefab.rotation);
    }

    public Transform Spawn(Transform _prefab, Vector3 _position, Quaternion _rotation)
    {
        Transform instance = despawned.Find(_t => _t != null && prefabOf[_t] == _prefab);
        if (instance != null)
            despawned.Remove(instance);
        else
        {
            instance = Instantiate(_prefab, transform);
            prefabOf[instance] = _prefab;
        }
        instance.SetParent(transform);
        instance.position = _position;
        instance.rotation = _rotation;
        instance.gameObject.SetActive(true);
        instance.gameObject.BroadcastMessage("OnSpawned", this, SendMessageOptions.DontRequireReceiver);
        return instance;
    }

    public void Despawn(Transform _instance)
    {
        if (!prefabOf.ContainsKey(_instance) || despawned.Contains(_instance))
        {
            Debug.LogError(_instance.name + " is not spawned by pool " + Key);
            return;
        }
        _instance.gameObject.BroadcastMessage("OnDespawned", null, SendMessageOptions.DontRequireReceiver);
        _instance.gameObject.SetActive(false);
        despawned.Add(_instance);
    }

    public void Despawn(Transform _instance, float _seconds)
    {
        StartCoroutine(DespawnLater(_instance, _seconds));
    }

    /// <summary>
    /// Despawns and moves the instance under the given parent.
    /// </summary>
    public void Despawn(Transform _instance, Transform _parent)
    {
        Despawn(_instance);
        _instance.SetParent(_parent);
    }

    IEnumerator DespawnLater(Transform _instance, float _seconds)
    {
        yield return new WaitForSeconds(_seconds);
        if (_instance != null && !despawned.Contains(_instance))
            Despawn(_instance);
    }
}
