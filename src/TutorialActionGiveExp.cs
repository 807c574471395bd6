using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Выдает игроку опыт
/// </summary>
public class TutorialActionGiveExp : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Player/GiveEXP";
    /// <summary>
    /// Значение для начисления
    /// </summary>
    public int GiveExp;
    /// <summary>
    /// До какого момента надо хватать
    /// </summary>
    public Type GiveType = Type.ToNextLevel;
    /// <summary>
    /// Уровень, до которого будет производиться выдача. 
    /// По умолчанию или отрицательным числом - текущий уровень. 
    /// Если задан уровень выше максимально достижимого – будет произведено начисление до максимального уровня.
    /// </summary>
    public int Level = -1;
    /// <summary>
    /// Дожидаться ли окончания анимации выдачи
    /// </summary>
    public bool WaitForAnim = true;

    protected override void Begin()
    {
        // Worked example for ToPercentage: with 200 experience still needed, 300 held and GiveExp
        // 50, the value is round(500 × 0.5) − 300 = −50, so nothing is given.
        int value = 0;
        switch (GiveType)
        {
            case Type.ToLevel:
                // With Level left at -1, the level chosen follows ExpNeedToLevel's handling of
                // negatives. GiveExp is added on top of the amount still missing.
                value = Mimenia.SDK._PlayerExperience.ExpNeedToLevel(Player.Current, Level) + GiveExp;
                break;
            case Type.ToNextLevel:
                value = Mimenia.SDK._PlayerExperience.ExpNeedToLevel(Player.Current) + GiveExp;
                break;
            case Type.ToPercentage:
                value = Mathf.RoundToInt((Mimenia.SDK._PlayerExperience.ExpNeedToLevel(Player.Current) + Player.Current.Items.Experience.Count) * (GiveExp / 100.0f)) - Player.Current.Items.Experience.Count;
                break;
            case Type.ToExactValue:
                // This is the difference from the target total; a player already at or above it
                // gets nothing.
                value = GiveExp - Player.Current.Items.Experience.Count;
                break;
            default:
                // ExactValue ends up here, since it has no case of its own, and gives GiveExp as
                // is.
                value += GiveExp;
                break;
        }
        // Zero or negative amounts complete at once without touching the items, so no slider
        // animation is awaited.
        if (value > 0) Player.Current.Items.AddItem(ItemDatabase.instance.expId, value, null, StatisticTag.TUTORIAL, ProcessMethod.NoCheck);
        else
        {
            Complete();
            return;
        }
        if (WaitForAnim)
        {
            // Completion waits for the slider's animation-end event for the experience item; other
            // items' animations are ignored.
            UICountSlider.OnAnimationEnd += WaitForEnd;
        } 
        else 
        {
            Complete();
        }
    }

    private void WaitForEnd(Item _i) {
        if (_i.id == ItemDatabase.instance.expId) Complete();
    }

    protected override void End() {
        // The subscription only exists when WaitForAnim is set, so only then is there something to
        // undo.
        if (!WaitForAnim) return;
        UICountSlider.OnAnimationEnd -= WaitForEnd;
    }

    public enum Type
    {
        /// <summary>
        /// Выдать точное значение
        /// </summary>
        ExactValue,
        /// <summary>
        /// До достижения указанного уровня
        /// </summary>
        ToLevel,
        /// <summary>
        /// До достижения следующего уровня
        /// </summary>
        ToNextLevel,
        /// <summary>
        /// До достижения процента
        /// </summary>
        ToPercentage,
        /// <summary>
        /// До достижения точного значения (нули если меньше)
        /// </summary>
        ToExactValue
    }
}
