using UnityEngine;

/// <summary>
/// Holds on a map object's view the path its units walk; its stops lie in the object's space, or in
/// the world's when world is set (a path on a walking unit's own view, which would move with it).
/// </summary>
public class UnitPathMono : MonoBehaviour
{
    [SerializeField] private UnitPath path = new UnitPath();
    [SerializeField] private bool world;

    public UnitPath Path
    {
        get
        {
            path.Bind(world ? null : transform);
            return path;
        }
    }
}
