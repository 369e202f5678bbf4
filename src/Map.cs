using System;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Pathfinding;
using UnityEngine;

/// <summary>
/// The map scene's keeper of the placed objects: which one is selected, which one is being dragged
/// to a new place (and its accept or cancel), and the nav grid cells each one takes.
/// </summary>
public class Map : MonoBehaviour
{
    public delegate void DragEndHandler(ref bool _showConfirm);
    public delegate void DragCancelHandler(ref bool _isAllowed, bool _failedToAccept);

    public static Map instance;

    /// <summary>The finger left the dragged object. A listener that confirms the drop its own way clears _showConfirm; else the drop is accepted at once, or an entity's on a free place waits for the confirm prompt.</summary>
    public static event DragEndHandler BeforeDragEnd;
    /// <summary>Asked before a drag is cancelled; a listener may refuse. _failedToAccept: the cancel follows an accept that found the place taken.</summary>
    public static event DragCancelHandler BeforeDragCancel;
    /// <summary>A drag ended, accepted or cancelled.</summary>
    public static event Action<MapObject> OnDragFinalize;
    /// <summary>An object's cells were set by ApplyNavArea.</summary>
    public static event Action<MapObject> OnApplyNavArea;

    public MapObject CurrenltyDragged { get; private set; }
    public MapObject Selected { get; private set; }

    private Vector3 dragStartPosition;
    private bool dragStartFlipped;
    private Action dragAccepted;
    private Action dragCancelled;

    private void Awake()
    {
        instance = this;
        GameCamera.OnEmptyClick += DeselectOnEmptyClick;
    }

    private void OnDestroy()
    {
        GameCamera.OnEmptyClick -= DeselectOnEmptyClick;
        if (instance == this)
            instance = null;
    }

    /// <summary>
    /// The dragged object follows the finger wherever the press began (one out of the shop too),
    /// and is put down when the finger lifts.
    /// </summary>
    private void Update()
    {
        if (CurrenltyDragged == null || GameCamera.instance == null)
            return;
        if (Input.GetMouseButton(0))
            DragTo(GameCamera.instance.ScreenPointToNavCoord());
        else if (Input.GetMouseButtonUp(0))
            DragEnd();
    }

    /// <summary>A click beside every object deselects the selected one.</summary>
    private void DeselectOnEmptyClick()
    {
        if (Selected != null)
            Selected.Deselect();
    }

    #region Grid

    /// <summary>
    /// The nearest position where an object of _size (in cells on x and z) lies on whole cells of
    /// the nav grid: its lower corner on a cell corner. y is kept.
    /// </summary>
    public static Vector3 SnapToNavGrid(Vector3 _position, Vector3 _size)
    {
        GridGraph graph = AstarPath.active != null ? AstarPath.active.astarData.gridGraph : null;
        float cell = graph != null ? graph.nodeSize : 1f;
        Vector3 origin = graph != null ? graph.center - new Vector3(graph.Width, 0, graph.Depth) * (cell * 0.5f) : Vector3.zero;
        Vector3 corner = _position - origin - _size * (cell * 0.5f);
        return new Vector3(
            origin.x + Mathf.Round(corner.x / cell) * cell + _size.x * cell * 0.5f,
            _position.y,
            origin.z + Mathf.Round(corner.z / cell) * cell + _size.z * cell * 0.5f);
    }

    /// <summary>
    /// Marks the nav cells inside _bounds as taken by _mapObject (not walkable) or, with _occupy
    /// false, frees those it took. With _safetyZone the ring of cells around them becomes (or stops
    /// being) the object's safety zone. Then OnApplyNavArea files the object anew.
    /// </summary>
    public static void ApplyNavArea(Bounds _bounds, MapObject _mapObject = null, bool _occupy = true, bool _safetyZone = true)
    {
        GridGraph graph = AstarPath.active != null ? AstarPath.active.astarData.gridGraph : null;
        if (graph != null)
        {
            List<GraphNode> inside = graph.GetNodesInArea(_bounds);
            foreach (GraphNode node in inside)
            {
                if (!_occupy && node.mapObject != _mapObject)
                    continue;
                node.Walkable = !_occupy;
                node.mapObject = _occupy ? _mapObject : null;
            }

            if (_safetyZone && _mapObject != null)
            {
                Bounds ring = new Bounds(_bounds.center, _bounds.size + new Vector3(2, 0, 2) * graph.nodeSize);
                foreach (GraphNode node in graph.GetNodesInArea(ring))
                {
                    if (inside.Contains(node))
                        continue;
                    if (_occupy)
                        (node.SafetyZones ?? (node.SafetyZones = new List<MapObject>())).AddOnce(_mapObject);
                    else if (node.SafetyZones != null)
                        node.SafetyZones.Remove(_mapObject);
                }
            }
        }

        if (_mapObject != null && OnApplyNavArea != null)
            OnApplyNavArea(_mapObject);
    }

    /// <summary>Whether _object may stand where it is: every cell under it is on the grid, in an open area and free or its own.</summary>
    private static bool IsPlaceFree(MapObject _object)
    {
        GridGraph graph = AstarPath.active != null ? AstarPath.active.astarData.gridGraph : null;
        if (graph == null)
            return true;
        Bounds box = _object.BoundingBox;
        List<GraphNode> nodes = graph.GetNodesInArea(box);
        if (nodes.Count < Mathf.RoundToInt(box.size.x / graph.nodeSize) * Mathf.RoundToInt(box.size.z / graph.nodeSize))
            return false;
        foreach (GraphNode node in nodes)
        {
            if (node.mapObject != null ? node.mapObject != _object : !node.Walkable)
                return false;
            if ((_object.data == null || _object.data.AreaMethod == MapObject.AreaMethod.Opened)
                && AreaManager.instance != null && !AreaManager.GetAvailable(node.area))
                return false;
            if (_object.data != null && _object.data.IsNodeAvailable != null
                && !_object.data.IsNodeAvailable(node, _object.data.Entity.EntityData, _object))
                return false;
        }
        return true;
    }

