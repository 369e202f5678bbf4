/*
 * Assigning a filter to the Mesh property reorders the triangles of its shared mesh in place, one
 * submesh at a time. Each triangle is wrapped with its indices, centroid and blended vertex
 * colour. The list is sorted by height or by a camera-direction key and written back into the same
 * index array, so vertex data is untouched.
 */
using UnityEngine;
using System.Collections.Generic;

using Candlelight;

public class MeshSorter : MonoBehaviour {

    public enum Method { ByCameraDistance, ByHeight }
    public Method SortMethod;

    [SerializeField, PropertyBackingField ("Mesh")]
    private MeshFilter _mesh;

    public Vector3 PosKoefs = Vector3.one;
    public Vector4 ColorKoef = Vector4.zero;

    public MeshFilter Mesh {
        get { return null; }
        set {
            if (value == null)
                return;
            _mesh = null;
            SortMesh (value);
        }
    }

    void SortMesh(MeshFilter _mesh) {
        if (_mesh.sharedMesh == null)
            return;

        var mesh = _mesh.sharedMesh;

        // Every triangle reads per-vertex colours, so the mesh needs them. List.Sort is not
        // stable, so triangles with equal keys may swap places.
        for(int sm = mesh.subMeshCount - 1; sm >= 0; sm--) {
            var triangles = mesh.GetTriangles (sm);
            var newTriangels = new List<Triangle> (triangles.Length / 3);

            for(int i = 0; i < triangles.Length; i+=3) {
                newTriangels.Add (new Triangle (triangles [i], triangles [i + 1], triangles [i + 2], mesh));
            }

            switch(this.SortMethod) {
                case Method.ByHeight:
                    newTriangels.Sort (SortByHeight);
                    break;
                case Method.ByCameraDistance:
                    newTriangels.Sort (SortByDistance);
                    break;
            }

            int j = 0;
            foreach(var t in newTriangels) {
                triangles [j++] = t.Pnt1;
                triangles [j++] = t.Pnt2;
                triangles [j++] = t.Pnt3;
            }
            mesh.SetTriangles (triangles, sm);

        }
    }

    /// <summary>
    /// Sorts by ascending centroid height, so the lowest triangles come first.
    /// </summary>
    int SortByHeight(Triangle _triangle, Triangle _triangle1) {
        return System.Math.Sign(_triangle.Mid.y - _triangle1.Mid.y);
    }

    /// <summary>
    /// Sorts ascending by a key that falls as the scaled centroid moves along the main camera's
    /// forward axis, so farther triangles come first. With forward (0,0,1), unit PosKoefs and zero
    /// ColorKoef, centroids at z=10 and z=2 get keys -100010 and -100002. A main camera must exist.
    /// </summary>
    int SortByDistance(Triangle _triangleL, Triangle _triangleR) {
        Vector3 v = Camera.main.transform.forward;
        var a = -v * 100000.0f;
        var dotL = Vector3.Dot(v, (a - Vector3.Scale(_triangleL.Mid, this.PosKoefs))) + Vector4.Dot(_triangleL.Clr, this.ColorKoef);
        var dotR = Vector3.Dot(v, (a - Vector3.Scale(_triangleR.Mid, this.PosKoefs))) + Vector4.Dot(_triangleR.Clr, this.ColorKoef);
        return System.Math.Sign(dotL - dotR);
    }

    class Triangle {
        public int Pnt1;
        public int Pnt2;
        public int Pnt3;
        public Vector4 Clr;
        public Vector3 Mid;

        public Triangle(int _pnt1, int _pnt2, int _pnt3, Mesh _mesh) {
            this.Pnt1 = _pnt1;
            this.Pnt2 = _pnt2;
            this.Pnt3 = _pnt3;
            var c1 = _mesh.colors [_pnt1];
            var c2 = _mesh.colors [_pnt2];
            var c3 = _mesh.colors [_pnt3];
            // The weights are uneven: about 0.67 of the third vertex, 0.22 of the second and 0.11
            // of the first.
            var c = Color.Lerp(c3, Color.Lerp (c2, c1, 0.33f), 0.33f);
            this.Clr = new Vector4 (c.r, c.g, c.b, c.a);
            this.Mid = (_mesh.vertices [this.Pnt1] + _mesh.vertices [this.Pnt2] + _mesh.vertices [this.Pnt3]) / 3;
        }
    }
}
