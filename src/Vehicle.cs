/*
 * Base component that moves an object along a BezierPath with iTween and tracks whether it sits at
 * the path's last node. Set stops current motion and starts StartPathRoutine, which first turns
 * toward the second node, then hands the whole route to iTween with PathDone as the completion
 * message. Arriving at the last node makes the vehicle available, turns its collider back on and
 * fires onReturn. Send travels the reversed nodes away; Summon travels the forward nodes back.
 * Tilt leans tiltPivot from the yaw change between frames, and wiggle bobs wigglePivot through a
 * tweener.
 */
using System.Collections;
using Mimenia.SDK;
using UnityEngine;

public class Vehicle : MonoBehaviour
{
    [SerializeField] protected BezierPath path;

    Collider _collider;
    protected Collider MyCollider
    {
        get
        {
            // Looked up once and cached; later reads reuse the stored collider.
            return _collider ?? (_collider = GetComponent<Collider>());
        }
    }

    /// <summary>
    /// Raised with the vehicle each time Send passes its checks.
    /// </summary>
    public static System.Action<Vehicle> OnVehicleSent;

    public bool available { get; protected set; }
    public virtual bool unlocked
    {
        get { return true; }
    }

    /// <summary>
    /// The callback from the latest Send or Summon, kept so it can be unsubscribed before a
    /// replacement is added and after it fires.
    /// </summary>
    protected EventHandler onReturnOnce;

    public event EventHandler onReturn;

    [SerializeField] protected Transform tiltPivot;

    float mAngle = 0f;

    [Header("Wiggle")]
    [SerializeField] protected AnimationCurve wigglePositionCurve;
    [SerializeField] protected AnimationCurve wiggleRotationCurve;
    [SerializeField] protected Transform wigglePivot;

    protected FloatLinearTweener wiggleTweener;
    protected Vector3 originalWigglePosition;

    [SerializeField] protected float speed = 5;
    [SerializeField] protected float minAngularVelocity = 15;
    [SerializeField] protected float maxAngularVelocity = 60;
    public iTween.EaseType EaseType = iTween.EaseType.easeInOutSine;

    [Header("Tilt")]
    [SerializeField] protected float tiltPower = 15;
    protected bool tiltRoutineDone = true;
    [SerializeField] protected float wigglePower = .15f;

    public delegate void EventHandler();

    protected virtual void Awake()
    {
        // Snaps to the first node on wake, so path needs at least one node here; StartPathRoutine
        // needs two.
        transform.position = path[0];
        originalWigglePosition = wigglePivot.transform.localPosition;
    }

    protected virtual void Start()
    {
        Set(path.nodes);
    }

    protected virtual void OnDisable()
    {
        tiltRoutineDone = true;
    }

    public void Send(EventHandler onReturn = null)
    {
        // Only an available, unlocked vehicle can be sent.
        if (!available || !unlocked) return;

        OnVehicleSent.Execute(this);

        this.onReturn -= onReturnOnce;
        onReturnOnce = onReturn;
        if (onReturnOnce != null)
            this.onReturn += onReturnOnce;

        // The trip ends at node 0, so Vehicle.PathDone finds the vehicle away from the last node
        // and starts the forward route again. Subclasses whose PathDone skips the base call stop
        // at node 0.
        Set(path.reverseNodes);
    }

