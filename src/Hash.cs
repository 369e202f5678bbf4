using UnityEngine;

/// <summary>
/// Hashes of the animator states and parameters that the unit and barn appearances play and set.
/// </summary>
public static class Hash
{
    public static readonly int idIdle = Animator.StringToHash("Idle");
    public static readonly int idIdle1 = Animator.StringToHash("Idle1");
    public static readonly int idIdle2 = Animator.StringToHash("Idle2");
    public static readonly int idIdle3 = Animator.StringToHash("Idle3");
    public static readonly int idMove = Animator.StringToHash("Move");
    public static readonly int idSpeed = Animator.StringToHash("speed");
    public static readonly int random = Animator.StringToHash("random");
}
