// Stand-in for Unity's UnityEngine.Mesh and CombineInstance: real vertex data, submesh triangles, bounds, recalculated normals and tangents, and CombineMeshes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public struct CombineInstance {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object {
        Vector3[] m_Vertices = new Vector3[0];
        /// <summary>
        /// Unity's normals and tangents properties are absent; these arrays are filled only by
        /// RecalculateNormals, RecalculateTangents and CombineMeshes.
        /// </summary>
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Color[] m_Colors = new Color[0];
        Vector2[] m_UV = new Vector2[0], m_UV2 = new Vector2[0], m_UV3 = new Vector2[0], m_UV4 = new Vector2[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;

        public Mesh() { }

        /// <summary>A copy with the same data, as MeshFilter.mesh makes.</summary>
        internal Mesh Copy() {
            var m = new Mesh { name = name };
            m.m_Vertices = (Vector3[])m_Vertices.Clone(); m.m_Normals = (Vector3[])m_Normals.Clone();
            m.m_Tangents = (Vector4[])m_Tangents.Clone(); m.m_Colors = (Color[])m_Colors.Clone();
            m.m_UV = (Vector2[])m_UV.Clone(); m.m_UV2 = (Vector2[])m_UV2.Clone(); m.m_UV3 = (Vector2[])m_UV3.Clone(); m.m_UV4 = (Vector2[])m_UV4.Clone();
            m.m_SubMeshes = m_SubMeshes.Select(t => (int[])t.Clone()).ToList();
            m.m_Bounds = m_Bounds;
            return m;
        }

        public int vertexCount { get { return m_Vertices.Length; } }

        /// <summary>A channel holds data only when it has one entry per vertex; otherwise it reads as empty, as in Unity.</summary>
        T[] Channel<T>(T[] data) { return data.Length == m_Vertices.Length ? (T[])data.Clone() : new T[0]; }
        T[] Assign<T>(T[] value, string channel) {
            if (value == null || value.Length == 0) return new T[0];
            if (value.Length != m_Vertices.Length) {
                Debug.LogError("Mesh." + channel + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return null;
            }
            return (T[])value.Clone();
        }

        public Vector3[] vertices {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }
        public Color[] colors { get { return Channel(m_Colors); } set { m_Colors = Assign(value, "colors") ?? m_Colors; } }
        public Vector2[] uv { get { return Channel(m_UV); } set { m_UV = Assign(value, "uv") ?? m_UV; } }
        public Vector2[] uv2 { get { return Channel(m_UV2); } set { m_UV2 = Assign(value, "uv2") ?? m_UV2; } }
        public Vector2[] uv3 { get { return Channel(m_UV3); } set { m_UV3 = Assign(value, "uv3") ?? m_UV3; } }
        public Vector2[] uv4 { get { return Channel(m_UV4); } set { m_UV4 = Assign(value, "uv4") ?? m_UV4; } }

        /// <summary>The triangles of every submesh, one after another.</summary>
        public int[] triangles {
            get { return m_SubMeshes.SelectMany(t => t).ToArray(); }
            // Unlike SetTriangles and Unity's triangles setter, this setter does not reject an
            // index count that is not a multiple of 3.
            set {
                if (!CheckIndices(value)) return;
                m_SubMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
                RecalculateBounds();
            }
        }
        public int subMeshCount {
            get { return m_SubMeshes.Count; }
            set {
                if (value < 0) { Debug.LogError("Mesh.subMeshCount can't be negative"); return; }
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
                if (m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
            }
        }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        bool CheckIndices(IEnumerable<int> indices) {
            if (indices != null && indices.Any(i => i < 0 || i >= m_Vertices.Length)) {
                Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + indices.Count() + ", VertexCount: " + m_Vertices.Length);
                return false;
            }
            return true;
        }
        bool CheckSubmesh(int submesh) {
            if (submesh >= 0 && submesh < m_SubMeshes.Count) return true;
            Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
            return false;
        }

        public int[] GetTriangles(int submesh) {
            if (submesh < 0 || submesh >= m_SubMeshes.Count) { Debug.LogError("Failed getting triangles. Submesh index is out of bounds."); return new int[0]; }
            return (int[])m_SubMeshes[submesh].Clone();
        }
        public void SetTriangles(int[] triangles, int submesh) { SetTriangles(triangles, submesh, true); }
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) {
            if (!CheckSubmesh(submesh) || !CheckIndices(triangles)) return;
            if (triangles != null && triangles.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
            m_SubMeshes[submesh] = triangles != null ? (int[])triangles.Clone() : new int[0];
            if (calculateBounds) RecalculateBounds();
        }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        public void SetUVs(int channel, List<Vector2> uvs) {
            var a = uvs.ToArray();
            switch (channel) {
                case 0: uv = a; break;
                case 1: uv2 = a; break;
                case 2: uv3 = a; break;
                case 3: uv4 = a; break;
                // Unity also accepts channels 4 to 7; this stub has only four UV sets, so those
                // channels log this error.
                default: Debug.LogError("The uv index is invalid. Must be in the range 0 to 3."); break;
            }
        }

        public void RecalculateBounds() {
            if (m_Vertices.Length == 0) { m_Bounds = default(Bounds); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            var b = new Bounds();
            b.SetMinMax(min, max);
            m_Bounds = b;
        }

        /// <summary>Each vertex's normal is the normalized sum of the (area-weighted) normals of the triangles that use it.</summary>
        public void RecalculateNormals() {
            var n = new Vector3[m_Vertices.Length];
            foreach (var tris in m_SubMeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3) {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    var face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += face; n[b] += face; n[c] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        /// <summary>Tangents from the positions, normals and first UV set (Lengyel's method); w is the bitangent's sign.</summary>
        public void RecalculateTangents() {
            int count = m_Vertices.Length;
            var normalsNow = m_Normals.Length == count ? m_Normals : new Vector3[count];
            var uvNow = m_UV.Length == count ? m_UV : new Vector2[count];
            var tan = new Vector3[count];
            var bit = new Vector3[count];
            foreach (var tris in m_SubMeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3) {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    Vector3 e1 = m_Vertices[b] - m_Vertices[a], e2 = m_Vertices[c] - m_Vertices[a];
                    Vector2 d1 = uvNow[b] - uvNow[a], d2 = uvNow[c] - uvNow[a];
                    float det = d1.x * d2.y - d2.x * d1.y;
                    if (Math.Abs(det) < 1e-12f) continue;
                    float r = 1f / det;
                    var sdir = (e1 * d2.y - e2 * d1.y) * r;
                    var tdir = (e2 * d1.x - e1 * d2.x) * r;
                    tan[a] += sdir; tan[b] += sdir; tan[c] += sdir;
                    bit[a] += tdir; bit[b] += tdir; bit[c] += tdir;
                }
            var result = new Vector4[count];
            for (int i = 0; i < count; i++) {
                var nrm = normalsNow[i];
                var t = tan[i] - nrm * Vector3.Dot(nrm, tan[i]);
                if (t.sqrMagnitude < 1e-12f) t = Vector3.Cross(nrm, Math.Abs(nrm.y) < 0.99f ? Vector3.up : Vector3.right);
                if (t.sqrMagnitude < 1e-12f) t = Vector3.right;
                t = t.normalized;
                float w = Vector3.Dot(Vector3.Cross(nrm, t), bit[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(t.x, t.y, t.z, w);
            }
            m_Tangents = result;
        }

        /// <summary>
        /// Replaces this mesh with the given meshes combined: each instance's vertices (moved by its transform when
        /// useMatrices) are appended with their attributes, and the triangles of its subMeshIndex are appended with
        /// their indices offset; one submesh in all when mergeSubMeshes, else one per instance. Null meshes are skipped.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true, bool hasLightmapData = false) {
            var parts = combine.Where(c => c.mesh != null).ToArray();
            bool anyNormals = parts.Any(c => c.mesh.m_Normals.Length == c.mesh.vertexCount && c.mesh.vertexCount > 0);
            bool anyTangents = parts.Any(c => c.mesh.m_Tangents.Length == c.mesh.vertexCount && c.mesh.vertexCount > 0);
            bool anyColors = parts.Any(c => c.mesh.m_Colors.Length == c.mesh.vertexCount && c.mesh.vertexCount > 0);
            bool[] anyUV = new bool[4];
            for (int ch = 0; ch < 4; ch++) anyUV[ch] = parts.Any(c => c.mesh.UVChannel(ch).Length == c.mesh.vertexCount && c.mesh.vertexCount > 0);

            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tans = new List<Vector4>(); var cols = new List<Color>();
            var uvs = new[] { new List<Vector2>(), new List<Vector2>(), new List<Vector2>(), new List<Vector2>() };
            var merged = new List<int>();
            var subMeshes = new List<int[]>();
            foreach (var c in parts) {
                var m = c.mesh;
                var matrix = c.transform;
                var normalMatrix = matrix.inverse.transpose;
                int offset = verts.Count, n = m.vertexCount;
                for (int i = 0; i < n; i++) verts.Add(useMatrices ? matrix.MultiplyPoint3x4(m.m_Vertices[i]) : m.m_Vertices[i]);
                if (anyNormals) {
                    bool has = m.m_Normals.Length == n;
                    for (int i = 0; i < n; i++) norms.Add(!has ? Vector3.zero : useMatrices ? normalMatrix.MultiplyVector(m.m_Normals[i]).normalized : m.m_Normals[i]);
                }
                if (anyTangents) {
                    bool has = m.m_Tangents.Length == n;
                    for (int i = 0; i < n; i++) {
                        if (!has) { tans.Add(Vector4.zero); continue; }
                        var t = m.m_Tangents[i];
                        var d = useMatrices ? matrix.MultiplyVector(new Vector3(t.x, t.y, t.z)).normalized : new Vector3(t.x, t.y, t.z);
                        tans.Add(new Vector4(d.x, d.y, d.z, t.w));
                    }
                }
                if (anyColors) {
                    bool has = m.m_Colors.Length == n;
                    for (int i = 0; i < n; i++) cols.Add(has ? m.m_Colors[i] : Color.white);
                }
                for (int ch = 0; ch < 4; ch++)
                    if (anyUV[ch]) {
                        var src = m.UVChannel(ch);
                        bool has = src.Length == n;
                        for (int i = 0; i < n; i++) uvs[ch].Add(has ? src[i] : Vector2.zero);
                    }
                int sub = c.subMeshIndex;
                var tris = sub >= 0 && sub < m.m_SubMeshes.Count ? m.m_SubMeshes[sub] : new int[0];
                if (sub < 0 || sub >= m.m_SubMeshes.Count) Debug.LogError("Combine mesh: submesh index " + sub + " is invalid for mesh " + m.name);
                var shifted = tris.Select(t => t + offset).ToArray();
                if (mergeSubMeshes) merged.AddRange(shifted); else subMeshes.Add(shifted);
            }

            m_Vertices = verts.ToArray(); m_Normals = norms.ToArray(); m_Tangents = tans.ToArray(); m_Colors = cols.ToArray();
            m_UV = uvs[0].ToArray(); m_UV2 = uvs[1].ToArray(); m_UV3 = uvs[2].ToArray(); m_UV4 = uvs[3].ToArray();
            m_SubMeshes = mergeSubMeshes ? new List<int[]> { merged.ToArray() } : subMeshes;
            if (m_SubMeshes.Count == 0) m_SubMeshes.Add(new int[0]);
            RecalculateBounds();
        }
        Vector2[] UVChannel(int ch) { return ch == 0 ? m_UV : ch == 1 ? m_UV2 : ch == 2 ? m_UV3 : m_UV4; }
    }
}