    public void Summon(EventHandler onReturn = null, int skipPoints = 0)
    {
        if (available || !unlocked) return;

        this.onReturn -= onReturnOnce;
        onReturnOnce = onReturn;
        if (onReturnOnce != null)
            this.onReturn += onReturnOnce;

        if (skipPoints > 0)
        {
            var steps = new System.Collections.Generic.List<Transform>();
            steps.AddRange(path.nodes);

            // Keeps the last max(count − skipPoints, 2) nodes; with 6 nodes and skipPoints 4 the
            // route uses nodes 4 and 5, and skipPoints 10 still leaves two.
            int validSize = Mathf.Max(path.nodes.Length - skipPoints, 2);
            while (steps.Count > validSize)
                steps.RemoveAt(0);

            // Moves the vehicle to the trimmed start only when it is farther, in straight-line
            // distance, from the end than that start, so a vehicle already closer is not pulled
            // back.
            if (Vector3.Distance(transform.transform.position, path.nodes[path.nodes.Length - 1].transform.position) >
                Vector3.Distance(steps[0].transform.position, path.nodes[path.nodes.Length - 1].transform.position))
                transform.transform.position = steps[0].transform.position;

            transform.transform.rotation = Quaternion.LookRotation(steps[1].transform.position - steps[0].transform.position);

            Set(steps.ToArray());
        }
        else
            Set(path.nodes);
    }

    protected virtual void Set(Transform[] path)
    {
        iTween.Stop(gameObject);
        // Stopped by name to match the string-based start below.
        StopCoroutine("StartPathRoutine");

        // A locked vehicle is stopped but no new route is started.
        if (unlocked)
            StartCoroutine("StartPathRoutine", path);
    }

    protected IEnumerator StartPathRoutine(Transform[] path)
    {
        PathBegin();

        // Needs at least two nodes; the turn aims at node 1 flattened to the vehicle's own height,
        // so only yaw changes.
        var position = path[1].transform.position;

        var targetRotation = Quaternion.LookRotation(new Vector3(position.x, transform.position.y, position.z) - transform.position);
        var startRotation = transform.rotation;

        float deltaAngle = Mathf.DeltaAngle(startRotation.eulerAngles.y, targetRotation.eulerAngles.y);
        // Turn time = angle / clamp(angle / 2, min, max). A 40 degree turn with the defaults
        // 15..60 turns at 20 deg/s for 2 s. A negative DeltaAngle gives a negative time, and small
        // turns give under 0.1 s; both snap instantly.
        float turnTime = deltaAngle / Mathf.Clamp(deltaAngle * .5f, minAngularVelocity, maxAngularVelocity);

        if (turnTime > 0.1f)
        {
            float w = 0;

            // Tilt is turned off and back on around the first rotation frame, which zeroes
            // tiltPivot and restarts TiltRoutine from the new yaw.
            ToggleTilt(false);

            yield return null;

            transform.rotation = Quaternion.Euler(0, Mathf.LerpAngle(startRotation.eulerAngles.y, targetRotation.eulerAngles.y, w), 0);

            yield return null;

            ToggleTilt(true);

            // Clamp01 lands w exactly on 1, so this equality ends the loop.
            while (w != 1)
            {
                yield return null;

                w = Mathf.Clamp01(w + Time.deltaTime / turnTime);

                transform.rotation = Quaternion.Euler(0, Mathf.LerpAngle(startRotation.eulerAngles.y, targetRotation.eulerAngles.y, w), 0);
            }
        }
        else
        {
            ToggleTilt(false);

            yield return null;

            transform.rotation = Quaternion.Euler(0, Mathf.LerpAngle(startRotation.eulerAngles.y, targetRotation.eulerAngles.y, 1), 0);

            yield return null;

            ToggleTilt(true);
        }

        float length = 0;

        // Every segment counts toward the length used for travel time.
        for (int i = 1; i < path.Length; i++)
        {
            length += Vector3.Distance(path[i].position, path[i - 1].position);
        }

        // orienttopath keeps the vehicle facing along the curve; EaseType is the public field, so
        // each instance can ease differently.
        iTween.MoveTo(gameObject, iTween.Hash("path", path, "time", length / speed, "orienttopath", true, "looktime", 0.5f, "easetype", EaseType, "oncomplete", "PathDone"));
    }

    protected virtual void PathBegin()
    {
        available = false;
        // The collider stays off while travelling, so taps are ignored until PathDone turns it
        // back on at the last node.
        MyCollider.enabled = false;
    }

