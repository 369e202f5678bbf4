#define DO_OVERRIDE

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public abstract class UnitAppearance : MonoBehaviour, ISerializationCallbackReceiver
{
    [Serializable]
    public class AnimationState
    {
        [Tooltip("Имя анимации")] public StringHashed AnimationName = "Idle";

        [Tooltip("Фиксированый поворот для указанной анимации")]
        public FlipState FlipState = default(FlipState);

        [Tooltip("Дополнительное время в секундах до смены на следующую анимацию/передвижение")]
        public float DurationOffset;

        public AnimationState()
        {
        }

        public AnimationState(StringHashed _name, FlipState _state = FlipState.Unchanged, float _durationOffset = 0f)
        {
            AnimationName = _name;
            DurationOffset = _durationOffset;
        }

        public string Value
        {
            get { return AnimationName.Value; }
        }

        public int Hash
        {
            get { return AnimationName.Hash; }
        }

        public static implicit operator string(AnimationState _value)
        {
            return _value.AnimationName.Value;
        }

        public static implicit operator int(AnimationState _value)
        {
            return _value.AnimationName.Hash;
        }

        public static explicit operator AnimationState(string _value)
        {
            return new AnimationState(_value);
        }

        public override string ToString()
        {
            return AnimationName;
        }
    }

    public enum FlipState : byte
    {
        Unchanged = 0,
        Right = 1,
        Left = 2
    }

    /// <summary>
    /// Reference to the animator on this object
    /// </summary>
    public Animator Animator;

    public Transform ScalingNode;

    public bool CallWithTriggers;
    public StringHashed OnPauseAnimation;

    [SerializeField] private List<AnimationState> _idleAnimationStates = new List<AnimationState>();

#pragma warning disable 0414
    [HideInInspector] [SerializeField] private List<StringHashed> idleAnimationStates = new List<StringHashed>();
#pragma warning restore 0414

    /// <summary>
    /// Reference to this object transform
    /// </summary>
    protected Transform trans;

    public bool IsMoving;

    private Coroutine randomUpdater;

    public List<AnimationState> IdleAnimationStates
    {
        get { return _idleAnimationStates; }
    }

    public abstract bool Reverted { get; set; }

    public bool IsAnimatorReady
    {
        get { return Animator != null && Animator.isInitialized; }
    }

    protected virtual void Awake()
    {
        Animator = GetComponent<Animator>();
        if (!Animator)
            Animator = GetComponentInChildren<Animator>(true);
        trans = transform;

        if (!ScalingNode)
            ScalingNode = trans;
    }

    public virtual void TurnToPlayer()
    {
        TurnToward(trans.position + Vector3.one);
    }

    public abstract void TurnToward(Vector3 _position);

    public virtual void TriggerState(int _animNameHash)
    {
        if (!IsAnimatorReady)
            return;

        if (CallWithTriggers)
            Animator.SetTrigger(_animNameHash);
        else
        {
            if (Animator.HasState(0, _animNameHash))
                Animator.Play(_animNameHash);
        }
    }

    public virtual void TriggerState(string _animName)
    {
        TriggerState(Animator.StringToHash(_animName));
    }

    public static UnitAppearance Spawn(Transform _appearanceNode, Transform _appearancePrefab)
    {
        var trans = Instantiate(_appearancePrefab);
        trans.parent = _appearanceNode;
        trans.localPosition = Vector3.zero;
        TweenScaleMulti.Begin(trans.gameObject, 0.75f, trans.transform.localScale,
            new Vector3(0.05f, 0.05f, 0.05f), new Vector3(1.1f, 1.1f, 1.1f),
            new Vector3(1f, 1f, 1f));
        return trans.GetComponent<UnitAppearance>();
    }

    public static void Despawn(UnitAppearance _appearance)
    {
        if (!_appearance)
            return;

        Destroy(_appearance.gameObject);
    }

    public virtual void OnMove(Vector3 position, float speed = 1f)
    {
        IsMoving = true;
        TriggerState(Hash.idMove);
        if (IsAnimatorReady)
            Animator.SetFloat("speed", Mathf.Clamp(speed, 0.1f, 2.5f));
    }

    public virtual void OnStop()
    {
        IsMoving = false;

        if (CallWithTriggers)
            Animator.ResetTrigger(Hash.idMove);
        if (IsAnimatorReady)
        {
            if (IdleAnimationStates.Count > 0)
            {
                StartRandomUpdater();
                TriggerState(IdleAnimationStates.GetRandom().Hash);
            }
        }
    }

    public void StartRandomUpdater()
    {
        if (!IsAnimatorReady)
            return;

        if (randomUpdater != null)
            StopCoroutine(randomUpdater);

        randomUpdater = StartCoroutine(randomUpdateRoutine());
    }

    private IEnumerator randomUpdateRoutine()
    {
        do
        {
            Animator.SetFloat(Hash.random, UnityEngine.Random.value);
            yield return new WaitForSeconds(1f);
        } while (!IsMoving);

        randomUpdater = null;
    }

    /// <summary>
    /// Trigger when unit is paused by some gameplay event
    /// </summary>
    public virtual void OnPause()
    {
        if (string.IsNullOrEmpty(OnPauseAnimation.Value))
            return;

        Animator.Play(OnPauseAnimation.Hash);
    }

    public float CurrentAnimationTime()
    {
        return Animator ? Animator.GetCurrentAnimatorStateInfo(0).length : 0f;
    }

    public float CurrentAnimationTimeLeft()
    {
        if (!Animator)
            return 0f;

        AnimatorStateInfo info = Animator.GetCurrentAnimatorStateInfo(0);
        return info.length * (1f - info.normalizedTime);
    }

    public Coroutine WaitForAnim(bool _precise = false)
    {
        return StartCoroutine(_precise ? RWaitForAnimPrecise() : RWaitForAnim());
    }

    private IEnumerator RWaitForAnim()
    {
        yield return null;
        var info = Animator.GetCurrentAnimatorStateInfo(0);
        yield return new WaitForSeconds(info.length * (1f - info.normalizedTime));
    }

    private IEnumerator RWaitForAnimPrecise()
    {
        var info = Animator.GetCurrentAnimatorStateInfo(0);
        var animName = info.shortNameHash;
        while (animName == Animator.GetCurrentAnimatorStateInfo(0).shortNameHash)
            yield return null;
    }

#if DO_OVERRIDE
    private float _speed;
    public float speed
    {
        set
        {
            _speed = value;
            Animator.SetFloat(Hash.idSpeed, _speed);
        }
        get { return _speed; }
    }
#endif

    void OnValidate()
    {
        var reseter = GetComponent<AnimatorResetter>();
        if (reseter == null)
            gameObject.AddComponent<AnimatorResetter>();
    }

    public static void StartAnimationLoop(UnitAppearance _unit, MonoBehaviour _owner, ref Coroutine _routine)
    {
        _owner.StopCoroutine(ref _routine);

        if (_unit == null || _unit.IdleAnimationStates.Count == 0)
            return;

        Animator animator = _unit.Animator;
        if (animator != null)
            _owner.StartCoroutine(UpdateAnimation(animator, _unit.IdleAnimationStates), ref _routine);
    }

    private static IEnumerator UpdateAnimation(Animator _animator, List<AnimationState> _animations)
    {
        while(true)
        {
            AnimationState currentState = _animations.GetRandom();
            _animator.Play(currentState.Hash);

            yield return null;
            AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);
            yield return new WaitForSeconds(state.length * (1f - state.normalizedTime) + currentState.DurationOffset);
        }
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        if (idleAnimationStates.Count > 0)
        {
            foreach (var item in idleAnimationStates)
                _idleAnimationStates.Add(new AnimationState(item));

            idleAnimationStates = null;
        }
    }
}
