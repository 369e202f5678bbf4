using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// The entities of a player's town: a part of the player, saved with it, each entity under the
	/// id of its data.
	/// </summary>
	public class EntitiesController : PlayerStored
	{
		public const string NameShort = "ent";

		/// <summary>
		/// A town's entities were loaded and started.
		/// </summary>
		public static event Action<EntitiesController> OnLoaded;

		private readonly List<EntityBase> entities = new List<EntityBase>();

		/// <summary>
		/// The entities the player keeps packed in the storage, off the map.
		/// </summary>
		private readonly List<EntityData> storage = new List<EntityData>();

		/// <summary>
		/// Whether the town has started: its entities loaded, joined and started.
		/// </summary>
		internal bool Started { get; private set; }

		private ushort maxID;

		/// <summary>
		/// The entities each town starts with (the map's rubbish, its broken buildings).
		/// </summary>
		[SerializeField]
		private List<EntityDefaults> defaultEntities = new List<EntityDefaults>();

		/// <summary>
		/// The default entities of the map, as the last town made took them.
		/// </summary>
		private static List<EntityDefaults> defaults = new List<EntityDefaults>();

		/// <summary>
		/// The ids of the default entities that the player removed (rubbish cleared): they are not
		/// made again.
		/// </summary>
		private readonly List<ushort> removedDefaults = new List<ushort>();

		private void Awake()
		{
			defaults = defaultEntities;
		}

		/// <summary>
		/// The default entity with that id; null when none has it.
		/// </summary>
		public static EntityDefaults GetDefaults(ushort _id)
		{
			return defaults.Find(_d => _d.ID == _id);
		}

		/// <summary>
		/// Where the map places the default entity with that id; null when none has it.
		/// </summary>
		public static Vector3? GetDefaultPosition(ushort _id)
		{
			EntityDefaults found = GetDefaults(_id);
			return found != null ? found.Position : (Vector3?) null;
		}

		/// <summary>
		/// Raises the next free id above every entity's and every default entity's.
		/// </summary>
		public void RecalculateMaxID()
		{
			maxID = MaxDefaultID;
			foreach (EntityBase entity in entities)
				maxID = Math.Max(maxID, entity.ID);
		}

		/// <summary>
		/// The highest id of the default entities.
		/// </summary>
		public static ushort MaxDefaultID
		{
			get
			{
				ushort max = 0;
				foreach (EntityDefaults entry in defaults)
					max = Math.Max(max, entry.ID);
				return max;
			}
		}

		/// <summary>
		/// Null for an id no entity has.
		/// </summary>
		public EntityBase GetEntityByID(ushort _id)
		{
			return entities.Find(_e => _e.ID == _id);
		}

		/// <summary>
		/// Takes _entity into the town, under _id or the next free id.
		/// </summary>
		internal void Add(EntityBase _entity, ushort? _id)
		{
			_entity.Controller = this;
			_entity.Player = Player;
			_entity.ID = _id ?? (ushort) (maxID + 1);
			maxID = Math.Max(maxID, _entity.ID);
			entities.Add(_entity);
		}

		public void Remove(EntityBase _entity)
		{
			if (entities.Remove(_entity))
			{
				if (_entity.IsDefault && !removedDefaults.Contains(_entity.ID))
					removedDefaults.Add(_entity.ID);
				Player.Save();
			}
		}

		private void Update()
		{
			// The database's components run their entities' data.
			if (EntityDatabase.instance != null)
				EntityDatabase.instance.UpdateComponents();
		}

		/// <summary>
		/// The first of the player's entities with that name.
		/// </summary>
		public EntityBase GetEntity(string _name)
		{
			return entities.Find(_e => _e.name == _name);
		}

		/// <summary>
		/// The first of the player's entities made from _data.
		/// </summary>
		public EntityBase GetEntity(EntityData _data)
		{
			return entities.Find(_e => _e.EntityDataActual == _data);
		}

		/// <summary>
		/// The first of the player's entities that meets _condition.
		/// </summary>
		public EntityBase GetEntity(Predicate<EntityBase> _condition)
		{
			return entities.Find(_condition);
		}

		/// <summary>
		/// The first of the player's entities of that behaviour.
		/// </summary>
		public T GetEntity<T>() where T : EntityBase
		{
			return (T) entities.Find(_e => _e is T);
		}

		/// <summary>
		/// The player's entities that are a T (a behaviour or an interface).
		/// </summary>
		public List<T> GetEntities<T>()
		{
			var found = new List<T>();
			foreach (EntityBase entity in entities)
				if (entity is T)
					found.Add((T) (object) entity);
			return found;
		}

		/// <summary>
		/// The player's entities made from _data.
		/// </summary>
		public List<EntityBase> GetEntities(EntityData _data)
		{
			return entities.FindAll(_e => _e.EntityData == _data);
		}

		/// <summary>
		/// The player's entities of that category.
		/// </summary>
		public List<EntityBase> GetEntities(EntityCategory _category)
		{
			return entities.FindAll(_e => _e.EntityData.Category == _category);
		}

		/// <summary>
		/// The player's entities made from the data with that id.
		/// </summary>
		public List<EntityBase> GetEntities(int _id)
		{
			return entities.FindAll(_e => _e.EntityData.id == _id);
		}

		/// <summary>
		/// Which of the player's entities of its data this one is: 1 for the first, 0 for none.
		/// </summary>
		public int GetEntityNo(EntityBase _entity)
		{
			return GetEntities(_entity.EntityData).IndexOf(_entity) + 1;
		}

		/// <summary>
		/// The entities in the storage made from the data with that id, one entry each.
		/// </summary>
		public List<EntityData> GetEntitiesInStorage(int _id)
		{
			return storage.FindAll(_e => _e.id == _id);
		}

		public List<EntityData> GetEntitiesInStorage(Func<EntityData, bool> _filter)
		{
			return storage.FindAll(_e => _filter(_e));
		}

		/// <summary>
		/// Packs _entity into the storage: it leaves the map, and its data waits in the storage to be
		/// placed again. With _checkStoreable, an entity whose map object is not Storeable is
		/// refused (false).
		/// </summary>
		public bool AddEntityInStorage(EntityBase _entity, bool _checkStoreable)
		{
			if (_entity == null || !entities.Contains(_entity))
				return false;
			ComponentMapObjectData map = _entity.GetData<ComponentMapObjectData>();
			if (_checkStoreable && (map == null || !map.Storeable))
				return false;
			storage.Add(_entity.EntityData);
			_entity.Destroy();
			return true;
		}

		/// <summary>
		/// Whether the edit mode shows the foundations of the town's buildings; it stays on until
		/// set off, though HideFoundations hides them.
		/// </summary>
		public bool FoundationsOn { get; set; }

		/// <summary>
		/// Turns the edit mode on: shows the foundation of each of the town's entities on the map
		/// but _except (the one being placed).
		/// </summary>
		public void ShowFoundations(EntityBase _except)
		{
			FoundationsOn = true;
			foreach (EntityBase entity in entities)
			{
				ComponentMapObjectData map = entity.GetData<ComponentMapObjectData>();
				if (map != null && map.mapObject != null)
					map.mapObject.ShowFoundation(entity != _except);
			}
		}

		/// <summary>
		/// Hides the foundations of the town's entities.
		/// </summary>
		public void HideFoundations()
		{
			foreach (EntityBase entity in entities)
			{
				ComponentMapObjectData map = entity.GetData<ComponentMapObjectData>();
				if (map != null && map.mapObject != null)
					map.mapObject.ShowFoundation(false);
			}
		}

		/// <summary>
		/// Takes one entity made from _data out of the storage; false when there is none.
		/// </summary>
		public bool RemoveEntityFromStorage(EntityData _data)
		{
			if (!storage.Remove(_data))
				return false;
			Player.Save();
			return true;
		}

		public override void BeforeDeserialize()
		{
			foreach (EntityBase entity in entities)
				entity.Destroy(true);
			entities.Clear();
			storage.Clear();
			removedDefaults.Clear();
			maxID = 0;
			Started = false;
		}

		public override JsonObject Serialize()
		{
			var list = new JsonArray();
			foreach (EntityBase entity in entities)
			{
				if (entity.IsTemporary)
					continue;
				JsonObject entityData = entity.Serialize();
				if (entityData != null)
					list.Add(entityData);
			}

			var stored = new JsonArray();
			foreach (EntityData entityData in storage)
				stored.Add(entityData.id);

			var data = new JsonObject();
			data["e"] = list;
			data["s"] = stored;
			if (removedDefaults.Count > 0)
				data["rd"] = new JsonArray(removedDefaults.ConvertAll(_id => (object) _id));
			return data;
		}

		public override void Deserialize(JsonObject _data)
		{
			// Loaded into a started town (an old profile's conversion), it starts the town afresh.
			if (Started)
				BeforeDeserialize();
			JsonArray stored = JSONHelper.Get(_data, "s", (JsonArray) null);
			if (stored != null)
				foreach (object id in stored)
				{
					EntityData data = EntityDatabase.instance[id.Cast(0)];
					if (data != null)
						storage.Add(data);
				}

			foreach (object id in JSONHelper.Get(_data, "rd", new JsonArray()))
				removedDefaults.Add(id.Cast((ushort) 0));

			var list = JSONHelper.Get(_data, "e", new JsonArray());
			var loaded = new List<KeyValuePair<EntityBase, JsonObject>>();
			foreach (JsonObject entityData in list)
			{
				// A default entity saved short: its id ("eID") and its own state, the rest from the
				// defaults.
				if (entityData.ContainsKey("eID"))
				{
					EntityDefaults entry = GetDefaults(JSONHelper.Get(entityData, "eID", (ushort) 0));
					if (entry != null && entry.Entity != null && GetEntityByID(entry.ID) == null)
						loaded.Add(new KeyValuePair<EntityBase, JsonObject>(AddDefault(entry, entityData), entityData));
					continue;
				}

				// An entity whose data is gone from the database is dropped.
				EntityData data = EntityDatabase.instance[JSONHelper.Get(entityData, "eid", 0)];
				if (data == null)
					continue;

				EntityBase entity = EntityBase.Create(data);
				ushort id = JSONHelper.Get(entityData, "id", (ushort) 0);
				Add(entity, id > 0 ? id : (ushort?) null);
				EntityDefaults defaultEntry = GetDefaults(entity.ID);
				entity.IsDefault = defaultEntry != null && defaultEntry.Entity == data;
				entity.Load(entityData);
				loaded.Add(new KeyValuePair<EntityBase, JsonObject>(entity, entityData));
			}

			// The default entities not saved stand where the map places them, unless removed.
			foreach (EntityDefaults entry in defaults)
			{
				if (entry.Entity == null || removedDefaults.Contains(entry.ID) || GetEntityByID(entry.ID) != null)
					continue;
				var placed = new JsonObject { { "x", entry.Position.x }, { "z", entry.Position.z } };
				loaded.Add(new KeyValuePair<EntityBase, JsonObject>(AddDefault(entry, placed), placed));
			}
			RecalculateMaxID();

			// Joined once all are loaded, then started; entities made while starting start at once.
			foreach (KeyValuePair<EntityBase, JsonObject> pair in loaded)
				pair.Key.AfterDeserialize(pair.Value);
			Started = true;
			foreach (EntityBase entity in entities.ToArray())
				entity.Start();
			if (enabled)
				Show();
			OnLoaded.Execute(this);
		}

		/// <summary>
		/// Makes the default entity _entry under its id, at its place unless _data says another,
		/// and loads its state from _data.
		/// </summary>
		private EntityBase AddDefault(EntityDefaults _entry, JsonObject _data)
		{
			EntityBase entity = EntityBase.Create(_entry.Entity);
			Add(entity, _entry.ID);
			entity.IsDefault = true;
			if (!_data.ContainsKey("x"))
			{
				_data["x"] = _entry.Position.x;
				_data["z"] = _entry.Position.z;
			}
			entity.Load(_data);
			return entity;
		}

		/// <summary>
		/// Shows the town on the map: the view of each entity on it (the others show in their
		/// parents' views).
		/// </summary>
		internal void Show()
		{
			foreach (EntityBase entity in entities.ToArray())
				if (entity.Parent == null && entity.ViewObject == null)
					entity.ViewObjectCreate();
		}

		private void OnEnable()
		{
			if (Started)
				Show();
		}

		/// <summary>
		/// The player's object gone (a new start), its town's entities go with it: they stop hearing
		/// the game's events.
		/// </summary>
		private void OnDestroy()
		{
			foreach (EntityBase entity in entities.ToArray())
				entity.Destroy(true);
			entities.Clear();
		}

		/// <summary>
		/// A hidden town leaves the map to the town shown instead.
		/// </summary>
		private void OnDisable()
		{
			foreach (EntityBase entity in entities)
				entity.ViewObjectDestroy();
		}
	}
}
