/*
 * Places a temporary tent-like entity that stands in for another entity until it is paid for,
 * constructed and finally unpacked into the real one. `CreateDraggable` or `CreateStatic` spawns
 * the builder from the single database entry with this behaviour, and `ApplyEntity` records the
 * target entity and its pack. Accepting the drag calls `BuildTimerStart`. That call charges the
 * price (or opens payment), then either builds at once or queues a timed job. When the job leaves
 * the PRODUCE state the tent becomes complete. Tapping it can charge a finalize price and then
 * hands over to `BuiltEntity`, which creates the real entity in place and destroys the builder.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Plugins.PushNotifications;
using Mimenia.SDK.Road;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary>
/// The job queue drives the construction timer and the map object carries placement, size and
/// selection, so both components must exist on every builder.
/// </summary>
[RequireComponent(typeof(ComponentJobQueue), typeof(ComponentMapObject))]
public class EntityBuilder : EntityBase, TentGenerator.ITent, ISender {

	/// <summary>
	/// Static events fire for every builder instance, while the instance events below reach only
	/// listeners of one builder.
	/// </summary>
	public static event Action<EntityBuilder> OnGlobalPlaced;
	public static event Action<EntityBuilder, bool> OnGlobalConfirm;
	public static event Action<EntityBase, bool> OnGlobalBuilt;
	public static event Action<EntityBase> OnGlobalUnpack;

	public event Action  OnPlaced;
	public event Action<bool> OnConfirm;
	public event Action<bool> OnBuilt;
	public event Action OnFinalClick;

	private bool isComplete = false;

	public int EntityID = -1;
	private ComponentJobQueueData jobs;
	/// <summary>
	/// Cached across all builders: the first database entry whose behaviour is EntityBuilder,
	/// looked up once by `DatabaseEntry`.
	/// </summary>
	private static EntityData databaseEntry;
	private TentGenerator tentView;

	public MapObject MapObject { get { return GetData<ComponentMapObjectData>().mapObject; } }

	/// <summary>
	/// Until placement is confirmed this returns the builder's own entry (the tent); afterwards it
	/// returns the target entity looked up through `EntityID`.
	/// </summary>
	public override EntityData EntityData {
		get {
			return IsSet ? Entity : base.EntityData;
		}
	}

	static EntityBuilder()
	{
		// Any confirmation, positive or negative, from any builder removes the drag hooks that
		// `CreateDraggable` added; removing handlers that were never added has no effect.
		OnGlobalConfirm += (_builder, _b) => 
		{
			Map.BeforeDragCancel -= TryCancel;
			Map.BeforeDragEnd -= NoConfirm;
		};
	}

	public bool IsComplete {
		get { return isComplete; }
		private set {
			isComplete = value;
			if(ViewObject == null) return; // too lazy to re-write ShowBubble method
			// Refreshes the "wip" bubble and the tent ribbon so both follow the completion flag.
			ShowBubbles();
			TentGenerator _tent = ViewObject.GetComponent<TentGenerator>();
			if (_tent == null) return;
			_tent.RibbonVisible = value;
		}
	}

	/// <summary>
	/// True once the target is committed: after a confirmed build start, in `CreateStatic`, or
	/// after deserializing.
	/// </summary>
	public bool IsSet { get; private set; }

	public EntityData Entity {
		// Only the ID is stored, so the getter re-reads the database on each access.
		get { return EntityDatabase.instance[EntityID]; }
		set {
			EntityID = value.id;
		}
	}
	public EntityBuildData Pack { get; private set; }

    protected override void Init() {
        jobs = GetData<ComponentJobQueueData>();
		IsComplete = false;
        // Makes the first final click raise the global unpack event.
        OnFinalClick += SendCompleteEvent;
    }

    public void SendCompleteEvent() {
        OnGlobalUnpack.Execute(this);
        // Unsubscribes itself, so the global unpack fires at most once per builder; if no other
        // handler is left, the next tap falls through to `BuiltEntity` in `DoOnSelect`.
        OnFinalClick -= SendCompleteEvent;
	}

	#region static things

	// once
	// for dragable only
	private static void NoConfirm(ref bool _showConfirm) {
		_showConfirm = false;
	}

	//once
	// for dragable only
	private static void TryCancel(ref bool _isAllowed, bool _failedToAccept) {
		// Pinch-out is checked first and wins over every other rule.
		if ((GameCamera.GetRestrictions() & TouchRestrictions.PinchedOut) > 0) { // cannot drag when pinched out
			_isAllowed = false;
			return;
		}

		if (GUIManager.Instance.AnyWindowsOpened()) { // but can drag when a window is opened (can auto disappear)
			_isAllowed = true;
		}
		// Example: a window is open, so `_isAllowed` becomes true; if `_failedToAccept` is true
		// the result is still false; if it is false and ReadyForClick is set, the result stays
		// true.
		if ((GameCamera.GetRestrictions() & TouchRestrictions.ReadyForClick) > 0 || _failedToAccept) { // can cancel when cannot put down
			_isAllowed = _isAllowed && !_failedToAccept;
		}
	}

	public static EntityData DatabaseEntry {
		get {
			if (databaseEntry != null) {
				return databaseEntry;
			}
			// Only the first matching entry is used, so one database entry serves as the tent for
			// every building type.
			List<DatabaseEntry> _entries = EntityDatabase.instance.GetByBehaviour<EntityBuilder>();
			if (_entries == null || _entries.Count == 0) {
				Debug.LogError("Can't find object with EntityBuilder behaviour in the database!");
				return null;
			}
			databaseEntry = (EntityData)_entries[0];
			return databaseEntry;
		}
	}

	/// <summary>
	/// Used to create any type of EntityBase with a tent fake.
	/// </summary>
	public static EntityBuilder CreateDraggable(EntityData _entity, bool takeMoney) {
		// Both hooks stay registered until the next `OnGlobalConfirm`, where the static
		// constructor's handler removes them.
		Map.BeforeDragCancel += TryCancel;
		Map.BeforeDragEnd += NoConfirm;
		Vector3 _position = GameCamera.instance.ScreenPointToNavCoord();
		// Snapping uses the target entity's ceiled footprint, not the tent's, so the drag starts
		// aligned to the grid cells of the final building.
		_position = Map.SnapToNavGrid(_position, _entity.GetSettings<ComponentMapObjectSettings>().Size.Ceil());

		EntityBuilder _builder = (EntityBuilder)Create(DatabaseEntry, _position);
		_builder.ApplyEntity(_entity);
		if (_builder.Pack == null) {
			Debug.LogError("Object " + _builder.EntityData.name + " does not have a shop pack, yet was created!");
		}

		EntityView _view = _builder.ViewObjectCreate(_entity);
		_view.GetComponentInChildren<MapObject>().StartDrag(
			() => _builder.BuildTimerStart(_builder.Pack != null ? _builder.Pack.time : 0, false, takeMoney), // passing whether or not to take money
			_builder.PayDecline);
		_builder.OnPlaced.Execute();
		OnGlobalPlaced.Execute(_builder);

		return _builder;
	}

	public static EntityBuilder CreateStatic(EntityData _entity, Vector3 _position, bool _doSnap = true) {
		if (_doSnap) {
			_position = Map.SnapToNavGrid(_position, _entity.GetSettings<ComponentMapObjectSettings>().Size.Ceil());
		}

		EntityBuilder _builder = (EntityBuilder)Create(DatabaseEntry, _position);
		_builder.ApplyEntity(_entity);
		// `IsSet` is raised before the view is created, so `ViewObjectInstantiate` takes the tent
		// branch with target sizing and the select hook.
		_builder.IsSet = true;
		if (_builder.Pack == null) {
			Debug.LogWarning("Building entity that does not have a Shop Pack!");
			// Fallback pack: 1 time unit for a price of 1 in the basic currency, so later steps
			// never see a null pack.
			_builder.Pack = new EntityBuildData() {time = 1, itemType = ItemDatabase.instance.basicCurrency, price = 1};
		}

		_builder.ViewObjectCreate(_entity);
		// Queues a zero-length job and runs it straight away.
		_builder.jobs.AddJob(0);
		_builder.jobs.DoCurrentJob();

		return _builder;
	}

	#endregion

	protected override GameObject ViewObjectInstantiate(EntityData _entity) {
		// Once committed, the builder's own view (the tent) is used and stretched to the target's
		// world size; fences get no sizing or select hook.
		if (IsSet) {
			GameObject _g = base.ViewObjectInstantiate(base.EntityData);
			tentView = _g.GetComponent<TentGenerator>();
			if (tentView != null && Entity.Category != EntityCategory.Fence) {
				ComponentMapObjectSettings _settings = Entity.GetSettings<ComponentMapObjectSettings>();
				tentView.Size = _settings.WorldSize;
				ComponentMapObjectData _mapObjectData = GetData<ComponentMapObjectData>();
				_mapObjectData.OnSelectFirst += OnSelect;
				ShowBubbles();
			}
			return _g;
		}
		// While dragging, the target's view is parented under an inactive "root", so it stays
		// hidden in the hierarchy until the root is enabled.
		GameObject _root = new GameObject("root");
		_root.SetActive(false);
		GameObject _tentObject = base.ViewObjectInstantiate(_entity);
		_tentObject.transform.SetParent(_root.transform, false);
		_tentObject.transform.position = Vector3.zero;
		_tentObject.SetActive(true);
		return _root;
	}

	protected override void OnViewEnable() {
		if (tentView != null) {
			// Restores the ribbon state whenever the view is re-enabled, because the tent
			// reference is cleared on disable.
			tentView.RibbonVisible = IsComplete;
		}
	}

	protected override void OnViewDisable() {
		tentView = null;
	}

	public void ApplyEntity(EntityData _entity) {
		Entity = _entity;
		Pack = _entity.GetPack(Player);
		ComponentMapObjectData _mapObjectData = GetData<ComponentMapObjectData>();
		ComponentMapObjectSettings _settings = _entity.GetSettings<ComponentMapObjectSettings>();
		// The footprint is taken from the target, but the height is the tent height, not the
		// building's own height.
		_mapObjectData.CustomMapSize = new Vector3(_settings.Size.x, _settings.TentHeight, _settings.Size.z);
		ApplyLogic();
	}

	private void ApplyLogic() {
		ComponentMapObjectSettings _settings = Entity.GetSettings<ComponentMapObjectSettings>();
		if (_settings != null) {
			ComponentMapObjectData _prep = GetData<ComponentMapObjectData>();
			var _dragLogic = _settings.GetDragLogic();
			if (_dragLogic != null) {
				// The map's node check is redirected to the target's drag logic, passing the
				// target entity in place of the data argument.
				_prep.IsNodeAvailable = (_o, _data, _arg3) => _dragLogic(_o, Entity, _arg3);
			}
			_prep.ObjectType = _settings.ObjectType;
			_prep.AreaMethod = _settings.AreaMethod;
		}
	}

	private void ShowBubbles() {
		// When no pack exists, the check falls through and the bubble logic still runs.
		if (Pack != null && Pack.FinalizePrice.CountSafe() == 0) {
			// there's no price to finalize it, just build it, duh
			return;
		}
		
		if (IsComplete) {
			Bubbles.ShowCustom(BubbleNode, "wip", Bubbles.BIcon(Bubbles.GetSprite(Icons.wip)));
		} else {
			Bubbles.Hide(BubbleNode, "wip");
		}
	}
	
	/// <summary>
	/// Returns true when the tap was consumed here, and false for taps on other objects or on an
	/// unfinished tent.
	/// </summary>
	private bool OnSelect(bool _isSelf) {
		if (!_isSelf) return false; // this function only handlers self selection
		if (!IsComplete) return false;
		
		if (Pack != null && Pack.FinalizePrice.CountSafe() > 0) {
			// A positive finalize price opens a payment window, and `DoOnSelect` runs only after
			// the player accepts it.
			WindowBase.Open<UIDefaultNeedItem>().Set(Pack.FinalizePrice, DoOnSelect, null, "build_title",
				"build_text", "build_button",
				StatisticTag.COMPLETE,
				ViewGameObject);
			return true;
		}
		
		DoOnSelect();
		return true;
	}

	private void DoOnSelect() {
		Bubbles.Hide(BubbleNode, "wip");
		// Any `OnFinalClick` subscriber takes over the finish; the builder itself is built only
		// when no handler remains.
		if (OnFinalClick != null) {
			OnFinalClick();
		} else {
			BuiltEntity(false);
		}
	}

	#region timer things

	public void BuildTimerStart(int _time, bool _forced = false, bool takeMoney = true) {
		if (EntityID < 0) {
			Debug.LogError("Can't start constuction. Entity is not assigned!");
			Destroy();
			return;
		}
		// A queued job means a timer is already running, so a second start is ignored.
		if (jobs.GetCurrentJob() != null) {
			Debug.LogWarning("Trying to set build timer even though it's already set.");
			return;
		}

		// Fences skip construction entirely: the builder and its view are removed and the
		// placement is reported as confirmed.
		if (Entity.Category == EntityCategory.Fence) {
			// just pass the fence.

			Pathfinding.GridGraph _graph = AstarPath.active.astarData.gridGraph;
			var _nodes = _graph.GetNodesInArea(new Bounds(ViewObjectPosition, Vector3.one));
			Pathfinding.GraphNode _anyNode = _nodes.First();
			MapObject _object = _anyNode.mapObject;
			if (_object == null || _object.data.Entity.EntityData.Category != EntityCategory.House) {
				_object = _anyNode.GetMapObjectBySafetyNode();
			}
			
			ViewObjectDestroy();
			Destroy(false);

			OnGlobalConfirm.Execute(this, true);

			return;
		}
		
		// `_forced` is true on the payment success callback, so the price is not charged a second
		// time.
		if (!_forced && takeMoney && !TakeMoney()){
			return;
		}
		
		// Placing an entity from storage consumes that stored copy and builds instantly.
		if (!takeMoney) {
			Player.Entities.RemoveEntityFromStorage(Entity);
			_time = 0;
		}
		
		// A zero-time build commits and converts the entity in the same call, with experience
		// granted.
		if (_time <= 0) {
			IsSet = true;
			OnConfirm.Execute(true);
			OnGlobalConfirm.Execute(this, true);
			BuiltEntity(false, true);
			return;
		}

		IsSet = true;

		// The view is rebuilt because `IsSet` now selects the tent branch in
		// `ViewObjectInstantiate`.
		ViewObjectDestroy();
		ViewObjectCreate(ViewObjectPosition);

		jobs.AddJob(_time);

		OnConfirm.Execute(true);
		OnGlobalConfirm.Execute(this, true);
	}

	private void BuildPath() {
		if (Entity.NeedPath && Path.Instance != null && ViewObject != null) {
			MapObject _mapObject = ViewObject.Entity.GetData<ComponentMapObjectData>().mapObject;
            Map.ApplyNavArea(_mapObject.BoundingBoxCeiled, _mapObject: _mapObject); // guarantee that building doesn't have path mixed with it
			ComponentMapObjectSettings _settings = _mapObject.data.Settings;
			Vector3 _position = ViewObjectPosition;
			if (_settings.EntrancePosition == Vector3.zero) {
				// that case is for buildings that do not have true pre-entrance at construction phase.
				_settings = Entity.GetSettings<ComponentMapObjectSettings>();
			}
			if (_settings.SpecifyEntrance) {
				_position = ComponentMapObjectData.EntrancePosition(_position, _settings.PreEntrancePosition, _mapObject.IsFlipped);
			}
			Pathfinding.GridGraph _graph = AstarPath.active.astarData.gridGraph;
			Map.instance.StartCoroutine(Path.Instance.BuildPathForHouse(_graph.GetNodesInArea(_mapObject.BoundingBox), _position));
		}
	}

	private bool TakeMoney() {
		// Without a pack, the charge is 0 of the basic currency.
		int _moneyId = Pack != null ? Pack.itemType.id : ItemDatabase.instance.basicCurrencyId;
		int _price = Pack != null ? Pack.price : 0;
		// If the player cannot pay, payment is offered; on success it re-enters `BuildTimerStart`
		// with `_forced` set, and on refusal it calls `PayDecline`.
		if (!Player.Items.RemoveItem(_moneyId, _price, ViewGameObject, StatisticTag.BUILD, DisplayType.Normal)) {
			Payment.Pay(new Item(_moneyId, _price), StatisticTag.BUILD,
				() => BuildTimerStart(Pack != null ? Pack.time : 0, true),
				PayDecline,
				ViewGameObject);
			return false;
		}
		return true;
	}

	private void PayDecline() {
		OnConfirm.Execute(false);
		OnGlobalConfirm.Execute(this, false);
		// Only zero-time packs also report a failed build, since for them confirming and building
		// are one step.
		if ((Pack != null ? Pack.time : 0) == 0) {
			OnBuilt.Execute(false);
			OnGlobalBuilt.Execute(this, false);
		}
		ViewObjectDestroy();
		Destroy();
	}

	public void BuildTimerComplete() {
        jobs.DoCurrentJob();
    }

	#endregion

	public void BuiltEntity(bool _leaveObject = false, bool addExp = true) {
		BuildTimerComplete();

		// `_entity` is read after `BuildTimerComplete`, so the job's completion runs before the
		// real entity is created.
		EntityData _entity = Entity;
		if (_entity == null) {
			Debug.LogError("Entity with ID " + EntityID + " does not exists. Can't build it");
			Destroy();
			return;
		}
		EntityBase _builtObject = Create(_entity, ViewObjectPosition, null, Controller);
		// Pending save data is handed to the new entity so its state matches the saved one.
		if (JSONData != null) {
			_builtObject.Deserialize(JSONData); // sync save compare to old one
		}
		_builtObject.OnBuilt();
        ComponentMapObjectData _selfMapObjectData = GetData<ComponentMapObjectData>();
        ComponentMapObjectData _objectObjectData = _builtObject.GetData<ComponentMapObjectData>();

        // The real building keeps the orientation the tent was placed with.
        _objectObjectData.IsFlipped = _selfMapObjectData.IsFlipped;
		
		_builtObject.ViewObjectCreate();
		if (Pack == null) {
			EntityBuildData _pack = Pack = Entity.GetPack(Player);
			if (_pack == null) {
				Debug.LogError("ShopPack for " + _entity.name + " is Null. No other pack found");
			} else {
				Pack = _pack;
				Debug.LogError("ShopPack for " + _entity.name + " is Null. Fixed.");
			}
		}
		// Instant builds, builds with no pack and builds without experience run a select,
		// skip-to-end, deselect cycle on the new object.
		if (Pack == null || Pack.time <= 0 || !addExp) {
			ComponentMapObjectData _mapObject = _builtObject.GetData<ComponentMapObjectData>();
			if (_mapObject != null) {
				_mapObject.mapObject.Select();
				_mapObject.mapObject.SelectSkipToEnd();
				_mapObject.mapObject.Deselect();
			}
		}

		// Rewards are added only when experience is requested and a pack exists.
		if (Pack != null && addExp) {
			Player.Current.Items.AddItems(Pack.Rewards, ViewGameObject, StatisticTag.COMPLETE, ProcessMethod.NoCheck);
		}

		Destroy(false, !_leaveObject);
		OnBuilt.Execute(true);
		OnGlobalBuilt.Execute(_builtObject, true);
	}

	/// <summary>
	/// Creates a real object in place of the tent. Ready for client interaction.
	/// </summary>
	public void Build() {
		// Only the tent is made unclickable; the real object is created by `BuiltEntity`.
		ViewObject.GetComponent<MapObject>().IsClickable = false; // prevents tent from being tapped
		BuiltEntity(true);
	}

	protected override EntityState OnStateChanged(EntityState _newState) {
		EntityState _entityState = CurrentEntityState;
		// State changes are passed through unchanged unless the builder is currently producing.
		if (_entityState != EntityState.PRODUCE)
			return _newState;

        // Example: PRODUCE to anything else becomes IDLE and marks the tent complete, while
        // PRODUCE to PRODUCE is returned unchanged.
        if (_newState != EntityState.PRODUCE) {
            _newState = EntityState.IDLE;
            IsComplete = true;
        }

		return _newState;
	}

	#region serial

	public override JsonObject Serialize() {
		// An uncommitted builder (still dragging) or one with an unknown target is not saved.
		if (!IsSet || Entity == null) {
			return null;
		}
		JsonObject _obj = base.Serialize();
		JSONData = null; // you die here
		// "sId" holds the builder's own entry ID and "bld" holds the target's, which `Deserialize`
		// reads back into `EntityID`.
		_obj["sId"] = base.EntityData.id;
		_obj["bld"] = EntityID;
		return _obj;
	}

	public override void Deserialize(JsonObject _data) {
		base.Deserialize(_data);
		EntityID = JSONHelper.Get<int>(_data, "bld");
		// A builder restored without a pending job is treated as already finished.
		IsComplete = jobs.GetCurrentJob() == null;
		if (Entity == null) {
			// An unknown target ID falls back to the first House in the database.
			Entity = (EntityData)EntityDatabase.instance.GetByCategory(EntityCategory.House).First();
		}
		Pack = Entity.GetPack(Player);
		IsSet = true;
		ApplyLogic();
	}

	/// <summary>
	/// Clearing the stored data here means `BuiltEntity` will not copy it onto the real entity.
	/// </summary>
	public override void AfterDeserialize(JsonObject _data) {
		// in case new EntityBase is going to appear
		JSONData = null;
	}

	public Message PushMessage() {
		if (!jobs.GotJob()) return null;
		// Remaining time is the job's ending time minus the clock; a message is produced only
		// while this is positive.
		long _endAfter = jobs.GetCurrentJob().endingTime - Clocks.time;
		if (_endAfter > 0) {
			return new Message("build", _endAfter, "NOTIF_BUILD", Entity.name.CapitalLocalize());
		}
		return null;
	}

	#endregion
}
