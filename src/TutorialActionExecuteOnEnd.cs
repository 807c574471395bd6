using System.Collections.Generic;
using Mimenia.SDK.Tutorial;

/// <summary>
/// Выполняет некоторые действия по окончанию - даже если туториал прерван.
/// Таким образом можно безопасно расширять функционал туториала, не переживая,
/// что что-то отменится из-за какой-нибудь глупой ошибки
/// </summary>
public class TutorialActionExecuteOnEnd : TutorialAction
{
    /// <summary>
    /// Описание
    /// </summary>
    public const string Description = "Выполняет указанный туториал по завершении данного. Особенность в том, что выполнение происходит даже если туториал прерывается на полпути, позволяя очистить какие-то временные изменения";
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Misc/ExecuteOnEnd";

    /// <summary>
    /// Туториал, запускаемый на окончание
    /// </summary>
    public Tutorial Actions;

    /// <summary>
    /// The handler is removed and added again so repeated runs leave one subscription per root.
    /// </summary>
    protected override void Begin()
    {
        Root.OnStopEvent -= ExecuteOnStop;
        Root.OnStopEvent += ExecuteOnStop;
        // There is one end tutorial per root; a later run of this action on the same root replaces
        // the earlier one.
        registered[Root] = Actions;

        Complete();
    }

    /// <summary>
    /// This is static so it still fires after the action instance itself has finished.
    /// </summary>
    private static void ExecuteOnStop(ITutorialStageController _tutorialStageController) {
        // Unsubscribes first, so a stop fired again on the same root does nothing.
        _tutorialStageController.OnStopEvent -= ExecuteOnStop;
        Tutorial t;
        if(registered.TryGetValue(_tutorialStageController, out t)) {
            registered.Remove(_tutorialStageController);
            // The entry is removed before Begin, so a stop raised inside the end tutorial cannot
            // run it twice.
            t.Begin();
        } else registered.Remove(_tutorialStageController);
    }

    private static Dictionary<ITutorialStageController, Tutorial> registered = new Dictionary<ITutorialStageController, Tutorial>();
}
