using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary>
/// Leads its object over the nav grid: MoveToPoint finds a route through the walkable cells to
/// each point in turn; then, each frame, onMove gives the next corner of the route to head for
/// (the owner moves itself), until the last is reached and onStop is called.
/// </summary>
[RequireComponent(typeof(Seeker))]
public class NavAgent : MonoBehaviour
{
    /// <summary>A corner is reached this near (on the ground plane).</summary>
    private const float ReachDistance = 0.1f;

    public Action onStop;
    public event Action<Vector3> onMove;

    private Seeker seeker;
    private List<Vector3> route;
    private int next;

    /// <summary>The points of the walk under way (or of the last one).</summary>
    public Vector3[] CurrentPath { get; private set; }

    private void Awake()
    {
        seeker = GetComponent<Seeker>() ?? gameObject.AddComponent<Seeker>();
    }

    public bool IsMoving()
    {
        return route != null;
    }

    /// <summary>
    /// Starts a walk through _points in turn; false (and no walk) when one of them can't be
    /// reached over the grid.
    /// </summary>
    public bool MoveToPoint(params Vector3[] _points)
    {
        Stop();
        if (_points == null || _points.Length == 0)
            return false;

        var found = new List<Vector3>();
        Vector3 from = transform.position;
        foreach (Vector3 point in _points)
        {
            Path path = seeker.StartPath(from, point, null, -1);
            if (path.error)
                return false;
            found.AddRange(path.vectorPath);
            from = point;
        }

        CurrentPath = _points;
        route = found;
        next = 0;
        return true;
    }

    /// <summary>Ends the walk under way; onStop hears it.</summary>
    public void Stop()
    {
        if (route == null)
            return;
        route = null;
        onStop.Execute();
    }

    private void Update()
    {
        if (route == null)
            return;

        while (next < route.Count && (route[next] - transform.position).SetY(0).magnitude < ReachDistance)
            next++;
        if (next == route.Count)
        {
            Stop();
            return;
        }
        if (onMove != null)
            onMove(route[next]);
    }
}
