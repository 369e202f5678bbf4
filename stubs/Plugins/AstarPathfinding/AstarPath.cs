// Stands in for the A* Pathfinding Project's AstarPath: the scene's holder of the graphs, reached through AstarPath.active.
using System.Collections.Generic;
using UnityEngine;

/// <summary>The map scene's pathfinding object: it builds its graphs when it wakes.</summary>
public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    public Pathfinding.AstarData astarData = new Pathfinding.AstarData();

    void Awake()
    {
        active = this;
        foreach (var graph in astarData.graphs)
            graph.Scan();
    }

    void OnDestroy()
    {
        if (active == this)
            active = null;
    }
}

namespace Pathfinding
{
    [System.Serializable]
    public class AstarData
    {
        /// <summary>The scene's graphs; a graph mask's bit i selects graphs[i].</summary>
        public List<GridGraph> graphs = new List<GridGraph>();

        /// <summary>The first graph, or null when there is none.</summary>
        public GridGraph gridGraph { get { return graphs.Count > 0 ? graphs[0] : null; } }
    }
}
