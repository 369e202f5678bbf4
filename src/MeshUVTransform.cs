/*
 * Holds a UV scale (default 1,1), an offset (default 0,0) and a clone flag.
 */
using UnityEngine;

public class MeshUVTransform : MonoBehaviour {
	
    public Vector2 Scale = new Vector2(1.0f, 1.0f);
    public Vector2 Offset = new Vector2(0.0f, 0.0f);
    public bool DoClone = true;
}
