using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;

/// <summary>
/// Этим действием можно отключить автоматическое сохранение в определенные этапы туториала
/// </summary>
public class TutorialActionSaveAllow : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Misc/SaveAllow";
    /// <summary>
    /// Разрешить ли сохранение. Если укзаать ложь - сохранение будет заблокировано, при условии, что баланс allow других TutorialActionSave установлен на true.
    /// </summary>
    public bool IsAllowed = false;

    protected override void Begin()
    {
        if (!IsAllowed) Lock(Root);
        else Unlock(Root);
        Complete();
    }

    private static void OnRootComplete(ITutorialStageController _tutorialStageController) {
        Unlock(_tutorialStageController);
    }

    private static void Lock(ITutorialStageController _ctrl) {
        // A root is counted once however many times it locks.
        if (users.Contains(_ctrl)) return;
        // The save veto is subscribed only on the first lock, so Player.CanSave has at most one
        // BlockSave handler.
        if (users.Count == 0) Player.CanSave += BlockSave;
        users.Add(_ctrl);
        // Stopping the root unlocks it, so a tutorial that is cut short cannot block saving
        // forever.
        _ctrl.OnStopEvent += OnRootComplete;
    }

    private static void Unlock(ITutorialStageController _ctrl) {
        // Unlocking a root that never locked does nothing.
        if (!users.Remove(_ctrl)) return;
        // Saving is allowed again only after every locking root has unlocked or stopped.
        if (users.Count == 0) Player.CanSave -= BlockSave;
        _ctrl.OnStopEvent -= OnRootComplete;
    }

    private static void BlockSave(ref bool _canSave) {
        _canSave = false;
    }

    private static List<ITutorialStageController> users = new List<ITutorialStageController>();
}
