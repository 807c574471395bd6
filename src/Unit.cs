/*
 * Moves a transform, Trans, toward targets one frame at a time inside coroutines: a single point
 * or a list of points, a Bezier path, random spots in a rectangle given in parent or world space,
 * or a walk across the box-collider nodes of a UnitPath. Every entry method first calls
 * StopWalking and then, when the GameObject is active, keeps its new coroutine in moveCoroutine,
 * so the previous movement ends before the next begins. Each frame's motion goes through MoveStep,
 * which updates MoveVector, tells the appearance and raises OnMove, while MoveStart and MoveStop
 * bracket each leg and MoveStop raises OnStop. The routines poll IsPaused, set by Pause, and
 * IsMoving, and GetOthers supplies the units for the crowd checks.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using ClickerUtils;
using UnityEngine;
using Object = UnityEngine.Object;

#endregion

[SelectionBase]
public class Unit : MonoBehaviour
{
    /// <summary>
    /// Raised by MoveStop with this unit; OnStop adds and removes handlers here, so subclasses can
    /// invoke it directly.
    /// </summary>
    protected Action<Unit> onStop;
    /// <summary>
    /// Raised on every MoveStep with that step's destination, which is in Trans's parent space.
    /// </summary>
    protected Action<Unit, Vector3> onMove;

    /// <summary>
    /// Units per second; MoveStep moves at most Time.deltaTime times this per frame. Each routine
    /// reads it once through GetSpeed when it starts, so a change takes effect on the next
    /// movement.
    /// </summary>
    [SerializeField] private float speed = 1.0f;
    /// <summary>
    /// Parent for the appearance instances created by Spawn.
    /// </summary>
    public Transform appearanceNode;

    public Transform appearancePrefab;
    /// <summary>
    /// The active visual; SetupAppearance despawns the previous one before assigning a new one, and
    /// MoveStart, MoveStep and MoveStop skip it when null.
    /// </summary>
    public UnitAppearance appearance;

    public Transform bubbleNode;

    /// <summary>
    /// The transform that is actually moved; Awake falls back to this component's own transform
    /// when none is assigned.
    /// </summary>
    public Transform Trans;
    /// <summary>
    /// Bounds in seconds for the random wait between waypoints and between wander targets.
    /// </summary>
    public float WaitMin = 1.5f;
    public float WaitMax = 4.5f;
    /// <summary>
    /// Cached on first use by View; the crowd checks compare against its GameObject to skip this
    /// unit in the others list.
    /// </summary>
    private EntityView _view;
    /// <summary>
    /// moveCoroutine is non-null while a movement routine is held, which is what IsWalking reports;
    /// pauseRoutine is the pending timer that clears IsPaused.
    /// </summary>
    private Coroutine moveCoroutine, pauseRoutine;
    /// <summary>
    /// While true, routines skip their movement steps, and the point, wander and path routines also
    /// hold before starting their next leg.
    /// </summary>
    public bool IsPaused;
    protected Vector3 MoveNormal = Vector3.up;
    /// <summary>
    /// Offset from Trans's local position to the current destination, written in MoveStep and
    /// zeroed in MoveStart and MoveStop; avoidance takes its dot product with other units' vectors
    /// to tell head-on movement from movement in the same direction.
    /// </summary>
    protected Vector3 MoveVector = Vector3.zero;

    public virtual float Speed
    {
        get { return speed; }
        set { speed = value; }
    }

    public event Action<Unit> OnStop
    {
        add { onStop += value; }
        remove { onStop -= value; }
    }

    public event Action<Unit, Vector3> OnMove
    {
        add { onMove += value; }
        remove { onMove -= value; }
    }


    /// <summary>
    /// Set by the movement entry points and routines and cleared by StopWalking; the routines'
    /// inner loops end as soon as it turns false.
    /// </summary>
    public bool IsMoving { get; protected set; }

    /// <summary>
    /// Despawns the current appearance, then spawns appearancePrefab under appearanceNode, or, with
    /// no prefab, falls back to a UnitAppearance on this GameObject, which may be absent.
    /// </summary>
    protected void SetupAppearance()
    {
        UnitAppearance.Despawn(appearance);
        appearance = appearancePrefab != null
                         ? UnitAppearance.Spawn(appearanceNode, appearancePrefab)
                         : GetComponent<UnitAppearance>();
    }

    /// <summary>
    /// When Create adds this component to an active GameObject, Awake runs inside AddComponent
    /// before the prefab is assigned, so this check fails and Create calls SetupAppearance itself.
    /// </summary>
    protected virtual void Awake()
    {
        if (Trans == null)
        {
            Trans = transform;
        }
        if (appearance == null && appearancePrefab != null)
        {
            SetupAppearance();
        }
    }

    /// <summary>
    /// Unlike the parameterless version, a null prefab only despawns the current appearance and
    /// does not look for a component on this GameObject.
    /// </summary>
    protected void SetupAppearance(Transform prefab)
    {
        appearancePrefab = prefab;
        UnitAppearance.Despawn(appearance);
        if (appearancePrefab != null)
        {
            appearance = UnitAppearance.Spawn(appearanceNode, appearancePrefab);
        }
    }

    /// <summary>
    /// Builds a new root GameObject with an 'appearence' child at its origin, adds TUnit, spawns a
    /// copy of _prefab under that child, then attaches a bubble node directly under the root. The
    /// unit is returned with the component disabled.
    /// </summary>
    public static TUnit Create<TUnit>(GameObject _prefab) where TUnit : Unit
    {
        GameObject rootGo = new GameObject();
        GameObject appearenceGo = new GameObject("appearence");
        appearenceGo.transform.SetParent(rootGo.transform, false);
        appearenceGo.transform.localPosition = default(Vector3);

        TUnit unit = rootGo.AddComponent<TUnit>();
        unit.appearanceNode = appearenceGo.transform;
        unit.appearancePrefab = _prefab.transform;
        unit.SetupAppearance();

        // The search runs after the appearance is spawned, so a node named 'bubble node' inside
        // the prefab copy can be picked up here.
        GameObject bubbleNodeGo = unit.gameObject.FindChildGameObject("bubble node");
        Transform bubbleNodeTransform;
        if (bubbleNodeGo == null)
        {
            bubbleNodeGo = new GameObject("bubble node");
            bubbleNodeTransform = bubbleNodeGo.transform;
            bubbleNodeTransform.localScale = Vector3.one;
            // A new node sits 2 units above the root and is turned toward the main camera.
            bubbleNodeTransform.localPosition = new Vector3(0f, 2f, 0f);
            Billboard.ApplyBillboardRotation(bubbleNodeTransform, Camera.main, false, false, true);
        }
        else
        {
            bubbleNodeTransform = bubbleNodeGo.transform;
        }
        unit.bubbleNode = bubbleNodeTransform;
        // Reparenting with worldPositionStays false keeps the node's local position, rotation and
        // scale, so a node found inside the prefab keeps its offset, but now relative to the root.
        bubbleNodeTransform.SetParent(rootGo.transform, false);

        unit.enabled = false;

        return unit;
    }

    /// <summary>
    /// For units placed directly in a scene: uses this transform as both node and prefab and takes
    /// or adds a UnitAppearance here. Returns at once if an appearance is already set.
    /// </summary>
    public void InitManual()
    {
        if (appearance != null)
        {
            return;
        }
        appearanceNode = transform;
        appearancePrefab = transform;
        appearance = GetComponent<UnitAppearance>() ?? gameObject.AddComponent<UnitAppearance>();
    }

    protected EntityView View
    {
        get { return _view ?? (_view = GetComponent<EntityView>()); }
    }

    protected float GetSpeed()
    {
        return Speed;
    }

    /// <summary>
    /// Base radius for the crowd checks, scaled by 0.75 in CheckFree and by 2 in DoLocalAvoidance.
    /// </summary>
    protected virtual float GetHalfSize()
    {
        return 0.25f;
    }

    /// <summary>
    /// Returning null turns off the crowd checks: CheckFree returns false and DoLocalAvoidance
    /// returns null.
    /// </summary>
    protected virtual List<Unit> GetOthers()
    {
        return null;
    }

    /// <summary>
    /// True as long as a movement coroutine is held, including the waits between legs, when
    /// IsMoving may be false.
    /// </summary>
    public bool IsWalking()
    {
        return (moveCoroutine != null);
    }

    /// <summary>
    /// Does nothing when no coroutine is held. Otherwise it clears IsMoving and calls MoveStop, so
    /// the appearance goes idle and OnStop handlers run before the coroutine is stopped.
    /// </summary>
    public virtual void StopWalking()
    {
        if (moveCoroutine != null)
        {
            IsMoving = false;
            MoveStop();
            // Checked again because OnStop handlers run inside MoveStop and may themselves have
            // called StopWalking.
            if (moveCoroutine != null)
            {
                StopCoroutine(moveCoroutine);
                moveCoroutine = null;
            }
        }
    }

    /// <summary>
    /// A new call replaces the previous timer, so the pause ends _time seconds after the last call.
    /// The movement coroutine keeps running; the routines read IsPaused, except the Bezier routine,
    /// which ignores it.
    /// </summary>
    public void Pause(float _time)
    {
        if (pauseRoutine != null)
        {
            StopCoroutine(pauseRoutine);
            pauseRoutine = null;
        }
        IsPaused = true;
        pauseRoutine = this.CallTimeout(() => { IsPaused = false; }, _time);
    }

    /// <summary>
    /// Always returns true. IsMoving is set even when the GameObject is inactive and no coroutine
    /// starts.
    /// </summary>
    public virtual bool Move(Vector3 _point)
    {
        StopWalking();
        IsMoving = true;
        if (gameObject.activeSelf)
        {
            // A single Vector3 matches the params overload of MovingRoutine, so this runs as a
            // one-point path.
            moveCoroutine = StartCoroutine(MovingRoutine(_point));
        }
        return true;
    }

    public virtual bool Move(params Vector3[] _points)
    {
        StopWalking();
        IsMoving = true;
        if (gameObject.activeSelf)
        {
            moveCoroutine = StartCoroutine(MovingRoutine(_points));
        }
        return true;
    }

    public virtual void Move(BezierPath _path)
    {
        StopWalking();
        IsMoving = true;
        if (gameObject.activeSelf)
        {
            moveCoroutine = StartCoroutine(MovingRoutine(_path));
        }
    }

    /// <summary>
    /// The centre is in Trans's parent space, since the routine compares targets with
    /// localPosition; the routine sets IsMoving itself.
    /// </summary>
    public virtual void MoveAround(Vector3 _center, Vector2 _area)
    {
        StopWalking();
        if (gameObject.activeSelf)
        {
            moveCoroutine = StartCoroutine(WalkingRoutine(_center, _area));
        }
    }

    /// <summary>
    /// Takes the centre in world space; the routine converts each random target into the parent's
    /// space.
    /// </summary>
    public virtual void MoveAroundGlobal(Vector3 _center, Vector2 _area)
    {
        StopWalking();
        if (gameObject.activeSelf)
        {
            moveCoroutine = StartCoroutine(WalkingRoutineGlobal(_center, _area));
        }
    }

    public virtual void MoveAround(UnitPath _pathData, BoxCollider _firstPoint = null)
    {
        StopWalking();
        if (gameObject.activeSelf)
        {
            // Without path data, the unit wanders around its current world position; the Vector3
            // (1, 0, 1) converts implicitly to the Vector2 (1, 0), so targets vary by up to 0.5
            // along x only.
            moveCoroutine = this.StartCoroutineSafe(_pathData != null
                                                        ? WalkingRoutine(_firstPoint, _pathData)
                                                        : WalkingRoutine(Trans.position,
                                                                         new Vector3(1f, 0, 1f)));
        }
    }

    /// <summary>
    /// Snaps Trans to the first node and follows an iTween spline through the nodes, timed by the
    /// summed straight-line length; an empty path waits one frame and stops.
    /// </summary>
    private IEnumerator MovingRoutine(BezierPath _path)
    {
        if (_path.count == 0)
        {
            yield return null;
            StopWalking();
            yield break;
        }

        Trans.position = _path.nodes.First(null).position;
        bool groundedPrev = Trans.position.y < 0.1f;

        float speed = GetSpeed();
        float length = 0f;
        // Sums every segment between neighbouring nodes, the last one included.
        // With two nodes the length is the single segment between them.
        for (int id = 1; id < _path.count; id++)
        {
            length += Vector3.Distance(_path[id], _path[id - 1]);
        }
        // Progress pos runs from 0 to 1, and timestep is the share of the path covered per second.
        // For a length of 6 and a speed of 2, time is 3 seconds, and each grounded frame adds a
        // third of deltaTime.
        float time = length / speed;
        float pos = 0f;
        float timestep = 1f / time;

        yield return null;

        Vector3[] prePath = iTween.PreparePath(_path.nodes);
        while (pos < 1f)
        {
            Vector3 pnt = iTween.Interp(prePath, pos);
            Vector3 posPrev = Trans.position;
            // Trans is pulled 80% of the way to the curve point each frame, then MoveStep moves it
            // further toward that point in local space.
            Trans.position = Vector3.Lerp(posPrev, pnt, 0.8f);
            // Points below a height of 0.1 count as on the ground; each change between ground and
            // air spawns a dust puff at ground level.
            bool grounded = pnt.y < 0.1f;

            if (groundedPrev != grounded)
            {
                groundedPrev = grounded;
                ClickerObjectBase.PlayPuff(Trans.position.SetY(0f), "DustSmall");
            }

            // While airborne, a speed of 0 means MoveStep only updates MoveVector and notifies,
            // leaving the motion to the Lerp above.
            MoveStep(Trans, Trans.parent != null ? Trans.parent.InverseTransformPoint(pnt) : pnt, grounded ? speed : 0f);
            // Airborne sections advance twice as fast.
            pos += Time.deltaTime * timestep * (grounded ? 1f : 2f);
            yield return null;
        }
        StopWalking();
    }

    /// <summary>
    /// Visits each point in Trans's parent space in order, calling MoveStart only for the first,
    /// and waits a random WaitMin to WaitMax seconds between points but not after the last.
    /// </summary>
    private IEnumerator MovingRoutine(params Vector3[] _path)
    {
        if (_path.Length == 0)
        {
            yield return null;
            StopWalking();
            yield break;
        }

        float speed = GetSpeed();

        int pnt = 0;

        yield return null;

        while (pnt < _path.Length)
        {
            IsMoving = true;
            Vector3 destination = _path[pnt];
            if (pnt == 0)
            {
                MoveStart(destination);
            }

            // Seconds of contact during which avoidance still runs for this leg: each frame in
            // which DoLocalAvoidance reports a nearby unit takes off deltaTime, and after 3
            // seconds in total avoidance is skipped.
            float fail = 3;
            // A point counts as reached within a squared distance of 0.2, about 0.45 units.
            while ((Trans.localPosition - destination).sqrMagnitude >= 0.2f && IsMoving)
            {
                if (!IsPaused)
                {
                    if (fail > 0f)
                    {
                        if (DoLocalAvoidance() != null)
                        {
                            fail -= Time.deltaTime;
                        }
                    }
                    MoveStep(Trans, destination, speed);
                }
                yield return null;
            }

            if (++pnt < _path.Length)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(WaitMin, WaitMax));
            }

            while (IsPaused)
            {
                yield return null;
            }
        }
        StopWalking();
    }

    /// <summary>
    /// Wanders without end: picks a random target in an _area.x by _area.y rectangle centred on
    /// _center at its height, walks there, goes idle, waits and repeats. For _area (4, 2), x varies
    /// by up to 2 and z by up to 1.
    /// </summary>
    private IEnumerator WalkingRoutine(Vector3 _center, Vector2 _area)
    {
        float speed = GetSpeed();

        while (true)
        {
            float halfYardWidth = _area.x * 0.5f;
            float halfYardHeight = _area.y * 0.5f;

            IsMoving = true;

            Vector3 destination = _center +
                                  new Vector3(
                                      UnityEngine.Random.Range(-halfYardWidth, halfYardWidth), 0f,
                                      UnityEngine.Random.Range(-halfYardHeight, halfYardHeight));

            MoveStart(destination);
            // Reached within a squared distance of 0.3, about 0.55 units. MoveStop below does not
            // clear IsMoving, so the next leg starts normally.
            while ((Trans.localPosition - destination).sqrMagnitude >= 0.3f && IsMoving)
            {
                if (!IsPaused)
                {
                    MoveStep(Trans, destination, speed);
                }
                yield return null;
            }
            MoveStop();
            yield return new WaitForSeconds(UnityEngine.Random.Range(WaitMin, WaitMax));
            while (IsPaused)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Works like the local wander, but _center is in world space and each target is converted into
    /// the space of the parent captured when the routine starts, so a later reparent is not
    /// followed.
    /// </summary>
    private IEnumerator WalkingRoutineGlobal(Vector3 _center, Vector2 _area)
    {
        Transform parent = Trans.parent;
        float speed = GetSpeed();
        float halfYardWidth = _area.x * 0.5f;
        float halfYardHeight = _area.y * 0.5f;
        while (true)
        {
            IsMoving = true;

            Vector3 destination = _center +
                                  new Vector3(
                                      UnityEngine.Random.Range(-halfYardWidth, halfYardWidth), 0f,
                                      UnityEngine.Random.Range(-halfYardHeight, halfYardHeight));
            if (parent != null)
            {
                destination = parent.InverseTransformPoint(destination);
            }

            MoveStart(destination);
            while ((Trans.localPosition - destination).sqrMagnitude >= 0.3f && IsMoving)
            {
                if (!IsPaused)
                {
                    MoveStep(Trans, destination, speed);
                }
                yield return null;
            }

            MoveStop();
            yield return new WaitForSeconds(UnityEngine.Random.Range(WaitMin, WaitMax));
            while (IsPaused)
            {
                yield return null;
            }
        }
    }

    protected bool CheckFree(Vector3 _destination)
    {
        return CheckFree(_destination, GetOthers(), GetHalfSize());
    }

    protected float? DoLocalAvoidance()
    {
        return DoLocalAvoidance(GetOthers(), GetHalfSize());
    }

    /// <summary>
    /// Returns true when some other unit's local position lies within 0.75 × _size of _destination,
    /// meaning the spot is taken; null lists, null entries and this unit's own GameObject are
    /// skipped. With _size 0.25 the radius is 0.1875.
    /// </summary>
    protected bool CheckFree(Vector3 _destination, List<Unit> _others, float _size)
    {
        if (_others == null) return false;
        foreach (var other in _others)
        {
            if (other == null || other.gameObject == View.gameObject) continue;
            if ((_destination - other.Trans.localPosition).magnitude < _size * 0.75f)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Pushes Trans away from every other unit closer than twice _size in world space, along the
    /// unnormalised offset, so the push grows with both separation and overlap. Whenever any unit
    /// was in range, it returns the distance to the last unit examined; otherwise it returns null.
    /// </summary>
    protected float? DoLocalAvoidance(List<Unit> _others, float _size)
    {
        if (_others == null) return null;

        float dst = float.MaxValue;
        bool hit = false;
        float distMax = _size * 2;
        float speedMod = Time.deltaTime * 5;

        foreach (var other in _others)
        {
            if (other == null || other.gameObject == View.gameObject) continue;
            Vector3 diff = Trans.position - other.Trans.position;
            dst = diff.magnitude;
            if (dst < distMax)
            {
                hit = true;
                float dot = Mathf.Max(-0.35f, Vector3.Dot(MoveVector, other.MoveVector));
                // Only units closer than _size get a non-zero push. For _size 0.25, a unit 0.2
                // away and a deltaTime of 0.02, speedMod is 0.1, dist is 0.005, and a
                // same-direction push moves Trans 0.001 units.
                float dist = Mathf.Max(0f, _size - dst)*speedMod;
                float dist2 = Mathf.Max(0f, distMax - dst)*speedMod*0.5f;
                // Dot products are clamped at -0.35; opposing or nearly perpendicular movement
                // gets half the push, shared movement the full push.
                if (dot < 0)
                {
                    Trans.position += diff*dist*0.5f;
                }
                else if (Math.Abs(dot) < 0.01f)
                {
                    Trans.position += diff*dist*0.5f;
                }
                else
                {
                    Trans.position += diff*dist;
                }
            }
        }
        return hit ? dst : (float?) null;
    }

    /// <summary>
    /// Walks between UnitPath nodes: picks a random, preferably unoccupied point in the current
    /// node's box, walks to it with avoidance, then asks the path for the next node given the
    /// previous one. Starts at the node nearest Trans when none is given.
    /// </summary>
    private IEnumerator WalkingRoutine(BoxCollider currentPoint,
                                       UnitPath _pathData)
    {
        BoxCollider previousPoint = null;

        if (currentPoint == null)
        {
            currentPoint = _pathData.GetNearest(Trans.position);
        }

        var speed = GetSpeed();
        var size = GetHalfSize();

        var units = GetOthers();
        while (true)
        {
            int fails = 0;
            bool failed = false;

            Vector3 destination;
            // Samples until CheckFree reports the spot free or five samples have been rejected;
            // the sixth sample is used even if it is taken.
            while (true)
            {
                destination = currentPoint.GetRandomPoint(true, true, Trans.parent);
                if (!CheckFree(destination, units, size) || fails >= 5)
                {
                    break;
                }
                fails++;
            }

            MoveNormal = currentPoint.transform.up;

            float failTimeout = 0;
            float distPrev = float.MaxValue;

            IsMoving = true;
            MoveStart(destination);
            // Exact comparison works because MoveTowards lands on the destination once it is
            // within one step.
            while (Trans.localPosition != destination && IsMoving)
            {
                if (IsPaused)
                {
                    yield return null;
                }
                else
                {
                    MoveStep(Trans, destination, speed);
                    float? dst = DoLocalAvoidance(units, size);
                    // Stuck detection: time accumulates on frames where avoidance hit something
                    // and the reported distance did not grow; after one second in total the leg is
                    // abandoned.
                    if (dst.HasValue && distPrev >= dst.Value)
                    {
                        failTimeout += Time.deltaTime;
                    }
                    distPrev = dst ?? float.MaxValue;

                    if (failTimeout >= 1)
                    {
                        failed = true;
                        break;
                    }
                    yield return null;
                }
            }
            IsMoving = false;
            MoveStop();

            // After a stuck leg, the walk continues from the node nearest the current position,
            // with the abandoned node as the previous one.
            if (failed)
            {
                previousPoint = currentPoint;
                currentPoint = _pathData.GetNearest(Trans.position);
            }

            UnitPath.NodeData node = _pathData.GetNext(currentPoint, previousPoint);

            // Successful legs always wait, abandoned ones about half the time. The extra frame
            // gives the animator a frame after MoveStop before the length of its current state is
            // read.
            if (!failed || UnityEngine.Random.value >= 0.5f)
            {
                yield return null;
                yield return new WaitForSeconds(appearance.CurrentAnimationTime());
            }

            while (IsPaused)
            {
                yield return null;
            }
            previousPoint = currentPoint;
            currentPoint = node.Point;
        }
    }

    /// <summary>
    /// Faces the appearance toward the destination, turned into world space by adding only the
    /// parent's position, so the parent's rotation and scale are not applied.
    /// </summary>
    protected virtual void MoveStart(Vector3 _destination)
    {
        MoveVector = Vector3.zero;
        if (appearance != null)
        {
            appearance.OnMove(
                (Trans.parent != null ? Trans.parent.position : Vector3.zero)
                + _destination, 1f);
        }
    }

    /// <summary>
    /// Called on every frame of a leg. MoveTowards never overshoots: at speed 2 and a deltaTime of
    /// 0.02, Trans moves at most 0.04 units.
    /// </summary>
    protected virtual void MoveStep(Transform _trans, Vector3 _destination, float _speed)
    {
        if (appearance != null)
        {
            appearance.OnMove(
                (Trans.parent != null ? Trans.parent.position : Vector3.zero)
                + _destination, 1f);
        }
        MoveVector = _destination - _trans.localPosition;
        _trans.localPosition = Vector3.MoveTowards(_trans.localPosition, _destination, Time.deltaTime*_speed);

        onMove.Execute(this, _destination);
    }

    /// <summary>
    /// Puts the appearance into its stop state and raises OnStop; IsMoving is left as it is.
    /// </summary>
    protected virtual void MoveStop()
    {
        MoveVector = Vector3.zero;
        if (appearance != null)
        {
            appearance.OnStop();
        }
        onStop.Execute(this);
    }

    protected virtual void OnDisable()
    {
    }
}
