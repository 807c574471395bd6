/*
 * Counts completions of quests whose owner id matches the Target task and completes after Count of
 * them. The counter is saved under p, so a restored quest that already reached Count completes at
 * its begin or start without listening.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Prime31;
using Logic = global::QuestLogic;

public class QuestLogicCompleteTasks : QuestLogic
{
    public const string Name = "Quests/CompleteTasks";

    public TaskData Target;
    public Int32 Count = 1;
    public Boolean IgnoreTimeouts;
    
    private Int32 Progress;

    protected override void OnQuestBegin()
    {
        // Handlers are attached only while the target is unmet, and OnEnd removes them.
        if (Progress >= Count)
            Complete();
        else
        {
            QuestManagerBasic.OnGlobalQuestComplete += CheckComplete;
            // The sold event is hooked only when IgnoreTimeouts is set, and OnEnd unhooks it under
            // the same flag.
            if (IgnoreTimeouts)
                EntityNPC.OnGlobalSold += Refresh;
        }
    }

    protected override void OnEnd()
    {
        QuestManagerBasic.OnGlobalQuestComplete -= CheckComplete;
        if (IgnoreTimeouts)
            EntityNPC.OnGlobalSold -= Refresh;
    }

    void Refresh(EntityNPC _entityCitizen, QuestInfo _questInfo)
    {
    }

    void CheckComplete(QuestManagerBasic _taskManagerBasic, QuestInfo _questInfo)
    {
        // Each matching completion adds one, and listeners are notified before the completion
        // check.
        if (_questInfo.OwnerID != Target.id)
            return;
        Progress++;
        onProgressUpdate.Execute();
        if (Progress >= Count)
            Complete();
    }

    protected override void OnStart()
    {
        if (Progress >= Count)
            Complete();
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        return new QuestActions.Objective(this, Language.Get("QuestCompleteTasks", Target.name.CapitalLocalize()), Target.icon, Progress,
            Count);
    }

    public override void Show()
    {
        List<EntityNPC> npcList = Player.Active.Entities.GetEntities<EntityNPC>();
        // Orders NPCs that currently hold a quest ahead of those without one, then shows the first
        // one whose quest belongs to Target.
        npcList.Sort(delegate(EntityNPC l, EntityNPC r) { return (r.Quest != null).CompareTo(l.Quest != null); });
        foreach (EntityNPC npc in npcList)
        {
            if (npc.Quest != null && npc.Quest.OwnerID == Target.id)
            {
                ShowObject(npc, false);
                return;
            }
        }
    }

    public override JsonObject Serialize()
    {
        JsonObject output = base.Serialize();
        output["p"] = Progress;
        return output;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        Progress = _data.Get("p", 0);
    }
}
