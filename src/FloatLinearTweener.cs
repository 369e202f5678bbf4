/*
 * Moves a single float linearly toward to or from at a speed in units per second, and pushes every
 * new value to onApplyValue. Set only stores the configuration. PlayForward or PlayReverse picks
 * the speed, and then the base coroutine calls Tween with to or from as the target once per frame.
 */
using UnityEngine;

public class FloatLinearTweener : Tweener {
    public delegate void EventHandler(float value);

    public float value;
    public float from, to, speed, forwardSpeed, reverseSpeed;

    public EventHandler onApplyValue;

    public FloatLinearTweener() {
    }

    public void Set(float value = 0, float from = 0, float to = 1, float forwardSpeed = 1, float reverseSpeed = 1, EventHandler onApplyValue = null, Tweener.EventHandler onFinished = null) {
        this.value = value;
        this.from = from;
        this.to = to;
        this.forwardSpeed = forwardSpeed;
        this.reverseSpeed = reverseSpeed;
        this.onApplyValue = onApplyValue;
        this.onFinished = onFinished;
    }

    public override void ResetToBeginning() {
        base.ResetToBeginning();

        value = from;
        ApplyValue();
    }

    public override void SetToFinished() {
        base.SetToFinished();

        value = to;
        ApplyValue();
    }

    public override void PlayForward() {
        // The speed is swapped even while a tween is running, so a direction change partway
        // through also changes the rate.
        speed = forwardSpeed;
        base.PlayForward();
    }


    public override void PlayReverse() {
        speed = reverseSpeed;
        base.PlayReverse();
    }

    protected override bool TweenForward() {
        return Tween(to);
    }


    protected override bool TweenReverse() {
        return Tween(from);
    }

    /// <summary>
    /// Steps toward target and clamps, so the value lands exactly on it; the equality check below
    /// depends on that. For example, with value 0, to 1, speed 2 and 0.3 s frames, the value goes
    /// to 0.6, then 1.2 is clamped to 1 and the method returns true.
    /// </summary>
    private bool Tween(float target) {
        if (value < target) {
            value += Time.deltaTime * speed;

            if (value > target)
                value = target;
        }
        else if (value > target) {
            value -= Time.deltaTime * speed;

            if (value < target)
                value = target;
        }

        ApplyValue();

        return target == value;
    }

    public override void ApplyValue() {
        if (onApplyValue != null)
            onApplyValue(value);
    }
}
