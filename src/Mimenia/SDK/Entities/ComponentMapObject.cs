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
	}
}
