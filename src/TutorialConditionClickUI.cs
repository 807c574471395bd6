/*
 * Completes the step when the player clicks a button found under the owner's UI targets. While it
 * waits, the condition registers itself with GameCamera.Allow for that button's object, and End
 * releases it with Disallow.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;
using UnityEngine.UI;

public class TutorialConditionClickUI : TutorialCondition
{
    public const string Name = "Conditions/UIClicked";
    public const string Description = "Срабатывает при нажатии на определенный объект";

    private Button UIElement;

    /// <summary>
    /// Takes the first Button found on any UI target or its children. If none exists it logs and
    /// returns without listening, so the step never completes through a click.
    /// </summary>
    protected override void Begin()
    {
        foreach (var uiTarget in Owner.UITargets)
        {
            UIElement = uiTarget.GetComponentInChildren<Button>();
            if (UIElement != null)
                break;
        }

        if (UIElement == null)
        {
            Debug.LogError("Can't find a button!");
            return;
        }

        GameCamera.Allow(this, GameCamera.Restrictions.None, null, UIElement.gameObject);
        UIElement.onClick.AddListener(UIClicked);
    }

    protected override void End()
    {
        if (UIElement != null)
        {
            UIElement.onClick.RemoveListener(UIClicked);
            UIElement = null;
        }
        GameCamera.Disallow(this);
    }

    private void UIClicked()
    {
        Complete();
    }
}
