using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Объект для пузырика, который не вещает никакого многословного текста, а выполняет какое-то действие.
/// тап по нему вызывает OnTap у MapObject, что обеспечивается в Techs.Simple с помощью тегов или ComponentPresets
/// </summary>
public class BubbleButton : Bubble, IPointerClickHandler, IClickable
{ 
    public System.Action onClick;
    public string soundReaction;

    /// <summary>
    /// An assigned onClick replaces the owner's OnTap. The sound plays either way.
    /// </summary>
    public void OnTap()
    {
        if (onClick != null)
        {
            onClick();
        }
        else
        {
            MapObject owner = GetComponentInParent<MapObject>();
            if (owner != null)
            {
                owner.SendMessage("OnTap");
            }
        }

        if (!string.IsNullOrEmpty(soundReaction))
        {
            AudioController.Play(soundReaction);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnTap();
    }
}
