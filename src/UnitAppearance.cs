/*
 * Base for a unit's visual: it finds an Animator on itself or a child, registers custom state
 * names in a static name-to-hash table shared by every instance, and mirrors the model by the sign
 * of scale x according to which side of the camera's right axis a target lies on. Unit drives it
 * through the abstract OnMove and OnStop hooks. The static Spawn, Despawn and StartAnimationLoop
 * helpers create and destroy appearances and run idle loops on behalf of an owner.
 */
#region

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#endregion
public abstract class UnitAppearance : MonoBehaviour
{
    public delegate void EventHandler();

    [HideInInspector] public Animator animator; //animator of animations

    /// <summary>
    /// Seeded with five names in the static constructor and extended by SetHash; idle names that
    /// subclasses look up must be in it, or the lookup throws.
    /// </summary>
    protected static readonly Dictionary<string, int> customStateToHash;

    [SerializeField] protected List<string> customAnimationStates = new List<string>();

    [SerializeField] protected List<string> idleAnimationStates = new List<string>();

    public List<string> IdleAnimationStates
    {
        get { return idleAnimationStates; }
    }

    protected Transform trans; //cashed transform of the model
    /// <summary>
    /// Camera right axis sampled in Awake; later camera rotation is not reflected.
    /// </summary>
    protected Vector3 right;

    public void TurnToward(Vector3 _position)
    {
        CheckAnimDirection(_position);
    }

    /// <summary>
    /// A positive dot with the camera's right axis means the target lies to the right, which sets
    /// Reverted. Near-zero values, as for a target straight ahead or at the same position, keep the
    /// previous facing.
    /// </summary>
    protected virtual void CheckAnimDirection(Vector3 targetPosition)
    {
        var dir = targetPosition - trans.position;

        var side1 = Vector3.Dot(right, dir.normalized);

        if (Mathf.Abs(side1) >= 0.001f)
        {
            Reverted = side1 > 0;
        }
    }

    /// <summary>
    /// Keeps the magnitude of scale x and sets only its sign: a scale x of 1.5 becomes -1.5 when
    /// true and 1.5 when false.
    /// </summary>
    public virtual bool Reverted
    {
        set
        {
            var s = trans.localScale;
            s.x = Mathf.Abs(s.x)*(value ? -1 : 1);
            trans.localScale = s;
        }
    }

    /// <summary>
    /// Needs a main camera; the Animator search falls back to children, inactive ones included.
    /// </summary>
    protected virtual void Awake()
    {
        animator = GetComponent<Animator>();
        if (!animator)
        {
            animator = GetComponentInChildren<Animator>(true);
        }

        for (int i = 0; i < customAnimationStates.Count; i++)
        {
            SetHash(customAnimationStates[i]);
        }

        trans = transform;
        right = Camera.main.transform.right;
    }

    protected void SetHash(string stateName)
    {
        if (!customStateToHash.ContainsKey(stateName))
        {
            customStateToHash[stateName] = Animator.StringToHash(stateName);
        }
    }

    /// <summary>
    /// Yields the Move hash first, then the hash of each custom state.
    /// </summary>
    protected IEnumerator<int> AllAnimationStates()
    {
        yield return Hash.idMove;
        foreach (var state in customAnimationStates)
        {
            yield return customStateToHash[state];
        }
    }

    /// <summary>
    /// Treats the states as exclusive bool parameters, so only activeStateID is set true. An ID not
    /// in the list turns every one of them off.
    /// </summary>
    public virtual void TriggerState(int activeStateID)
    {
        IEnumerator<int> all = AllAnimationStates();
        while (all.MoveNext())
        {
            int stateId = all.Current;
            animator.SetBool(stateId, (stateId == activeStateID));
        }
    }

    /// <summary>
    /// Clones the prefab under appearanceNode at its origin and starts a 0.75-second scale tween;
    /// returns the UnitAppearance on the clone's root, or null if the root has none.
    /// </summary>
    public static UnitAppearance Spawn(Transform appearanceNode, Transform appearancePrefab)
    {
        Transform appearance;
        appearance = (Transform)Instantiate(appearancePrefab);
        appearance.parent = appearanceNode;
        appearance.localPosition = Vector3.zero;
        TweenScaleMulti.Begin(appearance.gameObject, .75f, appearance.transform.localScale, new[]
        {
            Vector3.one *.05f, Vector3.one * 1.1f, Vector3.one
        });
        return appearance.GetComponent<UnitAppearance>();
    }

    /// <summary>
    /// Unity's null check also catches components that are already destroyed; the whole GameObject
    /// carrying the component is destroyed.
    /// </summary>
    public static void Despawn(UnitAppearance appearance)
    {
        if (!appearance)
        {
            return;
        }
        Destroy(appearance.gameObject);
    }

    /// <summary>
    /// With the base TriggerState, the name only has an effect when it hashes to Move or to a
    /// registered custom state.
    /// </summary>
    public virtual void PlayCustomAnimation(string animationName, bool turnToPlayer = true)
    {
        if (!animator)
        {
            return;
        }
        if (!animator.enabled)
        {
            return;
        }

        if (turnToPlayer)
        {
            TurnToPlayer();
        }

        TriggerState(Animator.StringToHash(animationName));
    }

