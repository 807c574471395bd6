using Mimenia.SDK.Tutorial;

/// <summary>
/// Показывает или скрывает плашку задания в туториале при включении нового
/// </summary>
public class TutorialActionQuestNotificationEnable : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Windows/QuestNotificationEnabled";
    /// <summary>
    /// Будет ли отображаться плашка
    /// </summary>
    public bool IsEnabled = true;

    protected override void Begin()
    {
        UIQuestNotification.IsEnabled = IsEnabled;
        Complete();
    }
}
