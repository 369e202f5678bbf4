/*
 * Shows a highlight mesh for an area or a node list, and keeps a small cache of the meshes built
 * for areas so a repeat show can skip the rebuild. ShowHighlight either reuses a cached mesh
 * through SwitchMeshes or starts a build with ApplySoft, remembering the area in currentlyApplied.
 * When the base class reports MeshCalculated, the mesh is stored in an insertion-ordered list and
 * in an array indexed by area, and the oldest entries are evicted past five. When
 * Area.OnGlobalUnlocked fires with a true flag, that area's cached mesh is dropped. SwitchMeshes
 * fades the new mesh in and fades the old one out on a temporary copy of HighlightPrefab.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AreaHighlight : TiledAreaBase
{
	#region Instance
	
	public static AreaHighlight instance;
	
	#endregion
	
	/// <summary>
	/// Cache limit: MeshCalculated evicts from the front of areaMeshes until the count is back to
	/// five, so caching a sixth area mesh destroys the first one cached.
	/// </summary>
	const int cacheSize = 5;

	/// <summary>
	/// Lookup by Area.Index; a null slot means that area has no cached mesh, and every mesh here is
	/// also in areaMeshes.
	/// </summary>
	private Mesh[] areaMeshesSorted;
	/// <summary>
	/// The same meshes in caching order, so index 0 is the oldest and the next to be evicted.
	/// </summary>
	private List<Mesh> areaMeshes;
	
	/// <summary>
	/// Set only while an area's mesh is being built, so MeshCalculated caches area meshes and never
	/// node-list meshes, which clear this first.
	/// </summary>
	Area currentlyApplied;

	protected override void Awake()
	{
		base.Awake();

		instance = this;
		Area.OnGlobalUnlocked += ClearCache;
			
		// Sized from AreaManager.MaxID, so AreaManager.instance must already be set when this
		// Awake runs.
		areaMeshesSorted = new Mesh[AreaManager.instance.MaxID];
		areaMeshes = new List<Mesh>(areaMeshesSorted.Length);
	}
	
	
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		instance = null;
		Area.OnGlobalUnlocked -= ClearCache;
		
		foreach( Mesh _m in areaMeshes )
		{
			DestroyObject( _m );
		}
		areaMeshes.Clear();
	}
	
	private void ClearCache( Area _area, bool _b )
	{
		if( _b )
		{
			ClearCache( _area.Index );
		}
	}
	
	private void ClearCache( int _areaIndex )
	{
		Mesh _m = areaMeshesSorted.Get( _areaIndex );
		if( _m != null )
		{
			Debug.Log( "Cleared cache: " + _m );
			DestroyObject(_m);
			areaMeshesSorted[_areaIndex] = null;
			areaMeshes.Remove( _m );
		}
	}
	
	
	
	private void ClearCache( Mesh _mesh )
	{
		if( _mesh == null )
		{
			return;
		}
		
		Debug.Log( "Cleared cache: " + _mesh );
		DestroyObject(_mesh);
		
		if( areaMeshes.Remove( _mesh ) )
		{
			int _i = areaMeshesSorted.IndexOf( _mesh );
			if( _i >= 0 )
			{
				areaMeshesSorted[_i] = null;
			}
		}
	}
	
	
	
	public void ShowHighlight( Area _area )
	{
		if( _area == null )
		{
			HideHighlight();
			return;
		}
		
		Mesh _m = areaMeshesSorted.Get( _area.Index );
		if( _m != null )
		{
			// Clearing the pending area keeps a build that finishes later from being cached under
			// it, and stopping coroutines ends a running fade-in before the switch.
			currentlyApplied = null;
			StopAllCoroutines();
			SwitchMeshes( _m );
		}
		else
		{
			currentlyApplied = _area;
			ApplySoft( _area.Nodes );
		}
	}



	public void ShowHighlight( List<GridNode> _nodes )
	{
		if( _nodes == null )
		{
			return;
		}
		
		currentlyApplied = null;
		
		ApplySoft( _nodes );
	}
	
	
	
	protected override void MeshCalculated( Mesh _mesh )
	{
		if( currentlyApplied != null )
		{
			// Cache it
			_mesh.name = currentlyApplied.name + "_mesh";
			Debug.Log( "Cached mesh: " + _mesh.name );
			areaMeshes.Add( _mesh );
			areaMeshesSorted[currentlyApplied.Index] = _mesh;

			// Each ClearCache(Mesh) call removes the front entry from areaMeshes, so the count
			// drops by one per pass and the loop ends.
			while( areaMeshes.Count > cacheSize )
			{
				ClearCache( areaMeshes[0] );
			}
			currentlyApplied = null;
		}
	}
    #region Legacy
    public void HideHighlight()
	{
		SwitchMeshes( null );
	}
	
	
	
	protected override void SwitchMeshes( Mesh _meshNew, Mesh _meshPrevious )
	{
		Filter.sharedMesh = _meshNew;
		
		// Show new
		if( _meshNew != null && DoAnimate )
		{
			StopAllCoroutines();
			StartCoroutine( ShowMeshRoutine() );
		}
		
		// Hide old
		if( _meshPrevious == null )
		{
			return;
		}
		
		if( Application.isPlaying && DoAnimate )
		{
			// The old mesh fades on a separate instance so the filter can show the new one at
			// once; the fade runs on that instance's MonoBase, so StopAllCoroutines here does not
			// cut it short.
			GameObject _go = Instantiate( HighlightPrefab );
			_go.transform.SetParent( transform, true );
			_go.transform.position = transform.position;
			_go.SetActive( true );
			
			_go.GetComponent<MonoBase>().StartCoroutine( HideMeshRoutine( _go, _meshPrevious ) );
		}
		else
		{
			// Cached meshes are kept for reuse; only an uncached previous mesh is destroyed.
			if( !areaMeshes.Contains( _meshPrevious ) )
			{
				DestroyObject( _meshPrevious );
			}
		}
	}
	
	
	
	IEnumerator ShowMeshRoutine()
	{
		var _rnd = GetComponent<MeshRenderer>();
		
		float _time = 0;

		while( _time < 1f )
		{
			_rnd.material.color = new Color( 1f, 1f, 1f, _time );
			
			// Alpha rises by 8 per second, so the fade-in lasts about 0.125 s, about 8 frames at
			// 60 fps.
			_time += Time.deltaTime * 8f;
			
			yield return null;
		}
		
		_rnd.material.color = new Color( 1f, 1f, 1f );
	}
	
	
	
	IEnumerator HideMeshRoutine( GameObject _obj, Mesh _mesh )
	{
		if( _mesh == null )
		{
			DestroyObject( _obj );
			yield break;
		}
		
		_obj.GetComponent<MeshFilter>().sharedMesh = _mesh;
		var _rnd = _obj.GetComponent<MeshRenderer>();
		
		float _time = 0;

		while( _time < 1f )
		{
			_rnd.material.color = new Color( 1f, 1f, 1f, 1f - _time );
			
			// Alpha falls by 3 per second, so the fade-out lasts about a third of a second.
			_time += Time.deltaTime * 3f;
			
			yield return null;
		}
		
		if( !areaMeshes.Contains( _mesh ) )
		{
			DestroyObject( _mesh );
		}
		
		DestroyObject( _obj );
	}
    #endregion
}
