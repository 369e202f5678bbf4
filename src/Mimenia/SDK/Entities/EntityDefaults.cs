using System;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// An entity every town starts with, where the map places it (a rubbish pile, a broken mine):
	/// its data, its id in the town and its place. A default entity that nothing changed is not
	/// saved; the town makes it again from here.
	/// </summary>
	[Serializable]
	public class EntityDefaults
	{
		public ushort ID;

		public EntityData Entity;

		public Vector3 Position;

		/// <summary>
		/// Placed on the map of the game's earlier version too: an old profile that lacks it had
		/// removed it.
		/// </summary>
		public bool IsLegacy;
	}
}
