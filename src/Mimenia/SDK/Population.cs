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

		public int Value
		{
			get { return value; }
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
