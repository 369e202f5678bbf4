using UnityEngine;

public class ZoneBorderFence : ZoneBorderElement
{
    public Sprite FenceFront;
    public Sprite FenceBack;
    public float Gap = 1.5f;

    public override float Init(Side _side)
    {
        if (Renderer == null) Reset();
        // Sides 0–2 use the back sprite and only FrontLeft the front one.
        Renderer.sprite = (int) _side < 3 ? FenceBack : FenceFront;

        // Even sides run along x, odd sides along z.
        Trans.localRotation = (int) _side % 2 == 0
            ? Quaternion.Euler(0, 180, 0)
            : Quaternion.Euler(0, 90, 0);

        Trans.localPosition = (int) _side % 2 == 0
            ? new Vector3(Gap * 0.5f, 0, 0)
            : new Vector3(0, 0, Gap * 0.5f);

        // Each fence piece advances the line by Gap.
        return Gap;
    }
}
