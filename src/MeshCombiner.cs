/*
 * Rebuilds this object's mesh from the MeshFilters listed in Meshes whenever inspector validation
 * sees that set of filters change. Each listed mesh is baked into this object's local space.
 * prevMeshes keeps a hidden copy of the last combined list so the change can be detected.
 */
using UnityEngine;

[RequireComponent (typeof(MeshFilter), typeof(MeshRenderer))]
public class MeshCombiner : MonoBehaviour {

    public MeshFilter[] Meshes = new MeshFilter[0];

    [SerializeField,HideInInspector] private MeshFilter[] prevMeshes = new MeshFilter[0];

	void OnValidate () {
        // isEquals becomes true when the lists differ: either their lengths differ, or a non-null
        // entry of one list is missing from the other. A reorder alone, such as [A,B] to [B,A],
        // leaves it false and skips the rebuild.
        bool isEquals = false;
        if(prevMeshes.Length != Meshes.Length)
            isEquals = true;
        else {
            foreach (var pm in prevMeshes) {
                if(pm != null && Meshes.IndexOf(pm) < 0) {
                    isEquals = true;
                    break;
                }
            }
            if(!isEquals)
                foreach (var m in Meshes) {
                    if(m != null && prevMeshes.IndexOf(m) < 0) {
                        isEquals = true;
                        break;
                    }
                }
        }

        if(isEquals) {
            prevMeshes = Meshes.ToArray ();
            var meshes = new Mesh ();

            var combines = new System.Collections.Generic.List<CombineInstance> ();

            for(int i = 0; i < Meshes.Length; i++) {
                if(Meshes [i] == null)
                    continue;
                var combine = new CombineInstance ();
                combine.mesh = Meshes[i].sharedMesh;
                combine.transform = transform.worldToLocalMatrix * Meshes [i].transform.localToWorldMatrix;
                combines.Add (combine);
            }
            GetComponent<MeshFilter> ().mesh = meshes;
            GetComponent<MeshFilter> ().mesh.CombineMeshes (combines.ToArray ());
        }
	}

}
