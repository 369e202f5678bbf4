using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The main screen's raycaster: while a restriction stands (a tutorial stage's targets, an open
/// dialog's buttons: GameCamera.Allow), it hits only the objects it allows, as the map's clicks.
/// </summary>
public class RestrictedRaycaster : GraphicRaycaster
{
    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
        var hits = new List<RaycastResult>();
        base.Raycast(eventData, hits);
        resultAppendList.AddRange(hits.FindAll(_hit => !GameCamera.CheckUINoChild(_hit.gameObject)));
    }
}
