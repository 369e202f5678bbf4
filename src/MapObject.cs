using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// An object placed on the map (a building's view): it takes the nav cells under its footprint,
/// is tapped through its collider, selected and deselected through Map, and can be dragged to a
/// new place.
/// </summary>
public class MapObject : MonoBehaviour, IMapObject, IClickable
{
    /// <summary>What kind of object it is, for the rules of where it may stand.</summary>
    public enum Type
    {
        Normal,
        Fence
    }

    /// <summary>Which cells it may stand on: in opened areas only, or in any.</summary>
    public enum AreaMethod
    {
        Opened,
        Any
    }

    /// <summary>Every map object alive.</summary>
    public static readonly List<MapObject> objectList = new List<MapObject>();

    /// <summary>A map object is going away.</summary>
    public static event Action<MapObject> OnRemove;
    /// <summary>Every map object created so far has started and turned its collider on.</summary>
    public static event Action OnAllCollidersActivated;

    private static int collidersWaiting;

    /// <summary>The footprint in cells on x and z and the height, unflipped.</summary>
    [SerializeField] private Vector3 size = Vector3.one;
    [SerializeField] private bool isFlipped;
    /// <summary>The plate on the ground under it that the edit mode shows (unset: none).</summary>
    [SerializeField] private GameObject foundation;

    private bool clickable = true;
    private bool madeCollider;
    private bool started;
    private Vector3 baseScale;
    private Coroutine selectRoutine;

    /// <summary>The box taps hit; made from the footprint when the view has none.</summary>
    public BoxCollider Collider { get; private set; }

    /// <summary>The entity's data while the object shows an entity.</summary>
    [NonSerialized] public ComponentMapObjectData data;

    /// <summary>The footprint on x and z (swapped while flipped) and the height: the entity's, else the view's own.</summary>
    public Vector3 MapSize
    {
        get { return data != null ? data.MapSize : ViewSize; }
    }

    /// <summary>The footprint the view itself gives, swapped while flipped.</summary>
    public Vector3 ViewSize
    {
        get { return isFlipped ? new Vector3(size.z, size.y, size.x) : size; }
    }

    /// <summary>The entity's view the object belongs to; null for an object of no entity.</summary>
    public EntityView View
    {
        get { return GetComponentInParent<EntityView>(); }
    }

    /// <summary>Where the object's bubbles show: its entity view's bubble node, else the object itself.</summary>
    public Transform BubbleNode
    {
        get
        {
            EntityView view = View;
            return view != null && view.BubbleNode != null ? view.BubbleNode : transform;
        }
    }

    public Vector3 Size { get { return MapSize; } }

    public bool IsClickable
    {
        get { return clickable && isActiveAndEnabled && (data == null || data.IsClickable); }
        set { clickable = value; }
    }

    /// <summary>Moving on its own or being dragged: not filed in the map's cells meanwhile.</summary>
    public bool IsDynamic
    {
        get { return (data != null && data.IsDynamic) || (Map.instance != null && Map.instance.CurrenltyDragged == this); }
    }

    /// <summary>Mirrored; its footprint turns with it.</summary>
    public bool IsFlipped
    {
        get { return isFlipped; }
        set
        {
            isFlipped = value;
            Vector3 scale = transform.localScale;
            scale.x = Mathf.Abs(scale.x) * (value ? -1 : 1);
            transform.localScale = scale;
            if (data != null)
                data.IsFlipped = value;
        }
    }

    /// <summary>The footprint around the object's position.</summary>
    public Bounds BoundingBox { get { return new Bounds(transform.position, MapSize); } }

    /// <summary>The footprint rounded up to whole cells.</summary>
    public Bounds BoundingBoxCeiled
    {
        get
        {
            Vector3 s = MapSize;
            return new Bounds(transform.position, new Vector3(Mathf.Ceil(s.x), s.y, Mathf.Ceil(s.z)));
        }
    }

    private void Awake()
    {
        objectList.Add(this);
        collidersWaiting++;
        Collider = GetComponent<BoxCollider>();
        if (Collider == null)
        {
            Collider = gameObject.AddComponent<BoxCollider>();
            madeCollider = true;
        }
        Collider.enabled = false;
    }

    /// <summary>Takes its cells and turns its collider on; the last to start raises OnAllCollidersActivated.</summary>
    private void Start()
    {
        if (madeCollider)
        {
            Collider.size = MapSize;
            Collider.center = new Vector3(0, MapSize.y * 0.5f, 0);
        }
        Collider.enabled = true;
        baseScale = transform.localScale;
        if (!IsDynamic)
            Map.ApplyNavArea(BoundingBox, this, true, false);

        started = true;
        if (--collidersWaiting == 0)
            OnAllCollidersActivated.Execute();
    }

    private void OnDestroy()
    {
        objectList.Remove(this);
        if (!started)
            collidersWaiting--;
        if (Map.instance != null)
        {
            if (Map.instance.CurrenltyDragged == this)
                Map.instance.DragCancel(true);
            Deselect();
        }
        Map.ApplyNavArea(BoundingBox, this, false);
        OnRemove.Execute(this);
    }

    /// <summary>A tap selects the object; a tap while another object is dragged does nothing.</summary>
    public void OnTap()
    {
        if (!IsClickable || (Map.instance != null && Map.instance.CurrenltyDragged != null))
            return;
        if (data != null)
            data.OnObjectSelect();
        else
            Select();
    }

    /// <summary>Makes it the selected object, framed on the ground (the frame follows it while dragged), with a short bounce of its view.</summary>
    public void Select()
    {
        if (Map.instance != null)
            Map.instance.Select(this);
        if (SelectionHighlight.instance != null)
            SelectionHighlight.instance.ShowHighlight(this, IsDynamic);
        SelectSkipToEnd();
        selectRoutine = StartCoroutine(Bounce());
    }

    /// <summary>Ends the selection's bounce at once.</summary>
    public void SelectSkipToEnd()
    {
        if (selectRoutine == null)
            return;
        StopCoroutine(selectRoutine);
        selectRoutine = null;
        transform.localScale = baseScale;
    }

    public void Deselect()
    {
        SelectSkipToEnd();
        if (Map.instance == null || Map.instance.Selected != this)
            return;
        Map.instance.Deselect(this);
        if (SelectionHighlight.instance != null)
            SelectionHighlight.instance.Hide();
    }

    /// <summary>Shows or hides its foundation (EntitiesController.ShowFoundations).</summary>
    public void ShowFoundation(bool _show)
    {
        if (foundation != null)
            foundation.SetActive(_show);
    }

    /// <summary>Starts moving it with the finger (unless its entity may not move); see Map.StartDrag.</summary>
    public void StartDrag(Action _onAccept, Action _onCancel)
    {
        if (data != null && !data.IsDraggable)
            return;
        Map.instance.StartDrag(this, _onAccept, _onCancel);
    }

    /// <summary>Grows and squashes the view for 0.3 s.</summary>
    private IEnumerator Bounce()
    {
        baseScale = transform.localScale;
        for (float t = 0; t < 0.3f; t += Time.deltaTime)
        {
            float k = Mathf.Sin(t / 0.3f * Mathf.PI) * 0.1f;
            transform.localScale = Vector3.Scale(baseScale, new Vector3(1 + k, 1 - k, 1 + k));
            yield return null;
        }
        transform.localScale = baseScale;
        selectRoutine = null;
    }
}