    public float CurrentAnimationTime()
    {
        if (!animator)
        {
            return 0.0f;
        }
        return animator.GetCurrentAnimatorStateInfo(0).length;
    }

    /// <summary>
    /// normalizedTime counts loops, so a looping state keeps only the fraction and a finished one
    /// clamps to 1. For a length of 2 and a normalizedTime of 2.3 on a loop, 1.4 seconds remain.
    /// </summary>
    public float CurrentAnimationTimeLeft()
    {
        if (!animator)
        {
            return 0.0f;
        }
        var state = animator.GetCurrentAnimatorStateInfo(0);
        var t = state.loop ? Mathf.Repeat(state.normalizedTime, 1f) : Mathf.Min(state.normalizedTime, 1f);
        return state.length*(1f - t);
    }

    private float _speed;

    /// <summary>
    /// Setting it writes the Speed float parameter, so an animator must be present.
    /// </summary>
    public float speed
    {
        get { return _speed; }
        set
        {
            _speed = value;
            animator.SetFloat(Hash.idSpeed, _speed);
        }
    }

    public EventHandler onAttackHit;

    private void AttackHit()
    {
        if (onAttackHit != null)
        {
            onAttackHit();
        }
    }

    /// <summary>
    /// Editor validation adds an AnimatorResetter when this GameObject has none.
    /// </summary>
    private void OnValidate()
    {
        AnimatorResetter resetter = GetComponent<AnimatorResetter>();
        if (resetter == null)
        {
            gameObject.AddComponent<AnimatorResetter>();
        }
    }

    /// <summary>
    /// Main function for idle animations
    /// </summary>
    public static void StartAnimationLoop(UnitAppearance _unit, MonoBehaviour _owner, ref Coroutine _routine)
    {
        // Any loop already held in _routine is stopped first; for a null or inactive unit, the
        // method ends here with no loop running.
        _owner.StopCoroutine(ref _routine);
        if (_unit == null || !_unit.gameObject.activeInHierarchy)
        {
            return;
        }

        // Named idle states: an Animator plays random ones, otherwise a SkeletonAnimation on the
        // unit plays them; with neither, nothing runs.
        if (_unit.IdleAnimationStates.Count > 0)
        {
            Animator anim = _unit.animator;
            if (anim != null)
            {
                _owner.StartCoroutine(UpdateAnimation(anim, _unit.IdleAnimationStates), ref _routine);
            }
            else
            {
                SkeletonAnimation spine = _unit.GetComponent<SkeletonAnimation>();
                if (spine != null)
                {
                    _owner.StartCoroutine(UpdateAnimation(spine, _unit.IdleAnimationStates), ref _routine);
                }
            }
        }
        else
        {
            // No idle list: the Animator plays a talk state if it has one and then gets a new
            // random value each second.
            Animator anim = _unit.animator;
            if (anim != null)
            {
                _owner.StartCoroutine(UpdateAnimation(anim), ref _routine);
                return;
            }
        }
    }

    private static IEnumerator UpdateAnimation(Animator _animator, List<string> _animations)
    {
        while (true)
        {
            string currentState = _animations.GetRandom();
            _animator.Play(currentState);
            // Two frames let the Animator enter the new state before its info is read. A
            // 1.2-second state at a normalizedTime of 0.1 waits 1.08 seconds.
            yield return null;
            yield return null;
            var state = _animator.GetCurrentAnimatorStateInfo(0);
            yield return new WaitForSeconds(state.length*(1f - state.normalizedTime));
        }
    }

    private static IEnumerator UpdateAnimation(Animator _animator)
    {
        if (_animator.HasState(0, Animator.StringToHash("talk")))
        {
            _animator.Play("talk");
            yield return null;
        }
        var waiter = new WaitForSeconds(1f);
        while (true)
        {
            // A random value in [0, 1] is written to the Random float parameter once per second.
            _animator.SetFloat(Hash.idRandom, Random.value);
            yield return waiter;
        }
    }

    private static IEnumerator UpdateAnimation(SkeletonAnimation _spine, List<string> _animations)
    {
        while (true)
        {
            string currentState = _animations.GetRandom();
            _spine.AnimationName = currentState;
            yield return null;

            var state = _spine.state.GetCurrent(0);
            // Waits out the rest of the track-0 entry before choosing the next name.
            yield return new WaitForSeconds(state.EndTime - state.Time);
        }
    }

    static UnitAppearance()
    {
        customStateToHash = new Dictionary<string, int>
        {
            {"Idle", Hash.idIdle},
            {"Idle1", Hash.idIdle1},
            {"Idle2", Hash.idIdle2},
            {"Idle3", Hash.idIdle3},
            {"Move", Hash.idMove}
        };
    }

    /// <summary>
    /// Unit calls OnMove from MoveStart and from every MoveStep, and OnStop from MoveStop.
    /// </summary>
    public abstract void OnMove(Vector3 position, float speed = 1f);
    public abstract void OnStop();
    public abstract void OnDeath();
    public abstract void OnAttack(UnityEngine.Vector3 position);
    public abstract void OnPause();
    public abstract void TurnToPlayer();
    public abstract void Flash();
}
