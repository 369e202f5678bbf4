/*
 * Fits a UI image's RectTransform between two world corners, each moved inward by Spacing, and
 * places it at the inset minimum.
 */
using Mimenia.SDK.DataBase.LocalStorage;
using UnityEngine;
using UnityEngine.UI;

public class ZoneBorderPlaneScaled : ZoneBorderPlane
{
	public Image Img;
	public float Spacing;

    public override void SetSize(Vector3 _min, Vector3 _max)
    {
        _min += new Vector3(Spacing, 0, Spacing);
        _max -= new Vector3(Spacing, 0, Spacing);

        var rectTransform = (RectTransform) transform;
        rectTransform.position = _min;

        var _delta = (_max - _min);
        var scale = rectTransform.localScale;
        // The world x and z extents become width and height, divided by the local scale: a 10 by 6
        // area at scale 0.5 gives a 20 by 12 sizeDelta.
        rectTransform.sizeDelta = new Vector2(_delta.x/scale.x, _delta.z/scale.y);
    }
}
