/// <summary>
/// Easing curves: each takes the start and end values and the progress from 0 to 1, and gives the
/// value at that progress.
/// </summary>
public static class Easing {
    /// <summary>
    /// Has the same signature as every curve here, so any of them can be stored or passed as one
    /// value.
    /// </summary>
    public delegate float EaseFunction(float start, float end, float value);

    /// <summary>
    /// Progress is not clamped: 1.5 gives start plus 1.5 times the change, beyond end.
    /// </summary>
    public static float linear(float start, float end, float value) {
        return start + (end - start) * value;
    }

    public static float easeOutCubic(float start, float end, float value) {
        // Shifting progress down by one makes the cube run from -1 to 0; progress 0.5 gives 1 -
        // 0.125 = 0.875 of the change.
        value--;
        return start + (end - start) * (value * value * value + 1);
    }

    public static float easeInOutQuad(float start, float end, float value) {
        // Doubling splits the run into halves; at 0.75 the second half uses 0.5 and gives start +
        // 0.875 of the change.
        value *= 2;
        if (value < 1) return start + (end - start) / 2 * value * value;
        value--;
        return start - (end - start) / 2 * (value * (value - 2) - 1);
    }

    public static float easeInOutSine(float start, float end, float value) {
        return start - (end - start) / 2 * (UnityEngine.Mathf.Cos(UnityEngine.Mathf.PI * value) - 1);
    }

    public static float easeInOutCirc(float start, float end, float value) {
        value *= 2;
        if (value < 1) return start - (end - start) / 2 * (UnityEngine.Mathf.Sqrt(1 - value * value) - 1);
        value -= 2;
        return start + (end - start) / 2 * (UnityEngine.Mathf.Sqrt(1 - value * value) + 1);
    }

    public static float easeOutBounce(float start, float end, float value) {
        // From here end holds the change; each parabola piece reaches 1 at its edge, since 7.5625
        // is 2.75 squared.
        end -= start;
        if (value < 1 / 2.75f) return end * (7.5625f * value * value) + start;
        if (value < 2 / 2.75f) { value -= 1.5f / 2.75f; return end * (7.5625f * value * value + .75f) + start; }
        if (value < 2.5 / 2.75) { value -= 2.25f / 2.75f; return end * (7.5625f * value * value + .9375f) + start; }
        value -= 2.625f / 2.75f;
        return end * (7.5625f * value * value + .984375f) + start;
    }
}
