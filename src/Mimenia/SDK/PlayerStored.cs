using System.Reflection;
using UnityEngine;

namespace Mimenia.SDK
{
	/// <summary>
	/// A part of a player that is saved: a component on the player's object, kept in the save
	/// under its short name. A part names itself with the constants NameShort and NameFull.
	/// </summary>
	public abstract class PlayerStored : MonoBehaviour
	{
		private Player player;

		public Player Player
		{
			get
			{
				if (player == null)
					player = GetComponent<Player>();
				return player;
			}
		}

		public virtual string GetNameShort()
		{
			return GetConstant("NameShort");
		}

		public virtual string GetNameFull()
		{
			return GetConstant("NameFull");
		}

		/// <summary>
		/// Whether the part is written now: not while its farm is hidden (SetEnabled), as the scene
		/// then shows another farm; the save keeps what the part wrote last.
		/// </summary>
		public virtual bool CanSave()
		{
			return enabled;
		}

		/// <summary>
		/// Called on every part before any part deserializes, to drop the state of the player
		/// loaded before.
		/// </summary>
		public virtual void BeforeDeserialize()
		{
		}

		/// <summary>
		/// Null writes nothing for the part.
		/// </summary>
		public abstract JsonObject Serialize();

		/// <summary>
		/// Null for a new profile, or a save without this part.
		/// </summary>
		public abstract void Deserialize(JsonObject _data);

		private string GetConstant(string _name)
		{
			FieldInfo field = GetType().GetField(_name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
			return field != null ? (string) field.GetValue(null) : GetType().Name;
		}
	}
}
