using UnityEngine;

[RequireComponent (typeof(MeshFilter), typeof(MeshRenderer))]
public class MeshCombiner : MonoBehaviour {

    public MeshFilter[] Meshes = new MeshFilter[0];

    [SerializeField,HideInInspector] private MeshFilter[] prevMeshes = new MeshFilter[0];

	/// <summary>
	/// The list only counts as changed if its length differs or a non-null entry appears in one
	/// list but not the other. Reordering alone does not rebuild the mesh.
	/// </summary>
	void OnValidate () {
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
            // The snapshot is taken before combining, so the same list is not rebuilt again on the
            // next validation.
            prevMeshes = Meshes.ToArray ();
            var meshes = new Mesh ();

            var combines = new CombineInstance[Meshes.Length];

            for(int i = 0; i < Meshes.Length; i++) {
                combines [i].mesh = Meshes[i].sharedMesh;
                // The combined vertices are in world space, not relative to this object.
                combines [i].transform = Meshes [i].transform.localToWorldMatrix;
            }
            GetComponent<MeshFilter> ().mesh = meshes;
            GetComponent<MeshFilter> ().mesh.CombineMeshes (combines);
        }
	}

}
