using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The map camera. Each click it takes (a press and release that stays within the drag threshold
/// and is not over the UI) first raises preClick, then goes to the object whose collider it hits
/// (OnClick, and OnTap of the IClickable on it or above it) or, when it hits none, to OnEmptyClick.
/// </summary>
public class GameCamera : MonoBehaviour
{
    public delegate void EventHandler();

    public static GameCamera instance;

    public event EventHandler preClick;

    /// <summary>A click hit the object with this transform.</summary>
    public static event Action<Transform> OnClick;
    /// <summary>A click hit no object.</summary>
    public static event Action OnEmptyClick;

    /// <summary>What a step of the game holds the camera from doing.</summary>
    [Flags]
    public enum Restrictions { None = 0, Move = 1 << 0, Clicks = 1 << 1, SwipeUp = 1 << 2 }

    private static Restrictions restrictions;

    /// <summary>Raised once the camera has reached the point Show moved it to; its handlers are then dropped.</summary>
    public event EventHandler onCameraReach;

    private bool reaching;

    private Vector3 pressPosition;
    private Camera view;

    private void Awake()
    {
        instance = this;
        view = GetComponent<Camera>();
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            pressPosition = Input.mousePosition;
        }
        if (Input.GetMouseButtonUp(0) && !IsOverUI())
        {
            float threshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 10;
            if ((Input.mousePosition - pressPosition).magnitude < threshold)
            {
                if (preClick != null)
                    preClick();
                Click();
            }
        }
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

    /// <summary>Moves the camera over the ground so that it looks at _position.</summary>
    public void Show(Vector3 _position)
    {
        Ray ray = new Ray(transform.position, transform.forward);
        float distance;
        Vector3 looked = new Plane(Vector3.up, Vector3.zero).Raycast(ray, out distance) ? ray.GetPoint(distance) : transform.position.SetY(0);
        transform.position += (_position - looked).SetY(0);
        reaching = true;
    }

    public static Restrictions GetRestrictions()
    {
        return restrictions;
    }

    private void LateUpdate()
    {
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
