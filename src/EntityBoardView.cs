/*
 * Shows one sprite per slot of a board's Tasks and redraws them on every board event, and also on
 * any change to the player's items. Event handlers are attached in Init and removed in OnDestroy;
 * a non-board entity leaves the view inert.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using UnityEngine;

public class EntityBoardView : MonoBehaviour, IEntityView
{
	public Sprite IconActive;
	public Sprite IconReady;
	public Sprite IconRejected;
	public SpriteRenderer[] Icons;

	private EntityBoard owner;

	public void Init(EntityBase _base, EntityData _data)
	{
		owner = _base as EntityBoard;
		if (owner == null)
			return;
		owner.Player.Items.ItemsUpdatedEvent += OnItems;
		owner.OnUnlocked += Refresh;
		owner.OnGenerateTasks += Refresh;
		owner.OnQuestComplete += Refresh;
		owner.OnQuestRejected += Refresh;
		Refresh();
	}

	private void OnDestroy()
	{
		if (owner == null)
			return;
		owner.Player.Items.ItemsUpdatedEvent -= OnItems;
		owner.OnUnlocked -= Refresh;
		owner.OnGenerateTasks -= Refresh;
		owner.OnQuestComplete -= Refresh;
		owner.OnQuestRejected -= Refresh;
	}

	/// <summary>
	/// A slot gets the rejected sprite while its cooldown runs, otherwise the ready or active
	/// sprite; slots without an active or complete quest with task items are cleared.
	/// </summary>
	private void Refresh()
	{
		for (var a = 0; a < Icons.Length; a++)
		{
			var q = owner.Tasks != null ? owner.Tasks.Get(a) : null;
			if (q != null && (q.state == QuestState.Active || q.state == QuestState.Complete) && q.tasks.Count > 0)
			{
				if (q.time > 0)
					Icons[a].sprite = IconRejected;
				else
					Icons[a].sprite = q.ready ? IconReady : IconActive;
			}
			else
				Icons[a].sprite = null;
		}
	}

	private void Refresh(EntityBoard _entityBoard, QuestInfo _questInfo)
	{
		Refresh();
	}

	private void Refresh(EntityBoard _entityBoard)
	{
		Refresh();
	}

	private void OnItems(int _pId, int _pCount, StatisticTag pStatisticTag)
	{
		Refresh();
	}
}
