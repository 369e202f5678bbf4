/*
 * Runs a backdrop image that sits just behind the open window, tweening over 0.25 s toward a
 * shadow color or a transparent one, and catches clicks that land outside the window. Awake sets
 * the single Instance, and the static Show and Close calls go through it. The static isOpen flag
 * decides whether the image is switched off when a tween finishes. A click either closes open
 * windows or, while the road edit interface is active, is passed on through MapClick with its
 * screen position.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using UnityEngine.EventSystems;

namespace Mimenia.SDK.GUI
{
	[RequireComponent( typeof( UnityEngine.UI.Image ) )]
	public class WindowBackground : MonoBehaviour, IPointerClickHandler
	{
		/// <summary>
		/// Read by OnTweenComplete, so the image is turned off only after a fade-out; reopening
		/// before that fade ends keeps it enabled.
		/// </summary>
		static bool isOpen = false;
		
		
		
		public delegate void MapClickHandler(Vector2 _screenPoint);
		public event MapClickHandler MapClick;
		
		
		public static WindowBackground Instance { get; set; }



		public static void Show( GUIElementBase _window, bool _isTransparent )
		{
			// A null window gives a null transform, which puts the backdrop at sibling index 0.
			Instance.Show( _window ? ( _window.transform as RectTransform ) : null, _isTransparent );
		}
		
		
		
		public static void Close()
		{
			isOpen = false;
			
			// Raycasts stop at once, so clicks pass through while the fade-out is still running.
			Instance.backImage.raycastTarget = false;
			var _tc = Instance.tweener;
			
			// Starting from the current color lets an interrupted fade carry on from where it was,
			// with no jump.
			_tc.SetStartToCurrentValue();
			_tc.to = Instance.transparent;
			_tc.ResetToBeginning();
			_tc.PlayForward();
		}
		
		
		
		void Show( RectTransform _windowTransform, bool _isTransparent )
		{
			isOpen = true;

			backImage.enabled = true;
			backImage.raycastTarget = true;
			
			tweener.SetStartToCurrentValue();
			tweener.to = _isTransparent ? transparent : shadow;
			tweener.ResetToBeginning();
			tweener.PlayForward();
			
			
			// Move this object before the window
			if( _windowTransform != null )
			{
				transform.SetParent( _windowTransform.parent );
				// Sitting directly before the window keeps the backdrop drawn just beneath it.
				int _windowIndex = _windowTransform.GetSiblingIndex();
				// If the backdrop already comes before the window, moving it shifts the window
				// down by one. For example, with the backdrop at 2 and the window at 5, the target
				// is 4, which leaves the window at 5.
				transform.SetSiblingIndex( transform.GetSiblingIndex() < _windowIndex ? _windowIndex - 1 : _windowIndex );
			}
			else
			{
				transform.SetSiblingIndex( 0 );
			}
		}
		
		
		
		#region Unity Methods
		
		void Awake()
		{
			Instance = this;
			
			tweener.duration = 0.25f;
			// oneShot false keeps the callback for every tween, not just the first one.
			tweener.onFinished.Add( new EventDelegate( OnTweenComplete ) { oneShot = false } );
			
			isOpen = false;
			tweener.from = transparent;
			tweener.to = transparent;
			backImage.enabled = false;
			backImage.raycastTarget = false;
			backImage.color = transparent;
		}
		
		
		
		void OnTweenComplete()
		{
			if( !isOpen )
			{
				backImage.enabled = false;
			}
		}
		
		#endregion
		
		#region Serialized fields
		
		[SerializeField] Image backImage;
		[SerializeField] TweenColor tweener;	//! This component must be attached to the backImage
		
		[SerializeField] UnityEngine.Color shadow = new UnityEngine.Color( 0f, 0f, 0f, 0.4f );
		
		#endregion
		
		
		
		UnityEngine.Color transparent = new UnityEngine.Color( 0f, 0f, 0f, 0f );



		public void OnPointerClick( PointerEventData _eventData )
		{
			if( UIRoadEditInterface.Instance == null || !UIRoadEditInterface.Instance.isActiveAndEnabled )
			{
				if( GUIManager.Instance.AnyWindowsOpened( true, false, true, true ) )
				{
					GUIManager.Instance.CloseAllWindows( false );
					
					// The backdrop closes only if nothing matching these filters is still open
					// after CloseAllWindows.
					if( !GUIManager.Instance.AnyWindowsOpened( true, false, true, true ) )
					{
						Close();
					}
				}
			}
			else
			{
				if( MapClick != null )
				{
					MapClick.Invoke( _eventData.position );
				}
			}
		}
		
		/// <summary>
		/// Legacy support.
		/// </summary>
		[System.Obsolete( "Use Show( _window, isTransparent ) instead" )]
		public static void Show( bool show, GUIElementBase window)
		{
			if( !show )
			{
				Close();
			}
			else
			{
				Show( window, false );
			}
		}
		
		
		
		/// <summary>
		/// Legacy support.
		/// </summary>
		[System.Obsolete( "Use Show( _window, isTransparent ) instead" )]
		public static void ShowTransparent(GUIElementBase window)
		{
			Show( window, true );
		}
	}
}
