/*
 * Tutorial action that opens the quest window for the enclosing quest and limits the camera to UI
 * while the window is open. The step completes when the window closes.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;

public class QuestActionQuestWindow : TutorialAction
{
    public const string Name = "Windows/ShowQuestWindow";

    private UIQuestInterface UI;

    protected override void Begin()
    {
        var quest = Root as QuestActions;
        if (quest == null)
        {
            UnityEngine.Debug.LogWarning("Cannot open quest window from normal tutorial.");
            Complete();
            return;
        }

        UI = GUIManager.Instance.GetWindow<UIQuestInterface>();

        // Released again in End.
        GameCamera.Allow(this, GameCamera.Restrictions.UI, null, null);

        UI.OnThisClosed += OnUIClose;

        UIQuestInterface.Show(quest.Orders);
    }

    protected override void End()
    {
        GameCamera.Disallow(this);
        // UI stays null when Begin returned early outside a quest.
        if (UI != null)
        {
            UI.OnThisClosed -= OnUIClose;
        }
    }

    void OnUIClose()
    {
        Complete();
    }
}
