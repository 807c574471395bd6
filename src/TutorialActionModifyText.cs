using Mimenia.SDK.Tutorial;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Модифицирует текст объекта. Это не UILabel, а Text из Unity
/// </summary>
public class TutorialActionModifyText : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "UI/ModifyText";
    /// <summary>
    /// Текст
    /// </summary>
    public StringLocale Text;

    protected override void Begin()
    {
        Text label = null;
        // This uses the action's UITargets. Only the first object that has a Text component is
        // changed.
        foreach (var go in UITargets)
        {
            label = go.GetComponent<Text>();
            if (label != null) break;
        }
        // If no target has a Text, the action completes without changing anything.
        if(label != null) label.text = Text;
        Complete();
    }
}
