using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// An object of a player's town (a building, a field, a decoration), made from its EntityData
	/// and kept by the player's EntitiesController. Its behaviour is the subclass that the data
	/// names (EntityData.GetBehaviour); subclasses save their own state beside the base's.
	/// Each database component that the behaviour requires ([RequireComponent] on the class) keeps
	/// a data object for the entity, with the settings the entity's data has for that component.
	/// Every entity stands on the map (ComponentMapObject).
	/// </summary>
	[RequireComponent(typeof(ComponentMapObject))]
	public class EntityBase : UnityEngine.Object
	{
		private EntityData entityData;

		private readonly List<iComponentData> components = new List<iComponentData>();

		/// <summary>
		/// The entity's view was made (true) or taken off the map (false).
		/// </summary>
		public event Action<EntityView, bool> OnThisEntityVisibility;

		/// <summary>
		/// Asked before the entity's view is made: a handler that answers false keeps it off the map.
		/// </summary>
		public event Func<EntityBase, bool> OnThisVisibilityConfirm;

		/// <summary>
		/// The entity's state changed (after its own handling of the change).
		/// </summary>
		public event Action<EntityBase, EntityState> OnStateChangedEvent;

		private EntityState currentEntityState;

		/// <summary>
		/// What the entity is doing; setting it changes the state as StateChange does.
		/// </summary>
		public EntityState CurrentEntityState
		{
			get { return currentEntityState; }
			set { StateChange(value); }
		}

		/// <summary>
		/// The position of the view: on the map, or in the child node of the parent's view.
		/// </summary>
		private Vector3 position;

		/// <summary>
		/// An entity was made in a town: a new one, or one loaded from the save.
		/// </summary>
		public static event Action<EntityBase> OnEntityCreate;

		/// <summary>
		/// (entity, the whole town is cleared): an entity was removed from its town.
		/// </summary>
		public static event Action<EntityBase, bool> OnEntityDestroy;

		public virtual EntityData EntityData
		{
			get { return entityData; }
		}

		/// <summary>
		/// As a Unity object: true for an entity, false for none.
		/// </summary>
		public static implicit operator bool(EntityBase _entity)
		{
			return !ReferenceEquals(_entity, null);
		}

		/// <summary>
		/// The data the entity was made from, whatever data it shows (EntityData).
		/// </summary>
		public EntityData EntityDataActual
		{
			get { return entityData; }
		}

		/// <summary>
		/// The player whose town holds the entity.
		/// </summary>
		public Player Player { get; internal set; }

		public EntitiesController Controller { get; internal set; }

		/// <summary>
		/// The entity's number in its player's town, kept in the save.
		/// </summary>
		public ushort ID { get; internal set; }

		private EntityBase parent;

		/// <summary>
		/// The entity whose view holds this entity's view (an animal's yard); null on the map. A view
		/// shown moves there, keeping its place in the world.
		/// </summary>
		public EntityBase Parent
		{
			get { return parent; }
			set
			{
				parent = value;
				if (ViewObject == null)
					return;
				ViewObject.Transform.SetParent(ParentNode, true);
				position = ViewObject.Transform.localPosition;
			}
		}

		/// <summary>
		/// One of the entities every town starts with (EntitiesController's defaults), under the id
		/// the map gives it.
		/// </summary>
		public bool IsDefault { get; internal set; }

		/// <summary>
		/// Where and what the map makes this default entity; null for an entity the player made,
		/// or a default one the map no longer places.
		/// </summary>
		public EntityDefaults Defaults
		{
			get { return IsDefault ? EntitiesController.GetDefaults(ID) : null; }
		}

		/// <summary>
		/// An entity for a while only (a mower on an area being cleared): its town does not save it.
		/// </summary>
		public bool IsTemporary { get; protected set; }

		/// <summary>
		/// The name of its data; a storage's building bears the tag of the storage's name.
		/// </summary>
		public override string name
		{
			get { return EntityData.name; }
		}

		/// <summary>
		/// The entity's view on the map; null while the map does not show it. A subclass that sets it
		/// to null leaves the old view to itself (a tent that plays out and goes).
		/// </summary>
		public EntityView ViewObject { get; protected set; }

		/// <summary>
		/// The object of the entity's view on the map; null while the map does not show it.
		/// </summary>
		public GameObject ViewGameObject
		{
			get { return ViewObject != null ? ViewObject.gameObject : null; }
		}

		public Transform ViewObjectTransform
		{
			get { return ViewObject != null ? ViewObject.Transform : null; }
		}

		public Transform BubbleNode
		{
			get { return ViewObject != null ? ViewObject.BubbleNode : null; }
		}

		public Vector3 ViewObjectPosition
		{
			get { return position; }
			set
			{
				position = value;
				if (ViewObject != null)
					ViewObject.Transform.localPosition = value;
			}
		}

		public Vector3 ViewObjectWorldPosition
		{
			get
			{
				if (ViewObject != null)
					return ViewObject.Transform.position;
				Transform node = ParentNode;
				return node != null ? node.TransformPoint(position) : position;
			}
			set
			{
				if (ViewObject != null)
				{
					ViewObject.Transform.position = value;
					position = ViewObject.Transform.localPosition;
					return;
				}
				Transform node = ParentNode;
				position = node != null ? node.InverseTransformPoint(value) : value;
			}
		}

		/// <summary>
		/// Where the entity's view goes: the child node of its parent's view, or the map.
		/// </summary>
		private Transform ParentNode
		{
			get { return Parent != null && Parent.ViewObject != null ? Parent.ViewObject.ChildNode : null; }
		}

		/// <summary>
		/// A new entity of the behaviour that _data names, its fields filled from the data's
		/// BehaviourSettings, with a data object for each component the behaviour requires.
		/// </summary>
		public static EntityBase Create(EntityData _data)
		{
			var entity = (EntityBase) Activator.CreateInstance(_data.GetBehaviour());
			if (!string.IsNullOrEmpty(_data.BehaviourSettings))
				JsonUtility.FromJsonOverwrite(_data.BehaviourSettings, entity);
			entity.entityData = _data;
			List<Type> types = RequiredComponents(entity.GetType());
			// The database components its category's entities carry, besides.
			EntityDatabase.CategorySettings category = EntityDatabase.instance.categorySettings.Find(_c => _c.category == _data.Category);
			if (category != null)
				foreach (UnityEngine.ScriptableObject component in category.Components)
					if (component is iComponent && !types.Contains(component.GetType()))
						types.Add(component.GetType());
			foreach (Type type in types)
				entity.components.Add(_data.Owner.RequestComponent(type).MakeData(entity));
			return entity;
		}

		/// <summary>
		/// A new entity in the town of _controller (the current player's by default), under _id or
		/// the next free id, made ready and, in a town already started, started.
		/// </summary>
		public static EntityBase Create(EntityData _data, Vector3 _position, ushort? _id = null, EntitiesController _controller = null)
		{
			if (_controller == null)
				_controller = Player.Current.Entities;

			EntityBase entity = Create(_data);
			entity.position = _position;
			_controller.Add(entity, _id);
			entity.Init();
			if (_controller.Started)
				entity.Start();
			OnEntityCreate.Execute(entity);
			return entity;
		}

		private static List<Type> RequiredComponents(Type _behaviour)
		{
			var types = new List<Type>();
			foreach (RequireComponent require in _behaviour.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type type in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
					if (type != null && !types.Contains(type))
						types.Add(type);
			return types;
		}

		/// <summary>
		/// The entity's data object of type T; null when no required component has it.
		/// </summary>
		public T GetData<T>() where T : class, iComponentData
		{
			foreach (iComponentData data in components)
			{
				var found = data as T;
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// The component of type T on the root of the entity's view; null while the map does not
		/// show it.
		/// </summary>
		public T GetViewComponent<T>() where T : Component
		{
			return ViewObject != null ? ViewObject.GetComponent<T>() : null;
		}

		/// <summary>
		/// The component of type T in the entity's view; null while the map does not show it.
		/// </summary>
		public T GetViewComponentInChildren<T>() where T : Component
		{
			return ViewObject != null ? ViewObject.GetComponentInChildren<T>() : null;
		}

		/// <summary>
		/// Moves the entity to _state, as its OnStateChanged settles it, and raises OnStateChangedEvent.
		/// </summary>
		public void StateChange(EntityState _state)
		{
			currentEntityState = OnStateChanged(_state);
			OnAfterStateChanged(currentEntityState);
			OnStateChangedEvent.Execute(this, currentEntityState);
		}

		/// <summary>
		/// Called before the state changes (CurrentEntityState is still the old one): returns the
		/// state to take in place of _newState.
		/// </summary>
		protected virtual EntityState OnStateChanged(EntityState _newState)
		{
			return _newState;
		}

		protected virtual void OnAfterStateChanged(EntityState _newState)
		{
		}

		public T GetSettings<T>() where T : class, iComponentSettings
		{
			return EntityData.GetSettings<T>();
		}

		/// <summary>
		/// Called once the entity is made, before a saved entity reads its own data: the place to take
		/// its data objects.
		/// </summary>
		protected virtual void Init()
		{
		}

		/// <summary>
		/// Called when the town starts, after every entity is loaded, or on a new entity of a
		/// started town.
		/// </summary>
		public virtual void Start()
		{
		}

		/// <summary>
		/// Called after every entity of the town is loaded, with the entity's saved data: the place
		/// to join the entities it names.
		/// </summary>
		public virtual void AfterDeserialize(JsonObject _data)
		{
		}

		/// <summary>
		/// Called on a new entity that a building site has just turned into.
		/// </summary>
		public virtual void OnBuilt()
		{
		}

		/// <summary>
		/// Loads a saved entity: its components' data, then, made ready (Init), its own.
		/// </summary>
		internal void Load(JsonObject _data)
		{
			JSONData = _data;
			JsonObject saved = JSONHelper.Get(_data, "c", (JsonObject) null);
			foreach (iComponentData data in components)
			{
				JsonObject part = JSONHelper.Get(saved, data.NameShort(), (JsonObject) null);
				if (part != null)
					data.Deserialize(part);
			}
			position = new Vector3(JSONHelper.Get(_data, "x", 0f), 0f, JSONHelper.Get(_data, "z", 0f));
			Init();
			Deserialize(_data);
			// A loaded entity is made in its town as a new one is (a tourist's targets gather so).
			OnEntityCreate.Execute(this);
		}

		/// <summary>
		/// The data the entity was loaded from; null for a new one.
		/// </summary>
		protected JsonObject JSONData;

		/// <summary>
		/// Null leaves the entity out of the save.
		/// </summary>
		public virtual JsonObject Serialize()
		{
			var data = new JsonObject();
			data["eid"] = EntityData.id;
			data["id"] = ID;
			data["x"] = position.x;
			data["z"] = position.z;

			var saved = new JsonObject();
			foreach (iComponentData component in components)
			{
				JsonObject part = component.Serialize();
				if (part != null)
					saved[component.NameShort()] = part;
			}
			if (saved.Count > 0)
				data["c"] = saved;
			return data;
		}

		public virtual void Deserialize(JsonObject _data)
		{
		}

		/// <summary>
		/// The object of the view: an instance of the prefab of _entity (normally the entity's data) at
		/// the entity's place, so that its parts wake where they stand.
		/// </summary>
		protected virtual GameObject ViewObjectInstantiate(EntityData _entity)
		{
			return _entity.prefab != null ? UnityEngine.Object.Instantiate(_entity.prefab, position, Quaternion.identity) : new GameObject(_entity.name);
		}

		public EntityView ViewObjectCreate()
		{
			return ViewObjectCreate(EntityData, position);
		}

		public EntityView ViewObjectCreate(Vector3 _position)
		{
			return ViewObjectCreate(EntityData, _position);
		}

		/// <summary>
		/// Shows the entity in the look of _entity (a builder in its building's).
		/// </summary>
		public EntityView ViewObjectCreate(EntityData _entity)
		{
			return ViewObjectCreate(_entity, position);
		}

		/// <summary>
		/// Shows the entity at _position: makes its view, in place of the one it had; the view's
		/// scripts and the entity's components take it up, then it is active. Null when the entity has no view to show.
		/// </summary>
		private EntityView ViewObjectCreate(EntityData _entity, Vector3 _position)
		{
			if (OnThisVisibilityConfirm != null)
				foreach (Func<EntityBase, bool> confirm in OnThisVisibilityConfirm.GetInvocationList())
					if (!confirm(this))
						return null;

			ViewObjectDestroy();

			GameObject view = ViewObjectInstantiate(_entity);
			if (view == null)
				return null;

			view.name = EntityData.name;
			if (ParentNode != null)
				view.transform.SetParent(ParentNode, false);

			ViewObject = view.GetComponent<EntityView>();
			if (ViewObject == null)
				ViewObject = view.AddComponent<EntityView>();
			ViewObject.Init(this);
			ViewObjectPosition = _position;

			foreach (IEntityView part in view.GetComponentsInChildren<IEntityView>(true))
				part.Init(this, EntityData);
			foreach (iComponentData data in components)
				data.OnViewEnable(ViewObject);
			// A view made inactive (a building site's root) comes alive once it is taken up.
			view.SetActive(true);
			OnViewEnable();
			OnThisEntityVisibility.Execute(ViewObject, true);
			return ViewObject;
		}

		/// <summary>
		/// Takes the entity's view off the map.
		/// </summary>
		public void ViewObjectDestroy()
		{
			EntityView view = ViewObject;
			if (ReferenceEquals(view, null))
				return;

			foreach (iComponentData data in components)
				data.OnViewDisable();
			// The entity's own OnViewDisable still sees its view, as a script's OnDisable does.
			OnViewDisable();
			ViewObject = null;
			OnThisEntityVisibility.Execute(view, false);
			if (view != null)
				UnityEngine.Object.Destroy(view.gameObject);
		}

		/// <summary>
		/// Called when the entity's view is made, after its components took it up.
		/// </summary>
		protected virtual void OnViewEnable()
		{
		}

		protected virtual void OnViewDisable()
		{
		}

		/// <summary>
		/// Removes the entity from its town; _isClearing when the whole town is cleared, which
		/// keeps the town's list as it is.
		/// </summary>
		public virtual void Destroy(bool _isClearing = false, bool _removeViewObject = true)
		{
			if (_removeViewObject)
				ViewObjectDestroy();
			// The data objects stay listed: the view, destroyed at the end of the frame, still unhooks from them.
			foreach (iComponentData data in components)
				data.Destroy();
			if (!_isClearing && Controller != null)
				Controller.Remove(this);
			OnEntityDestroy.Execute(this, _isClearing);
		}
	}
}
