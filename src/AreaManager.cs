/*
 * Registry of the scene's areas and the default AreaInfoController. In the editor, OnEnable
 * rebuilds the lists from child Area components, splitting blockers from normal areas and filling
 * an array indexed by Area.Index, and border, floor and tag objects are generated under a
 * "borders" child. At runtime the indexer and static helpers turn map indices into areas, clicks
 * on empty ground first select and then activate locked areas, and Apply pushes unlocked states to
 * every area. Its own unlock rules return the per-area custom values unchanged; Controller points
 * to CustomController when one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.Events;

[ExecuteInEditMode]
public class AreaManager : AreaInfoController
{
	#region Поля
	/// <summary>
	/// Highest area index handed out or seen; GetFreeID pre-increments it, so from -1 the first
	/// free ID is 0.
	/// </summary>
	[SerializeField]
	private int maxID = -1;

	[SerializeField]
	private List<Area> allAreas = new List<Area>();

	[SerializeField]
	private List<Area> areas = new List<Area>();

	[SerializeField]
	private Area[] areasOrdered = new Area[0];

	[SerializeField]
	private List<Area> blockers = new List<Area>();

	/// <summary>
	/// Полигоны, которые идут с открытия за всеми друругими.
	/// </summary>
	[NonSerialized]
	public int UnlockedByDefaultCount;

	[NonSerialized]
	public List<Area> AreasUnlocked = new List<Area>();

	public string[] Groups = new string[] { "Default" };

	private Area selectedArea;
	#endregion

	#region Статические события
	public static Action OnActivate;
	#endregion

	#region Статические поля
	public static AreaManager instance;

	public AreaInfoController CustomController;

	private static AreaInfoController controller;
	#endregion

	#region Статические свойства
	public int MaxID
	{
		get { return this.maxID; }
	}

	public int GetFreeID()
	{
		return ++this.maxID;
	}

	public List<Area> Areas
	{
		get { return this.areas; }
	}

	public List<Area> Blockers
	{
		get { return this.blockers; }
	}

	public List<Area> AllAreas
	{
		get { return this.allAreas; }
	}

	public List<Area> AreasInProgress
	{
		// Builds a new list on every call, taking any area, blockers included, whose unlock timer
		// is running (UnlockFinishTime above zero).
		get { return this.AllAreas.FindAll((x) => x.UnlockFinishTime > 0); }
	}

	public Area this[int _index]
	{
		get
		{
			if (this.areasOrdered.IsInRange(_index))
				return this.areasOrdered[_index];
			return null;
		}
	}

	public static Area GetArea(int _index)
	{
		return instance[_index];
	}

	public static bool GetAvailable(int _index)
	{
		var area = instance[_index];
		return area != null && area.Unlocked && area.Mode == Area.AreaMode.Normal;
	}

	public static bool GetUnlocked(int _index)
	{
		var area = instance[_index];
		// An index with no area counts as unlocked here, whereas GetAvailable treats it as
		// unavailable.
		return area == null || area.Unlocked;
	}

	public static event Action OnAreasApplied;

	public static AreaInfoController Controller
	{
		get
		{
			if (controller == null)
			{
				controller = instance.CustomController ?? instance;
			}

			return controller;
		}

		private set
		{
			controller = value;
		}
	}
	#endregion

	private void Awake()
	{
		// Sets the static instance that every static helper reads, and restarts AreasUnlocked as
		// an empty list with room for every area.
		instance = this;
		this.AreasUnlocked = new List<Area>(this.AllAreas.Count);

		GameCamera.OnEmptyClick += this.OnEmptyClick;

		// Only normal areas are counted, not blockers; AreaInfoByOrder subtracts this count when
		// choosing its step.
		this.UnlockedByDefaultCount = 0;
		foreach (var area in this.Areas)
		{
			if (area.UnlockedByDefault)
				++this.UnlockedByDefaultCount;
		}
		// When a zone unlocks, its borders are removed once all areas they depend on are unlocked.
		Area.OnZoneUnlock += this.DestroyFence;

		Controller = CustomController ?? this;
	}

	private void OnDestroy()
	{
		GameCamera.OnEmptyClick -= this.OnEmptyClick;

		Area.OnTimerBegin -= this.CreateFence;
		Area.OnTimerEnd -= this.DestroyFence;
		Area.OnZoneUnlock -= this.DestroyFence;
	}

	private void CreateFence(Area area)
	{
		GenerateBorder(area);
	}

	private void DestroyFence(Area area)
	{
		DestroyBorder(area);
	}

	#region Функции статуса зон
	public void Apply()
	{
		// Every area and blocker gets its final state before any Area.Apply runs, and
		// OnAreasApplied fires only after all of them.
		foreach (var area in this.Areas)
			area.Set(area.Unlocked || area.UnlockedByDefault);
		foreach (var area in this.Blockers)
			area.Set(area.Unlocked || area.UnlockedByDefault);

		foreach (var area in this.AllAreas)
			area.Apply();

		if (OnAreasApplied != null)
			OnAreasApplied();
	}

	public override string GetAreaUnlockable(Area _area)
	{
		if (Player.Current.level < _area.Level)
		{
			return string.Format(Language.Get("Level_needed"), _area.Level);
		}

		if (!_area.EnabledForOpen)
		{
			return Language.Get("NeighboursFirst");
		}

		return null;
	}

	/// <summary>
	/// Custom values pass through with no fallback, so whatever the area supplies, even an empty
	/// list, is its price.
	/// </summary>
	public override List<Item> GetAreaPrice(Area _area, List<Item> _customPrice)
	{
		return _customPrice;
	}

	public override List<Item> GetAreaReward(Area _area, List<Item> _customReward)
	{
		return _customReward;
	}

	/// <summary>
	/// The area's own time, as the price and reward are its own.
	/// </summary>
	public override int GetAreaUnlockTime(Area _area, int _customTime)
	{
		return _customTime;
	}
	#endregion

	/// <summary>
	/// A first click on an area selects it; clicking the already selected area again raises
	/// OnActivate.
	/// </summary>
	public void Activate(int areaIndex)
	{
		if (this.selectedArea == this[areaIndex])
		{
			if (OnActivate != null)
				OnActivate();
		}
		else
		{
			this.Select(areaIndex);
		}
	}

	private void Select(int areaIndex)
	{
		this.selectedArea = this[areaIndex];
		this.selectedArea.ToggleHighlight(true);
	}

	private void Deselect()
	{
		if (this.selectedArea != null)
		{
			this.selectedArea.ToggleHighlight(false);
			this.selectedArea = null;
		}
	}

	/// <summary>
	/// Handles clicks only for the player that is currently active; the screen point is mapped to a
	/// navigation coordinate and then to an area index.
	/// </summary>
	private void OnEmptyClick()
	{
		if (!Player.Active.IsCurrent())
			return;

		var position = GameCamera.instance.ScreenPointToNavCoord();
		var index = MapSimple.Instance.AreaGet(position);
		var area = this[index];
		// Only locked normal areas can be selected; a click on an unlocked area, a blocker or
		// empty map clears the selection.
		if (area != null && area.Mode == Area.AreaMode.Normal && !area.Unlocked)
		{
			this.Activate(index);
			GUIManager.Instance.OnAreaSelect(area);
		}
		else
			this.Deselect();
	}

	public static Area FindArea(Vector3 _position)
	{
		return instance[MapSimple.Instance.AreaGet(_position)];
	}

	#region Генерация границ зон

	public void RefreshZones()
	{
		this.RefreshZones(null);
	}

	/// <summary>
	/// Runs only outside play mode, so at runtime the lists saved in the scene are used as they
	/// are.
	/// </summary>
	private void RefreshZones(List<Area> _list)
	{
		if (Application.isPlaying)
			return;

		if (_list == null)
			_list = new List<Area>(this.GetComponentsInChildren<Area>(true));

		this.allAreas = _list;

		this.areas = new List<Area>(_list.Count);
		this.blockers = new List<Area>(_list.Count);
		foreach (var area in _list)
		{
			if (area.Mode == Area.AreaMode.Blocker)
				this.blockers.Add(area);
			else
				this.areas.Add(area);
		}

		// maxID only grows here, so removing the area with the highest index does not free that
		// index.
		foreach (var area in _list)
		{
			if (area != null)
				this.maxID = System.Math.Max(this.maxID, area.Index);
		}

		// Sized MaxID + 1 so every index from 0 to MaxID has a slot; indices 0, 2 and 5 give six
		// slots, with 1, 3 and 4 left null.
		this.areasOrdered = new Area[this.MaxID + 1];
		foreach (var area in _list)
		{
			if (area != null)
				this.areasOrdered[area.Index] = area;
		}

		// Neighbours are looked up only after every area is in the lists and the index array.
		foreach (var area in _list)
		{
		   if(area != null)
				area.FindNeighbours();
		}
	}

	/// <summary>
	/// In play mode RefreshZones returns at once, so only AllAreas shrinks and the other lists
	/// still hold the area.
	/// </summary>
	public void Remove(Area _area)
	{
		this.AllAreas.Remove(_area);
		this.RefreshZones(this.AllAreas);
	}

	private void OnEnable()
	{
		this.RefreshZones();
	}

	/// <summary>
	/// With minId = 10, maxID becomes 9, so the next GetFreeID returns 10.
	/// </summary>
	public void ResetIDs(int minId)
	{
		this.maxID = minId - 1;
		foreach (var area in this.AllAreas)
		{
			area.ResetIndex();
		}
	}

	/// <summary>
	/// Создает префабы для границ зоны.
	/// </summary>
	/// <param name="_owner">Зона</param>
	/// <param name="_parent"></param>
	void MakeTag(Area _owner, Transform _parent)
	{
		if (_owner.TagType == null)
			return;

		Vector3 coorMin = _owner.ZoneBorder.min.SetY(0f);
		Vector3 coorMax = _owner.ZoneBorder.max.SetY(0f);

		var tag = GameObject.Instantiate(_owner.TagType.gameObject).GetComponent<ZoneTag>();
		tag.Set(_owner);
		tag.name = _owner.name + "tag";

		// tag.Position holds fractions of the zone's bounds: (0.5, 0.5) puts the tag at the centre
		// on the ground, (0, 0) at the minimum x and z corner.
		tag.transform.position = new Vector3(Mathf.Lerp(coorMin.x, coorMax.x, tag.Position.x),
												0,
												Mathf.Lerp(coorMin.z, coorMax.z, tag.Position.y));
		tag.transform.SetParent(_parent, true);
		var behavior = tag.gameObject.AddComponent<AreaBorder>();
		behavior.Dependencies = new[] {_owner};
		behavior.Mode = AreaBorder.ShowMode.ShowWhenOpenable;
	}

	void MakeFloor(Area _owner, Transform _parent)
	{
		if (_owner.FloorType == null)
			return;
		
		Vector3 coorMin = _owner.ZoneBorder.min.SetY(0f);
		Vector3 coorMax = _owner.ZoneBorder.max.SetY(0f);

		Transform floor = ZoneBorder.DrawFloor(coorMin, coorMax, _owner.FloorType);
		floor.name = _owner.name + "floor";
		floor.SetParent(_parent, true);
		var behavior = floor.gameObject.AddComponent<AreaBorder>();
		behavior.Dependencies = new[] {_owner};
	}
	
	/// <summary>
	/// Создает префабы для стенки между зонами.
	/// </summary>
	/// <param name="_owner">Зона</param>
	/// <param name="_other">Соседняя территория</param>
	/// <param name="_bnd">Рамки</param>
	/// <param name="_borders">Уже созданные стенки</param>
	/// <param name="_parent"></param>
	void MakeBorder(Area _owner, Area _other, Bounds _bnd, Dictionary<DictKey, AreaBorder> _borders, Transform _parent)
	{
		if (_owner.BorderType == null)
			return;

		// A wall already made from the neighbour's side is registered under both orders, so it is
		// not drawn twice.
		if (_borders != null && _borders.ContainsKey(new DictKey(_owner, _other)))
			return;

		Vector3 coorMin = _bnd.min.SetY(0f);
		Vector3 coorMax = _bnd.max.SetY(0f);

		var centre = Vector3.Lerp(coorMin, coorMax, 0.5f);
		coorMin -= centre;
		coorMax -= centre;

		// The wall runs along the longer horizontal axis: bounds 10 wide in x and 1 in z give
		// Side.X.
		var side = (_bnd.size.x > _bnd.size.z ? ZoneBorderElement.Side.X : ZoneBorderElement.Side.Y);

		Transform border = ZoneBorder.DrawLine(coorMin, coorMax, side, _owner.BorderType);
		// Nothing was drawn for this segment, so the empty object is removed and nothing is
		// registered.
		if (border.childCount == 0)
		{
			DestroyImmediate(border.gameObject);
			return;
		}

		border.name = _owner.name + (_other != null ? "|" + _other.name : string.Empty);
		border.SetParent(_parent, false);
		border.position = centre;

		var behavior = border.gameObject.AddComponent<AreaBorder>();
		// Outer edges have no neighbour and depend only on the owner; shared walls depend on both
		// areas, owner first.
		if (_other != null)
		{
			behavior.Dependencies = new Area[2];
			behavior.Dependencies[1] = _other;
		}
		else
		{
			behavior.Dependencies = new Area[1];
		}

		behavior.Dependencies[0] = _owner;

		if (_borders != null)
		{
			_borders.Add(new DictKey(_owner, _other), behavior);
			_borders.Add(new DictKey(_other, _owner), behavior);
		}
	}

	/// <summary>
	/// DictKey - вспомогательный класс для словаря, который хранит информацию о созданных стенах между зонами
	/// </summary>
	private struct DictKey
	{
		/// <summary>
		/// Dictionary lookups use the struct's default field-by-field equality, so (A, B) and (B,
		/// A) are different keys.
		/// </summary>
		public Area Area1;
		public Area Area2;

		public DictKey(Area _key1, Area _key2)
		{
			this.Area1 = _key1;
			this.Area2 = _key2;
		}
	}

	Transform GetBordersObject()
	{
		GameObject obj = Extensions.FindChildGameObject(this.gameObject, "borders");
		if (obj == null)
		{
			obj = new GameObject("borders");
			Transform tr = obj.transform;
			tr.SetParent(this.gameObject.transform, false);
			tr.localPosition = Vector3.zero;
		}
		return obj.transform;
	}

	/// <summary>
	/// Генерация границ зон
	/// </summary>
	public void GenerateBorders()
	{
		// One dictionary is shared across all areas, so each wall between two areas is drawn once.
		var borders = new Dictionary<DictKey, AreaBorder>();

		var bordersParent = Extensions.FindChildGameObject(this.gameObject, "borders");
		if (bordersParent != null)
			DestroyImmediate(bordersParent);

		Transform borderObject = GetBordersObject();

		Area[] areas = this.GetComponentsInChildren<Area>();

		foreach (Area area in areas)
			GenerateBorder(area, borders, areas, borderObject);
	}

	void GenerateBorder(Area _area, Dictionary<DictKey, AreaBorder> _borders, IList<Area> _areas, Transform _parent)
	{
		// Blockers get no walls, floor or tag of their own.
		if (_area.Mode == Area.AreaMode.Blocker)
			return;

		List<Area.NeightbourInfo> neighbours = _area.GetNeighbours(_areas);
		foreach (var neightbourInfo in neighbours)
		{
			MakeBorder(_area, neightbourInfo.Area, neightbourInfo.Bound, _borders, _parent);
		}

		List<Bounds> free = _area.GetFree(neighbours);
		// Free edges pass no dictionary, so they are neither checked against nor registered as
		// shared walls.
		foreach (Bounds b in free)
			MakeBorder(_area, null, b, null, _parent);

		MakeFloor(_area, _parent);

		MakeTag(_area, _parent);
	}

	public void GenerateBorder(Area _area)
	{
		// Forced removal drops every object that depends on this area, walls shared with
		// neighbours included; with no dictionary, the rebuild then draws every neighbour wall
		// from this area's side.
		DestroyBorder(_area, true);

		Transform bordersParent = GetBordersObject();
		var areas = GetComponentsInChildren<Area>();

		GenerateBorder(_area, null, areas, bordersParent);
	}

	public void DestroyBorder(Area _area, bool forced = false)
	{
		Transform parent = GetBordersObject();
		var borders = parent.GetComponentsInChildren<AreaBorder>();
		for (var i = borders.Length - 1; i >= 0; i--)
		{
			if (borders[i].Dependencies.IndexOf(_area) < 0)
				continue;

			if (forced)
				DestroyImmediate(borders[i].gameObject);
			else
			{
				// Without forcing, a border goes only when every area it depends on is missing,
				// unlocked or the area being handled; a wall between unlocked A and locked B stays
				// until B unlocks too.
				var remove = true;
				foreach (var dependency in borders[i].Dependencies)
					remove = remove && (dependency == null || dependency.Unlocked || dependency == _area);

				if (remove)
					DestroyImmediate(borders[i].gameObject);
			}
		}
	}
	#endregion
}
