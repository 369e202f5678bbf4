/*
 * Bubble anchor that follows global UI visibility. It subscribes in Awake, starts hidden if the UI
 * is already hidden, and turns its game object on or off with each change.
 */
using UnityEngine;


public class BubbleNode : MonoBehaviour
{
    void Awake()
    {
        // The handler is removed in OnDestroy rather than OnDisable, so the node keeps receiving
        // changes while inactive and can be shown again.
        UIEventManager.OnUIVisibilityChanged += HideStuff;
        if (UIEventManager.IsUIHidden)
        {
            HideStuff(false);
        }
    }

    void OnDestroy()
    {
        UIEventManager.OnUIVisibilityChanged -= HideStuff;
    }

    public void HideStuff(bool _isVisible)
    {
        gameObject.SetActive(_isVisible);
    }

    public void HideStuff()
    {
        HideStuff(!UIEventManager.IsUIHidden);
    }
}
