// Stand-in for Unity's UnityEngine.LineRenderer: its positions.
using System;

namespace UnityEngine {
    /// <summary>
    /// Only positionCount and SetPosition exist here; Unity's GetPosition and SetPositions are
    /// absent.
    /// </summary>
    public sealed class LineRenderer : Renderer {
        Vector3[] m_Positions = new Vector3[0];

        public int positionCount {
            get { return m_Positions.Length; }
            set { var p = m_Positions; Array.Resize(ref p, Math.Max(0, value)); m_Positions = p; }
        }
        [Obsolete] public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position) {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            m_Positions[index] = position;
        }
    }
}
