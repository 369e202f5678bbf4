namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// An object of a player's town (a building, a field, a decoration), made from its EntityData
	/// and kept by the player's EntitiesController. Its behaviour is the subclass that the data
	/// names (EntityData.GetBehaviour); subclasses save their own state beside the base's.
	/// </summary>
	public class EntityBase
	{
		public EntityData EntityData { get; private set; }

		/// <summary>
		/// The player whose town holds the entity.
		/// </summary>
		public Player Player { get; internal set; }

		/// <summary>
		/// The name of its data; a storage's building bears the tag of the storage's name.
		/// </summary>
		public string name
		{
			get { return EntityData.name; }
		}

		/// <summary>
		/// The object of the entity's view on the map; null while the map does not show it.
		/// </summary>
		public UnityEngine.GameObject ViewGameObject { get; protected set; }

		/// <summary>
		/// A new entity of the behaviour that _data names.
		/// </summary>
		public static EntityBase Create(EntityData _data)
		{
			var entity = (EntityBase) System.Activator.CreateInstance(_data.GetBehaviour());
			entity.EntityData = _data;
			return entity;
		}

		/// <summary>
		/// Null leaves the entity out of the save.
		/// </summary>
		public virtual JsonObject Serialize()
		{
			var data = new JsonObject();
			data["eid"] = EntityData.id;
			return data;
		}

		public virtual void Deserialize(JsonObject _data)
		{
		}
	}
}
