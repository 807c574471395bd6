using Mimenia.SDK.Tutorial;

/// <summary>
/// Воспроизводит какой-либо звук, определенный в конфигурации
/// </summary>
public class TutorialActionPlaySound : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Misc/PlaySound";
    /// <summary>
    /// Имя звукового эффекта
    /// </summary>
    public string SoundName;

    protected override string Autoname()
    {
        return "PlaySound: " + SoundName;
    }

    protected override void Begin()
    {
        AudioController.Play(SoundName);
        Complete();
    }
}
