/*
 * Town unit that can be dragged from the mob menu. Awake gives it a 3×3×3 box collider on the
 * clickable layer and subscribes to the menu's drag-start event. A drag with this mob's index
 * starts camera drag-over observing, and its callback reports the order as complete for that index
 * and ends the drag.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Quests;

[RequireComponent(typeof(BoxCollider))]
public class Mob : TownUnit {
	[HideInInspector]
	public int index;
	private BoxCollider collider;
	[QuestGiver(QuestType.Citizen)]
	public int giverId;
	public QuestInfo quest {
		get {
			// Returns the first active quest whose giver matches giverId, or null when none does.
			return Player.Current.Tasks.ActiveQuests.Find(q => q.questGiver == giverId);
		}
	}

	public string name {
		get {
			return string.Empty;
		}
	}

	protected override void Awake() {
		base.Awake();

		ColliderSetup();
		OrderFeedingSetup();
	}

	private void ColliderSetup() {
		collider = GetComponent<BoxCollider>();
		if (!collider)
			collider = gameObject.AddComponent<BoxCollider>();
		collider.size = Vector3.one * 3;
		gameObject.layer = LayersManager.clickableLayer;
	}

	private void OrderFeedingSetup() {
		// This subscription is removed by the handler once this mob has been destroyed.
		UIEventManager.onMobMenuDragStart += OnMobMenuDragStart;
	}

	private void OnMobMenuDragStart(byte id) {
			// Unity's overloaded equality makes a destroyed mob compare equal to null while this
			// delegate is still subscribed.
			if (this == null) {
				UIEventManager.onMobMenuDragStart -= OnMobMenuDragStart;
				return;
			}
			if (id != index)
				return;

			GameCamera.StartDragOverObserving(this, gameObject, () => {
				if (UIEventManager.onUnitOrderComplete != null)
					UIEventManager.onUnitOrderComplete(index);
				UIEventManager.onMobMenuDragEnd();
			});
	}
}
