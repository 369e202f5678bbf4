using System;
using Pathfinding;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Standing on the map: each entity's view is a MapObject with a footprint, taken cells, taps,
	/// selection and dragging.
	/// </summary>
	public class ComponentMapObject : ComponentBase<ComponentMapObjectSettings, ComponentMapObjectData>
	{
		public override string NameShort()
		{
			return "MAP";
		}

		public override string NameFull()
		{
			return "Map object";
		}

		/// <summary>
		/// The footprint of _entity around its place (rounded up to whole cells with _ceiled); null
		/// when it does not stand on the map.
		/// </summary>
		public static Bounds? GetBounds(EntityBase _entity, bool _ceiled)
		{
			var data = _entity.GetData<ComponentMapObjectData>();
			if (data == null)
				return null;
			Vector3 size = data.MapSize;
			if (_ceiled)
				size = new Vector3(Mathf.Ceil(size.x), size.y, Mathf.Ceil(size.z));
			return new Bounds(_entity.ViewObjectWorldPosition, size);
		}
	}

	public class ComponentMapObjectSettings : ComponentSettingsBase
	{
		/// <summary>
		/// The footprint in cells on x and z, and the height; zero leaves it to the view's MapObject.
		/// </summary>
		public Vector3 Size;

		/// <summary>
		/// The size the view takes in the world (x and z in cells, and the height), for what stands
		/// over it; zero where it is no larger than the footprint.
		/// </summary>
		public Vector3 WorldSize;

		/// <summary>
		/// The height of the tent over it while it is being built.
		/// </summary>
		public float TentHeight;

		public MapObject.Type ObjectType;

		/// <summary>
		/// The window that a tap selecting it opens on its entity; none when null.
		/// </summary>
		public TypeSerialized Window;

		public MapObject.AreaMethod AreaMethod;

		/// <summary>
		/// Whether the player may pack it into the storage, off the map.
		/// </summary>
		public bool Storeable;

		/// <summary>
		/// Whether it has an entrance: the road to it starts at PreEntrancePosition, the cell in
		/// front of EntrancePosition (both from its centre, unflipped).
		/// </summary>
		public bool SpecifyEntrance;
		public Vector3 EntrancePosition;
		public Vector3 PreEntrancePosition;

		/// <summary>
		/// What a cell under it must be besides free, for its kind: a fence stands only around a
		/// house, in the ring of cells beside it. Null where any free cell will do.
		/// </summary>
		public Func<GraphNode, EntityData, MapObject, bool> GetDragLogic()
		{
			if (ObjectType != MapObject.Type.Fence)
				return null;
			return (_node, _entity, _object) => _node.SafetyZones != null && _node.SafetyZones.Exists(_m =>
				_m.data != null && _m.data.Entity.EntityData.Category == EntityCategory.House);
		}
	}
}
