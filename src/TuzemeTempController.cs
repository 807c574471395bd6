/*
 * Runs a loop that alternates Tuzeme between being away and being present. currentTuzemeTimer
 * holds both the phase and the deadline: a negative value means on the road until minus that time,
 * and a positive value means waiting until that time. UpdateTuzemeTime starts after each player
 * load and checks once a second. When a deadline passes it sends or summons Tuzeme.instance;
 * OnTuzemeSend is raised on send, and OnTuzemeReturn when the summoned vehicle arrives.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Windows;
using System.Collections;
using UnityEngine;

public class TuzemeTempController : MonoBehaviour
{
    [Tooltip("Время туземца в дороге в секундах")]
    public int TuzemeTimeInRoad;
    [Tooltip("Время 'стоянки' туземца в секундах")]
    public int TuzemeWaitTime;

    public static TuzemeTempController Instance;

    [HideInInspector]
    public long currentTuzemeTimer = -1;

    Coroutine updateRoutine;

    public long AbsTuzemeTimer
    {
        get
        {
            // Strips the sign to give the deadline; -1000 becomes 1000.
            return currentTuzemeTimer > 0 ? currentTuzemeTimer : -1 * currentTuzemeTimer;
        }
    }

    public event System.Action OnTuzemeSend;
    public event System.Action OnTuzemeReturn;

    public void StartTuzeme()
    {
        // Stops any running loop, so repeated loads keep a single timer.
        if (updateRoutine != null)
            StopCoroutine(updateRoutine);
        updateRoutine = StartCoroutine(UpdateTuzemeTime());
    }

    public void SpeedUpTuzeme()
    {
        SummonTuzeme(true);
    }

    void TrainReturn()
    {
        OnTuzemeReturn.Execute();
    }

    public void SendTuzeme()
    {
        OnTuzemeSend.Execute();

        // A negative value marks the on-road phase; with time 500 and TuzemeTimeInRoad 60 it
        // stores -560.
        currentTuzemeTimer = -(Clocks.time + TuzemeTimeInRoad);
        Tuzeme.instance.SendTrain();
    }

    void SummonTuzeme(bool speedUp = false)
    {
        currentTuzemeTimer = Clocks.time + TuzemeWaitTime;
        // TrainReturn is handed over as the one-shot return callback, so OnTuzemeReturn is raised
        // when the vehicle reaches home.
        Tuzeme.instance.SummonTrain(TrainReturn, speedUp);
    }

    public string GetTuzemeTime()
    {
        // Seconds left in the current phase, formatted by Clocks.SecToTime.
        return Clocks.SecToTime(AbsTuzemeTimer - Clocks.time);
    }

    IEnumerator UpdateTuzemeTime()
    {
        while (true)
        {
            // Waits a second while either phase's deadline is still ahead. Otherwise a positive
            // timer (waiting over) sends and any other value summons, and the new deadline is
            // tested at once without waiting.
            if (currentTuzemeTimer > 0 & currentTuzemeTimer > Clocks.time || currentTuzemeTimer < 0 & -1 * currentTuzemeTimer > Clocks.time)
            {
                yield return new WaitForSeconds(1);
            }
            else if (currentTuzemeTimer > 0)
            {
                SendTuzeme();
            }
            else
            {
                SummonTuzeme();
            }
        }

    }

    private void Awake()
    {
        Instance = this;
        Player.OnAfterLoaded += Player_OnAfterLoaded;
    }

    private void Player_OnAfterLoaded(Player arg1, bool arg2)
    {
        StartTuzeme();
    }
}
