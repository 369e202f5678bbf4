// Stand-in for Unity's UnityEngine.Renderer, MeshRenderer and MeshFilter: enabled, shared and per-renderer materials, sorting, and the shared or per-filter mesh; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class Renderer : Component {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        int m_SortingOrder;
        int m_SortingLayerID;
        /// <summary>The material instances this renderer made for itself (material/materials), as Unity makes them on first access.</summary>
        [NonSerialized] List<Material> ownInstances = new List<Material>();

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }

        public Material sharedMaterial {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }
        /// <summary>This renderer's own copy of its first material, made the first time it is asked for.</summary>
        public Material material {
            get { return Instance(0); }
            set { sharedMaterial = value; }
        }
        /// <summary>This renderer's own copies of all its materials, made the first time they are asked for.</summary>
        public Material[] materials {
            get { for (int i = 0; i < m_Materials.Length; i++) Instance(i); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; }
        }
        Material Instance(int slot) {
            if (slot >= m_Materials.Length) return null;
            var m = m_Materials[slot];
            if (m == null || ownInstances.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            ownInstances.Add(copy);
            m_Materials[slot] = copy;
            return copy;
        }

        internal static Bounds WorldBounds(Bounds local, Matrix4x4 m) {
            Vector3 c = local.center, e = local.extents;
            var first = m.MultiplyPoint3x4(c - e);
            var result = new Bounds(first, Vector3.zero);
            for (int i = 1; i < 8; i++)
                result.Encapsulate(m.MultiplyPoint3x4(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
            return result;
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component {
        Mesh m_Mesh;
        /// <summary>Whether m_Mesh is this filter's own (made by the mesh getter or assigned through mesh).</summary>
        [NonSerialized] bool ownMesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; ownMesh = false; } }
        /// <summary>This filter's own copy of the shared mesh, made the first time it is asked for; setting it makes it the filter's own.</summary>
        public Mesh mesh {
            get {
                if (!ownMesh || m_Mesh == null) {
                    m_Mesh = m_Mesh != null ? m_Mesh.Copy() : new Mesh();
                    if (!m_Mesh.name.EndsWith(" Instance")) m_Mesh.name += " Instance";
                    ownMesh = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; ownMesh = value != null; }
        }
    }
}
