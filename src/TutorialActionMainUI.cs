using Mimenia.SDK.Tutorial;

/// <summary>
/// Простое действие для показа или скрытия основного интерфейса
/// </summary>
public class TutorialActionMainUI : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Windows/ShowHideMainUI";
    /// <summary>
    /// Если истина - интерфейс будет показан
    /// </summary>
    public bool Show;

    protected override void Begin()
    {
        // The flag is inverted: Show set to true means the interface is not hidden.
        UIEventManager.SetUIHidden(!Show);
        Complete();
    }
}
