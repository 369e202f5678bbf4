/*
 * Holds the bubbles shown together over one node. Every LateUpdate rescales the group from the
 * camera zoom, and Hide passes the group to Bubbles for removal.
 */
using UnityEngine;
using System.Collections.Generic;

public class BubbleGroup : MonoBehaviour
{
    public Bubble[] bubbles;
    Transform trans;

    public void Hide(float _time = 0)
    {
        Bubbles.Hide(this, _time);
    }

    void Awake()
    {
        trans = transform;
    }

    public List<T> GetBubbles<T>() where T : Bubble
    {
        var res = new List<T>();
        // The loop runs from the end, so matching bubbles come back in reverse array order.
        for (int i = bubbles.Length - 1; i >= 0; i--)
        {
            T curBubble = bubbles[i] as T;
            if (curBubble != null)
            {
                res.Add(curBubble);
            }
        }
        return res;
    }

    void LateUpdate()
    {
        UpdateScale(GameCamera.instance.zoom);
    }

    void UpdateScale(float _zoom)
    {
        // Zoom 0 gives scale 0.8 and zoom 1 gives 2.2. Negative zoom is treated as 0.
        _zoom = 0.8f + 1.4f * Mathf.Max(0, _zoom);
        Vector3 scale = new Vector3(_zoom, _zoom, _zoom);

        if (trans.parent != null)
        {
            scale = Vector3.Scale(scale, trans.parent.lossyScale.Sign());
        }
        trans.localScale = scale;
    }
}
