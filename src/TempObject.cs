/*
 * Removes this component, in edit mode too, whenever it is enabled with no parent.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TempObject : MonoBehaviour {
	public TempObject() {
	}

	void OnEnable() {
		if (transform.parent == null)
			DestroyImmediate(this);
	}
}
