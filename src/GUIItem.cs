/*
 * Base component for GUIList entries that tracks whether the entry is initialized; GUIList calls
 * Deinit on entries it hides.
 */
using UnityEngine;

public class GUIItem : MonoBehaviour
{
    public static readonly Color GoodColor = new Color(112 / 255f, 222 / 255f, 58 / 255f);
    public static readonly Color BadColor = new Color(1f, 42 / 255f, 0);
    public static readonly Color WarningColor = new Color(1f, 1f, 39 / 255f);
    public static readonly Color DarkOutlineColor = new Color(76f / 255f, 57f / 255f, 44 / 255f);
    public static readonly Color LightOutlineColor = new Color(76f / 255f, 57f / 255f, 44 / 255f);

    /// <summary>
    /// GUIList sets this to the entry's position in its list when the item is created.
    /// </summary>
    [HideInInspector] public int index;

    public bool IsInitialized { get; protected set; }

    public virtual void Init()
    {
        IsInitialized = true;
    }

    public virtual void Deinit()
    {
        IsInitialized = false;
    }
}
