// Stands in for the A* Pathfinding Project's Pathfinding.Util helpers that the game borrows: ListPool and AstarMath.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding.Util
{
    public static class ListPool<T>
    {
        /// <summary>An empty list for the caller to keep.</summary>
        public static List<T> Claim()
        {
            return new List<T>();
        }
    }

    public static class AstarMath
    {
        /// <summary>The point at _t (0..1) on the cubic Bezier curve from _p0 to _p3 with control points _p1 and _p2.</summary>
        public static Vector3 CubicBezier(Vector3 _p0, Vector3 _p1, Vector3 _p2, Vector3 _p3, float _t)
        {
            float u = 1f - _t;
            return u * u * u * _p0 + 3f * u * u * _t * _p1 + 3f * u * _t * _t * _p2 + _t * _t * _t * _p3;
        }
    }
}
