/*
 * Confirms, cancels, flips or stores the entity being dragged on the Map. Awake wires every
 * assigned button to a Map drag call, and most of these handlers close the window only when that
 * call reports success. While the window is open it listens to Map.OnDragFinalize so that a
 * finished drag closes it. StartBuy opens the window with a price panel and creates a draggable
 * entity. On close the window accepts the drag, clears the current entity, releases the camera and
 * hides foundations.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using Mimenia.SDK;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Items;
using Mimenia.SDK.Entities;

/// <summary>
/// Window open when player:
/// - buys a new entity
/// - changes entity's place
/// - changes entity's place after buying
/// </summary>
public class UIConfirmBuyEntity : WindowBase
{
    public Image priceImage;
    public Text priceText;
    public Button revert;
    public Button ok, no;
    public Button toStorage;

    [SerializeField]
	GameObject pricePanel;
	[SerializeField]
    Button EditModeButton;
	
	/// <summary>
	/// Set in Awake, so it holds the most recently awakened window.
	/// </summary>
	public static UIConfirmBuyEntity instance;
    [HideInInspector]
    /// <summary>
    /// Represent entity that can be accepted/canceled/putted in storage.
    /// </summary>
	public EntityBase _currentEntity;


#region Open
    protected override void Awake()
    {
        instance = this;
        base.Awake();

        if (ok != null)
		{
			// The window stays open when DragAccept returns false.
			ok.onClick.AddListener(() =>
			{
				if(Map.instance.DragAccept())
					Close();
			});
		}

        if (no != null)
        {
            no.onClick.AddListener(() =>
            {
                if (Map.instance.DragCancel())
                    Close();
            });
        }

        if (revert != null)
		{
			revert.onClick.AddListener(() =>
			{
				Map.instance.DoFlip();
			});
		}

        if (toStorage != null)
        {
            // The entity is read from the dragged object before the drag is cancelled, and the
            // window closes only if the storage accepts that entity.
            toStorage.onClick.AddListener(() =>
            {
                //Save data into storage
                EntityBase _added = Map.instance.CurrenltyDragged.data.Entity;
                Map.instance.DragCancel(true);
                if (Player.Current.Entities.AddEntityInStorage(_added, false))
                    Close();
            });
        }

		if(EditModeButton != null)
		{
            EditModeButton.onClick.AddListener(EditModeOn);
		}
    }

    public override void OnOpen()
    {
		Map.OnDragFinalize += Map_OnDragEnd;

		// Edit mode is turned on again automatically while the foundations flag remains set.
		if (Player.Current.Entities.FoundationsOn)
		{
			EditModeOn();
		}

        // The ok and revert objects, when assigned, are passed with this window to
        // GameCamera.Allow, and OnClose undoes this with Disallow.
        System.Collections.Generic.List<GameObject> param = new System.Collections.Generic.List<GameObject>(2);

        if (ok)
            param.Add(ok.gameObject);

        if (revert)
            param.Add(revert.gameObject);
        
        GameCamera.Allow(this, GameCamera.Restrictions.None, null, param);

        base.OnOpen();
	}
	
	void Map_OnDragEnd(MapObject obj)
	{
		Close();
	}

    public override void OnClose()
    {
		// The handler is detached first, so it does not call Close again while the window is
		// closing.
		Map.OnDragFinalize -= Map_OnDragEnd;
		// Any drag still pending is accepted on every close path, not only through the ok button.
		Map.instance.DragAccept();
		
        EndBuy();

        GameCamera.Disallow(this);
       
        Player.Current.Entities.HideFoundations();
	
        base.OnClose();
    }

	/// <summary>
	/// Each click swaps the listener, so the button alternates between on and off. Only EditModeOff
	/// changes the FoundationsOn flag.
	/// </summary>
	void EditModeOn()
	{	
		EditModeButton.onClick.RemoveAllListeners();
		EditModeButton.onClick.AddListener(EditModeOff);
		Player.Current.Entities.ShowFoundations(_currentEntity);
	}
	
	void EditModeOff()
	{	
		EditModeButton.onClick.RemoveAllListeners();
		EditModeButton.onClick.AddListener(EditModeOn);
		Player.Current.Entities.HideFoundations();
		Player.Current.Entities.FoundationsOn = false;
	}

    public override bool Open(EntityBase _entity)
    {
		// Reopening for the entity already shown returns false. A different entity replaces the
		// current one, and its foundations are shown if the flag is still set.
		if (IsOpened)
		{
			//is opened
			if (_currentEntity == _entity)
			{
				return false;
			}

			Player.Current.Entities.HideFoundations();
			_currentEntity = _entity;
			
			if (Player.Current.Entities.FoundationsOn)
				EditModeOn();
		}
		else
		{
			_currentEntity = _entity;
		}

        // base.Open is skipped when the window is already open. The store button is shown only
        // when the entity's map data exists and is Storeable.
        if (IsOpened || base.Open(_entity))
        {
            pricePanel.SetActive(false);

            if (toStorage != null)
            {
                ComponentMapObjectData _data = _entity.GetData<ComponentMapObjectData>();
                toStorage.gameObject.SetActive(_data != null && _data.Storeable);
            }

            return true;
        }

        return false;
    }
#endregion

    /// <summary>
    /// Waits 0.1 seconds before starting the next purchase; it must be run as a coroutine.
    /// </summary>
    public System.Collections.IEnumerator BuyNext( EntityData entity , bool takeMoney)
	{
		yield return new WaitForSeconds( 0.1F );
		StartBuy( entity, takeMoney );
	}
	
    /// <summary>
    /// Try open this window to allow user accept/cancel after buying seleceted (buy, inStash ,attack) 'entity'.
    /// </summary>
    public void StartBuy(EntityData entity, bool takeMoney)
    {
        // Opens the window without an entity, and returns without doing anything if that fails.
        if(!IsOpened && !Open())
            return;

      	// The drag-end handler is detached while the draggable is created and attached again
      	// afterwards, so a drag finishing in between does not close the window.
      	Map.OnDragFinalize -= Map_OnDragEnd;
		
        pricePanel.SetActive(true);

        if (toStorage != null)
            toStorage.gameObject.SetActive(false);

        Item _item = entity.GetPrice();

        priceText.text = _item.Count.ToString();
        // The current icon is kept when the price item has no data.
        priceImage.sprite = _item.Data != null ? _item.Data.icon : priceImage.sprite;

        _currentEntity = EntityBuilder.CreateDraggable(entity, takeMoney);
		
		Map.OnDragFinalize += Map_OnDragEnd;
    }

    public void EndBuy()
	{
        _currentEntity = null;
	}
	
}
