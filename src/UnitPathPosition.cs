using System;
using UnityEngine;

/// <summary>
/// A stop of a unit's walk: a box on the ground (Center and Size in the space of the path's
/// object), the stops a unit may walk on to, how long it waits here and what it may play.
/// </summary>
[Serializable]
public class UnitPathPosition
{
    public Vector3 Center;
    public Vector2 Size = Vector2.one;

    /// <summary>
    /// Indexes of the stops in the path that a unit walks on to from here.
    /// </summary>
    public int[] Links = new int[0];

    /// <summary>
    /// Seconds a unit waits here; one is picked at random.
    /// </summary>
    public float[] Wait = { 1f };

    /// <summary>
    /// Percent chance that a unit plays one of the States on arriving.
    /// </summary>
    public float StateChance;
    public UnitAppearance.AnimationState[] States = new UnitAppearance.AnimationState[0];

    [NonSerialized] public UnitPath Path;

    /// <summary>
    /// A random point of the box in world space, or in _space's local space when _local.
    /// </summary>
    public Vector3 GetRandomPoint(bool _local = false, Transform _space = null)
    {
        Vector3 point = Center + new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f) * Size.x, 0f, UnityEngine.Random.Range(-0.5f, 0.5f) * Size.y);
        if (Path != null && Path.Origin != null)
            point = Path.Origin.TransformPoint(point);
        return _local && _space != null ? _space.InverseTransformPoint(point) : point;
    }

    /// <summary>
    /// Whether the world point _point lies over the box.
    /// </summary>
    public bool Contains(Vector3 _point)
    {
        Vector3 local = Path != null && Path.Origin != null ? Path.Origin.InverseTransformPoint(_point) : _point;
        return Mathf.Abs(local.x - Center.x) <= Size.x * 0.5f && Mathf.Abs(local.z - Center.z) <= Size.y * 0.5f;
    }

    public Vector3 WorldCenter
    {
        get { return Path != null && Path.Origin != null ? Path.Origin.TransformPoint(Center) : Center; }
    }
}
