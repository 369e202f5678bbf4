using UnityEngine;

/// <summary>
/// Holds on a map object's view the path its units walk.
/// </summary>
public class UnitPathMono : MonoBehaviour
{
    [SerializeField] private UnitPath path = new UnitPath();

    public UnitPath Path
    {
        get
        {
            path.Bind(transform);
            return path;
        }
    }
}
