/*
 * On editor reset, merges every active child MeshFilter into a single mesh on this object's own
 * filter, in this object's local space. It then deactivates the source objects and copies the
 * materials of the last filter's renderer.
 */
using UnityEngine;

[RequireComponent (typeof(MeshFilter), typeof(MeshRenderer))]
public class MeshMerger : MonoBehaviour {

    void Reset () {
        var meshFilter = GetComponent<MeshFilter> ();
        var filters = GetComponentsInChildren<MeshFilter> ();
        var combine = new CombineInstance[filters.Length];
        int n = 0;
        // All filters are gathered before any are deactivated, so switching off a parent here does
        // not drop its children from the merge. n counts the entries that were actually filled.
        for (int i = 0; i < filters.Length; i++) {
            if(filters[i] == meshFilter) {
                continue;
            }
            combine [n].mesh = filters [i].sharedMesh;
            combine [n].transform = transform.worldToLocalMatrix * filters [i].transform.localToWorldMatrix;
            n++;
            filters [i].gameObject.active = false;
        }
        System.Array.Resize (ref combine, n);

        Mesh mesh = new Mesh ();
        mesh.name = name + " (merged)";

        mesh.CombineMeshes (combine, true, true);
        meshFilter.sharedMesh = mesh;
        transform.gameObject.SetActive (true);
        var rend = GetComponent<MeshRenderer> ();
        rend.sharedMaterials = filters.Last ().GetComponent<MeshRenderer> ().sharedMaterials;
    }

}
