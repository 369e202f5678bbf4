using UnityEngine;

/// <summary>
/// Lets an animation drive the renderer's sorting order: animation curves key the float, and the
/// renderer takes its rounded value each frame.
/// </summary>
public class AnimatableSortingOrder : MonoBehaviour {
    public float sortingLayer;

    private Renderer rend;

    void Awake() {
        rend = GetComponent<Renderer>();
    }

    void LateUpdate() {
        if (rend != null)
            rend.sortingOrder = Mathf.RoundToInt(sortingLayer);
    }
}
