using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary>
/// Draws a set of nav grid cells as one flat mesh of tiles, a quad per cell, on its MeshFilter.
/// ApplySoft builds the mesh over the next frame, hands it to MeshCalculated, then shows it
/// through SwitchMeshes.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public abstract class TiledAreaBase : MonoBehaviour
{
	/// <summary>A copy of this object fades the previous mesh out while the new one fades in.</summary>
	public GameObject HighlightPrefab;
	public bool DoAnimate = true;

	protected MeshFilter Filter { get; private set; }

	private Coroutine building;

	protected virtual void Awake()
	{
		Filter = GetComponent<MeshFilter>();
	}

	protected virtual void OnDestroy()
	{
	}

	/// <summary>Builds the tiles of _nodes and shows them; a build still running is dropped.</summary>
	protected void ApplySoft(List<GridNode> _nodes)
	{
		if (building != null)
			StopCoroutine(building);
		building = StartCoroutine(BuildRoutine(new List<GridNode>(_nodes)));
	}

	private IEnumerator BuildRoutine(List<GridNode> _nodes)
	{
		yield return null;
		building = null;

		GridGraph graph = AstarPath.active != null ? AstarPath.active.astarData.gridGraph : null;
		float half = (graph != null ? graph.nodeSize : 1f) * 0.5f;
		var vertices = new List<Vector3>(_nodes.Count * 4);
		var uvs = new List<Vector2>(_nodes.Count * 4);
		var triangles = new List<int>(_nodes.Count * 6);
		foreach (GridNode node in _nodes)
		{
			int first = vertices.Count;
			Vector3 p = transform.InverseTransformPoint(node.position);
			vertices.Add(p + new Vector3(-half, 0, -half));
			vertices.Add(p + new Vector3(-half, 0, half));
			vertices.Add(p + new Vector3(half, 0, half));
			vertices.Add(p + new Vector3(half, 0, -half));
			uvs.Add(new Vector2(0, 0));
			uvs.Add(new Vector2(0, 1));
			uvs.Add(new Vector2(1, 1));
			uvs.Add(new Vector2(1, 0));
			triangles.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
		}

		var mesh = new Mesh();
		mesh.SetVertices(vertices);
		mesh.SetUVs(0, uvs);
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateBounds();

		MeshCalculated(mesh);
		SwitchMeshes(mesh);
	}

	/// <summary>A mesh ApplySoft has built, before it is shown.</summary>
	protected virtual void MeshCalculated(Mesh _mesh)
	{
	}

	/// <summary>Shows _meshNew (null: nothing) in place of the mesh shown now.</summary>
	protected void SwitchMeshes(Mesh _meshNew)
	{
		SwitchMeshes(_meshNew, Filter.sharedMesh);
	}

	protected virtual void SwitchMeshes(Mesh _meshNew, Mesh _meshPrevious)
	{
		Filter.sharedMesh = _meshNew;
		if (_meshPrevious != null && _meshPrevious != _meshNew)
			DestroyObject(_meshPrevious);
	}
}
