using System;
using System.Collections.Generic;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// The entities of a player's town: a part of the player, saved with it, each entity under the
	/// id of its data.
	/// </summary>
	public class EntitiesController : PlayerStored
	{
		public const string NameShort = "ent";

		private readonly List<EntityBase> entities = new List<EntityBase>();

		/// <summary>
		/// The entities the player keeps packed in the storage, off the map.
		/// </summary>
		private readonly List<EntityData> storage = new List<EntityData>();

		/// <summary>
		/// The first of the player's entities with that name.
		/// </summary>
		public EntityBase GetEntity(string _name)
		{
			return entities.Find(_e => _e.name == _name);
		}

		/// <summary>
		/// The first of the player's entities of that behaviour.
		/// </summary>
		public T GetEntity<T>() where T : EntityBase
		{
			return (T) entities.Find(_e => _e is T);
		}

		/// <summary>
		/// The player's entities made from _data.
		/// </summary>
		public List<EntityBase> GetEntities(EntityData _data)
		{
			return entities.FindAll(_e => _e.EntityData == _data);
		}

		/// <summary>
		/// The player's entities made from the data with that id.
		/// </summary>
		public List<EntityBase> GetEntities(int _id)
		{
			return entities.FindAll(_e => _e.EntityData.id == _id);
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
			entities.Clear();
			storage.Clear();
		}

		public override JsonObject Serialize()
		{
			var list = new JsonArray();
			foreach (EntityBase entity in entities)
			{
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
			return data;
		}

		public override void Deserialize(JsonObject _data)
		{
			JsonArray stored = JSONHelper.Get(_data, "s", (JsonArray) null);
			if (stored != null)
				foreach (object id in stored)
				{
					EntityData data = EntityDatabase.instance[id.Cast(0)];
					if (data != null)
						storage.Add(data);
				}

			JsonArray list = JSONHelper.Get(_data, "e", (JsonArray) null);
			if (list == null)
				return;

			foreach (JsonObject entityData in list)
			{
				// An entity whose data is gone from the database is dropped.
				EntityData data = EntityDatabase.instance[JSONHelper.Get(entityData, "eid", 0)];
				if (data == null)
					continue;

				EntityBase entity = EntityBase.Create(data);
				entity.Player = Player;
				entity.Deserialize(entityData);
				entities.Add(entity);
			}
		}
	}
}
