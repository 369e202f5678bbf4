using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Something of a town that is an entity (EntityBase) and offers more through another interface
	/// (a tourist's target): its number in the town, its data and where its view stands.
	/// </summary>
	public interface IEntity
	{
		ushort ID { get; }

		EntityData EntityData { get; }

		Vector3 ViewObjectWorldPosition { get; }
	}
}
