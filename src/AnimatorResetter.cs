/*
 * Restores a hierarchy and its Animator to the pose captured when the component was first enabled.
 * It also carries the Animator's parameters and per-layer playing states across a disable and
 * re-enable. On the first OnEnable a TransformState tree records the local transform, active flag,
 * sprite and sorting value of every descendant. OnDisable reads the non-trigger parameters and
 * each layer's current state and normalized time, then pushes the recorded pose back onto the
 * hierarchy and rebinds the Animator. The next OnEnable writes the saved parameters back, replays
 * each layer at its saved time and forces a zero-length update.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AnimatorResetter : MonoBehaviour
{
    /// <summary>
    /// Recursive snapshot of one transform and its children. Children are stored by index, so Apply
    /// matches them by position in the hierarchy, not by name.
    /// </summary>
    private class TransformState
    {
        /// <summary>
        /// When true, only this node's own values are skipped and its children are still applied.
        /// It is set on the root, so the component's own transform keeps whatever it has.
        /// </summary>
        public bool SkipThis;

        private Vector3 Position;
        private Vector3 Scale;
        private Quaternion Rotation;
        private bool Enabled;

        /// <summary>
        /// gotRnd and gotOrder record whether the component existed at capture time, so Apply never
        /// writes a sprite or sorting value to a node that had none then.
        /// </summary>
        private bool gotRnd;
        private Sprite UsedSprite;

        private bool gotOrder;
        private float Order;

        private TransformState[] Substates;

        public TransformState(Transform _trans)
        {
            this.Position = _trans.localPosition;
            this.Scale = _trans.localScale;
            this.Rotation = _trans.localRotation;
            this.Enabled = _trans.gameObject.activeSelf;

            SpriteRenderer rnd = _trans.GetComponent<SpriteRenderer>();
            if (rnd != null)
            {
                gotRnd = true;
                this.UsedSprite = rnd.sprite;
            }

            AnimatableSortingOrder order = _trans.GetComponent<AnimatableSortingOrder>();
            if (order != null)
            {
                gotOrder = true;
                this.Order = order.sortingLayer;
            }

            this.Substates = new TransformState[_trans.childCount];
            for (int i = this.Substates.Length - 1 ; i >= 0 ; i--)
                this.Substates[i] = new TransformState(_trans.GetChild(i));
        }

        public void Apply(Transform _tran)
        {
            if (!SkipThis)
            {
                _tran.localPosition = this.Position;
                _tran.localScale = this.Scale;
                _tran.localRotation = this.Rotation;
                _tran.gameObject.SetActive(this.Enabled);

                if (gotRnd)
                {
                    SpriteRenderer rnd = _tran.GetComponent<SpriteRenderer>();
                    if (rnd != null)
                        rnd.sprite = UsedSprite;
                }

                if (gotOrder)
                {
                    AnimatableSortingOrder order = _tran.GetComponent<AnimatableSortingOrder>();
                    if (order != null)
                        order.sortingLayer = Order;
                }
            }

            // Only the first min(stored, current) children are visited. With 3 stored and 5
            // current children, children 3 and 4 keep their present state.
            for (int i = Math.Min(Substates.Length, _tran.childCount) - 1 ; i >= 0 ; i--)
                this.Substates[i].Apply(_tran.GetChild(i));
        }
    }

    /// <summary>
    /// Only the field that matches m_Type is ever read or written; the other two stay at their
    /// defaults.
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
    
    public Animator Animator;

    TransformState cache;
    /// <summary>
    /// Keyed by parameter name hash. It stays null until Init succeeds, and OnEnable relies on that
    /// to skip restoring before any state has been saved.
    /// </summary>
    Dictionary<int, AnimatorParameterValue> m_Parameters;
    AnimatorLayerState[] m_LayerStates;

    void Reset()
    {
        Animator = GetComponentInChildren<Animator>();
    }

    /// <summary>
    /// Creates one empty slot for each non-trigger parameter and each layer. It returns early,
    /// leaving m_Parameters null, when there is no Animator or it is not initialized yet, so
    /// OnDisable retries it the next time. Triggers are left out, so they are never saved or
    /// restored.
    /// </summary>
    void Init()
    {
        if (Animator == null)
            return;
        
        if (!Animator.isInitialized)
            return;
        
        m_Parameters = new Dictionary<int, AnimatorParameterValue>();
        foreach (AnimatorControllerParameter param in Animator.parameters)
        {
            if (param.type != AnimatorControllerParameterType.Trigger)
            {
                AnimatorParameterValue val = new AnimatorParameterValue();
                val.m_Type = param.type;
                m_Parameters.Add(param.nameHash, val);
            }
        }

        m_LayerStates = new AnimatorLayerState[Animator.layerCount];
        for (int i = 0; i < m_LayerStates.Length; i++)
        {
            m_LayerStates[i] = new AnimatorLayerState();
        }
    }

    /// <summary>
    /// The snapshot is taken only on the first enable, so later enables never overwrite the
    /// original pose.
    /// </summary>
    void OnEnable()
    {
        if (cache == null)
        {
            cache = new TransformState(transform);
            cache.SkipThis = true;
        }

        if (Animator != null && m_Parameters != null)
        {
            foreach (KeyValuePair<int, AnimatorParameterValue> param in m_Parameters)
            {
                switch (param.Value.m_Type)
                {
                    case AnimatorControllerParameterType.Bool:
                        Animator.SetBool(param.Key, param.Value.m_Bool);
                        break;
                    case AnimatorControllerParameterType.Float:
                        Animator.SetFloat(param.Key, param.Value.m_Float);
                        break;
                    case AnimatorControllerParameterType.Int:
                        Animator.SetInteger(param.Key, param.Value.m_Int);
                        break;
                }
            }

            for (int i = 0; i < m_LayerStates.Length; i++)
            {
                Animator.Play(m_LayerStates[i].m_ShortNameHash, i, m_LayerStates[i].m_NormalizedTime);
            }

            // A zero delta evaluates the Animator at the replayed states without advancing time,
            // so the restored pose shows in this frame.
            Animator.Update(0);
        }
    }

    void OnDisable()
    {
        // Init runs lazily here because the Animator may not have been initialized at any earlier
        // point.
        if (Animator == null || m_Parameters == null)
            Init();

        if (Animator == null)
            return;

        if (m_Parameters != null)
        {
            foreach (var param in m_Parameters)
            {
                switch (param.Value.m_Type)
                {
                    case AnimatorControllerParameterType.Bool:
                        param.Value.m_Bool = Animator.GetBool(param.Key);
                        break;
                    case AnimatorControllerParameterType.Float:
                        param.Value.m_Float = Animator.GetFloat(param.Key);
                        break;
                    case AnimatorControllerParameterType.Int:
                        param.Value.m_Int = Animator.GetInteger(param.Key);
                        break;
                }
            }

            for (int i = 0; i < m_LayerStates.Length; i++)
            {
                AnimatorStateInfo state = Animator.GetCurrentAnimatorStateInfo(i);
                m_LayerStates[i].m_ShortNameHash = state.shortNameHash;
                m_LayerStates[i].m_NormalizedTime = state.normalizedTime;
            }
        }

        // The hierarchy is reset and rebound only after the parameters and states are read, so
        // the values saved are the ones the Animator had.
        if (cache != null)
        {
            cache.Apply(transform);
            Animator.Rebind();
        }
    }
}