    public virtual void OnReturn()
    {
        if (onReturn != null)
        {
            onReturn();

            // Only the one-shot callback is removed after firing; other subscribers stay. When
            // nothing is subscribed, nothing is removed.
            onReturn -= onReturnOnce;
        }
    }

    protected virtual void PathDone()
    {
        // Within 0.5 units of the last node counts as arrived; otherwise the forward route starts
        // again from the current position.
        available = (path.nodes[path.nodes.Length - 1].transform.position - transform.position).magnitude < 0.5f;

        if (!available)
        {
            Set(path.nodes);
        }
        else
        {
            OnReturn();

            MyCollider.enabled = true;
        }
    }

    static float SpringLerp(float from, float to, float strength, float deltaTime)
    {
        // Caps the step at one second, then simulates it as one Lerp per millisecond with factor
        // strength / 1000. For deltaTime 0.016 and strength 5 that is 16 steps of 0.5%, leaving
        // about 92.3% of the distance. A deltaTime under 0.0005 rounds to zero steps and returns
        // from unchanged.
        if (deltaTime > 1)
        {
            deltaTime = 1f;
        }

        int ms = Mathf.RoundToInt(deltaTime * 1000f);
        deltaTime = 0.001f * strength;

        for (int i = 0; i < ms; ++i)
        {
            from = Mathf.Lerp(from, to, deltaTime);
        }

        return from;
    }

    public void ToggleTilt(bool active)
    {
        // A request matching the current state is ignored; tiltRoutineDone false means the routine
        // is running.
        if (active == !tiltRoutineDone)
            return;

        if (active)
        {
            StartCoroutine("TiltRoutine");
        }
        else
        {
            StopCoroutine("TiltRoutine");
            tiltRoutineDone = true;

            tiltPivot.localRotation = Quaternion.identity;
        }
    }

    IEnumerator TiltRoutine()
    {
        tiltRoutineDone = false;

        // Holds the previous frame's yaw. Each frame, the yaw change × tiltPower is added to
        // mAngle, which then springs back toward zero; mAngle is a field, so it carries over
        // between runs.
        float yRotation = transform.localRotation.eulerAngles.y;

        while (true)
        {
            float y = Mathf.DeltaAngle(transform.localRotation.eulerAngles.y, yRotation);
            yRotation = transform.localRotation.eulerAngles.y;

            mAngle += y * tiltPower;
            mAngle = SpringLerp(mAngle, 0f, 5, Time.deltaTime);

            tiltPivot.localRotation = Quaternion.Euler(0, 0, -mAngle);

            yield return null;
        }
    }

    protected void ToggleWiggle(bool active)
    {
        // Created on first use; the tweener's value drives both curves, scaled by wigglePower.
        if (!wiggleTweener)
        {
            wiggleTweener = gameObject.AddComponent<FloatLinearTweener>();
            wiggleTweener.Set(0, 0, 1, 0.5f, 0.5f, delegate (float value)
            {
                wigglePivot.localPosition = originalWigglePosition + new Vector3(0, wigglePositionCurve.Evaluate(value) * wigglePower, 0);
                wigglePivot.localRotation = Quaternion.Euler(0, 0, wiggleRotationCurve.Evaluate(value) * wigglePower);
            });
        }

        if (active)
        {
            wiggleTweener.to = 1;
            // Ping-pongs for as long as wiggle is on: each finish plays the other direction.
            wiggleTweener.onFinished = delegate (bool direction)
            {
                if (direction)
                {
                    wiggleTweener.PlayReverse();
                }
                else
                {
                    wiggleTweener.PlayForward();
                }
            };

            wiggleTweener.PlayForward();
        }
        else
        {
            // Ends the ping-pong by setting the target to 0.5 and clearing the finish callback.
            wiggleTweener.to = .5f;
            wiggleTweener.onFinished = null;
            wiggleTweener.PlayForward();
        }
    }
}
