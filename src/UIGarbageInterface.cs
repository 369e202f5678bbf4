/*
 * Feed window for clearing collectable entities. The opened entity and all entities of the chosen
 * categories become targets, and dragging the required item onto each one collects it. Entities
 * that cannot be collected at once are queued. At drag end, one payment covers the queued count of
 * that item, and its success callback collects each queued entity. Opening can require a quest
 * that is playing or complete.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using System.Collections.Generic;
using UnityEngine;

public class UIGarbageInterface : UIFeedBase
{
	public bool IsQuestRequired = false;
	public QuestData QuestRequired;
	public StringLocale OnBlockedMessage;
	public EntityCategory[] PossibleTargets;

	public override bool Open(EntityBase _entity)
	{
		if (IsQuestRequired && !Player.Current.Quests.IsPlayingOrComplete(QuestRequired))
		{
			SoaringText.instance.Init(OnBlockedMessage);
			return false;
		}

		return base.Open(_entity);
	}

	protected override bool DragHandle(GameObject _mouseObject, int _reciepeId)
	{
		var garbage = CheckGarbage(_mouseObject, _reciepeId);
		// Before anything is collected, only the opened entity is accepted; after that, any
		// matching target is.
		if (!IsCollected && garbage != null && target != garbage)
		{
			return false;
		}

		if (IsInCollectedItem(garbage))
		{
			return false;
		}

		if (garbage != null)
		{
			AddInCollectedItem(garbage);
			// When Collect(false) returns false, the entity is queued with its required item's
			// icon for payment at drag end.
			if (!garbage.Collect(false))
			{
				StartQueueAdd(garbage, garbage.ItemRequired.icon);
			}
			return true;
		}
		return false;
	}

	protected override void OnRecipeeDragEnd(int _recipeID, bool _isCanceled)
	{
		if (startQueue != null)
		{
			// One payment covers the whole queue, so three queued entities give an item count of
			// three.
			var item = new Mimenia.SDK.Items.Item(ItemDatabase.instance[_recipeID], startQueue.Count);
			var queue = startQueue;
			Payment.Pay(new List<Mimenia.SDK.Items.Item>() { item }, StatisticTag.ITEM_BREAK, () => 
				{
					foreach (EntityCollectable e in queue)
					{
						e.Collect(true);
					}
				},
				null, startQueue[0].ViewGameObject);
			StartQueueClear();
		}

		base.OnRecipeeDragEnd(_recipeID, _isCanceled);
	}

	protected override void AddInCollectedItem(EntityBase _addedEntity)
	{
		if (!IsCollected)
		{
			// The first collected entity hides the panel and its items.
			HidePanelAndItems();
		}

		base.AddInCollectedItem(_addedEntity);
	}

	EntityCollectable CheckGarbage(GameObject _object, int _itemID)
	{
		if (targets == null)
		{
			return null;
		}

		foreach (var e in targets)
		{
			if (e == null)
			{
				continue;
			}

			var gr = (EntityCollectable)e;
			// A target matches when it is not yet collected, is collectable, has a view whose
			// GameObject is the one under the drag, and requires the dragged item.
			if (!IsInCollectedItem(e) && gr.IsCollectable && e.ViewObject != null && e.ViewGameObject == _object && _itemID == gr.ItemRequired.id)
			{
				return gr;
			}
		}

		return null;
	}

	protected override void SetTargets(EntityBase _entity)
	{
		var entity = (EntityCollectable)_entity;
		// Without a required item, the targets stay as they were.
		if (entity.ItemRequired == null)
		{
			return;
		}

		var l = new List<EntityBase>();
		foreach (var p in PossibleTargets)
		{
			l.AddRange(Player.Current.Entities.GetEntities(p));
		}
		// The opened entity is moved to index 0, so it appears once and is the first target.
		l.Remove(_entity);
		l.Insert(0, _entity);
		targets = l.ToArray();
	}

	protected override void SetUIInfo(ref FeedUIResult _info)
	{
		_info.Receipes = new List<ItemCraftData>()
		{
			new ItemCraftData(((EntityCollectable)target).ItemRequired)
		};
	}
}
