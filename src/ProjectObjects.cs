/*
 * Setting DoIt, whatever the value, drops each direct child onto geometry. A ray is cast from the
 * child along forward times Dir, and the child moves to the nearest hit on Mask layers within
 * 10000 units.
 */
using UnityEngine;
using Candlelight;

public class ProjectObjects : MonoBehaviour {
    public LayerMask Mask;

    [SerializeField,PropertyBackingField ("DoIt")] private bool doIt = false;
    public float Dir = 1f;

    public bool DoIt {
        get {
            return doIt;
        }
        set {
            Execute ();
        }
    }

    void Execute() {
        foreach (Transform trans in transform) {
            var ray = new Ray (trans.position, trans.forward * Dir);
            var point = trans.position;

            trans.position = trans.position - ((Dir * 5000.0f) * trans.forward);

            RaycastHit targetHit;
            Physics.Raycast (ray, out targetHit, 10000.0f, Mask);
            // With no hit, the child returns to its start position. For example, a child at y=10
            // facing down with Dir 1, above ground at y=0, lands at y=0.
            trans.position = targetHit.collider != null ? targetHit.point : point;
        }
    }
}
