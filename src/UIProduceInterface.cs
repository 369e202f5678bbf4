/*
 * Feed-style window for producer buildings, run in one of three modes picked from the clicked
 * producer's state: a timer view for working producers, collecting from ready ones, or starting a
 * job on idle ones. SetTargets builds the target list that DragHandle checks, with the clicked
 * entity always first. Dragging over further targets collects from them or starts jobs on them.
 * When a drag ends, the window moves on to a matching target near the camera or closes.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.AudioSystem;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using UnityEngine.UI;

public class UIProduceInterface : UIFeedBase {
	private enum Mode {
		Timer,
		Collect,
		BeginJob
	}

	private Mode mode;

	[SerializeField]
	private EntityCategory[] massSelectCategories = new EntityCategory[0];

	protected override void SetTargets(EntityBase _entity) {
		var producer = (EntityProducer)_entity;
		if (producer.IsWorking()) {
			mode = Mode.Timer;
		} else {
			mode = producer.IsReady() ? Mode.Collect : Mode.BeginJob;
		}

		// A working producer outside the mass-select categories is shown alone. Every other case
		// gathers all same-category entities that share its collector image.
		if (mode == Mode.Timer && !massSelectCategories.Contains(_entity.EntityData.Category)) {
			target = _entity;
			return;
		}

		var image = _entity.GetSettings<ComponentJobQueueSettings>().CollectorImage;
		List<EntityBase> targetsSource = _entity.Controller.GetEntities(_entity.EntityData.Category);
		// Iterating backwards keeps the indices valid while removing.
		for (int i = targetsSource.Count - 1; i >= 0; i--) {
			var settings = targetsSource[i].GetSettings<ComponentJobQueueSettings>();
			if (settings == null || settings.CollectorImage != image) {
				targetsSource.RemoveAt(i);
			}
		}

		if (mode == Mode.Timer) {
			for (int i = targetsSource.Count - 1; i >= 0; i--) {
				var producer2 = targetsSource[i] as EntityProducer;
				if (producer2 == null || !producer2.IsWorking()) {
					targetsSource.RemoveAt(i);
				}
			}

			// best - first
			GameCamera.instance.SortByDistance(targetsSource, _entity.ViewObjectPosition);
		}

		// Remove then insert puts the clicked entity at index 0 exactly once, whether or not the
		// filters kept it.
		targetsSource.Remove(_entity);
		targetsSource.Insert(0, _entity);
		targets = targetsSource.ToArray();
	}


	protected override void SetUIInfo(ref FeedUIResult _info) {
		switch (mode) {
			case Mode.Timer:
				_info.ProgressbarTargets = targetJobs;
				_info.AutoMainTarget = false;
				break;
			case Mode.Collect:
				_info.HarvestSprite = targetJob.Settings.CollectorImage;
				break;
			case Mode.BeginJob:
				var receipes = targetJob.Settings.RecipeList;
				if (receipes.Count > 0) {
					_info.Receipes = receipes;
				}
				break;
		}
	}

	public override void OnClose() {
		base.OnClose();
		StartQueueClear();
	}

	protected override bool DragHandle(GameObject _mouseObject, int _reciepeId) {
		var mouseObjectInfo = _mouseObject.GetComponent<EntityView>();
		if (mouseObjectInfo == null) {
			return false;
		}
		var entity = mouseObjectInfo.Entity as EntityProducer;
		if (entity == null || targets.IndexOf(entity) < 0) {
			return false;
		}
		if (IsInCollectedItem(entity)) {
			return false;
		}

		// On farms, a different entity accepts the drag only once IsCollected is true.
		if (target.EntityData.Category == EntityCategory.Farm && entity != target && !IsCollected) {
			return false;
		}

		switch (mode) {
			case Mode.Collect:
				if (entity.IsReady() && entity.TryCollect()) {
					HidePanelAndItems();
					AddInCollectedItem(entity);
					return true;
				}
				break;
			case Mode.BeginJob:
				if (entity.IsIdle()) {
					HidePanelAndItems();
					var craft = ItemDatabase.instance[_reciepeId].GetRecipe(entity.EntityData);
					if (entity.CanStart(craft)) {
						entity.StartJob(craft);
					}
					else {
						// An idle entity that cannot start the craft now is queued with the
						// product icon. The queue is started with the recipe when the drag ends.
						StartQueueAdd(entity, craft.Item.Data.icon);
					}
					AddInCollectedItem(entity);
					return true;
				}
				break;
			default:
				return false;
		}

		return false;
	}

	protected override void OnRecipeeDragEnd(int _recipeID, bool _isCanceled) {
		ShowPanelAndItems();
		// A cancelled drag, or one that ends with IsCollected false, leaves the window open with
		// its panel restored.
		if (_isCanceled || !IsCollected) {
			return;
		}

		switch (mode) {
			case Mode.BeginJob:
			{
				if (startQueue != null) {
					StartQueueJobStart(_recipeID);
					StartQueueClear();
				} else if (ShowNext(FindNearestJobless)) {
					return;
				}
				break;
			}

			case Mode.Collect:
				if (ShowNext(FindNearestDropless)) {
					return;
				}
				break;
		}
		Close();
	}

	private bool ShowNext(System.Func<EntityBase, bool> _condition) {
		foreach (var jobEntity in targetJobs) {
			if (_condition(jobEntity.Entity)) {
				// The loop only checks that some job entity matches. The entity actually shown is
				// the one GameCamera.FindNearest picks from all targets.
				var entityBase = GameCamera.instance.FindNearest(targets, _condition);
				MapObject mapObject = entityBase.GetData<ComponentMapObjectData>().mapObject;
				SwitchFirstTarget(entityBase);
				SelectionHighlight.instance.ShowHighlight(mapObject, false);
				GameCamera.instance.Show(mapObject);
				ShowPanelAndItems();
				return true;
			}
		}
		return false;
	}

	private bool FindNearestJobless(EntityBase _entity) {
		var distance = _entity.ViewObjectPosition - GameCamera.instance.GetPivot();
		// A squared distance over 100 means farther than 10 units from the camera pivot. An offset
		// of (6, 0, 8) gives exactly 100 and still counts.
		if (distance.sqrMagnitude > 100) {
			return false;
		}
		var data = _entity.GetData<ComponentJobQueueData>();

		return !data.GotDrop() && !data.GotJob();
	}

	private bool FindNearestDropless(EntityBase _entity) {
		var distance = _entity.ViewObjectPosition - GameCamera.instance.GetPivot();
		if (distance.sqrMagnitude > 100) {
			return false;
		}
		var data = _entity.GetData<ComponentJobQueueData>();

		return data.GotDrop();
	}
}
