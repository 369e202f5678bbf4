/*
 * A ZoneBorderPlane whose SetSize leaves it as it was instantiated.
 */
using UnityEngine;

public class ZoneBorderFiller : ZoneBorderPlane
{
    public ZoneBorderElement Part;
    public float MoveInsideDistance = 1;

    public override void SetSize(Vector3 _min, Vector3 _max)
    {
    }
}
