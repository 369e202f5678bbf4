/*
 * On editor reset, destroys every SpriteRenderer under this object, inactive ones included, that
 * has no sprite assigned.
 */
using UnityEngine;

public class RemoveEmptyRenderers : MonoBehaviour {

	void Reset () {
        var rends = GetComponentsInChildren<SpriteRenderer> (true);
        foreach(var sr in rends) {
            if(sr.sprite == null) {
                Debug.Log ("Removing empty renderer " + sr);
                DestroyImmediate (sr);
            }
        }
    }
}
