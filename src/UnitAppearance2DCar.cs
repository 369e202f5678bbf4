/*
 * Adds the camera's up axis to the 2D flip, tracking whether the car heads down the screen and
 * picking the mirror from both axes.
 */
using UnityEngine;

public class UnitAppearance2DCar : UnitAppearance2D
{
    protected Vector3 Up;

    public StringHashed AnimFwdMove = "edet_levo",
        AnimBackMove = "edet_pravo",
        AnimFwdIdle = "stoit_levo",
        AnimBackIdle = "stoit_pravo";

    protected bool IsDown = true;

    protected override void Awake()
    {
        base.Awake();
        Up = Camera.main.transform.up;
    }

    public override void TurnToward(Vector3 targetPosition)
    {
        Vector3 va = (targetPosition - trans.position);
        float hor = Vector3.Dot(Right, va);
        float vert = Vector3.Dot(Up, va);

        if (Mathf.Abs(hor) >= 0.001f || Mathf.Abs(vert) >= 0.001f)
        {
            IsDown = vert < 0;
            // Heading up inverts the horizontal rule: right and down flips, right and up does not.
            Reverted = (hor > 0) ^ !IsDown;
        }
    }
}
