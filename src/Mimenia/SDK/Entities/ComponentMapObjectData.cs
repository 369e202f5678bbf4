using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// An entity on the map: its view's MapObject, its footprint and mirroring (saved), whether it
	/// may be tapped (the strongest vote of its sources) and moved, and what a tap on it does.
	/// </summary>
	[Serializable]
	[RequireComponent(typeof(MapObject))]
	public class ComponentMapObjectData : ComponentDataBase<ComponentMapObject, ComponentMapObjectSettings>
	{
		/// <summary>
		/// Asked in turn when the object is tapped, with true when the entity is the current player's
		/// own (not a friend's); the first that answers true has handled the tap, and the object is
		/// not selected.
		/// </summary>
		public event Func<bool, bool> OnSelectFirst;

		/// <summary>
		/// The view's MapObject while the entity is shown; null otherwise.
		/// </summary>
		public MapObject mapObject;

		public bool IsDraggable = true;

		/// <summary>
		/// Moves about on its own (a walking unit): the map files it in no cell.
		/// </summary>
		public bool IsDynamic;

		/// <summary>
		/// A footprint that stands in for the settings' (a building site's, as big as its building).
		/// </summary>
		public Vector3 CustomMapSize;

		/// <summary>
		/// Asked for each cell under the object where it is put down, with the entity it shows;
		/// false keeps it from standing there. Null: any free cell.
		/// </summary>
		public Func<GraphNode, EntityData, MapObject, bool> IsNodeAvailable;

		public MapObject.Type ObjectType;

		/// <summary>
		/// Whether the player may pack the entity into the storage, as its settings say.
		/// </summary>
		public bool Storeable
		{
			get { return Settings != null && Settings.Storeable; }
		}

		public MapObject.AreaMethod AreaMethod;

		private bool isFlipped;

		private readonly Dictionary<object, KeyValuePair<int, bool>> clickableVotes = new Dictionary<object, KeyValuePair<int, bool>>();

		/// <summary>
		/// The footprint on x and z (swapped while mirrored) and the height.
		/// </summary>
		public Vector3 MapSize
		{
			get
			{
				Vector3 size = CustomMapSize != Vector3.zero ? CustomMapSize : Settings != null ? Settings.Size : Vector3.zero;
				if (size == Vector3.zero && mapObject != null)
					return mapObject.ViewSize;
				return isFlipped ? new Vector3(size.z, size.y, size.x) : size;
			}
		}

		/// <summary>
		/// Where the entrance _offset (from the centre, unflipped) of an object at _position lies.
		/// </summary>
		public static Vector3 EntrancePosition(Vector3 _position, Vector3 _offset, bool _isFlipped)
		{
			return _position + (_isFlipped ? new Vector3(_offset.z, _offset.y, _offset.x) : _offset);
		}

		/// <summary>
		/// Where the cell in front of the entrance (the settings' PreEntrancePosition) of this
		/// object lies on the map, as it stands and is mirrored now: where someone coming to it
		/// appears. The entity's place when it has no settings.
		/// </summary>
		public Vector3 PreEntrancePosition()
		{
			Vector3 position = Entity.ViewObjectWorldPosition;
			return Settings != null ? EntrancePosition(position, Settings.PreEntrancePosition, IsFlipped) : position;
		}

		public bool IsFlipped
		{
			get { return isFlipped; }
			set
			{
				isFlipped = value;
				if (mapObject != null && mapObject.IsFlipped != value)
					mapObject.IsFlipped = value;
			}
		}

		/// <summary>
		/// The value of the strongest vote (the latest among equals); true with none.
		/// </summary>
		public bool IsClickable
		{
			get
			{
				int best = int.MinValue;
				bool value = true;
				foreach (KeyValuePair<int, bool> vote in clickableVotes.Values)
				{
					if (vote.Key >= best)
					{
						best = vote.Key;
						value = vote.Value;
					}
				}
				return value;
			}
		}

		/// <summary>
		/// _source votes _value with _priority, in place of its earlier vote.
		/// </summary>
		public void IsClickableSet(object _source, bool _value, int _priority = 0)
		{
			clickableVotes.Remove(_source);
			clickableVotes[_source] = new KeyValuePair<int, bool>(_priority, _value);
		}

		public void IsClickableReset(object _source)
		{
			clickableVotes.Remove(_source);
		}

		/// <summary>
		/// A tap that selects the object also brings the camera to it.
		/// </summary>
		public bool FocusOnTap;

		/// <summary>
		/// A tap on the object: OnSelectFirst may handle it; otherwise the object is selected (and
		/// shown by the camera when FocusOnTap) and its settings' Window opens on the entity.
		/// </summary>
		public void OnObjectSelect()
		{
			if (mapObject == null)
				return;
			bool self = Entity.Player.IsCurrent();
			if (OnSelectFirst != null)
			{
				foreach (Func<bool, bool> handler in OnSelectFirst.GetInvocationList())
				{
					if (handler(self))
						return;
				}
			}
			mapObject.Select();
			if (FocusOnTap && GameCamera.instance != null)
				GameCamera.instance.ShowObject(mapObject.transform);
			if (Settings != null && Settings.Window != null && GUI.GUIManager.Instance != null)
				GUI.GUIManager.Instance.GetWindow(Settings.Window).Open(Entity);
		}

		public override void OnViewEnable(EntityView _viewObject)
		{
			base.OnViewEnable(_viewObject);
			mapObject = _viewObject.GetComponentInChildren<MapObject>(true);
			mapObject.data = this;
			mapObject.IsFlipped = isFlipped;
		}

		public override void OnViewDisable()
		{
			if (mapObject != null)
				mapObject.data = null;
			mapObject = null;
			base.OnViewDisable();
		}

		public override JsonObject Serialize()
		{
			if (!isFlipped)
				return null;
			var data = new JsonObject();
			data["f"] = true;
			return data;
		}

		public override void Deserialize(JsonObject _data)
		{
			IsFlipped = JSONHelper.Get(_data, "f", false);
		}
	}
}
