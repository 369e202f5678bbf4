using UnityEngine;

/// <summary>
/// A path through its node transforms, which units and vehicles follow as a smooth curve.
/// </summary>
public class BezierPath : MonoBehaviour
{
    public Transform[] nodes = new Transform[0];

    public int count
    {
        get { return nodes.Length; }
    }

    public Vector3 this[int _index]
    {
        get { return nodes[_index].position; }
    }
}
