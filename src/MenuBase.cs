/*
 * Opens a menu by marking it opened, activating it and showing the window background for it; Close
 * reverses this order, marking it closed last.
 */
using UnityEngine;
using UnityEngine.Events;


////////////////////////////////////////
// MenuBase
////////////////////////////////////////
public class MenuBase : GUIElement< MenuBase >, UnityEngine.EventSystems.IDeselectHandler
{
	protected virtual void Awake()
	{
	}

	/// <summary>
	/// Uses activeSelf, so an inactive parent doesn't make this false.
	/// </summary>
	public bool IsOpened { get { return gameObject.activeSelf; } }

	public virtual void Open()
	{
		MarkOpened();

		gameObject.SetActive( true );
		Mimenia.SDK.GUI.WindowBackground.Show( this , true );
	}

	public virtual void Close()
	{
		gameObject.SetActive( false );
		Mimenia.SDK.GUI.WindowBackground.Close();

		MarkClosed();
	}

	public void OnDeselect( UnityEngine.EventSystems.BaseEventData eventData )
	{
		Debug.Log( "Click!!!" );
	}
}
