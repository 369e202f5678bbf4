// Stands in for the iTween animation plug-in: only its path helpers, a Catmull-Rom curve through the nodes of a path.
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// The positions of the nodes with a control point added before the first and after the last,
    /// as Interp reads them.
    /// </summary>
    public static Vector3[] PreparePath(Transform[] _nodes)
    {
        var points = new Vector3[_nodes.Length + 2];
        for (int i = 0; i < _nodes.Length; i++)
            points[i + 1] = _nodes[i].position;
        points[0] = points[1] + (points[1] - points[2]);
        points[points.Length - 1] = points[points.Length - 2] + (points[points.Length - 2] - points[points.Length - 3]);
        return points;
    }

    /// <summary>
    /// The point at _t (0 to 1) along the curve through a prepared path.
    /// </summary>
    public static Vector3 Interp(Vector3[] _points, float _t)
    {
        int sections = _points.Length - 3;
        int current = Mathf.Min(Mathf.FloorToInt(_t * sections), sections - 1);
        float u = _t * sections - current;
        Vector3 a = _points[current], b = _points[current + 1], c = _points[current + 2], d = _points[current + 3];
        return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
    }
}
