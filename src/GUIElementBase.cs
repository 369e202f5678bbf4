/*
 * Base for UI elements that expose opened and closed events backed by protected delegates.
 */
using UnityEngine;

public abstract class GUIElementBase : MonoBehaviour
{
    protected System.Action onThisOpened;

    protected System.Action onThisClosed;

    /// <summary>
    /// Outside code can only subscribe or unsubscribe; subclasses invoke the protected field.
    /// </summary>
    public event System.Action OnThisOpened
    {
        add { onThisOpened += value; }
        remove { onThisOpened -= value; }
    }

    public event System.Action OnThisClosed
    {
        add { onThisClosed += value; }
        remove { onThisClosed -= value; }
    }
}
