/*
 * Assigns NewState to the CurrentEntityState of every entity target, then completes at once; with
 * no targets nothing changes.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Changes state of targetes.
/// </summary>
public class TutorialActionChangeState : TutorialAction
{
    #region — Constants —

    public const string Name = "Entities/ChangeState";
    
    #endregion

    #region — Fields —

    public EntityState
        NewState;

    #endregion

    protected override void Begin()
    {
        foreach (var entity in Owner.Targets)
        {
            entity.CurrentEntityState = NewState;
        }

        Complete();
    }
}
