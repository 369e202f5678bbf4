/*
 * Keeps a cell grid over the pathfinding graph's ground plane, so a world point can be turned into
 * the map objects under it, top priority first, and so free points can be picked per area. Objects
 * are stamped onto the cells of their footprint. Tall objects also go into extra diagonal rows at
 * higher priority. Each stamp is recorded in nodeLinks so ObjectRemove can undo it entry by entry.
 * SetArea stamps area indexes onto cells, and visibleNodes holds, per area index, the cells
 * GetVisiblePoint may return. Until Start sizes the grid, every cell lookup returns null.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapSimple : MonoBehaviour
{
    /// <summary>
    /// Integer cell coordinates, with X following world x and Y following world z, as World2Map
    /// builds them.
    /// </summary>
    public struct Point
    {
        public int X;
        public int Y;

        public Point(int _x, int _y)
        {
            X = _x;
            Y = _y;
        }
    }

    /// <summary>
    /// One object's entry in a cell. A null CollisionChecker means any point in the cell hits it;
    /// otherwise the checker decides from the world point.
    /// </summary>
    class NodeElement
    {
        public IMapObject Object;
        public int Priority;
        public System.Func<Vector3, bool> CollisionChecker;

        public NodeElement(IMapObject _o, int _priority, System.Func<Vector3, bool> _collisionChecker = null)
        {
            this.Object     = _o;
            this.Priority   = _priority;
            CollisionChecker = _collisionChecker;            
        }
    }
    class Node
    {
        public Point Position;

        /// <summary>
        /// Kept sorted by Priority, highest first, so index order is pick order.
        /// </summary>
        List<NodeElement> Objects   = new List<NodeElement>();
        /// <summary>
        /// Stays -1 until SetArea assigns an area.
        /// </summary>
        public int AreaIndex        = -1;

        public Node()
        {
        }

        /// <summary>
        /// Inserts before the first entry of strictly lower priority, so equal priorities keep
        /// their arrival order. With priorities [3,1], adding 1 appends to give [3,1,1], and adding
        /// 2 inserts at index 1 to give [3,2,1].
        /// </summary>
        public void Add(IMapObject _object, int _priority = 0, System.Func<Vector3, bool> _collisionChecker = null)
        {
            for(int i=0;i<Objects.Count;i++)
            {
                NodeElement el = Objects[i];
                if(_priority > el.Priority)
                {
                    Objects.Insert(i, new NodeElement(_object, _priority, _collisionChecker));
                    return;
                }
            }
            Objects.Add(new NodeElement(_object, _priority, _collisionChecker));
        }
        /// <summary>
        /// Drops a single entry for the object, the last one found by reference. SetNode links a
        /// cell once per entry, so ObjectRemove calls this once per link.
        /// </summary>
        public bool Remove(IMapObject _object)
        {
            for (int i = Objects.Count - 1; i >= 0; i--)
            {
                if (ReferenceEquals(Objects[i].Object, _object))
                {
                    Objects.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        public int Count {  get { return Objects.Count;  } }

        /// <summary>
        /// Scans from index _depth, which skips entries by position, not by priority. Returns the
        /// first clickable entry whose checker accepts the point, which is the highest-priority
        /// hit. Entries with no object are removed as they are met.
        /// </summary>
        public IMapObject GetObject(Vector3 _point, int _depth = 0)
        {
            for (int i = _depth; i < Objects.Count; i++)
            {
                var obj = Objects[i];
                if (obj == null || obj.Object == null)
                {
                    Objects.RemoveAt(i);
                    continue;
                }
                if (!obj.Object.IsClickable)
                    continue;

                if (obj.CollisionChecker == null || obj.CollisionChecker(_point))
                {
                    return obj.Object;
                }
            }
            return null;
        }
        /// <summary>
        /// Applies the same filter as GetObject but collects every hit, in priority order.
        /// </summary>
        public List<IMapObject> GetObjects(Vector3 _point, int _depth = 0)
        {
            List<IMapObject> ret = new List<IMapObject>(Objects.Count);
            for (int i = _depth; i < Objects.Count; i++)
            {
                var obj = Objects[i];
                if (obj == null || obj.Object == null)
                {
                    Objects.RemoveAt(i);
                    continue;
                }
                if (!obj.Object.IsClickable)
                    continue;

                if (obj.CollisionChecker == null || obj.CollisionChecker(_point))
                {
                    ret.Add(obj.Object);
                }
            }
            return ret;
        }
    }

    #region MapBehaviour
    int mapWidth;
    int mapHeight;
    Node[,] mapGrid;
    float heightPerCell;
    float cameraXKoef;
    /// <summary>
    /// The camera's forward direction flattened onto the ground and normalized; set in Start.
    /// </summary>
    static Vector3 AwayVector;
    static int AwayXKoef;
    static int AwayZKoef;

    /// <summary>
    /// One list per area index from 0 to AreaManager's MaxID, holding the cells GetVisiblePoint may
    /// pick from.
    /// </summary>
    List<Node>[] visibleNodes;

    private void Awake()
    {
        // The static event handlers reach the map through Instance, which is null until this runs.
        Instance = this;
    }

    Vector3 HalfGrid  = new Vector3(0.5f, 0f, 0.5f);
    Bounds sceneBounds = new Bounds(new Vector3(.5f, 0, .5f), Vector3.one*100);
    public static MapSimple Instance { get; private set; }

    /// <summary>
    /// Runs once per type. Navigation-area objects are re-placed at depth 0, and removed objects
    /// are unlinked from their cells.
    /// </summary>
    static MapSimple()
    {
        Map.OnApplyNavArea += (MapObject _o) =>
        {
            MapSimple.Instance.ObjectPut(_o, 0);
        };

        MapObject.OnRemove += (MapObject _o) =>
        {
            MapSimple.Instance.ObjectRemove(_o);
        };
    }

    /// <summary>
    /// Out-of-range coordinates give null. With _createOnNull, an empty cell is allocated and
    /// stored, so cells exist only where SetNode or SetArea asked for them.
    /// </summary>
    Node this[int _x, int _y, bool _createOnNull = false]
    {
        get
        {
            if (_x < 0 || _y < 0 || _x >= mapWidth || _y >= mapHeight)
                return null;

            var node = mapGrid[_x, _y];
            if(node==null && _createOnNull)
            {
                node = new Node();
                node.Position = new Point(_x, _y);
                mapGrid[_x,_y] = node;
            }
            return node;
        }
    }
    Node this[Point _point, bool _createOnNull = false]
    {
        get
        {
            return this[_point.X, _point.Y, _createOnNull];
        }
    }

    void Start()
    {
        // Without a grid graph, mapWidth and mapHeight stay 0, so every indexer lookup returns
        // null and placements do nothing.
        if (AstarPath.active == null || AstarPath.active.astarData == null || AstarPath.active.astarData.gridGraph == null)
            return;

        var pathGrid = AstarPath.active.astarData.gridGraph;
        // The center is shifted by half a cell so that min is the first cell's center, and
        // World2Map's rounding places each cell center on its integer coordinate.
        sceneBounds = new Bounds() { extents = new Vector3(pathGrid.Width * .5f, 1, pathGrid.Depth * .5f), center = pathGrid.center + HalfGrid };
        mapWidth = pathGrid.Width;
        mapHeight = pathGrid.Depth;
        mapGrid = new Node[mapWidth, mapHeight];

        visibleNodes = new List<Node>[AreaManager.instance.MaxID + 1];
        for (int i = visibleNodes.Length - 1; i >= 0; i--)
            visibleNodes[i] = new List<Node>();

        // cameraXKoef is the tangent of the camera pitch. heightPerCell is the object height whose
        // projection spans one diagonal cell step of √2; at 45° it is about 1.414.
        float cameraAngle = GameCamera.instance.transform.rotation.eulerAngles.x * Mathf.PI / 180;
        cameraXKoef = Mathf.Sin(cameraAngle) / Mathf.Cos(cameraAngle);
        heightPerCell = Mathf.Sqrt(2) * cameraXKoef;

        AwayVector = GameCamera.instance.transform.forward.SetY(0).normalized;
        AwayXKoef = Mathf.CeilToInt(AwayVector.x);
        AwayZKoef = Mathf.CeilToInt(AwayVector.z);
    }

    /// <summary>
    /// The node's area must exist and be in Normal mode; other nodes are never moved in or out of
    /// visibleNodes.
    /// </summary>
    bool IsVisibilityAllowed(Node _node)
    {
        var area = AreaManager.instance[_node.AreaIndex];
        return area != null && area.Mode == Area.AreaMode.Normal;
    }

    /// <summary>
    /// With no area given, a random unlocked area is used. If its list yields no node, a point from
    /// the area's ZoneBorder is returned; otherwise the cell's center at height 0.
    /// </summary>
    public Vector3 GetVisiblePoint(Area _area = null)
    {
        if(_area==null)
            _area = AreaManager.instance.AreasUnlocked.GetRandom();
        
        var node = visibleNodes[_area.Index].GetRandom();
        return node != null?Map2World(node.Position): _area.ZoneBorder.GetRandomPoint();
    }

    #endregion

    #region Main

    public IMapObject GetObject(Vector3 _position, int _depth = 0)
    {        
        var point = World2Map(_position);
        var node = this[point.X , point.Y];
        return node != null? node.GetObject(_position, _depth): null;
    }

    public List<IMapObject> GetObjects(Vector3 _position, int _depth = 0)
    {
        var point = World2Map(_position);
        var node = this[point.X, point.Y];
        return node != null ? node.GetObjects(_position, _depth) : new List<IMapObject>(0);
    }

    float Sqr(float _value)
    {
        return _value * _value;
    }

    public void ObjectAdd(IMapObject _object, int _baseDepth = 0)
    {
        // Dynamic objects are skipped. Earlier placements are not cleared, so a second call links
        // the object twice; ObjectPut removes first.
        if (_object == null || _object.IsDynamic)
            return;

        var nodeLink = nodeLinks.GetOrNew(_object);

        var pos = _object.transform.position;
        // 0.495 instead of 0.5 keeps edges lying on cell borders out of the next cell. A size-1
        // object at a cell center gives offsets 2.505 and 3.495, both rounding to 3. Offsets of
        // 2.5 and 3.5 would round to even and span cells 2 to 4.
        var floatHSize = (_object.Size * 0.495f).SetY(0);


        //== centred object, not occupies edges
        var pointMin = World2Map(pos - floatHSize);
        var pointMax = World2Map(pos + floatHSize);
        // Footprint cells use _baseDepth and no collision check.
        for (int x = pointMax.X; x >= pointMin.X; x--)
            for (int y = pointMax.Y; y >= pointMin.Y; y--)
            {
                SetNode(x, y, _object, nodeLink, _baseDepth);
            }

        // krugFactor is half the diagonal of the sizes' fractional leftovers, scaled by the pitch
        // tangent: 0 for whole sizes, about 0.354 for 1.5×1.5 at 45°. A 1×3×1 object at 45° needs
        // ceil(3/1.414) = 3 extra rows.
        float krugFactor = .5f * Mathf.Sqrt(Sqr((1f - _object.Size.x)%1) + Sqr((1f - _object.Size.z) % 1)) * cameraXKoef;
        var additionBeasdDepthRows = Mathf.CeilToInt((_object.Size.y - krugFactor) / heightPerCell);

        if (additionBeasdDepthRows <= 0)
            return;

        // heightTrans is the ground length of the object's height at the camera pitch. The check
        // projects the point onto the line from pos along AwayVector, clamped to that length. It
        // hits only within the half footprint around that line point, covering the footprint swept
        // away from the camera.
        float heightTrans = _object.Size.y / cameraXKoef;
        System.Func<Vector3, bool> sizeDepthCheck = (_vector3)=>
        {
            var point = Mathf.Clamp(Vector3.Dot(_vector3 - pos, AwayVector), 0, heightTrans);
            var linePoint = pos + AwayVector * point;
            if (Mathf.Abs(linePoint.x - _vector3.x) > floatHSize.x)
                return false;
            if (Mathf.Abs(linePoint.z - _vector3.z) > floatHSize.z)
                return false;
            
            return true;
        };
        // Row i stamps the strips along the +Z and +X edges of the footprint shifted i cells in x
        // and y, one priority above the previous row so it wins. For a 1×1 footprint at (3,3), row
        // 1 stamps (4,3), (3,4) and (4,4).
        for (int i=1; i <= additionBeasdDepthRows; i++)
        {
            int depth = _baseDepth + i;
            // The top joint is unchecked on every row but the last, where it gets the swept check.
            var lastCheck = additionBeasdDepthRows - i == 0 ? sizeDepthCheck : null;

            //left border
            for (int y = pointMax.X; y > pointMin.X; y--)
            {
                // Covers x from pointMin.X + i to pointMax.X + i - 1 along row pointMax.Y + i.
                SetNode(y + i-1, pointMax.Y + i, _object, nodeLink, depth, sizeDepthCheck);
            }

            //right border
            for (int x = pointMax.Y; x > pointMin.Y; x--)
            {
                // Covers y from pointMin.Y + i to pointMax.Y + i - 1 along column pointMax.X + i.
                SetNode(pointMax.X + i, (x + i-1) , _object, nodeLink, depth, sizeDepthCheck);
            }


            // These two corners extend the strips one cell back, to the previous row's edge.
            SetNode(pointMax.X + i, pointMin.Y + i - 1, _object, nodeLink, depth, sizeDepthCheck);
            
            SetNode(pointMin.X + i - 1, pointMax.Y + i, _object, nodeLink, depth, sizeDepthCheck);

            //top joint
            SetNode(pointMax.X + i, pointMax.Y + i, _object, nodeLink, depth, lastCheck);
        }
    }

    /// <summary>
    /// Places the object in the one cell under _position, with no footprint, depth rows or dynamic
    /// check.
    /// </summary>
    public void ObjectAdd(IMapObject _object, Vector3 _position, int _depth = 0)
    {
        if (_object == null)
            return;

        var point = World2Map(_position);
        var nodeLink = nodeLinks.GetOrNew(_object);

        SetNode(point.X, point.Y, _object, nodeLink, _depth);
    }

    public void ObjectPut(IMapObject _object, int _baseDepth = 0)
    {
        if (_object == null)
            return;

        // The earlier placement is undone in full, so ObjectAdd starts a fresh link list.
        ObjectRemove(_object);

        ObjectAdd(_object, _baseDepth);
    }

    public void ObjectPut(IMapObject _object, Vector3 _position, int _depth = 0)
    {
        if (_object == null)
            return;
        ObjectRemove(_object);

        ObjectAdd(_object, _position, _depth);
    }

    private void SetNode(int _x, int _y, IMapObject _object, List<Node> _nodeList, int _priority = 0, System.Func<Vector3, bool> _collistionCheck = null)
    {
        // Cells outside the grid are skipped and not linked. Each entry added gets one link, even
        // when the cell is already linked.
        var node = this[_x, _y, true];
        if (node == null)
            return;

        node.Add(_object, _priority, _collistionCheck);
        if (IsVisibilityAllowed(node))
            visibleNodes[node.AreaIndex].Remove(node);

        _nodeList.Add(node);
    }

    public void ObjectRemove(IMapObject _object)
    {
        if (_object == null )
            return;

        // Each link undoes one entry. A cell that loses its last entry goes back to its area's
        // visible list.
        var nodeList = nodeLinks.GetOrDefault(_object, null);
        if(nodeList!=null)
        {
            foreach (var node in nodeList)
            {
                if (node.Remove(_object) && node.Count == 0 && IsVisibilityAllowed(node))
                    visibleNodes[node.AreaIndex].Add(node);
            }

            // Dropping the key makes the next ObjectAdd start a fresh link list.
            nodeLinks.Remove(_object);
        }
    }

    Dictionary<IMapObject, List<Node>> nodeLinks = new Dictionary<IMapObject, List<Node>>();

    #endregion

    #region Area

    public void AreaSet(Bounds _bounds, int _index)
    {
        // The centers of the corner cells inside the bounds: the corners themselves lie on cell
        // borders, and rounding them would take in a row of the next cells.
        var pMin = World2Map(_bounds.min + HalfGrid);
        var pMax = World2Map(_bounds.max - HalfGrid);
        // Both ends are inclusive, and cells are created so they carry the area before any object
        // lands there.
        for (int x = pMax.X; x >= pMin.X; x--)
            for (int y = pMax.Y; y >= pMin.Y; y--)
            {
                SetArea(x, y, _index);
            }
    }

    public int AreaGet(Vector3 _position)
    {
        var node = this[World2Map(_position)];
        // Gives -1 outside the grid, for never-created cells, and for cells no area was set on.
        return node != null ? node.AreaIndex : -1;
    }

    private void SetArea(int _x, int _y, int _index)
    {
        var node = this[_x, _y, true];
        if (node == null)
            return;

        // The cell must leave the old area's list before AreaIndex changes, since that index
        // selects the list. AddOnce keeps repeated AreaSet calls from listing it twice.
        if (IsVisibilityAllowed(node))
            visibleNodes[node.AreaIndex].Remove(node);

        node.AreaIndex = _index;
        if (IsVisibilityAllowed(node))
            visibleNodes[_index].AddOnce(node);
    }

    #endregion

    #region Convertation
    Point World2Map(Vector3 _point)
    {
        // Cell k spans offsets k-0.5 to k+0.5 from sceneBounds.min, with halves rounding to even.
        // With min.x = 10, world x 13.4 maps to X 3.
        return new Point(Mathf.RoundToInt(_point.x - sceneBounds.min.x), Mathf.RoundToInt(_point.z - sceneBounds.min.z));
    }

    Vector3 Map2World(Point _point)
    {
        // Gives the cell center at height 0, the inverse of World2Map for centers.
        return new Vector3(sceneBounds.min.x + _point.X, 0, sceneBounds.min.z + _point.Y);
    }

    #endregion

    #region GizmosOnSceneDebug

    void OnDrawGizmos()
    {
        // The half-cell shift puts the lines on cell borders, and subtracting the camera forward
        // moves them one unit toward the main camera.
        Vector3 offset = -Camera.main.transform.forward + HalfGrid;
        Gizmos.color = new Color(1, 1, 1, .3f);
        for (float x = sceneBounds.min.x; x <= sceneBounds.max.x; x += 1)
        {
            Gizmos.DrawLine(new Vector3(x, 0, sceneBounds.min.z) + offset, new Vector3(x, 0, sceneBounds.max.z) + offset);
        }
        for (float y = sceneBounds.min.z; y <= sceneBounds.max.z; y += 1)
        {
            Gizmos.DrawLine(new Vector3(sceneBounds.min.x, 0, y) + offset, new Vector3(sceneBounds.max.x, 0, y) + offset);
        }
    }

    void OnDrawGizmosSelected()
    {
        if (mapGrid == null)
            return;

        // Draws a sphere at the center of each cell holding at least one entry.
        for (int x = 0; x < mapGrid.GetLength(0); x++)
            for (int y = 0; y < mapGrid.GetLength(1); y++)
            {
                var node = mapGrid[x,y];
                if (node==null || node.Count == 0)
                    continue;

                Gizmos.DrawSphere(Map2World(new Point(x, y)), .1f);
            }
    }

    #endregion
}
