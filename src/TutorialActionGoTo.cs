using Mimenia.SDK.Tutorial;

/// <summary>
/// Переходит к указанному этапу
/// </summary>
/// <remarks>
/// Пример действия, работающего без Root, и производящего действие незаметно для игрока
/// </remarks>
public class TutorialActionGoTo : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Misc/GoTo";
    /// <summary>
    /// Цель для перехода
    /// </summary>
    public TutorialStage Target;

    protected override void Begin()
    {
        // This switches the stage's own owner to the target stage and never calls Complete itself.
        Target.Owner.StateChange(Target);
    }
}