    #endregion

    #region Selection

    /// <summary>Makes _object the selected one; the one selected before is deselected.</summary>
    public void Select(MapObject _object)
    {
        if (Selected == _object)
            return;
        if (Selected != null)
            Selected.Deselect();
        Selected = _object;
    }

    public void Deselect(MapObject _object)
    {
        if (Selected == _object)
            Selected = null;
    }

    /// <summary>Deselects the selected object when it is _object or inside it.</summary>
    public void DeselectCurrentMapObject(Transform _object)
    {
        if (Selected != null && _object != null && Selected.transform.IsChildOf(_object))
            Selected.Deselect();
    }

    #endregion

    #region Dragging

    /// <summary>
    /// Lifts _object from its cells to be moved: _onAccept runs when the drop is accepted,
    /// _onCancel when the drag is cancelled (the object is then put back where it was).
    /// </summary>
    public void StartDrag(MapObject _object, Action _onAccept, Action _onCancel)
    {
        if (CurrenltyDragged != null)
            DragCancel(true);

        CurrenltyDragged = _object;
        ApplyNavArea(_object.BoundingBox, _object, false);
        dragStartPosition = _object.transform.position;
        dragStartFlipped = _object.IsFlipped;
        dragAccepted = _onAccept;
        dragCancelled = _onCancel;
        _object.Select();

        // An entity's object asks the player to confirm its new place, or to put it back.
        if (_object.data != null && !GUIManager.IsWindowOpened<UIConfirmBuyEntity>())
            WindowBase.Open<UIConfirmBuyEntity>(_object.data.Entity);
    }

    /// <summary>Moves the dragged object to _position, snapped to the grid.</summary>
    public void DragTo(Vector3 _position)
    {
        if (CurrenltyDragged == null)
            return;
        CurrenltyDragged.transform.position = SnapToNavGrid(_position.SetY(CurrenltyDragged.transform.position.y), CurrenltyDragged.MapSize);
    }

    /// <summary>The finger left the dragged object.</summary>
    public void DragEnd()
    {
        if (CurrenltyDragged == null)
            return;
        bool showConfirm = true;
        if (BeforeDragEnd != null)
            BeforeDragEnd(ref showConfirm);
        // An entity's object on a free place waits for the confirm prompt, UIConfirmBuyEntity, whose Ok
        // puts it down, as does a building site's (whose handler clears showConfirm) wherever it is.
        if (showConfirm && (CurrenltyDragged.data == null || !IsPlaceFree(CurrenltyDragged)))
            DragAccept();
    }

    /// <summary>Mirrors the dragged object.</summary>
    public void DoFlip()
    {
        if (CurrenltyDragged != null)
            CurrenltyDragged.IsFlipped = !CurrenltyDragged.IsFlipped;
    }

    /// <summary>
    /// Puts the dragged object down where it is. When its place is taken, the drag is cancelled
    /// instead if BeforeDragCancel allows, and false is returned. True when nothing is dragged.
    /// </summary>
    public bool DragAccept()
    {
        MapObject dragged = CurrenltyDragged;
        if (dragged == null)
            return true;

        if (!IsPlaceFree(dragged))
        {
            Cancel(false, true);
            return false;
        }

        Action accepted = dragAccepted;
        Finish();
        ApplyNavArea(dragged.BoundingBox, dragged);
        // An entity's place (saved, and where its view is made anew) moves as far as its object did: the
        // view's root carries the object (its model's child, as on a building site) back under it.
        if (dragged.data != null && dragged.data.Entity.ViewObject != null)
        {
            Vector3 moved = dragged.transform.position - dragStartPosition;
            dragged.transform.position = dragStartPosition;
            dragged.data.Entity.ViewObjectPosition = dragged.data.Entity.ViewObject.Transform.localPosition + moved;
        }
        dragged.Deselect();
        accepted.Execute();
        OnDragFinalize.Execute(dragged);
        return true;
    }

    /// <summary>Cancels the drag if BeforeDragCancel allows it or _forced; true when no drag is left.</summary>
    public bool DragCancel(bool _forced = false)
    {
        return Cancel(_forced, false);
    }

    private bool Cancel(bool _forced, bool _failedToAccept)
    {
        MapObject dragged = CurrenltyDragged;
        if (dragged == null)
            return true;

        bool allowed = true;
        if (BeforeDragCancel != null)
            BeforeDragCancel(ref allowed, _failedToAccept);
        if (!allowed && !_forced)
            return false;

        Action cancelled = dragCancelled;
        Finish();
        dragged.IsFlipped = dragStartFlipped;
        dragged.transform.position = dragStartPosition;
        ApplyNavArea(dragged.BoundingBox, dragged);
        dragged.Deselect();
        cancelled.Execute();
        OnDragFinalize.Execute(dragged);
        return true;
    }

    private void Finish()
    {
        CurrenltyDragged = null;
        dragAccepted = null;
        dragCancelled = null;
    }

    #endregion
}
