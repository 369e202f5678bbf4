/*
 * Toggles a check mark on each pointer click. The checked state is stored only as whether the
 * check image is enabled; there is no separate flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class CheckBoxButton : MonoBehaviour,
    UnityEngine.EventSystems.IEventSystemHandler,
    UnityEngine.EventSystems.IPointerClickHandler
{
    [SerializeField] private Image checkImage;

    public bool Active
    {
        set
        {
            checkImage.enabled = value;
        }
        get
        {
            return checkImage.enabled;
        }
    }

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData data)
    {   
        Active = !Active;
    }
}
