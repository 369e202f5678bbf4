/*
 * Tutorial hand that loops an animation while enabled: it fades in with the hand sprite, switches
 * to the handPoint sprite and sweeps CurrentTarget across its targets, then switches back and
 * fades out.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TutorialHand : FloatingElement
{
    private Image img;
    private TweenAlpha tweener;

    protected override void OnEnable()
    {
        base.OnEnable();
        img = GetComponent<Image>();

        // The fade tweener is added once and reused across enables.
        if(tweener == null)
        {
            tweener = gameObject.AddComponent<TweenAlpha>();
            tweener.from = 0f;
            tweener.to = 1f;
            tweener.duration = 0.5f;
        }
        OnShow();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        OnHide();
    }

    protected override void OnShow()
    {
        StopCoroutine(nameof(Animate));
        // Coroutines cannot start on an inactive object, hence the check; starting by name matches
        // StopCoroutine(nameof(Animate)).
        if(gameObject.activeSelf)
        {
            StartCoroutine(nameof(Animate));
        }
    }

    protected override void OnHide()
    {
        StopCoroutine(nameof(Animate));
    }

    IEnumerator Animate()
    {
        while (true)
        {
            img.sprite = Icons.hand.GetSprite();
            CurrentTarget = 0f;
            tweener.PlayForward();
            yield return new WaitForEndOfFrame();
            while (tweener.enabled)
                yield return null;
            img.sprite = Icons.handPoint.GetSprite();
            float time = -0.1f;
            // CurrentTarget runs from -0.1 to just past Targets.Count - 0.9 at 1.5 per second;
            // with two targets, that is 1.2 units, about 0.8 seconds.
            while (time <= Targets.Count - 0.9f)
            {
                CurrentTarget = time;
                time += Time.deltaTime * 1.5f;
                yield return null;
            }
            img.sprite = Icons.hand.GetSprite();
            tweener.PlayReverse();
            while (tweener.enabled)
                yield return null;
        }
    }
}
