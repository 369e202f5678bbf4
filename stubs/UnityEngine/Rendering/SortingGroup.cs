// Stand-in for Unity's UnityEngine.Rendering.SortingGroup: the group's sorting order.
namespace UnityEngine.Rendering {
    public sealed class SortingGroup : Behaviour {
        int m_SortingOrder;
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
    }
}
