/*
 * Fence piece that picks the front or back sprite by side. It turns 180 degrees for sides along x
 * and 90 for sides along z, then shifts by half the gap so it sits centered in its slot, and
 * returns Gap as its length.
 */
using UnityEngine;

public class ZoneBorderFence : ZoneBorderElement
{
    public Sprite FenceFront;
    public Sprite FenceBack;
    public float Gap = 1.5f;

    public override float Init(Side _side)
    {
        if (Renderer == null) Reset();
        // FrontLeft and FrontRight use the front sprite, the other sides the back one.
        Renderer.sprite = _side == Side.FrontLeft || _side == Side.FrontRight ? FenceFront : FenceBack;

        Trans.localRotation = (int) _side % 2 == 0
            ? Quaternion.Euler(0, 180, 0)
            : Quaternion.Euler(0, 90, 0);

        Trans.localPosition = (int) _side % 2 == 0
            ? new Vector3(Gap * 0.5f, 0, 0)
            : new Vector3(0, 0, Gap * 0.5f);

        return Gap;
    }
}
