/*
 * Mirrors a 2D unit's sprite to face where it moves, using the main camera's right axis captured
 * in Awake and a negative X scale as the flipped state.
 */
using UnityEngine;

public class UnitAppearance2D : UnitAppearance
{
    protected Vector3 Right;

    protected override void Awake()
    {
        base.Awake();
        Right = Camera.main.transform.right;
    }

    public override bool Reverted
    {
        get { return trans.localScale.x < 0f; }
        set
        {
            Vector3 scale = trans.localScale;
            scale.x = Mathf.Abs(scale.x) * (value ? -1 : 1);
            trans.localScale = scale;
        }
    }

    float dirSaved = 0f;
    public override void TurnToward(Vector3 _position)
    {
        float _dir = Vector3.Dot(Right, (_position - trans.position).normalized);
        // Eases the stored direction 20% toward the new one per call, so small sideways steps
        // don't flip at once: from 0, a direction of 0.3 gives 0.06, below the 0.1 threshold.
        dirSaved = Mathf.Lerp(dirSaved, _dir, 0.2f);

        if (Mathf.Abs(dirSaved) >= 0.1f)
        {
            Reverted = dirSaved > 0;
        }
    }

    public override void OnMove(Vector3 position, float speed = 1f)
    {
        base.OnMove(position, speed);
        TurnToward(position);
    }

    public override void OnStop()
    {
        base.OnStop();
        dirSaved = 0f;
    }
}
