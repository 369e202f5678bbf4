using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK
{
	/// <summary>
	/// How many people live in a player's town: a part of the player, saved with it.
	/// </summary>
	public class Population : PlayerStored
	{
		public const string NameShort = "pop";

		[SerializeField]
		private int value;

		/// <summary>
		/// The people of the town's buildings that stand (a house's filter value "people"), beside those the save keeps.
		/// </summary>
		public int Value
		{
			get
			{
				int people = value;
				foreach (EntityBase entity in Player.Entities.GetEntities<EntityBase>())
					if (!(entity is EntityBuilder))
						people += entity.EntityData.GetValue("people", 0);
				return people;
			}
		}

		public override JsonObject Serialize()
		{
			var data = new JsonObject();
			data["v"] = value;
			return data;
		}

		public override void Deserialize(JsonObject _data)
		{
			value = JSONHelper.Get(_data, "v", 0);
		}
	}
}
