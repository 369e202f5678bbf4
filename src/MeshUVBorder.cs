/*
 * Holds a UV border size, defaulting to 0.005 on each axis, and a clone flag.
 */
using UnityEngine;

public class MeshUVBorder : MonoBehaviour {

    public Vector2 BorderRequired = new Vector2 (0.005f, 0.005f);
    public bool DoClone = true;
}
