/*
 * Quest step that counts completed quests of one QuestType and completes when Count is reached.
 * The global completion listener is attached in OnQuestBegin and removed in OnEnd. The tally is
 * saved under the key "p", so it survives a reload, and OnStart finishes the step if a restored
 * tally already meets Count.
 */
using System;
using Mimenia.SDK.Quests;
using Prime31;
using Mimenia.SDK;
using UnityEngine;

public class QuestLogicQuestsComplete : QuestLogic
{
    public const string Name = "Quests/CompleteQuests";

    public const string Description = "Завершить определенное количество квестов указанного вида";



    public QuestType Type = QuestType.Citizen;

    public int Count = 5;


    /// <summary>
    /// Matching quest completions seen so far; with Count 5, the fifth matching completion finishes
    /// the step.
    /// </summary>
    int progress;


    protected override string Autoname()
    {
        return "CompleteQuests: " + Type + " x " + Count;
    }

    protected override void OnQuestBegin()
    {
        base.OnQuestBegin();

        QuestManagerBasic.OnGlobalQuestComplete += CompleteCheck;
    }


    protected override void OnStart()
    {
        if (progress >= Count) Complete();
    }

    protected override void OnEnd()
    {
        QuestManagerBasic.OnGlobalQuestComplete -= CompleteCheck;
    }

    void CompleteCheck(QuestManagerBasic _questManagerBasic, QuestInfo _questInfo)
    {
        // Null infos and quests of other types leave the tally unchanged.
        if (_questInfo == null || _questInfo.type != Type) return;

        // The tally is raised before the comparison, so it can pass Count if completions keep
        // arriving before the listener is detached.
        if (++progress >= Count) Complete();

        onProgressUpdate.Execute();
    }



    public override QuestActions.Objective GetObjectivesInfo()
    {
        return new QuestActions.Objective(this, Language.Get("QuestCompleteQuests") + ": " + Type.ToString().CapitalLocalize() + " x " + Count,
            Language.Get("QuestCompleteQuests_hint"), progress, Count);
    }

    public override void Show()
    {
        // Points at the current target of the quest manager that matches Type; any type not listed
        // here shows nothing.
        switch (Type)
        {
            case QuestType.Board:
                ShowObject(Player.Current.BoardQuests.GetTarget(null));
                break;

            case QuestType.Boat:
                ShowObject(Player.Current.BoatQuests.GetTarget(null));
                break;

            case QuestType.Citizen:
                ShowObject(Player.Current.CitizenQuests.GetTarget(null));
                break;
        }
    }

    public override JsonObject Serialize()
    {
        JsonObject _data = base.Serialize();
        _data["p"] = progress;
        return _data;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        progress = _data.Get<int>("p", 0);
    }
}
