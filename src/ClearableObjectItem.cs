using System;
using UnityEngine;

/// <summary>
/// One part of a ClearableObject; cleared when its life runs out, reporting each change of state.
/// </summary>
public class ClearableObjectItem : MonoBehaviour
{
    public enum ClearState
    {
        Uncleared,
        Cleared
    }

    [NonSerialized] public ClearableObject Owner;
    public Collider Collider;

    /// <summary>
    /// (item, previous state, new state).
    /// </summary>
    public event Action<ClearableObjectItem, ClearState, ClearState> OnStateChanged;

    private ClearState state;
    private float life = 1;

    public ClearState State
    {
        get { return state; }
        set
        {
            if (state == value)
                return;
            ClearState previous = state;
            state = value;
            OnStateChanged?.Invoke(this, previous, value);
        }
    }

    /// <summary>
    /// From 1, whole, to 0, when the item is cleared.
    /// </summary>
    public float Life
    {
        get { return life; }
        set
        {
            life = Mathf.Clamp01(value);
            if (life <= 0)
                State = ClearState.Cleared;
        }
    }
}
