using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The map camera. Each click it takes (a press and release that stays within the drag threshold
/// and is not over the UI) first raises preClick.
/// </summary>
public class GameCamera : MonoBehaviour
{
    public delegate void EventHandler();

    public static GameCamera instance;

    public event EventHandler preClick;

    private Vector3 pressPosition;

    private void Awake()
    {
        instance = this;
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
            if ((Input.mousePosition - pressPosition).magnitude < threshold && preClick != null)
            {
                preClick();
            }
        }
    }

    private static bool IsOverUI()
    {
        return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
    }
}
