using UnityEngine;

/// <summary>
/// Keeps its object turned to the main camera, as a flat picture on the map faces the player.
/// </summary>
public class Billboard : MonoBehaviour
{
    void LateUpdate()
    {
        ApplyBillboardRotation(transform, Camera.main);
    }

    /// <summary>
    /// Turns _trans to face _camera: _reverse turns it the other way round; _lockX and _lockZ keep
    /// its tilt about those axes at zero.
    /// </summary>
    public static void ApplyBillboardRotation(Transform _trans, Camera _camera, bool _reverse = false, bool _lockX = false, bool _lockZ = false)
    {
        if (_trans == null || _camera == null)
            return;

        Vector3 euler = _camera.transform.rotation.eulerAngles;
        if (_reverse)
            euler.y += 180f;
        if (_lockX)
            euler.x = 0f;
        if (_lockZ)
            euler.z = 0f;
        _trans.rotation = Quaternion.Euler(euler);
    }
}
