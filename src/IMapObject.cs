using UnityEngine;

/// <summary>
/// Something that stands on the map: MapSimple files it in the cells its Size covers around its
/// position, and a tap on those cells finds it while it is clickable.
/// </summary>
public interface IMapObject
{
    GameObject gameObject { get; }
    Transform transform { get; }
    /// <summary>The footprint on x and z; y is its height.</summary>
    Vector3 Size { get; }
    bool IsClickable { get; }
    /// <summary>A moving object, never filed in the map's cells.</summary>
    bool IsDynamic { get; }
}
