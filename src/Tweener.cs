/*
 * Base for tweens run by a coroutine. PlayForward or PlayReverse sets the direction and the step
 * function. TweenRoutine waits for the end of the frame, then calls the step function once per
 * frame until it returns true, and then raises onFinished with the direction. A Play call during a
 * run only swaps the step function, so the running coroutine turns around in place.
 */
using System.Collections;
using UnityEngine;

public abstract class Tweener : MonoBehaviour {
	public delegate bool TweenEventHandler();
	public delegate void EventHandler(bool direction);

	public EventHandler onFinished;
	protected TweenEventHandler tweenFunc;

	protected virtual void Awake() {
		// done starts as true so that the first Play call starts the coroutine.
		done = true;
		direction = false;
	}

	public bool done {
		get;
		protected set;
	}

	public bool direction {
		get;
		protected set;
	}

	public virtual void ResetToBeginning() {
		direction = false;
		Stop();
	}

	public virtual void SetToFinished() {
		direction = true;
		Stop();
	}

	protected abstract bool TweenForward();
	protected abstract bool TweenReverse();

	public virtual void PlayForward() {
		direction = true;
		tweenFunc = TweenForward;
		if (done && gameObject.activeInHierarchy)
			StartCoroutine(TweenRoutine());
	}

	public virtual void PlayReverse() {
		direction = false;
		tweenFunc = TweenReverse;

		if (done && gameObject.activeInHierarchy)
			StartCoroutine(TweenRoutine());
	}

	protected virtual IEnumerator TweenRoutine() {
		done = false;

		yield return new WaitForEndOfFrame();

		while (!done) {
			if (tweenFunc()) {
				done = true;
				if (onFinished != null)
					onFinished(direction);
				yield break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Stop does not raise onFinished.
	/// </summary>
	public virtual void Stop() {
		done = true;
		StopAllCoroutines();
	}

	public abstract void ApplyValue();
}
