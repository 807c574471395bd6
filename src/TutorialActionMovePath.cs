using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Заставляет юнита переместиться по указанному пути. Завершает его, когда Юнит закончит перемещение
/// </summary>
public class TutorialActionMovePath : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Visual/MoveUnitPath";
    /// <summary>
    /// Путь перемещения
    /// </summary>
    public BezierPath Path;
    /// <summary>
    /// Перемещать лишь первую найденную цель
    /// </summary>
    [Tooltip("Перемещать лишь первую найденную цель")]
    public bool FirstTargetOnly = true;
    /// <summary>
    /// Ждать ли пока Юнит дойдет до точки.
    /// </summary>
    [Tooltip("Ждать ли пока Юнит дойдет до точки.")]
    public bool WaitForComplete = true;

    private List<Unit> waitList = new List<Unit>();

    protected override void Begin()
    {
        if (Path == null)
        {
            Debug.LogError("Path not specified!");
            Complete();
            return;
        }
        waitList.Clear();
        foreach (var entity in Owner.Targets)
        {
            if (Move(entity.ViewGameObject) && FirstTargetOnly)
            {
                if (!WaitForComplete) Complete();
                return;
            }
        }
        foreach (var go in Owner.UITargets)
        {
            if (Move(go) && FirstTargetOnly)
            {
                if (!WaitForComplete) Complete();
                return;
            }
        }
        // When waiting, completion comes from StopChecker; with no unit found, it completes at
        // once.
        if (!WaitForComplete || waitList.Count == 0) Complete();
    }

    private bool Move(GameObject _object)
    {
        var unit = _object != null ? _object.GetComponentInChildren<Unit>() : null;
        if (unit == null) return false;
        unit.OnStop += StopChecker;
        waitList.Add(unit);
        unit.Move(Path);
        return true;
    }

    private void StopChecker(Unit _caller)
    {
        _caller.OnStop -= StopChecker;
        waitList.Remove(_caller);
        // The action completes after the last unit stops, even when WaitForComplete is false and
        // it has already completed once.
        if (waitList.Count == 0) Complete();
    }
}
