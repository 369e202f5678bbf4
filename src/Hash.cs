using UnityEngine;

/// <summary>
/// Hashes of the animator parameters the unit appearances set.
/// </summary>
public static class Hash
{
    public static readonly int idMove = Animator.StringToHash("Move");
    public static readonly int idSpeed = Animator.StringToHash("speed");
    public static readonly int random = Animator.StringToHash("random");
}
