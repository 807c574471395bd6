using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Заставляет юнита переместиться в указанное место. Завершает его, когда Юнит закончит перемещение
/// </summary>
public class TutorialActionMove : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Visual/MoveUnit";
    /// <summary>
    /// Точка назначения перемещения
    /// </summary>
    [VectorPositioner]
    public Vector3 Target;
    /// <summary>
    /// Перемещать лишь первую найденную цель
    /// </summary>
    [Tooltip("Перемещать лишь первую найденную цель")]
    public bool FirstTargetOnly = true;
    /// <summary>
    /// Размер зоны в точке назначения, в пределах которой Юнит будет перемещаться. Если оставить ноль - будет стоять на месте.
    /// </summary>
    [Tooltip("Размер зоны в точке назначения, в пределах которой Юнит будет перемещаться. Если оставить ноль - будет стоять на месте.")]
    public Vector2 AreaSize = Vector3.zero;
    /// <summary>
    /// Ждать ли пока Юнит дойдет до точки.
    /// </summary>
    [Tooltip("Ждать ли пока Юнит дойдет до точки.")]
    public bool WaitForComplete = true;

    /// <summary>
    /// The units still walking. The action completes when this list becomes empty.
    /// </summary>
    private List<Unit> waitList = new List<Unit>();

    protected override void Begin()
    {
        // The list is cleared in case the same action instance runs again.
        waitList.Clear();
        foreach (var entity in Owner.Targets)
        {
            var reactor = entity as TutorialActionMoveReactor;
            if (reactor != null) reactor.TutorialMoveBegin();
            // Move returns true even when the unit could not start, so FirstTargetOnly stops at
            // the first object that has a Unit.
            if (Move(entity.ViewGameObject) && FirstTargetOnly)
            {
                TryComplete();
                return;
            }
        }
        foreach (var go in Owner.UITargets)
        {
            if (Move(go) && FirstTargetOnly)
            {
                TryComplete();
                return;
            }
        }
        TryComplete();
    }

    private void TryComplete()
    {
        // When not waiting, or when every unit has already stopped, the action completes right
        // away.
        if (!WaitForComplete || waitList.Count == 0) Complete();
    }

    private bool Move(GameObject _object)
    {
        if (_object == null) return false;
        var unit = _object.GetComponentInChildren<Unit>();
        if (unit == null) return false;
        unit.OnStop += StopChecker;
        waitList.Add(unit);
        bool b = true;
        // A zero AreaSize means a single move to the point; otherwise the unit wanders within that
        // area around it.
        if (AreaSize != Vector2.zero) unit.MoveAroundGlobal(Target, AreaSize);
        else b = unit.Move(Target);
        // A failed Move is treated as an immediate stop, without Complete, so TryComplete decides
        // the outcome.
        if (!b) StopChecker(unit, false);
        return true;
    }

    private void StopChecker(Unit _caller, bool _callComplete)
    {
        _caller.OnStop -= StopChecker;
        waitList.Remove(_caller);
        var view = _caller.GetComponent<EntityView>();
        if (view != null)
        {
            var reactor = view.Entity as TutorialActionMoveReactor;
            if (reactor != null) reactor.TutorialMoveEnd();
        }
        // Only the stop event calls Complete, through the one-argument overload.
        if (waitList.Count == 0 && _callComplete) Complete();
    }
    /// <summary>
    /// This matches the OnStop event signature and is the path that may complete the action.
    /// </summary>
    private void StopChecker(Unit _caller) {
        StopChecker(_caller, true);
    }
}
