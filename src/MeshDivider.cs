/*
 * Splits a mesh with two or more submeshes into one child object per submesh, each with its own
 * compacted mesh and the material at that index, then disables the original renderer. Reset
 * applies this to every active MeshFilter under the component, and Divide can also be called on a
 * single filter.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class MeshDivider : MonoBehaviour {

	void Reset() {
        var filters = GetComponentsInChildren<MeshFilter> ();
        foreach (var f in filters)
            Divide (f);
    }

    public static void Divide(MeshFilter _filter) {
        var mesh = _filter.sharedMesh;

        if (mesh.subMeshCount < 2)
            return;

        Debug.Log ("Dividing " + _filter.name);

        var rend = _filter.gameObject.GetComponent<MeshRenderer>();

        var verts = mesh.vertices;
        var uv = mesh.uv;

        // Each pass copies only positions and the first UV set, so the source mesh needs a UV for
        // every vertex. Normals, tangents and bounds are recalculated on the new mesh.
        for(int i = 0; i < mesh.subMeshCount; i++) {

            var dict = new Dictionary<int, int> ();

            var tris = mesh.GetTriangles (i);

            var vertsList = new List<Vector3> (tris.Length*3);
            var uvList = new List<Vector2> ();

            int counter = 0;
            var newTris = new int[tris.Length];

            // Remaps old indices to a dense new range in first-use order, so each shared vertex is
            // copied once. For example, triangles [5,9,5,2,9,7] yield vertices v5,v9,v2,v7 and
            // indices [0,1,0,2,1,3].
            for(int j = 0; j < tris.Length; j++) {
                var v = tris [j];
                int newV;
                if (!dict.TryGetValue(v, out newV)) {
                    newV = counter++;
                    vertsList.Add (verts[v]);
                    uvList.Add (uv [v]);
                    dict.Add (v, newV);
                }

                newTris [j] = newV;
            }

            var newMesh = new Mesh ();
            newMesh.SetVertices (vertsList);
            newMesh.SetTriangles (newTris, 0);
            newMesh.SetUVs (0, uvList);

            newMesh.RecalculateNormals ();
            newMesh.RecalculateTangents ();
            newMesh.RecalculateBounds ();
            var go = new GameObject ();

            // Because worldPositionStays is false, the new object keeps its default local
            // transform and sits exactly on the original.
            go.transform.SetParent (_filter.transform, false);
            go.transform.localPosition = Vector3.zero;
            go.name = _filter.name + "[" + i + "]";
            newMesh.name = go.name;
            go.AddComponent<MeshFilter> ().sharedMesh = newMesh;
            var r = go.AddComponent<MeshRenderer> ();
            r.sharedMaterial = rend != null ? rend.sharedMaterials.Get (i, null) : null;           
        }
        if (rend != null) {
            rend.enabled = false;
        }
    }

    /// <summary>
    /// Logs the items as one comma-separated line inside braces, for example {1, 2, 3}.
    /// </summary>
    private static void DrawList(System.Collections.IEnumerable _enum) {
        var str = new StringBuilder ();
        str.Append ("{");
        var first = true;
        foreach (var val in _enum) {
            if (first) first = false; else str.Append (", ");
            str.Append (val.ToString());
        }
        str.Append ("}");
        Debug.Log (str.ToString());
    }

}
