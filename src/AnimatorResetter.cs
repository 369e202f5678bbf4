/*
 * Keeps an animator's pose and values across disable and enable. On the first OnEnable it records
 * a snapshot of the hierarchy under this object: local position, scale and rotation, active flag,
 * sprite and sorting value. On each OnDisable it reads every non-trigger parameter and each
 * layer's current state and normalized time. It then puts the snapshot back on the hierarchy and
 * calls Rebind. On the next OnEnable the stored values are written back and the animator is
 * evaluated at zero delta, so it resumes where it stopped. Init runs lazily from OnDisable, so the
 * first enable has nothing to restore.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimatorResetter : MonoBehaviour
{
    /// <summary>
    /// A tree that mirrors the hierarchy at construction time. Apply pairs snapshot child i with
    /// the target's child i, so the restore depends on children keeping their number and order.
    /// </summary>
    private class TransformState
    {
        /// <summary>
        /// When set, Apply leaves this node's own transform and active flag alone but still
        /// recurses into its children. OnEnable sets it on the root so the resetter's own object is
        /// never moved or deactivated.
        /// </summary>
        public bool SkipThis;
        private Vector3 Position;
        private Vector3 Scale;
        private Quaternion Rotation;
        private bool Enabled;
        /// <summary>
        /// gotRnd and gotOrder record whether the component existed at capture time. Apply writes a
        /// sprite or sorting value only to objects that had one, and a captured null sprite is
        /// still written back.
        /// </summary>
        private bool gotRnd;
        private Sprite UsedSprite;
        private bool gotOrder = false;
        private float Order;
        private TransformState[] Substates;

        public TransformState(Transform _trans)
        {
            Position = _trans.localPosition;
            Scale = _trans.localScale;
            Rotation = _trans.localRotation;
            Enabled = _trans.gameObject.activeSelf;
            SpriteRenderer rend = _trans.GetComponent<SpriteRenderer>();
            if (rend != null)
            {
                gotRnd = true;
                UsedSprite = rend.sprite;
            }
            AnimatableSortingOrder ord = _trans.GetComponent<AnimatableSortingOrder>();
            if (ord != null)
            {
                gotOrder = true;
                Order = ord.sortingLayer;
            }
            Substates = new TransformState[_trans.childCount];
            for (int i = Substates.Length - 1; i >= 0; --i)
                Substates[i] = new TransformState(_trans.GetChild(i));
        }

        /// <summary>
        /// Assigns the captured values, then recurses into the children in reverse index order.
        /// Each child's own SkipThis flag is honoured separately.
        /// </summary>
        public void Apply(Transform _tran)
        {
            if (!SkipThis)
            {
                _tran.localPosition = Position;
                _tran.localScale = Scale;
                _tran.localRotation = Rotation;
                _tran.gameObject.SetActive(Enabled);
                if (gotRnd)
                {
                    SpriteRenderer rend = _tran.GetComponent<SpriteRenderer>();
                    if (rend != null)
                        rend.sprite = UsedSprite;
                }
                if (gotOrder)
                {
                    AnimatableSortingOrder ord = _tran.GetComponent<AnimatableSortingOrder>();
                    if (ord != null)
                        ord.sortingLayer = Order;
                }
            }
            for (int i = Substates.Length - 1; i >= 0; --i)
                Substates[i].Apply(_tran.GetChild(i));
        }
    }

    public Animator Animator;
    /// <summary>
    /// Built once on the first OnEnable and never rebuilt, so every later disable restores that
    /// first pose.
    /// </summary>
    private TransformState cache;

    /// <summary>
    /// Unity editor callback, run when the component is added or reset. It picks the first Animator
    /// on this object or its children.
    /// </summary>
    void Reset()
    {
        Animator = GetComponentInChildren<Animator>();
    }

    /// <summary>
    /// Holds one saved parameter. Only the field that matches m_Type is written in OnDisable and
    /// read in OnEnable.
    /// </summary>
    private class AnimatorParameterValue
    {
        public AnimatorControllerParameterType m_Type;

        public float m_Float;

        public bool m_Bool;

        public int m_Int;
    }

    private class AnimatorLayerState
    {
        public int m_ShortNameHash;

        public float m_NormalizedTime;
    }

    /// <summary>
    /// Keyed by the parameter's nameHash, which is passed straight to the Animator Get and Set
    /// calls.
    /// </summary>
    private Dictionary<int, AnimatorParameterValue> m_Parameters;

    private AnimatorLayerState[] m_LayerStates;

    private void Init()
    {
        if (Animator == null)
        {
            Debug.LogError("Object " + this + " does not have an Animator inside");
            return;
        }
        m_Parameters = new Dictionary<int, AnimatorParameterValue>();
        foreach (AnimatorControllerParameter item in Animator.parameters)
        {
            // Triggers are left out because they hold no lasting value to read back with a getter.
            if (item.type != AnimatorControllerParameterType.Trigger)
            {
                AnimatorParameterValue animatorParameterValue = new AnimatorParameterValue();
                animatorParameterValue.m_Type = item.type;
                m_Parameters.Add(item.nameHash, animatorParameterValue);
            }
        }
        // One entry per layer; array index i is passed as the layer index to
        // GetCurrentAnimatorStateInfo and Play.
        m_LayerStates = new AnimatorLayerState[Animator.layerCount];
        for (int i = 0; i < m_LayerStates.Length; i++)
        {
            m_LayerStates[i] = new AnimatorLayerState();
        }
    }

    private void OnEnable()
    {
        if (cache == null)
            cache = new TransformState(transform) { SkipThis = true };
        // m_Parameters stays null until the first OnDisable has run Init, so on the first enable
        // only the snapshot is taken.
        if (Animator != null && m_Parameters != null)
        {
            foreach (KeyValuePair<int, AnimatorParameterValue> parameter in m_Parameters)
            {
                switch (parameter.Value.m_Type)
                {
                    case AnimatorControllerParameterType.Bool:
                        Animator.SetBool(parameter.Key, parameter.Value.m_Bool);
                        break;
                    case AnimatorControllerParameterType.Float:
                        Animator.SetFloat(parameter.Key, parameter.Value.m_Float);
                        break;
                    case AnimatorControllerParameterType.Int:
                        Animator.SetInteger(parameter.Key, parameter.Value.m_Int);
                        break;
                }
            }
            for (int i = 0; i < m_LayerStates.Length; i++)
            {
                // Jumps each layer straight to its saved state at its saved normalized time,
                // instead of letting the default state play from the start.
                Animator.Play(m_LayerStates[i].m_ShortNameHash, i, m_LayerStates[i].m_NormalizedTime);
            }
            // A zero-time update evaluates the animator at once, so the restored pose shows this
            // frame.
            Animator.Update(0f);
        }
    }

    private void OnDisable()
    {
        if (Animator == null || m_Parameters == null)
        {
            // Init runs only when needed and builds empty parameter and layer tables that the
            // loops below then fill.
            Init();
        }
        if (Animator != null)
        {
            foreach (KeyValuePair<int, AnimatorParameterValue> parameter in m_Parameters)
            {
                switch (parameter.Value.m_Type)
                {
                    case AnimatorControllerParameterType.Bool:
                        parameter.Value.m_Bool = Animator.GetBool(parameter.Key);
                        break;
                    case AnimatorControllerParameterType.Float:
                        parameter.Value.m_Float = Animator.GetFloat(parameter.Key);
                        break;
                    case AnimatorControllerParameterType.Int:
                        parameter.Value.m_Int = Animator.GetInteger(parameter.Key);
                        break;
                }
            }
            for (int i = 0; i < m_LayerStates.Length; i++)
            {
                // Captured before Rebind, which resets the animator's parameters and states.
                AnimatorStateInfo stateInfo = Animator.GetCurrentAnimatorStateInfo(i);
                m_LayerStates[i].m_ShortNameHash = stateInfo.shortNameHash;
                m_LayerStates[i].m_NormalizedTime = stateInfo.normalizedTime;
            }
        }
        // The snapshot is applied before Rebind, so the animator rebinds against the original
        // transforms rather than the last animated ones.
        if (cache != null)
        {
            cache.Apply(transform);
            if (Animator != null)
                Animator.Rebind();
        }
    }
}
