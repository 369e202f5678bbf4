// Stand-in for Unity's UnityEngine.LineRenderer: its positions, widths and colors.
using System;

namespace UnityEngine {
    public sealed class LineRenderer : Renderer {
        Vector3[] m_Positions = new Vector3[0];
        bool m_UseWorldSpace = true;
        bool m_Loop;
        float m_StartWidth = 1f, m_EndWidth = 1f, m_WidthMultiplier = 1f;
        Color m_StartColor = Color.white, m_EndColor = Color.white;

        public int positionCount {
            get { return m_Positions.Length; }
            set { var p = m_Positions; Array.Resize(ref p, Math.Max(0, value)); m_Positions = p; }
        }
        [Obsolete] public int numPositions { get { return positionCount; } set { positionCount = value; } }
        [Obsolete] public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position) {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            m_Positions[index] = position;
        }
        public Vector3 GetPosition(int index) {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.GetPosition index out of bounds!"); return Vector3.zero; }
            return m_Positions[index];
        }
        public void SetPositions(Vector3[] positions) { m_Positions = (Vector3[])positions.Clone(); }
        public int GetPositions(Vector3[] positions) {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, n);
            return n;
        }
        public bool useWorldSpace { get { return m_UseWorldSpace; } set { m_UseWorldSpace = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public float startWidth { get { return m_StartWidth; } set { m_StartWidth = value; } }
        public float endWidth { get { return m_EndWidth; } set { m_EndWidth = value; } }
        public float widthMultiplier { get { return m_WidthMultiplier; } set { m_WidthMultiplier = value; } }
        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        public Color endColor { get { return m_EndColor; } set { m_EndColor = value; } }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        [Obsolete] public void SetWidth(float start, float end) { m_StartWidth = start; m_EndWidth = end; }
        [Obsolete] public void SetColors(Color start, Color end) { m_StartColor = start; m_EndColor = end; }

        /// <summary>The box around its positions, in world space.</summary>
        public override Bounds bounds {
            get {
                if (m_Positions.Length == 0) return base.bounds;
                var m = m_UseWorldSpace ? Matrix4x4.identity : transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(m_Positions[0]), Vector3.zero);
                foreach (var p in m_Positions) b.Encapsulate(m.MultiplyPoint3x4(p));
                return b;
            }
        }
    }
}
