/*
 * Drives the status bubbles over the current player's producer entities by subscribing static
 * handlers to the shared EntityProducer events. A ready event builds one clickable drop bubble per
 * distinct item. Start and collect events either clear the bubbles when nothing is left to drop,
 * or wait 1.2 seconds and rebuild them if they no longer match the drop. Idle events wait one
 * second and then show an idle indicator. Delayed steps run as coroutines on the bubble node's
 * MonoBehaviour, so stopping that node's routines cancels them.
 */
using Mimenia.SDK.Entities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class FactoryBubbleCreator
{
	/// <summary>
	/// Unity calls this after scene load, so the handlers are attached before any producer raises
	/// events.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	static void Init()
	{
		EntityProducer.OnReady += ShowBubble;
		EntityProducer.OnIdle += OnIdle;
		EntityProducer.OnCollect += OnStart;
		EntityProducer.OnStart += OnStart;
	}

	static void OnStart(EntityProducer _entityProducer)
	{
		// Producers of other players, or ones with no view, get no bubble changes.
		if(!_entityProducer.Player.IsCurrent() || _entityProducer.ViewObject == null)
			return;
		
		if(!_entityProducer.jobs.GotDrop())
		{
			Bubbles.StopNodeRoutines(_entityProducer.BubbleNode);
			Bubbles.HideAll(_entityProducer.BubbleNode, true);
		}
		else
		{
			var _node = _entityProducer.BubbleNode.GetBubbleNodeMono();
			// The delay lets the drop settle after a collect before the bubbles are compared with
			// it.
			_node.StartCoroutine(Timeout(checkAfterDelay, _entityProducer, 1.2f));
		}
	}
	
	static void checkAfterDelay(EntityProducer _entityProducer)
	{
		if(_entityProducer.Player.IsCurrent() && _entityProducer.ViewObject != null)
		{
			List<int> _itemIdList = new List<int>();

			// Items are counted by distinct id, so drops [5, 5, 7] give two ids.
			foreach(var _drop in _entityProducer.jobs.GetDrop())
			{
				if(!_itemIdList.Contains(_drop.AsItem.id))
					_itemIdList.Add(_drop.AsItem.id);
			}

			// With those two ids and three icon bubbles on screen, all bubbles are hidden and
			// built again; fewer or equal bubbles are left alone.
			if(Bubbles.GetBubbles<IconBubble>(_entityProducer.BubbleNode, true).Count > _itemIdList.Count)
			{
				Bubbles.HideAll(_entityProducer.BubbleNode, true);

				ShowBubble(_entityProducer);
			}
		}
	}

	static void OnIdle(EntityProducer _entityProducer)
	{
		if(_entityProducer.ViewObject == null)
		{
			return;
		}
		else if (!_entityProducer.Player.IsCurrent())
		{
			return;
		}
		else if(_entityProducer.jobs.GotJob() || _entityProducer.jobs.GotDrop())
		{
			return;
		}

		var _node = _entityProducer.BubbleNode.GetBubbleNodeMono();
		// Stopping every coroutine first drops any pending delayed check or change, so only the
		// newest idle timer fires.
		_node.StopAllCoroutines();
		
		_node.StartCoroutineSafe(Timeout(ChangeBubble, _entityProducer));
	}

	static IEnumerator Timeout<T>(System.Action<T> _action, T _argument, float _timeout = 1f)
	{
		yield return new WaitForSeconds(_timeout);

		_action.Execute(_argument);
	}

	static void ChangeBubble(EntityProducer _entityProducer)
	{
		// The idle indicator shares the "ind" slot with the drop group, so hiding it here at once
		// clears whatever that slot held.
		var _startBubbleId = "ind";
		Bubbles.Hide(_entityProducer.BubbleNode, _startBubbleId, 0f);

		switch (_entityProducer.EntityData.Category)
		{
			case EntityCategory.Farm:
				break;
			default:
				Bubbles.ShowCustom(_entityProducer.BubbleNode, _startBubbleId, Bubbles.BZzz(5f, 1.2f));
				break;
		}
	}

	static void ShowBubble(EntityProducer _house)
	{
		// Farms never get drop bubbles from this handler.
		if(_house as EntityFarm != null)
			return;
		
		if(!_house.Player.IsCurrent())
			return;
			
		var _bubblesRoot = _house.BubbleNode;

		if(_bubblesRoot == null)
			return;

		if(_house.ViewObject != null)
			Bubbles.StopNodeRoutines(_bubblesRoot);

		var _drop = _house.jobs.GetDrop();

		if(_drop.Length == 0)
			return;

		List<Bubble> _bubbles = new List<Bubble>(_drop.Length);

		List<int> _itemIds = new List<int>(_drop.Length);

		for(int _count = 0; _count < _drop.Length; _count++)
		{
			var _item = _drop[_count];
			
			// Duplicate ids and items with a count of zero or less are skipped, so each item id
			// yields at most one bubble.
			if(_itemIds.Contains(_item.ID) || _item.Count <= 0)
				continue;

			_itemIds.Add(_item.ID);

			var _bubble = Bubbles.BDrop(_item.AsItem.icon, null);

			// The click handler captures this item and the drop array read above; after a
			// successful collect the bubble is removed only once the item has left that array or
			// has run out.
			_bubble.onClick = delegate
			{
				if(_house.TryCollect(_item))
				{
					if(!_drop.Contains(_item) || _item.Count <= 0)
						_bubble.StartCoroutine(HideBubble(_bubble.transform));
				}
			};

			_bubbles.Add(_bubble);
		}

		// The group is shown under "ind" with a 2 second value passed to ShowCustom.
		Bubbles.ShowCustom(_house.BubbleNode, "ind", 2f, _bubbles.ToArray());
	}

	static IEnumerator HideBubble(Transform node)
	{
		// With animators, each is switched to its "off" state and given one second to play before
		// the object is destroyed; with none, it is destroyed at once.
		var _animators = node.GetComponentsInChildren<Animator>();

		if(_animators != null && _animators.Length > 0)
		{
			foreach(var _animator in _animators)
				_animator.CrossFade("off", 0f);

			yield return new WaitForSeconds(1f);
		}

		Object.DestroyImmediate(node.gameObject);
	}
}
