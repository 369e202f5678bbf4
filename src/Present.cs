/*
 * A gift box built on AnimJumping. Awake records the rest pose of the bottom and the lid, and
 * SetIdle restores it after stopping all coroutines. Enabling the object or calling SetJumping
 * starts the jump loops. OpenUp squashes the bottom, launches a detached copy of the lid as a
 * bouncing particle, and hides the real lid.
 */
using System.Collections;
using Mimenia.SDK;
using UnityEngine;

public class Present : AnimJumping
{
    public Transform Top;

    Vector3 bottomStartPosition;
    Vector3 topStartPosition;
    Vector3 topStartScale;

    Vector3 shadowStartPosition;

    Vector3 shadowScale;

    protected override void Awake()
    {
        base.Awake();
        // Recorded once so SetIdle can undo any tweens or jumps.
        bottomStartPosition = TransformTarget.localPosition;
        topStartPosition = Top.localPosition;
        topStartScale = Top.localScale;
    }

    public void SetIdle()
    {
        // Coroutines stop first so a running jump cannot overwrite the restored pose.
        StopAllCoroutines();
        TransformTarget.localPosition = bottomStartPosition;
        TransformTarget.localScale = baseScale;
        Top.localPosition = topStartPosition;
        Top.localScale = topStartScale;
        Top.gameObject.SetActive(true);
    }

    protected override void OnEnable()
    {
        SetIdle();
        base.OnEnable();
        // On enable only the lid bobs, at 30% of JumpHeight.
        StartCoroutine(JumpAnimation(Top, Vector3.up * JumpHeight * 0.3f, true, topStartScale));
    }

    public void SetJumping()
    {
        SetIdle();
        // Unity cannot start coroutines on an inactive object, so the jumps are skipped in that
        // case.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(JumpAnimation(TransformTarget, (JumpInLocalSpace ? TransformTarget.up : Vector3.up) * JumpHeight, true, baseScale));
            StartCoroutine(JumpAnimation(Top, Vector3.up * JumpHeight * 0.3f, true, topStartScale));
        }
    }

    public Coroutine OpenUp()
    {
        SetIdle();
        if (gameObject.activeInHierarchy)
        {
            return StartCoroutine(ROpenUp());
        }
        return null;
    }

    protected IEnumerator ROpenUp()
    {
        var bottomScale = TransformTarget.transform.localScale;
        TweenScaleMulti twn = TweenScaleMulti.Begin(TransformTarget.gameObject, 0.4f, bottomScale, Vector3.one, new Vector3(1.1f, 0.75f, 1.1f));
        // Waits until the first squash tween disables itself.
        while (twn.enabled)
        {
            yield return null;
        }

        TweenScaleMulti.Begin(TransformTarget.gameObject, 0.1f, bottomScale, new Vector3(1.1f, 0.85f, 1.1f), new Vector3(0.95f, 1.1f, 0.95f), Vector3.one);

        var topCopy = Instantiate(Top.gameObject);
        var topTransform = topCopy.transform;
        // The copy is parented to the lid and then detached with its world pose kept, so it starts
        // exactly over the lid.
        topTransform.SetParent(Top, false);
        topTransform.localPosition = Vector3.zero;
        topTransform.localScale = Vector3.one;
        topTransform.localRotation = Quaternion.identity;
        topTransform.SetParent(null, true);

        ObjectParticle prt = topCopy.AddComponent<ObjectParticle>();
        prt.UseBounce = true;
        // The lid copy lives 1.3 to 2 s, spins up to 270°/s either way, and flies upward at 6 with
        // a random horizontal push.
        prt.Life = Random.Range(1.3f, 2);
        prt.AngleSpeed = new Vector3(0, 0, Random.Range(-270f, 270f));
        prt.Speed = Vector3.up * 6 + Extensions.RandomXZ(new Vector3(2, 0, 2), -1, 1);
        prt.Gravity = Vector3.down * 9.81f;

        Top.gameObject.SetActive(false);
    }
}
