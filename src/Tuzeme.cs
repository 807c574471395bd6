/*
 * Runs a vehicle that is always unlocked and switches its skeleton animation between moving down,
 * moving up and standing. It is sent along the reversed path at defaultSpeed, and summoned along
 * either the main path or a separate speed-up path with its own speed. Set replaces Vehicle's
 * turn-then-move coroutine with a single iTween move whose time is path length over speed.
 * PathDone makes the vehicle available and fires the return callbacks only when it ends near the
 * main path's last node.
 */
using System.Collections.Generic;

using System;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Windows;
using UnityEngine;

public class Tuzeme : Vehicle
{
    public const string locale_key = "tuzeme";

    public static Tuzeme instance;

    [SerializeField] private SkeletonAnimation spine;
    [SerializeField] private List<string> idleAnimationStates;

    [SerializeField] private BezierPath pathSpeedUp;

    [SerializeField, Tooltip("Обычная скорость")] private float defaultSpeed = 1f;
    [SerializeField, Tooltip("Скорость при возвращении за кристаллы")] private float speedUpSpeed = 0.5f;

    public override bool unlocked
    {
        get { return true; }
    }

    void OnLoad(Player player, bool first)
    {
        ToggleWiggle(false);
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

    void OnDestroy()
    {
        Player.OnLoaded -= OnLoad;
    }

    public void SendTrain(Vehicle.EventHandler onReturn = null)
    {
        speed = defaultSpeed;
        spine.AnimationName = "kanoe_move_down";
        // Send acts only when available is true, and its reversed route runs through this class's
        // Set.
        Send(null);
    }

    public void SummonTrain(Vehicle.EventHandler onReturn = null, bool speedUp = false)
    {
        // Only a vehicle that is away (not available) can be summoned.
        if (available || !unlocked) return;

        // Removes the previous one-shot callback before storing the new one, so at most one summon
        // callback is subscribed at a time.
        this.onReturn -= onReturnOnce;
        onReturnOnce = onReturn;
        if (onReturnOnce != null)
            this.onReturn += onReturnOnce;

        iTween.Stop(gameObject);

        // The vehicle jumps straight to the first node of whichever path is chosen.
        transform.position = speedUp ? pathSpeedUp[0] : path[0];

        speed = speedUp ? speedUpSpeed : defaultSpeed;
        spine.AnimationName = "kanoe_move_up";

        Set(speedUp ? pathSpeedUp.nodes : path.nodes);
    }

    protected override void Set(Transform[] currentPath)
    {
        // Stopping iTween first keeps an earlier MoveTo from competing with the new one.
        iTween.Stop(gameObject);

        PathBegin();

        float distance = 0;

        // Every segment counts toward the length used for travel time.
        for (int i = 1; i < currentPath.Length; i++)
            distance += Vector3.Distance(currentPath[i].position, currentPath[i - 1].position);

        // Time is distance / speed; segments of 3 and 4 units at speedUpSpeed 0.5 give 14 seconds.
        // iTween sends the "PathDone" message to this GameObject on arrival.
        iTween.MoveTo(gameObject, iTween.Hash("path", currentPath, "time", distance / speed,
                "looktime", 0.5f,
                "easetype", iTween.EaseType.easeInOutSine,
                "oncomplete", "PathDone"));
    }

    protected override void PathDone()
    {
        spine.AnimationName = "kanoe_stay";
        ToggleWiggle(false);
        // Always checked against the main path's last node, even after a speed-up trip. Unlike
        // Vehicle.PathDone, a miss does not restart the route.
        available = (path.nodes[path.nodes.Length - 1].transform.position - transform.position).magnitude < 0.5f;

        if (available)
        {
            MyCollider.enabled = true;
            OnReturn();
        }
    }


    protected override void PathBegin()
    {
        ToggleWiggle(true);
        base.PathBegin();
    }

    public void OnTap()
    {
        if (!Player.Active.IsCurrent()) return;

        // Only a player who is both active and current can open the ship window.
        GUIManager.Instanse.OpenWindow<UIAborigeneShip>();
    }
}
