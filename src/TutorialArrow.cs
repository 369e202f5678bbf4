/*
 * Tutorial arrow that endlessly squashes and bobs its first child between the from and to scale
 * and position values, shaped by tweenerCurve and played back and forth.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialArrow : FloatingElement {
    [SerializeField] private AnimationCurve tweenerCurve;
    [SerializeField] private Color fromColor;
    [SerializeField] private Color toColor;
    [SerializeField] private Vector3 fromScale = new Vector3(0.9f, 1.1f, 1f);
    [SerializeField] private Vector3 toScale = new Vector3(1.1f, 0.9f, 1f);
    [SerializeField] private Vector3 fromPosition = new Vector3(0f, -20f, 0f);
    [SerializeField] private Vector3 toPosition = new Vector3(0f, 20f, 0f);
    FloatLinearTweener tweener;

    protected override void OnEnable()
    {
        base.OnEnable();
        // A tweener from an earlier enable is destroyed first, so re-enabling a pooled object does
        // not stack components.
        if(tweener)
            Destroy(tweener);
        SetupTweener();
        tweener.PlayForward();
    }

    void SetupTweener(){
        Transform arrow = transform.GetChild(0);
        Image image = arrow.gameObject.GetComponent<Image>();
        tweener = arrow.gameObject.AddComponent<FloatLinearTweener>();
        tweener.Set(0f, 0f, 1f, 2f, 2f, f => {
            f = tweenerCurve.Evaluate(f);
            arrow.localScale = Vector3.Lerp(fromScale, toScale, f);
            arrow.localPosition = Vector3.Lerp(fromPosition, toPosition, f);
        }, a => {
            // Each finished pass reverses direction, giving a ping-pong loop.
            if(tweener.direction)
                tweener.PlayReverse();
            else tweener.PlayForward();
        });
    }
}
