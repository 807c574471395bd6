using Mimenia.SDK;
using Mimenia.SDK.Tutorial;

/// <summary>
/// Обновляет задания для игрока. Нужно чтобы правильно работали квесты у тех столов, которые появились в процессе туториала
/// </summary>
public class TutorialActionPokeQuests : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Misc/PokeQuests";

    protected override void Begin()
    {
        foreach(var l in Player.Current.Quests.AllQuests)
        {
            // The false argument is passed to every quest so it refreshes its state for tables
            // that appeared during the tutorial.
            l.Begin(false);
        }
        Complete();
    }
}
