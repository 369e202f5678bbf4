global using TouchRestrictions = GameCamera.Restrictions;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The map camera. Each click it takes (a press and release that stays within the drag threshold
/// and is not over the UI) first raises preClick, then goes to the object whose collider it hits
/// (OnClick, and OnTap of the IClickable on it or above it) or, when it hits none, to OnEmptyClick;
/// a press that moves past the threshold starts a drag of the map object under it (OnDragStart,
/// null over bare ground or for a press that began over the UI). A window or a tutorial step may restrict the player's input (Allow)
/// until it lets go (Disallow).
/// </summary>
public class GameCamera : MonoBehaviour
{
    public delegate void EventHandler();

    [Flags]
    public enum Restrictions
    {
        None = 0,
        Clicks = 1,
        Move = 2,
        SwipeUp = 4,
        NoBase = 8,
        /// <summary>Not a restriction: the camera is zoomed out as far as it goes.</summary>
        PinchedOut = 16,
        /// <summary>Not a restriction: the press under way is still a click, not yet a drag.</summary>
        ReadyForClick = 32
    }

    /// <summary>
    /// Zoom levels, from the nearest.
    /// </summary>
    public enum ZoomLevel
    {
        MIN,
        Close,
        Normal,
        Default,
        Far
    }

    private static readonly Dictionary<ZoomLevel, float> zoomValues = new Dictionary<ZoomLevel, float> {
        { ZoomLevel.MIN, 0f }, { ZoomLevel.Close, 0.25f }, { ZoomLevel.Normal, 0.5f }, { ZoomLevel.Default, 0.5f }, { ZoomLevel.Far, 1f }
    };

    /// <summary>
    /// The camera's half height of view (its orthographic size), zoomed nearest and farthest (SetZoom).
    /// </summary>
    private float NearSize = 8f, FarSize = 30f;

    private const float ZoomTime = 0.3f;

    private const Restrictions All = Restrictions.Clicks | Restrictions.Move | Restrictions.SwipeUp | Restrictions.NoBase;

    private class Restriction
    {
        public Restrictions restricted;
        public List<GameObject> allowed;
    }

    /// <summary>
    /// Each owner's restriction, kept until the owner calls Disallow.
    /// </summary>
    private static readonly Dictionary<object, Restriction> restrictions = new Dictionary<object, Restriction>();

    public static GameCamera instance;

    /// <summary>The camera's transform.</summary>
    public static Transform Transform { get; private set; }

    /// <summary>How far the camera is zoomed out: 0 nearest, 1 farthest.</summary>
    public float zoom { get; private set; }

    public Camera camera { get { return view; } }

    public event EventHandler preClick;

    public event Action<Transform> OnDragStart;

    /// <summary>A click hit the object with this transform.</summary>
    public static event Action<Transform> OnClick;
    /// <summary>A click hit no object.</summary>
    public static event Action OnEmptyClick;

    /// <summary>A drag over no object began to scroll the map.</summary>
    public static event Action OnScrollBegin;

    /// <summary>Raised once the camera has reached the point Show moved it to; its handlers are then dropped.</summary>
    public event EventHandler onCameraReach;

    private bool reaching;

    /// <summary>The transform the camera keeps looking at, until a drag of the map.</summary>
    private Transform followed;

    private Vector3 pressPosition;

    /// <summary>The press began over the UI (a drag out of a window): it doesn't scroll the map.</summary>
    private bool pressOverUI;

    /// <summary>Objects watched until the drag under way ends: owner, object, call on a drop over it.</summary>
    private static readonly Dictionary<object, KeyValuePair<GameObject, Action>> dragOverObservers = new Dictionary<object, KeyValuePair<GameObject, Action>>();
    private bool dragging;
    private Camera view;

    /// <summary>
    /// What every owner's restriction together forbids.
    /// </summary>
    public static Restrictions GetRestrictions()
    {
        DropDestroyedOwners();
        var result = Restrictions.None;
        foreach (Restriction restriction in restrictions.Values)
            result |= restriction.restricted;
        if (instance != null && instance.zoom >= 1f)
            result |= Restrictions.PinchedOut;
        if (instance != null && Input.GetMouseButton(0) && !instance.dragging)
            result |= Restrictions.ReadyForClick;
        return result;
    }

    /// <summary>
    /// For _owner, allows only the actions in _allowed, and input only on _mapObject and the
    /// _uiObjects (and their children).
    /// </summary>
    public static void Allow(object _owner, Restrictions _allowed, GameObject _mapObject, IEnumerable<GameObject> _uiObjects)
    {
        var allowed = new List<GameObject>(_uiObjects);
        if (_mapObject != null)
            allowed.Add(_mapObject);
        restrictions[_owner] = new Restriction { restricted = All & ~_allowed, allowed = allowed };
    }

    public static void Allow(object _owner, Restrictions _allowed, GameObject _mapObject, GameObject _uiObject)
    {
        Allow(_owner, _allowed, _mapObject, new[] { _uiObject });
    }

    public static void Disallow(object _owner)
    {
        restrictions.Remove(_owner);
    }

    /// <summary>
    /// The running tutorials restrict input to their stage's targets anew, after a step changed
    /// them.
    /// </summary>
    public static void UpdateRestrictions()
    {
        foreach (Mimenia.SDK.Tutorial.Tutorial tutorial in Mimenia.SDK.Tutorial.Tutorial.Existing)
            tutorial.UpdateRestrictions();
    }

    /// <summary>
    /// An owner that is gone (a window of an earlier start, destroyed open) restricts nothing.
    /// </summary>
    private static void DropDestroyedOwners()
    {
        foreach (object owner in new List<object>(restrictions.Keys))
            if (owner is UnityEngine.Object && (UnityEngine.Object) owner == null)
                restrictions.Remove(owner);
    }

    /// <summary>
    /// True when a restriction lets input through only elsewhere: _object is none of its allowed
    /// objects nor their child.
    /// </summary>
    public static bool CheckUINoChild(GameObject _object)
    {
        DropDestroyedOwners();
        foreach (Restriction restriction in restrictions.Values)
        {
            if (restriction.restricted == Restrictions.None)
                continue;
            if (!restriction.allowed.Exists(_a => _a != null && _object.transform.IsChildOf(_a.transform)))
                return true;
        }
        return false;
    }

    private void Awake()
    {
        instance = this;
        Transform = transform;
        view = GetComponent<Camera>();
        zoom = Mathf.InverseLerp(NearSize, FarSize, view.orthographicSize);
    }

    private void Update()
    {
        float threshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 10;
        if (Input.GetMouseButtonDown(0))
        {
            pressPosition = Input.mousePosition;
            pressOverUI = IsOverUI();
            dragging = false;
        }
        if (Input.GetMouseButton(0) && !dragging && !IsOverUI() && (Input.mousePosition - pressPosition).magnitude >= threshold
            && (GetRestrictions() & Restrictions.Move) == 0)
        {
            dragging = true;
            followed = null;
            RaycastHit hit;
            Transform target = !pressOverUI && view != null && Physics.Raycast(view.ScreenPointToRay(pressPosition), out hit) ? hit.collider.transform : null;
            if (OnDragStart != null)
                OnDragStart(target);
            if (target == null && !pressOverUI)
                OnScrollBegin.Execute();
        }
        if (Input.GetMouseButtonUp(0) && dragOverObservers.Count > 0)
            DropOver();
        if (Input.GetMouseButtonUp(0) && !IsOverUI() && (GetRestrictions() & Restrictions.Clicks) == 0)
        {
            if ((Input.mousePosition - pressPosition).magnitude < threshold)
            {
                if (preClick != null)
                    preClick();
                Click();
            }
        }
    }

    /// <summary>
    /// Until the drag under way (one out of a window) ends, watches _target: released over it, the
    /// drag calls _onDrop. An owner watches one object at a time.
    /// </summary>
    public static void StartDragOverObserving(object _owner, GameObject _target, Action _onDrop)
    {
        dragOverObservers[_owner] = new KeyValuePair<GameObject, Action>(_target, _onDrop);
    }

    private void DropOver()
    {
        RaycastHit hit;
        GameObject over = view != null && Physics.Raycast(view.ScreenPointToRay(Input.mousePosition), out hit) ? hit.collider.gameObject : null;
        var observers = new List<KeyValuePair<GameObject, Action>>(dragOverObservers.Values);
        dragOverObservers.Clear();
        foreach (KeyValuePair<GameObject, Action> observer in observers)
            if (over != null && observer.Key == over)
                observer.Value();
    }

    private void Click()
    {
        RaycastHit hit;
        if (!Physics.Raycast(view.ScreenPointToRay(Input.mousePosition), out hit))
        {
            OnEmptyClick.Execute();
            return;
        }
        OnClick.Execute(hit.collider.transform);
        IClickable clickable = hit.collider.GetComponentInParent<IClickable>();
        if (clickable != null)
            clickable.OnTap();
    }

    /// <summary>The point of the ground (y = 0) under the pointer.</summary>
    public Vector3 ScreenPointToNavCoord()
    {
        Ray ray = view.ScreenPointToRay(Input.mousePosition);
        float distance;
        return new Plane(Vector3.up, Vector3.zero).Raycast(ray, out distance) ? ray.GetPoint(distance) : ray.origin.SetY(0);
    }

    /// <summary>The point of the ground the camera looks at.</summary>
    public Vector3 GetPivot()
    {
        Ray ray = new Ray(transform.position, transform.forward);
        float distance;
        return new Plane(Vector3.up, Vector3.zero).Raycast(ray, out distance) ? ray.GetPoint(distance) : transform.position.SetY(0);
    }

    /// <summary>Moves the camera over the ground so that it looks at _position.</summary>
    public void Show(Vector3 _position)
    {
        transform.position += (_position - GetPivot()).SetY(0);
        reaching = true;
    }

    public void Show(MapObject _object)
    {
        Show(_object.transform.position);
    }

    /// <summary>Keeps the camera looking at _target while it lives, until the player drags the map.</summary>
    public void Follow(Transform _target)
    {
        followed = _target;
    }

    public void Zoom(ZoomLevel _level, bool _animated = true)
    {
        Zoom(zoomValues[_level], _animated);
    }

    /// <summary>
    /// Zooms the camera to _zoom (0 nearest, 1 farthest), looking at the same point.
    /// </summary>
    public void Zoom(float _zoom, bool _animated = true)
    {
        StopCoroutine("ZoomRoutine");
        if (_animated && gameObject.activeInHierarchy)
            StartCoroutine("ZoomRoutine", Mathf.Clamp01(_zoom));
        else
            SetZoom(Mathf.Clamp01(_zoom));
    }

    /// <summary>
    /// Sets the camera's half height of view, zoomed nearest and farthest.
    /// </summary>
    public void SetZoom(float _near, float _far)
    {
        NearSize = _near;
        FarSize = _far;
    }

    /// <summary>
    /// Sets the zoom (0 nearest, 1 farthest) that a level moves the camera to.
    /// </summary>
    public void SetZoomValues(ZoomLevel _level, float _zoom)
    {
        zoomValues[_level] = _zoom;
    }

    /// <summary>
    /// Shakes the camera for _milliseconds, by up to _strength, dying away with _fade.
    /// </summary>
    public static void SetCameraShake(int _milliseconds, bool _fade, float _strength)
    {
        if (instance != null)
            instance.StartCoroutine(instance.Shake(_milliseconds / 1000f, _fade, _strength));
    }

    private System.Collections.IEnumerator Shake(float _time, bool _fade, float _strength)
    {
        Vector3 offset = Vector3.zero;
        for (float time = 0f; time < _time; time += Time.deltaTime)
        {
            float strength = _fade ? _strength * (1f - time / _time) : _strength;
            transform.position -= offset;
            offset = new Vector3(UnityEngine.Random.Range(-strength, strength), UnityEngine.Random.Range(-strength, strength), 0f);
            transform.position += offset;
            yield return null;
        }
        transform.position -= offset;
    }

    private System.Collections.IEnumerator ZoomRoutine(float _zoom)
    {
        float from = zoom;
        for (float time = 0f; time < ZoomTime; time += Time.deltaTime)
        {
            SetZoom(Mathf.Lerp(from, _zoom, time / ZoomTime));
            yield return null;
        }
        SetZoom(_zoom);
    }

    private void SetZoom(float _zoom)
    {
        zoom = _zoom;
        view.orthographicSize = Mathf.Lerp(NearSize, FarSize, _zoom);
    }

    /// <summary>The object under the pointer; null over none.</summary>
    public GameObject GetScreenPointObject()
    {
        RaycastHit hit;
        return Physics.Raycast(view.ScreenPointToRay(Input.mousePosition), out hit) ? hit.collider.gameObject : null;
    }

    /// <summary>The objects under the pointer, the nearest first.</summary>
    public GameObject[] GetScreenPointObjects()
    {
        return Array.ConvertAll(Physics.RaycastAll(view.ScreenPointToRay(Input.mousePosition)), _hit => _hit.collider.gameObject);
    }

    /// <summary>Sorts the entities by their distance from _point, the nearest first.</summary>
    public void SortByDistance(List<Mimenia.SDK.Entities.EntityBase> _entities, Vector3 _point)
    {
        _entities.Sort((_a, _b) => (_a.ViewObjectWorldPosition - _point).sqrMagnitude.CompareTo((_b.ViewObjectWorldPosition - _point).sqrMagnitude));
    }

    /// <summary>Of the entities that meet _condition, the one nearest to the point the camera looks at; null when none does.</summary>
    public Mimenia.SDK.Entities.EntityBase FindNearest(Mimenia.SDK.Entities.EntityBase[] _entities, Func<Mimenia.SDK.Entities.EntityBase, bool> _condition)
    {
        Vector3 pivot = GetPivot();
        Mimenia.SDK.Entities.EntityBase nearest = null;
        foreach (Mimenia.SDK.Entities.EntityBase entity in _entities)
            if (_condition(entity) && (nearest == null || (entity.ViewObjectWorldPosition - pivot).sqrMagnitude < (nearest.ViewObjectWorldPosition - pivot).sqrMagnitude))
                nearest = entity;
        return nearest;
    }

    /// <summary>Of the objects, the one nearest to the point the camera looks at; null for none.</summary>
    public GameObject FindNearest(List<GameObject> _objects)
    {
        Vector3 pivot = GetPivot();
        GameObject nearest = null;
        foreach (GameObject item in _objects)
            if (item != null && (nearest == null || (item.transform.position - pivot).sqrMagnitude < (nearest.transform.position - pivot).sqrMagnitude))
                nearest = item;
        return nearest;
    }

    /// <summary>Moves the camera to look at the object.</summary>
    public void ShowObject(Transform _target)
    {
        Show(_target.position);
    }

    /// <summary>
    /// Moves the camera to look at the object shifted by _offset (at once: it moves in one step,
    /// animated or not); _onReach hears it arrive; with _follow it then keeps following the object.
    /// </summary>
    public void ShowObject(Transform _target, EventHandler _onReach, bool _follow, Vector3 _offset, bool _animated)
    {
        if (_onReach != null)
            onCameraReach += _onReach;
        Show(_target.position + _offset);
        if (_follow)
            Follow(_target);
    }

    private void LateUpdate()
    {
        if (followed != null)
            transform.position += (followed.position - GetPivot()).SetY(0);
        if (!reaching)
            return;
        reaching = false;
        EventHandler reached = onCameraReach;
        onCameraReach = null;
        if (reached != null)
            reached();
    }

    private static bool IsOverUI()
    {
        return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
    }
}
