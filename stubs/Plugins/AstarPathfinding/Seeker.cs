// Stands in for the A* Pathfinding Project's Seeker and Path: a path request from a point to a point over the scene's grid graphs, answered on the next frame.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path _path);

    public class Path
    {
        public bool error;
        public string errorLog = "";
        /// <summary>The route: the start point, the centers of the cells between, the end point.</summary>
        public List<Vector3> vectorPath = new List<Vector3>();
    }

    public class Seeker : MonoBehaviour
    {
        /// <summary>
        /// Finds a route from _start to _end in the first graph of _graphMask (bit i: graph i of
        /// AstarPath.active) that has one, and hands it to _callback on the next frame.
        /// </summary>
        public Path StartPath(Vector3 _start, Vector3 _end, OnPathDelegate _callback, int _graphMask)
        {
            var path = new Path { error = true, errorLog = "No graph in mask " + _graphMask + " reaches the target" };
            var graphs = AstarPath.active != null ? AstarPath.active.astarData.graphs : new List<GridGraph>();
            for (int i = 0; i < graphs.Count && path.error; i++)
            {
                if ((_graphMask & (1 << i)) == 0)
                    continue;
                var from = graphs[i].GetNearestWalkable(_start);
                var to = graphs[i].GetNearestWalkable(_end);
                var nodes = from != null && to != null ? graphs[i].Search(from, to) : null;
                if (nodes == null)
                    continue;
                path.error = false;
                path.errorLog = "";
                path.vectorPath.Add(_start);
                for (int n = 1; n < nodes.Count - 1; n++)
                    path.vectorPath.Add(nodes[n].position);
                path.vectorPath.Add(_end);
            }
            StartCoroutine(Answer(path, _callback));
            return path;
        }

        IEnumerator Answer(Path _path, OnPathDelegate _callback)
        {
            yield return null;
            if (_callback != null)
                _callback(_path);
        }
    }
}
