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
		/// The player's entities made from _data.
		/// </summary>
		public List<EntityBase> GetEntities(EntityData _data)
		{
			return entities.FindAll(_e => _e.EntityData == _data);
		}

		public override void BeforeDeserialize()
		{
			entities.Clear();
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

			var data = new JsonObject();
			data["e"] = list;
			return data;
		}

		public override void Deserialize(JsonObject _data)
		{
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
				entity.Deserialize(entityData);
				entities.Add(entity);
			}
		}
	}
}
