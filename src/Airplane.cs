/*
 * Flies a vehicle along the route it inherits from Vehicle, adding a trail, propellers that spin
 * up and down, and a particle effect shown only inside a fixed box of positions. Start does not
 * begin the route; it subscribes to Player.OnLoaded instead. When the loaded player's level equals
 * the board-quest appear level, the plane is placed at node 0, and Vehicle.Start runs once the
 * current player has reached that level. PathBegin and PathDone switch tilt, trail, propellers,
 * wiggle and the particle watcher on and off together. MoveToStartPosition and MoveToEndPosition
 * jump straight to either end without travelling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;

public class Airplane : Vehicle 
{
    /// <summary>
    /// Set in Awake, so the last Airplane to wake is the one reached through this field.
    /// </summary>
    public static Airplane instance;

    [SerializeField] protected GameObject trail;
    public ParticleSystem particle;

    [Header("Propeller")]
    [SerializeField] Transform[] propellers;
    [SerializeField] ParticleSystem[] propellersParticles;
    public float propellerSpeed = 900;
    /// <summary>
    /// Created on the first TogglePropeller call; its value, from 0 to 1, scales propellerSpeed in
    /// PropellerRoutine.
    /// </summary>
    FloatLinearTweener propellerSpeedTweener;
    bool propellerRoutineDone = true;

    Coroutine particleRoutine;

    /// <summary>
    /// Shows the particle only while z is between 28 and 37 (both exclusive) and y is below 2.5;
    /// for example z 30, y 1 shows it and z 40 hides it. The first yield keeps the particle that
    /// PathBegin just enabled visible for at least one frame.
    /// </summary>
    IEnumerator CheckParticleActive()
    {
        yield return null;

        while (true)
        {
            bool active = transform.position.z > 28f && transform.position.z < 37f && transform.position.y < 2.5f;

            // Comparing first avoids calling SetActive on frames where nothing changed.
            if (particle.gameObject.activeSelf != active)
            {
                particle.gameObject.SetActive(active);
            }

            yield return null;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    protected override void Start()
    {
        Player.OnLoaded += OnLoad;
    }

    void Destroy()
    {
        Player.OnLoaded -= OnLoad;
    }

    void OnDestroy()
    {
        Destroy();
    }

    void OnLoad(Player _player)
    {
        if (_player.level == Player.Current.BoardQuests.appearLevel)
        {
            OnLoad(_player, false);
        }
    }

    public void MoveToStartPosition()
    {
        // Stops Vehicle's path coroutine by name, which works only because Set starts it with the
        // same string.
        StopCoroutine("StartPathRoutine");

        transform.position = path[0];
        // Faces from node 1 toward node 0, the heading a Send trip has when it arrives at node 0,
        // since Send travels the nodes in reverse.
        transform.rotation = Quaternion.LookRotation(path[0] - path[1]);

        available = false;

        // Calls Vehicle.PathBegin directly, skipping this class's override, so tilt and the
        // particle watcher are not started here.
        base.PathBegin();

        trail.SetActive(true);

        TogglePropeller(true);
        ToggleWiggle(false);
    }

    public void MoveToEndPosition()
    {
        StopCoroutine("StartPathRoutine");

        transform.position = path[path.nodes.Length - 1];
        transform.rotation = Quaternion.LookRotation(path[path.nodes.Length - 1] - path[path.nodes.Length - 2]);

        available = true;

        // The position is now exactly the last node, so the distance test in Vehicle.PathDone
        // passes, available stays true and OnReturn fires.
        PathDone();
    }

    public void TryCall()
    {
        transform.position = path[0];
        transform.rotation = Quaternion.LookRotation(path[0] - path[1]);

        available = false;

        // Below the appear level the plane waits at node 0 with available false.
        if (Player.Current.level >= Player.Current.BoardQuests.appearLevel)
        {
            base.Start();
        }
    }

    protected void OnLoad(Player player, bool first)
    {       
        transform.position = path[0];
        transform.rotation = Quaternion.LookRotation(path[0] - path[1]);

        available = false;

        if (Player.Current.level >= Player.Current.BoardQuests.appearLevel)
        {
            base.Start();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Disabling the component stops its coroutines, so the flag is reset to match the stopped
        // PropellerRoutine.
        propellerRoutineDone = true;
    }

    protected override void PathBegin()
    {
        base.PathBegin();

        ToggleTilt(true);
        trail.SetActive(true);

        TogglePropeller(true);
        ToggleWiggle(false);

        particle.gameObject.SetActive(true);
        // Stops any earlier watcher so only one CheckParticleActive runs per trip.
        if (particleRoutine != null)
            StopCoroutine(particleRoutine);
        particleRoutine = StartCoroutine(CheckParticleActive());
    }

    protected override void PathDone()
    {
        ToggleTilt(false);
        trail.SetActive(false);

        TogglePropeller(false);
        ToggleWiggle(true);

        if (particleRoutine != null)
        {
            StopCoroutine(particleRoutine);
            particleRoutine = null;
        }
        // Hidden after the watcher stops, so the watcher cannot switch it back on.
        particle.gameObject.SetActive(false);

        base.PathDone();
    }

    void OnTap()
    {
        // Taps do nothing while the plane is travelling or when the active player is not the
        // current one.
        if (!available || !Player.Active.IsCurrent())
            return;

        GUIManager.Instanse.OpenWindow<UIOrdersInterface>();
    }

    void SetupTweener()
    {
        propellerSpeedTweener = gameObject.AddComponent<FloatLinearTweener>();
        // When the reverse (spin-down) play finishes, the propeller coroutine stops and the blades
        // rest; a finished forward play leaves the blades spinning at full speed.
        propellerSpeedTweener.Set(0, 0, 1, 1, 1, null, delegate (bool direction)
        {
            if (!direction)
            {
                StopCoroutine("PropellerRoutine");
            }
        });
    }

    void TogglePropeller(bool active)
    {
        if (propellerSpeedTweener == null)
        {
            SetupTweener();
        }

        // Needs at least two entries in propellersParticles; only the first two are toggled.
        propellersParticles[0].gameObject.SetActive(active);
        propellersParticles[1].gameObject.SetActive(active);

        if (active)
        {
            propellersParticles[0].Play();
            propellersParticles[1].Play();

            // Restarting by name keeps a second PropellerRoutine from spinning the blades at
            // double rate.
            StopCoroutine("PropellerRoutine");
            StartCoroutine("PropellerRoutine");

            propellerSpeedTweener.PlayForward();
        }
        else
        {
            propellersParticles[0].Stop();
            propellersParticles[1].Stop();

            // The blades keep slowing while the tweener eases back to 0, and stop when its finish
            // callback fires.
            propellerSpeedTweener.PlayReverse();
            propellerRoutineDone = true;
        }
    }

    IEnumerator PropellerRoutine()
    {
        propellerRoutineDone = false;

        // One enumerator is reused: each frame it rotates every propeller about local z by
        // deltaTime × lerp(0, propellerSpeed, tween value), then Reset rewinds it. With value 0.5
        // and speed 900 that is 450 degrees per second.
        var routine = propellers.GetEnumerator();

        while (true)
        {
            while (routine.MoveNext())
            {
                (routine.Current as Transform).Rotate(0, 0, Time.deltaTime * Mathf.Lerp(0, propellerSpeed, propellerSpeedTweener.value));
            }

            routine.Reset();

            yield return null;
        }
    }
}
