/*
 * Sizes a bar to show progress from 0 to 1 as a fraction of the width stored from the slider rect.
 * It can also animate from one value to another over about one second with an ease-out curve.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIOrderRewardProgress : MonoBehaviour
{
    public RectTransform ProgressSlider;
 
    private float _currentValue;
    
    [HideInInspector]
    [SerializeField]
    float fullWidth;
    [HideInInspector]
    [SerializeField]
    float fullHeight;

    /// <summary>
    /// Runs in the editor. The full size is stored in hidden serialized fields, so the play mode
    /// uses the sizes taken from the editor.
    /// </summary>
    void OnValidate()
    {
        fullWidth = ProgressSlider.rect.width;
        fullHeight = ProgressSlider.rect.height;
    }

    public void SetProgress(float _percentage)
    {
        // Values outside 0 to 1 are clamped; for example, 1.5 fills the full width.
        _percentage = Mathf.Clamp01(_percentage);
        _currentValue = _percentage;
        ProgressSlider.sizeDelta = new Vector2(_percentage * fullWidth, fullHeight);
    }

    public Coroutine FillAnimated(float _from, float _to)
    {
        return StartCoroutine(RFillAnimated(_from, _to));
    }

    public Coroutine FillAnimated(float _to)
    {
        return FillAnimated(_currentValue, _to);
    }

    /// <summary>
    /// Time grows by frame time until it reaches 1. The last eased step can stop short of _to, so
    /// the final SetProgress places the bar exactly at the end value.
    /// </summary>
    IEnumerator RFillAnimated(float _from, float _to)
    {
        float time = 0;

        while (time < 1)
        {
            SetProgress(Easing.easeOutCubic(_from, _to, time));
            yield return null;
            time += Time.deltaTime;
        }
        
        SetProgress(_to);
    }
}
