/*
 * Animates one gift box on the tree: a reset to rest, a jump of the whole box with a smaller hop
 * of its lid, and an opening sequence. Every public entry point calls SetIdle first. That stops
 * running coroutines and restores the bottom, the lid and the scale, so a new animation always
 * starts from rest. Opening squashes and rebounds the bottom, then launches a detached physics
 * copy of the lid and hides the real lid.
 */
using UnityEngine;
using System.Collections;

// Подарок на елке
public class ChristmasTreePresent : AnimJumping
{
    public Transform Bottom;
    public Transform Top;

    Vector3 bottomStartPosition, topStartPosition;

    protected override void Awake()
    {
        base.Awake();

        // Captured once after base setup, and SetIdle restores these values, so both parts must be
        // at rest when Awake runs.
        bottomStartPosition = Bottom.localPosition;
        topStartPosition = Top.localPosition;
    }

    public void SetIdle()
    {
        this.StopAllCoroutines();
        this.Bottom.localPosition = bottomStartPosition;
        this.transform.localScale = baseScale;
        this.Top.localPosition = topStartPosition;
        // Brings back the lid that ROpenUp hides, so a box enabled or jumped again shows its lid.
        this.Top.gameObject.SetActive(true);
    }

    protected override void OnEnable()
    {
        SetIdle();
        base.OnEnable();
        // The lid hops at 30% of JumpHeight on top of the box.
        this.StartCoroutine(JumpAnimation(Top, Vector3.up * JumpHeight * 0.3f));
    }

    public void SetJumping()
    {
        SetIdle();

        this.StartCoroutine(JumpAnimation(this.transform, (JumpInLocalSpace?this.transform.up:Vector3.up) * JumpHeight));
        this.StartCoroutine(JumpAnimation(Top, Vector3.up * JumpHeight * 0.3f));
    }

    public Coroutine OpenUp()
    {
        SetIdle();
        // The returned Coroutine lets a caller yield until the lid has been thrown off.
        return this.StartCoroutine(ROpenUp());
    }

    protected IEnumerator ROpenUp()
    {
        var bottomScale = Bottom.transform.localScale;
        var twn = TweenScaleMulti.Begin(Bottom.gameObject, 2/5f,  bottomScale, new Vector3(1,1,1),      new Vector3(1.1f,0.75f,1.1f));
        // The first tween is polled through its enabled flag, so the rebound tween and the lid
        // launch start only after the squash has finished.
        while(twn.enabled)
            yield return null;

        TweenScaleMulti.Begin(Bottom.gameObject, 0.5f / 5f, bottomScale, new Vector3(1.1f, 0.85f, 1.1f), new Vector3(0.95f,1.1f,0.95f), new Vector3(1,1,1));

        var copy = GameObject.Instantiate(this.Top.gameObject) as GameObject;
        var copyTransform = copy.transform;
        // The copy is parented to the lid with a zeroed local transform and then unparented while
        // keeping its world pose. It therefore starts exactly where the lid is but moves
        // independently of the box.
        copyTransform.SetParent(this.Top, false);
        copyTransform.localPosition = Vector3.zero;
        copyTransform.localScale = Vector3.one;
        copyTransform.localRotation = Quaternion.identity;
        copyTransform.SetParent(null, true);

        var prt = copy.AddComponent<ObjectParticle>();
        prt.UseBounce = true;
        prt.Life = UnityEngine.Random.Range(1.3f, 2.0f);
        prt.AngleSpeed = new Vector3(0, 0, Random.Range(-270f, 270f));
        prt.Speed = Vector3.up * 6 + new Vector3(2,0,2).RandomXZ(-1, 1);
        prt.Gravity = Vector3.down * 9.81f;

        // The real lid stays hidden until the next SetIdle reactivates it.
        this.Top.gameObject.SetActive(false);
    }
}
