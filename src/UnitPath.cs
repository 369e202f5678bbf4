using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The stops a unit walks between, and the ways between them; the stops lie in the space of
/// Origin, the object that holds the path.
/// </summary>
[Serializable]
public class UnitPath
{
    public List<UnitPathPosition> Positions = new List<UnitPathPosition>();

    [NonSerialized] public Transform Origin;

    /// <summary>
    /// Makes the stops know the path and its object.
    /// </summary>
    public void Bind(Transform _origin)
    {
        Origin = _origin;
        foreach (UnitPathPosition position in Positions)
            position.Path = this;
    }

    /// <summary>
    /// Whether the path has no stop.
    /// </summary>
    public bool IsEmtpy()
    {
        return Positions.Count == 0;
    }

    /// <summary>
    /// The stop under the world point _point; null when none.
    /// </summary>
    public UnitPathPosition GetOverlapping(Vector3 _point)
    {
        return Positions.Find(_p => _p.Contains(_point));
    }

    /// <summary>
    /// The path's first stop; null when the path has none.
    /// </summary>
    public UnitPathPosition GetFirst()
    {
        return Positions.Count > 0 ? Positions[0] : null;
    }

    /// <summary>
    /// A stop taken at random; null when the path has none.
    /// </summary>
    public UnitPathPosition GetRandom()
    {
        return Positions.GetRandom();
    }

    /// <summary>
    /// The stop whose centre is closest to the world point _point.
    /// </summary>
    public UnitPathPosition GetNearest(Vector3 _point)
    {
        UnitPathPosition nearest = null;
        float best = float.MaxValue;
        foreach (UnitPathPosition position in Positions)
        {
            float distance = (position.WorldCenter - _point).sqrMagnitude;
            if (distance < best)
            {
                best = distance;
                nearest = position;
            }
        }
        return nearest;
    }

    /// <summary>
    /// A random stop linked to _current, not going back to _previous while there is another way;
    /// _current itself when it has no links.
    /// </summary>
    public UnitPathPosition GetNext(UnitPathPosition _current, UnitPathPosition _previous)
    {
        var next = new List<UnitPathPosition>();
        foreach (int link in _current.Links)
        {
            if (link >= 0 && link < Positions.Count && Positions[link] != _previous)
                next.Add(Positions[link]);
        }
        if (next.Count == 0 && _previous != null && Array.IndexOf(_current.Links, Positions.IndexOf(_previous)) >= 0)
            next.Add(_previous);
        return next.GetRandom(_current);
    }
}
