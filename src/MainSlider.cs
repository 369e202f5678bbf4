/*
 * Shows a 0–1 fill by resizing a RectTransform, either at once through value or eased over time by
 * SetAnimated. The first assignment caches the rect's size and per-axis stretching; if that size
 * is still zero, caching is retried a frame later and the stored fill is reapplied.
 */
using System.Collections;
using UnityEngine;

public class MainSlider : MonoBehaviour
{
    public RectTransform Image;
    [SerializeField, HideInInspector] private bool isInitialized;
    [HideInInspector, SerializeField] private float width;
    [HideInInspector, SerializeField] private float height;
    [SerializeField, HideInInspector] private bool isStretchedX;
    [SerializeField, HideInInspector] private bool isStretchedY;
    private float fillAmount;
    private Coroutine initTimeoutRoutine;
    private Coroutine routine;

    /// <summary>
    /// At most one retry runs at a time, and OnDisable stops a pending one.
    /// </summary>
    private void Init()
    {
        width = Image.rect.width;
        height = Image.rect.height;
        isStretchedX = Image.anchorMin.x != Image.anchorMax.x;
        isStretchedY = Image.anchorMin.y != Image.anchorMax.y;

        if (width > 0 && height > 0)
        {
            isInitialized = true;
            value = fillAmount;
        }
        else if (initTimeoutRoutine == null)
            initTimeoutRoutine = StartCoroutine(InitTimeout());
    }

    private void OnDisable()
    {
        this.StopCoroutine(ref initTimeoutRoutine);
    }

    private IEnumerator InitTimeout()
    {
        yield return null;
        initTimeoutRoutine = null;
        Init();
    }

    public float value
    {
        set
        {
            fillAmount = Mathf.Clamp01(value);

            if (!isInitialized)
                Init();
            
            // On a stretched X axis sizeDelta is relative to the anchors: width 200 and fill 0.25
            // give -150, leaving 50 wide; unstretched it is 50 directly.
            Image.sizeDelta = new Vector2(isStretchedX ? width * (fillAmount - 1.0f) : width * fillAmount
                                        , isStretchedY ? 0.0f : height);
        }
    }

    public void SetAnimated(float _value, float _time, Easing.EaseFunction _easeFunction = null)
    {
        if (routine != null)
            StopCoroutine(routine);

        routine = this.StartCoroutineSafe(AnimEnum(_value, _time, _easeFunction ?? Easing.linear));

        if (routine == null)
            value = _value;
    }

    private IEnumerator AnimEnum(float _value, float _time, Easing.EaseFunction _easeFunction)
    {
        var t = 0.0f;
        // Fraction of the animation per second: _time 2 gives 0.5.
        var step = 1.0f / _time;
        var startValue = fillAmount;

        while (t < 1.0f)
        {
            value = _easeFunction.Invoke(startValue, _value, t);
            t += Time.deltaTime * step;
            yield return null;
        }
        // Lands exactly on the target, since the last eased step was taken with t below 1.
        value = _value;
        routine = null;
    }
}
