// Stand-in for Unity's UnityEngine.Rendering.SortingGroup: the group's sorting layer and order.
namespace UnityEngine.Rendering {
    public sealed class SortingGroup : Behaviour {
        int m_SortingOrder;
        int m_SortingLayerID;
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }
        public string sortingLayerName { get { return SortingLayer.IDToName(m_SortingLayerID); } set { m_SortingLayerID = SortingLayer.NameToID(value); } }
    }
}
