using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Pathfinding;
using UnityEngine;

namespace Mimenia.SDK.Road
{
	/// <summary>
	/// The town's roads: a road entity stands on each road cell. A new house gets a road from its
	/// entrance to the nearest road, along the shortest way over free cells.
	/// </summary>
	public class Path : MonoBehaviour
	{
		public static Path Instance;

		private static readonly Vector3[] steps = { Vector3.right, Vector3.left, Vector3.forward, Vector3.back };

		private void Awake()
		{
			Instance = this;
		}

		private void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}

		/// <summary>
		/// Lays road cells, one a frame, from _entrance (beside the house on _houseNodes) to the
		/// nearest road; none when no road can be reached or the entrance is on one.
		/// </summary>
		public IEnumerator BuildPathForHouse(List<GraphNode> _houseNodes, Vector3 _entrance)
		{
			GridGraph graph = AstarPath.active.astarData.gridGraph;
			List<DatabaseEntry> roads = EntityDatabase.instance.GetByCategory(EntityCategory.Road);
			List<GraphNode> start = CellAt(graph, _entrance);
			if (roads.Count == 0 || start.Count == 0)
				yield break;

			var from = new Dictionary<GraphNode, GraphNode> { { start[0], null } };
			var open = new Queue<GraphNode>();
			open.Enqueue(start[0]);
			GraphNode end = null;
			while (open.Count > 0 && end == null)
			{
				GraphNode node = open.Dequeue();
				if (node.mapObject != null && node.mapObject.data != null && node.mapObject.data.Entity.EntityData.Category == EntityCategory.Road)
					end = node;
				else if (node.mapObject == null && node.Walkable)
					foreach (Vector3 step in steps)
						foreach (GraphNode next in CellAt(graph, node.position + step * graph.nodeSize))
							if (!from.ContainsKey(next) && !_houseNodes.Contains(next))
							{
								from[next] = node;
								open.Enqueue(next);
							}
			}
			if (end == null)
				yield break;

			for (GraphNode node = from[end]; node != null; node = from[node])
			{
				EntityBase.Create((EntityData) roads[0], node.position, null, Player.Current.Entities).ViewObjectCreate();
				yield return null;
			}
		}

		private static List<GraphNode> CellAt(GridGraph _graph, Vector3 _position)
		{
			return _graph.GetNodesInArea(new Bounds(_position, Vector3.one * (_graph.nodeSize * 0.5f)));
		}
	}
}
