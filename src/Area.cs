/*
 * Models one rectangular map zone that the player pays to open, and keeps its pathfinding nodes,
 * neighbours and owned entities in step with whether it is unlocked. DoUnlock charges the price
 * through Payment.Pay, then either opens the zone at once or starts a timer stored in
 * UnlockFinishTime, whose setter runs the RWaitForTimer coroutine; SpeedUp or a later DoUnlock
 * call finishes that timer. Set changes the flag and, on its first call, tags the grid nodes with
 * the zone index; Apply then recomputes clickability for the zone and its neighbours and raises
 * OnUnlocked and the static OnGlobalUnlocked. A static entity2area map, filled in Awake, links
 * entity ids to zones, and the static constructor subscribes ReenableEntities so each unlock
 * broadcast updates those entities. Outside play mode, Update snaps size and position to the grid
 * and re-runs OnEnable to reassign indices or rebuild neighbours when the zone moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using Pathfinding;
using UnityEngine;

using Debug = UnityEngine.Debug;

[SelectionBase, ExecuteInEditMode]
public class Area : MonoBehaviour
{
    /// <summary>
    /// Only Normal zones are added to or removed from AreaManager.AreasUnlocked; Frozen makes
    /// ReenableEntities turn off dragging of owned entities; Blocker zones get no neighbours, are
    /// skipped as other zones' neighbours and draw no gizmos.
    /// </summary>
    public enum AreaMode
    {
        Normal,
        Frozen,
        Blocker
    }

    public AreaMode Mode;

    /// <summary>
    /// -1 means unassigned; the Index getter and OnEnable replace it with AreaManager.GetFreeID(),
    /// and it is the value written to grid nodes and saved under key "i".
    /// </summary>
    [SerializeField] private int index = -1;

    [Tooltip("Минимальный уровень для покупки")]
    public byte Level = 1;

    /// <summary>
    /// Passed as the custom time to the controller's GetAreaUnlockTime, which returns the real
    /// duration; a result of 0 or less makes a purchase open the zone at once.
    /// </summary>
    [SerializeField] private int unlockTime = -1;

    [Tooltip("Если проставлена, то зона будет открыта по-умолчанию.")]
    public bool UnlockedByDefault = false;

    [Tooltip("По зоне можно кликать, даже если соседи не открыты")]
    public bool EnabledForClick = false;

    [Tooltip("Группы, к которым относится территория")] [HideInInspector]
    public uint GroupMask = 1;

    [SerializeField] [Tooltip("Связанные зоны, которые не контактируют напрямую")]
    private Area[] CustomNeighbours = new Area[0];

    public List<Area> Neighbours = new List<Area>(0);
    /// <summary>
    /// Entity instance ids registered in entity2area on Awake; ReenableEntities updates their
    /// clickability and dragging whenever this zone's state is broadcast.
    /// </summary>
    public ushort[] OwnedEntities = new ushort[0];

    /// <summary>
    /// Runs once before Area is first used, so the map exists before any Awake and every
    /// OnGlobalUnlocked raise reaches ReenableEntities.
    /// </summary>
    static Area()
    {
        entity2area = new Dictionary<ushort, Area>(200);
        OnGlobalUnlocked += ReenableEntities;
    }

    public int OwnerIndex = -1;

    public event Action<bool> OnUnlocked;
    public static event Action<Area, bool> OnGlobalUnlocked;

    public static AreaManager AreaManager => AreaManager.instance;

    /// <summary>
    /// Asks AreaManager for a free id the first time it is read while unassigned, so Serialize and
    /// Create see an assigned index.
    /// </summary>
    public int Index
    {
        get
        {
            if (index == -1)
                index = AreaManager.instance.GetFreeID();

            return index;
        }
    }

    /// <summary>
    /// Recomputed by the controller on every read, passing null so no custom list overrides it;
    /// DoUnlock keeps a local copy of the price.
    /// </summary>
    public List<Item> Price => AreaManager.Controller.GetAreaPrice(this, null);
    public List<Item> Reward => AreaManager.Controller.GetAreaReward(this, null);

    public int UnlockTime => AreaManager.Controller.GetAreaUnlockTime(this, unlockTime);
    /// <summary>
    /// Duration as it stood when the purchase started, saved under "tc" so the full length is
    /// restored on load.
    /// </summary>
    public int UnlockTimeCashed { get; private set; }

    /// <summary>
    /// True when the controller returns any message; null means the zone can be unlocked.
    /// </summary>
    public bool HaveError() => AreaManager.Controller.GetAreaUnlockable(this) != null;

    /// <summary>
    /// A locked zone becomes openable only once at least one neighbour is unlocked; a zone with no
    /// neighbours never qualifies here.
    /// </summary>
    public bool EnabledForOpen => !Unlocked
                                  && Neighbours.Find(_a => _a.Unlocked) != null;

    public readonly static Dictionary<ushort, Area> entity2area;

    public static Area GetDefaultArea(ushort _istanceId)
    {
        return entity2area.GetOrDefault(_istanceId);
    }

    public bool Unlocked { get; private set; }
    /// <summary>
    /// Static delegates invoked through Execute: OnTimerBegin when a future finish time is set,
    /// OnTimerEnd when the timer runs out or is sped up, OnZoneUnlock when the zone opens after
    /// payment.
    /// </summary>
    public static Action<Area> OnTimerBegin;
    public static Action<Area> OnTimerEnd;
    public static Action<Area> OnZoneUnlock;
    /// <summary>
    /// Clocks.time value at which a paid timer ends; 0 means no timer is pending.
    /// </summary>
    private long unlockFinishTime;

    public long UnlockFinishTime
    {
        get => unlockFinishTime;
        // A time in the future fires OnTimerBegin and starts the polling coroutine; any other
        // value stops all coroutines, which cancels a running wait. Example: with Clocks.time at
        // 1000, setting 1060 starts a 60-unit wait, while setting 0 or 1000 cancels it.
        set
        {
            unlockFinishTime = value;
            if (value > Clocks.time)
            {
                OnTimerBegin.Execute(this);
                StartCoroutine(RWaitForTimer());
            }
            else
            {
                StopAllCoroutines();
            }
        }
    }

    [Obsolete("Use Price instead")]
    public List<Item> ItemPrice => Price;

    /// <summary>
    /// Sums each price item's per-unit base price times its count; 3 items at base price 10 plus 2
    /// at base price 5 give 40.
    /// </summary>
    public int BasicPrice
    {
        get
        {
            int price = 0;
            foreach (Item itemPrice in Price)
            {
                price += itemPrice.Data.BasicPrice * (int) itemPrice.Count;
            }

            return price;
        }
    }

    /// <summary>
    /// Null until the first Set call builds it from nodesSerialized; that null check is also how
    /// Set knows the nav-area index still needs applying.
    /// </summary>
    private List<GridNode> nodes;

    public List<GridNode> Nodes => nodes;

    /// <summary>
    /// Cached in Awake, OnEnable and Reset and not serialized, so it is refilled after each load;
    /// Center, ZoneBorder and IsInside read through it.
    /// </summary>
    [NonSerialized] public Transform Transform;

    public Vector3 Center
    {
        get => Transform.position;
        set => Transform.position = value;
    }

    public Vector3 Size;

    /// <summary>
    /// Axis-aligned box centred on the transform with Size as its full extents; setting it moves
    /// the transform and replaces Size.
    /// </summary>
    public Bounds ZoneBorder
    {
        get => new Bounds(Transform.position, Size);
        set
        {
            Transform.position = value.center;
            Size = value.size;
        }
    }

    /// <summary>
    /// Floor area ignoring height; a 4 by 6 zone gives 24.
    /// </summary>
    public float Space => Size.z * Size.x;

    public bool IsClickable { get; private set; }
    
    [Candlelight.PropertyBackingField("BorderType")]
    [SerializeField]
    private ZoneBorderElement borderType;

    /// <summary>
    /// Тип границы
    /// </summary>
    public ZoneBorderElement BorderType
    {
        get
        {
            return this.borderType;
        }
        set
        {
            if (this.borderType != value)
            {
                this.borderType = value;
            }
            else
            {
                this.borderType = value;
            }
        }
    }
    
    [SerializeField,Candlelight.PropertyBackingField("FloorType")]
    private GameObject floorType;

    /// <summary>
    /// Тип пола
    /// </summary>
    public GameObject FloorType
    {
        get
        {
            return this.floorType;
        }
        set
        {
            if (this.floorType != value)
            {
                this.floorType = value;
            }
            else
            {
                this.floorType = value;
            }
        }
    }

    [SerializeField,Candlelight.PropertyBackingField("TagType")]
    private ZoneTag tagType;

    /// <summary>
    /// Тег зоны
    /// </summary>
    public ZoneTag TagType
    {
        get
        {
            return this.tagType;
        }
        set
        {
            if (this.floorType != value)
            {
                this.tagType = value;
            }
            else
            {
                this.tagType = value;
            }
        }
    }

    private void Awake()
    {
        // Registers every owned entity id against this zone so GetDefaultArea can find it.
        Transform = transform;
        foreach (ushort i in OwnedEntities)
        {
            entity2area.Replace(i, this);
        }
    }

    /// <summary>
    /// For each owned id, looks the entity up in the active player's entities, skips ids with no
    /// entity or no map-object data, passes the zone and its unlock flag to IsClickableSet, and
    /// turns dragging off for Frozen zones.
    /// </summary>
    private static void ReenableEntities(Area _area, bool _b)
    {
        EntitiesController ec = Player.Active.Entities;
        foreach (ushort id in _area.OwnedEntities)
        {
            EntityBase e = ec.GetEntityByID(id);

            if (e == null)
                continue;

            ComponentMapObjectData cmod = e.GetData<ComponentMapObjectData>();
            if (cmod == null) continue;

            cmod.IsClickableSet(_area, _b, 1);
            if (_area.Mode == AreaMode.Frozen)
            {
                cmod.IsDraggable = false;
            }
        }
    }

    /// <summary>
    /// With a timer pending, it finishes only once Clocks.time has reached the end: it opens the
    /// zone, hides the highlight, grants the reward, plays the puff effect, raises OnZoneUnlock and
    /// returns true; before that it returns false. With no timer, it hands Price to Payment.Pay and
    /// returns true after that call, whether or not the success callback has run yet.
    /// </summary>
    public bool DoUnlock()
    {
        // An already-open zone is not charged again.
        if (Unlocked)
            return false;

        if (UnlockFinishTime > 0)
        {
            if (Clocks.time >= UnlockFinishTime)
            {
                // Clearing the time first stops the coroutine through the setter before the zone
                // opens.
                UnlockFinishTime = 0;
                Set(true);
                ToggleHighlight(false);
                Player.Current.Items.AddItems(Reward, AreaManager.instance.gameObject,
                    StatisticTag.SLOTBUY, ProcessMethod.NoCheck, DisplayType.Normal);
                PlayEffect();
                OnZoneUnlock.Execute(this);
                return true;
            }

            return false;
        }

        List<Item> price = Price;

        Payment.Pay(price, StatisticTag.TERRITORY_UNLOCK, () =>
        {
            // The duration is read inside the callback, so the controller's value at payment time
            // is used. With 30 the end becomes now plus 30 and 30 is stored in UnlockTimeCashed;
            // with 0 the zone opens immediately.
            int unlockTime = UnlockTime;

            if (unlockTime > 0)
            {
                UnlockFinishTime = Clocks.time + UnlockTime;
                UnlockTimeCashed = unlockTime;
            }
            else
            {
                UnlockFinishTime = 0;
                Set(true);
                ToggleHighlight(false);
                OnZoneUnlock.Execute(this);
                Player.Current.Items.AddItems(Reward, AreaManager.instance.gameObject,
                    StatisticTag.SLOTBUY, ProcessMethod.NoCheck, DisplayType.Normal);
            }
        }, null, AreaManager.instance.gameObject);
        return true;
    }

    /// <summary>
    /// Stores the flag; the first call also loads the grid nodes and writes the zone index to them
    /// and to the map. Loading passes false for _applyColliders, which leaves clickability and the
    /// unlock events for a later Apply.
    /// </summary>
    public void Set(bool _unlocked, bool _applyColliders = true)
    {
        Unlocked = _unlocked;

        if (nodes == null)
        {
            GetNodes();
            ApplyNavArea(index);
        }

        if (_applyColliders)
        {
            Apply();
        }
    }

    /// <summary>
    /// Skips one frame, then polls once per second until Clocks.time reaches UnlockFinishTime and
    /// raises OnTimerEnd. It does not unlock the zone; that is left to a later DoUnlock call.
    /// </summary>
    private IEnumerator RWaitForTimer()
    {
        yield return null;
        WaitForSeconds waiter = new WaitForSeconds(1);

        while (Clocks.time < UnlockFinishTime)
        {
            yield return waiter;
        }

        OnTimerEnd.Execute(this);
    }

    /// <summary>
    /// Does nothing unless a timer is still running. It charges bank currency priced by GamePricing
    /// for the remaining time and opens the bank page if removal fails. On success it moves the end
    /// to now, which stops coroutines through the setter, and raises OnTimerEnd so a following
    /// DoUnlock can open the zone.
    /// </summary>
    public void SpeedUp()
    {
        if (UnlockFinishTime <= 0 || Clocks.time >= UnlockFinishTime)
            return;

        Item speedUpCost = new Item(ItemDatabase.instance.bankCurrency,
            GamePricing.SpeedUpPrice(UnlockFinishTime - Clocks.time));

        if (!Player.Current.Items.RemoveItem(speedUpCost, AreaManager.instance.gameObject,
            StatisticTag.SPEEDUP, DisplayType.Normal))
        {
            UIBank.ShowPage(ItemDatabase.instance.bankCurrencyId, StatisticTag.RECIPE_SPEEDUP);
            return;
        }

        UnlockFinishTime = Clocks.time;
        StopAllCoroutines();
        OnTimerEnd.Execute(this);
    }

    public void ToggleHighlight(bool show)
    {
        if (show)
        {
            AreaHighlight.instance.ShowHighlight(this);
        }
        else
        {
            AreaHighlight.instance.HideHighlight();
        }
    }

    /// <summary>
    /// Also refreshes direct neighbours by default, because their EnabledForOpen depends on whether
    /// this zone is unlocked.
    /// </summary>
    public void Apply(bool _recursive = true)
    {
        ApplyUnlockStatus();
        if (_recursive)
        {
            foreach (Area n in Neighbours)
            {
                n.ApplyUnlockStatus();
            }
        }
    }

    private void ApplyUnlockStatus()
    {
        // Example: a locked zone with EnabledForClick is clickable even with no open neighbour,
        // while an unlocked zone is never clickable, since EnabledForOpen also requires it to be
        // locked.
        IsClickable = (!Unlocked && EnabledForClick) || EnabledForOpen;
        if (Mode == AreaMode.Normal)
        {
            if (Unlocked)
            {
                AreaManager.instance.AreasUnlocked.AddOnce(this);
            }
            else
            {
                AreaManager.instance.AreasUnlocked.Remove(this);
            }
        }


        // Both events fire on every call, even when the state did not change; the global one
        // drives ReenableEntities.
        OnUnlocked.Execute(Unlocked);
        OnGlobalUnlocked.Execute(this, Unlocked);
    }

    /// <summary>
    /// Saves only state that differs from the default, returning null for zones unlocked by default
    /// and for locked zones with no timer. The output holds the index, plus the finish time and
    /// stored duration while a timer is set.
    /// </summary>
    public JsonObject Serialize()
    {
        if (UnlockedByDefault) return null;
        if (!Unlocked && UnlockFinishTime <= 0) return null;

        JsonObject json = new JsonObject();
        json["i"] = Index;
        if (UnlockFinishTime > 0)
        {
            json["t"] = UnlockFinishTime;
            json["tc"] = UnlockTimeCashed;
        }

        return json;
    }

    /// <summary>
    /// Returns the zone to its default state without applying colliders or events, so zones absent
    /// from the save data keep that default.
    /// </summary>
    public void BeforeDeserialize()
    {
        UnlockFinishTime = 0;
        Set(UnlockedByDefault, false);
    }

    /// <summary>
    /// Restores the timer and unlocks the zone once its end time is already past. Data that is not
    /// a JsonObject, or an entry without "t", gives time 0, which opens the zone whenever
    /// Clocks.time is positive; a future time restarts the coroutine through the setter.
    /// </summary>
    public void Deserialize(object _data)
    {
        JsonObject json = _data as JsonObject;

        UnlockFinishTime = json != null ? json.Get("t", 0L) : 0;
        UnlockTimeCashed = json != null ? json.Get("tc", 0) : 0;

        if (UnlockFinishTime < Clocks.time)
            Set(true, false);
    }

    /// <summary>
    /// Clears any timer and marks the zone unlocked without applying colliders or events.
    /// </summary>
    public void Deserialize()
    {
        UnlockFinishTime = 0;
        Set(true, false);
    }

    /// <summary>
    /// Spawns a pooled puff at the zone, plays all of its particle systems including inactive
    /// children, and schedules the despawn 4 seconds later.
    /// </summary>
    private void PlayEffect()
    {
        SpawnPool pool = PoolManager.Pools["particles"];
        Transform t = pool.Spawn("Puff");
        t.transform.position = transform.position;
        foreach (ParticleSystem ps in t.GetComponentsInChildren<ParticleSystem>(true))
        {
            ps.Play();
        }

        pool.Despawn(t, 4);
    }

    /// <summary>
    /// Indices into the active grid graph's node array, which GetNodes turns into node references.
    /// </summary>
    [SerializeField] private int[] nodesSerialized = new int[0];

    private void GetNodes()
    {
        GridGraph gr = AstarPath.active.astarData.gridGraph;
        nodes = new List<GridNode>(nodesSerialized.Length);
        foreach (int i in nodesSerialized)
        {
            nodes.Add(gr.nodes[i]);
        }
    }

    /// <summary>
    /// Writes the zone index into each node's area field and registers the zone's bounds with
    /// MapSimple under that index.
    /// </summary>
    private void ApplyNavArea(int index)
    {
        foreach (GridNode i in nodes)
        {
            i.area = index;
        }

        MapSimple.Instance.AreaSet(ZoneBorder, index);
    }

    public bool IsInside(Vector3 _position)
    {
        Bounds bounds = new Bounds(Transform.position, Size);
        return _position.IsInside(bounds);
    }

    public bool IsInside(Bounds _bounds)
    {
        // Shrinks the other box by 0.05 in total size before testing, so its edges pull in by
        // 0.025; a box lying flush against this zone then no longer touches it.
        return ZoneBorder.Intersects(new Bounds(_bounds.center, _bounds.size - Vector3.one * .05f));
    }

    /// <summary>
    /// In play mode, or with no AreaManager, it only caches the transform. Otherwise it assigns a
    /// fresh id and asks the manager to refresh zones when this zone has no index or shares one
    /// with another zone, and rebuilds neighbours in every other case; Update calls it again
    /// whenever the snapped position moves.
    /// </summary>
    private void OnEnable()
    {
        Transform = transform;
        if (Application.isPlaying || AreaManager == null)
            return;
        if (index == -1 || AreaManager.instance.AllAreas.Find(t => t != this && t.index == index))
        {
            index = AreaManager.instance.GetFreeID();
            
            
            AreaManager.instance.RefreshZones();
            
        }
        else
        {
            FindNeighbours();
        }
    }

    private void Reset()
    {
        Transform = transform;
    }

    private void OnDisable()
    {
        if (Application.isPlaying || AreaManager == null)
            return;
    }

    private void OnDestroy()
    {
        if (AreaManager == null)
            return;
        AreaManager.Remove(this);
    }

    public void ResetIndex()
    {
        index = AreaManager.GetFreeID();
    }

    private Vector3? PosPrev = null;

    /// <summary>
    /// Outside play mode, rounds the x and z size to whole units, fixes the height at 1 and snaps
    /// the centre to the nav grid.
    /// </summary>
    private void Update()
    {
        if (Application.isPlaying)
            return;

        Size.x = Mathf.Round(Size.x);
        Size.z = Mathf.Round(Size.z);
        Size.y = 1;


        Center = Map.SnapToNavGrid(Center, Size);
        // The first frame only records the position, so opening the scene alone does not trigger
        // OnEnable.
        if (PosPrev == null)
            PosPrev = Center;

        if (PosPrev != Center)
            OnEnable();

        PosPrev = Center;
    }

    /// <summary>
    /// Blockers get an empty list. Otherwise the list is rebuilt from zones whose borders overlap
    /// this one, then every zone's custom links are merged in both directions; this second pass
    /// touches all zones in AreaManager.Areas, not only this one.
    /// </summary>
    public void FindNeighbours()
    {
        if (Mode == AreaMode.Blocker)
        {
            Neighbours = new List<Area>(0);
            return;
        }

        List<Area> allAreas = AreaManager.Areas;
        List<NeightbourInfo> nbrInfos = GetNeighbours(allAreas);
        Neighbours = new List<Area>(nbrInfos.Count + CustomNeighbours.Length);
        foreach (NeightbourInfo nbrInfo in nbrInfos)
        {
            Neighbours.Add(nbrInfo.Area);
        }


        foreach (Area i in allAreas)
        {
            foreach (Area area in i.CustomNeighbours)
            {
                i.Neighbours.AddOnce(area);
                if (allAreas.Contains(area))
                    area.Neighbours.AddOnce(i);
            }
        }
    }

    /// <summary>
    /// Draws a faint filled footprint just below the zone and a solid wire outline 0.2 high.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (Mode == AreaMode.Blocker)
            return;
        Color c;
        c = Mode == AreaMode.Blocker ? new Color(1, 0, 0, .8f) : new Color(0, 1, 0, .8f);

        Gizmos.color = new Color(c.r, c.g, c.b, 0.1f);
        Gizmos.DrawCube(Transform.position + Vector3.up * -0.1f, new Vector3(Size.x, 0, Size.z));
        Gizmos.color = c;
        Gizmos.DrawWireCube(Transform.position, new Vector3(Size.x, .2f, Size.z));
    }

    /// <summary>
    /// Pairs an adjacent zone with the box where the two borders overlap; GetFree uses it to cut
    /// shared edges.
    /// </summary>
    public class NeightbourInfo
    {
        public Area Area;
        public Bounds Bound;

        public NeightbourInfo(Area _area, Bounds _bound)
        {
            Area = _area;
            Bound = _bound;
        }
    }

    /// <summary>
    /// Skips itself and blockers, and keeps a zone unless the overlap has near-zero extent in both
    /// x and z. Example: zones sharing a 4-unit edge overlap in a 0 by 4 box, which is kept, while
    /// zones touching only at a corner give 0 by 0 and are dropped.
    /// </summary>
    public List<NeightbourInfo> GetNeighbours(IList<Area> _areas)
    {
        List<NeightbourInfo> rv = new List<NeightbourInfo>();
        foreach (Area t in _areas)
        {
            if (t == this || t.Mode == AreaMode.Blocker)
                continue;
            Bounds? intersection = ZoneBorder.GetIntersect(t.ZoneBorder);
            if (intersection == null)
                continue;

            if (Math.Abs(intersection.Value.size.x) < 0.001f && Math.Abs(intersection.Value.size.z) < 0.001f) continue;
            rv.Add(new NeightbourInfo(t, intersection.Value));
        }

        return rv;
    }

    /// <summary>
    /// Starts from the four edges as flat boxes; for a 4 by 6 zone at the origin, the east edge is
    /// centred at (2,0,0) with size (0,0,6). Each neighbour overlap removes an edge it touches and
    /// appends the parts before its min and after its max. Pieces appended during one neighbour's
    /// pass are checked only against later neighbours.
    /// </summary>
    public List<Bounds> GetFree(List<Area.NeightbourInfo> _nbrs)
    {
        Vector3 c = Center;

        List<Bounds> bl = new List<Bounds>
        {
            new Bounds(c + Vector3.Scale(Size, Vector3.right * 0.5f), Vector3.Scale(Size, Vector3.forward)),
            new Bounds(c + Vector3.Scale(Size, Vector3.left * 0.5f), Vector3.Scale(Size, Vector3.forward)),
            new Bounds(c + Vector3.Scale(Size, Vector3.forward * 0.5f), Vector3.Scale(Size, Vector3.right)),
            new Bounds(c + Vector3.Scale(Size, Vector3.back * 0.5f), Vector3.Scale(Size, Vector3.right)),
        };

        foreach (Area.NeightbourInfo nbrInfo in _nbrs)
        {
            for (int i = bl.Count - 1; i >= 0; i--)
            {
                Bounds freeb = bl[i];

                Bounds? inter = nbrInfo.Bound.GetIntersect(freeb);
                if (!inter.HasValue) continue;

                bl.RemoveAt(i);
                Bounds s1 = new Bounds();
                Bounds s2 = new Bounds();
                if (inter.Value.size.x > inter.Value.size.z)
                {
                    s1.min = freeb.min;
                    s1.max = inter.Value.min;
                    s2.min = inter.Value.max;
                    s2.max = freeb.max;
                }
                else
                {
                    s1.min = freeb.min;
                    s1.max = inter.Value.min;
                    s2.min = inter.Value.max;
                    s2.max = freeb.max;
                }

                bl.Add(s1);
                bl.Add(s2);
                if (i > 100)
                {
                    Debug.LogError("INFINITE LOOP ERROR!");
                    return null;
                }
            }
        }

        return bl;
    }

    /// <summary>
    /// Paints the overlap with another zone red when it has extent in both x and z, and
    /// semi-transparent blue when it is only a line or a point.
    /// </summary>
    private void DrawIntersect(Area _area)
    {
        if (_area == this)
            return;
        Bounds b = _area.ZoneBorder;

        Bounds? intersection = ZoneBorder.GetIntersect(b);
        if (intersection == null)
            return;
        if (intersection.Value.size.x > 0 && intersection.Value.size.z > 0)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawCube(intersection.Value.center, intersection.Value.size.SetY(1));
        }
        else
        {
            Gizmos.color = new Color(0, 0, 1, .5f);
            Gizmos.DrawCube(intersection.Value.center, intersection.Value.size.SetY(1));
        }
    }

    /// <summary>
    /// Returns null without an AreaManager; otherwise adds an Area to a new GameObject and names it
    /// after its index, which reading Index assigns if needed.
    /// </summary>
    public static Area Create()
    {
        if (AreaManager == null)
            return null;

        GameObject go = new GameObject();
        Area area = go.AddComponent<Area>();
        go.name = "Area " + area.Index;
        return area;
    }
}
