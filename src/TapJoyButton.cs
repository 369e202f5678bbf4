/*
 * Button that calls TapjoyMimenia.ShowOffers after the base pointer-up handling runs.
 */
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.EventSystems;

public class TapJoyButton : EnhancedButton
{
    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        TapjoyMimenia.ShowOffers();
    }
}
