using System.Collections;
using UnityEngine;

/// <summary>
/// An object that jumps while shown: its target goes up by JumpHeight and down again, then
/// rests a while, over and over.
/// </summary>
public class AnimJumping : MonoBehaviour
{
    /// <summary>
    /// What jumps (unset: this object).
    /// </summary>
    public Transform TransformTarget;
    public float JumpHeight = 0.5f;
    /// <summary>
    /// Jumps along the target's own up, not the world's.
    /// </summary>
    public bool JumpInLocalSpace;
    public float JumpTime = 0.5f;
    public float JumpPause = 1.5f;

    protected Vector3 baseScale;

    protected virtual void Awake()
    {
        if (TransformTarget == null)
        {
            TransformTarget = transform;
        }
        baseScale = TransformTarget.localScale;
    }

    protected virtual void OnEnable()
    {
        StartCoroutine(JumpAnimation(TransformTarget, (JumpInLocalSpace ? TransformTarget.up : Vector3.up) * JumpHeight));
    }

    /// <summary>
    /// Jumps _target by _offset (in the world) over and over; _squash flattens it a little on
    /// landing, from its rest scale _scale.
    /// </summary>
    protected IEnumerator JumpAnimation(Transform _target, Vector3 _offset, bool _squash = false, Vector3 _scale = default(Vector3))
    {
        Vector3 start = _target.localPosition;
        Vector3 offset = _target.parent != null ? _target.parent.InverseTransformVector(_offset) : _offset;
        while (true)
        {
            for (float time = 0f; time < JumpTime; time += Time.deltaTime)
            {
                _target.localPosition = start + offset * Mathf.Sin(Mathf.PI * time / JumpTime);
                yield return null;
            }
            _target.localPosition = start;
            if (_squash)
            {
                TweenScaleMulti.Begin(_target.gameObject, 0.3f, _scale, Vector3.one, new Vector3(1.1f, 0.8f, 1.1f), Vector3.one);
            }
            yield return new WaitForSeconds(JumpPause);
        }
    }
}
