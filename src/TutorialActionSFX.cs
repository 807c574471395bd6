using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Воспроизводит какой-либо звук, определенный в конфигурации
/// </summary>
public class TutorialActionSFX : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Misc/SFX";

    public string Sound = string.Empty;

    protected override void Begin()
    {
        AudioController.Play(Sound);
        Complete();
    }
}
