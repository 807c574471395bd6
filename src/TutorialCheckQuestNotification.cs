/*
 * Completes the tutorial step once the quest notification is visible: at once if it already shows
 * when the step begins, otherwise by rechecking visibility on each pending-quest event from
 * CBQuestManager.
 */
using Mimenia.SDK.Tutorial;

public class TutorialCheckQuestNotification : TutorialAction
{
    public const string Name = "Conditions/CheckQuestNotification";
    public const string Description =
        "Проверяет активность нотификации у квестов. Если попугай неактивен - подписываемся на события";

    protected override void Begin()
    {
        if (UIQuestNotification.IsVisible)
        {
            Complete();
        }
        else
        {
            CBQuestManager.OnQuestPending += CBQuestManager_OnQuestPending;
        }
    }

    private void CBQuestManager_OnQuestPending(QuestData obj)
    {
        if (UIQuestNotification.IsVisible)
        {
            Complete();
        }
    }

    protected override void End()
    {
        // Unsubscribes so later pending-quest events no longer reach a finished step.
        CBQuestManager.OnQuestPending -= CBQuestManager_OnQuestPending;
        base.End();
    }
}
