/*
 * Picks one objective of type TObj from a serialized list by player level and starts the quest
 * stage around it. OnBegin sets up the objective, then abandons or starts the stage. If no
 * objective fits the level yet, it waits for a level-up and tries again. The chosen objective is
 * saved to and restored from JSON.
 */
using System.Collections.Generic;
using UnityEngine;
using Prime31;
using Mimenia.SDK;

public abstract class QuestLogic<TObj> : QuestLogic where TObj : Objective, new()
{
    private TObj obj;
    [SerializeField]
    private bool singleObjective = false;

    [SerializeField]
    protected List<TObj> Objectives = new List<TObj>();

    protected TObj Obj
    {
        get
        {
            return obj;
        }
        set
        {
            obj = value;
        }
    }

    public override void CopyObjectiveTo(QuestLogic _dest)
    {
        var logic = _dest as QuestLogic<TObj>;

        if (logic != null)
        {
            logic.Obj = Obj;
        }
    }

    private TObj GenerateQuest(int _level)
    {
        if (Objectives == null || Objectives.Count == 0)
        {
            Debug.LogError("Quests Branch/Linear does not have any objectives!");

            return null;
        }

        // Scans from the end and returns the last entry whose Level is at most _level. With levels
        // 1, 5, 10 and _level 7, it returns the level-5 entry. If every entry is above _level, it
        // returns null.
        for (int i = Objectives.Count - 1; i >= 0; i--)
        {
            if (Objectives[i].Level <= _level)
            {
                return Objectives[i];
            }
        }

        return null;
    }

    public override void InitObjectives(bool _forced = false)
    {
        // An existing objective is kept unless _forced. OnGenerate still runs when no objective
        // was found.
        if (obj == null || _forced)
        {
            GenerateQuest();

            if (obj != null)
            {
                obj.OnGenerate();
            }

            OnGenerate();
        }
    }

    private void GenerateQuest()
    {
        var act = Root as QuestActions;

        // A LevelFixed above zero overrides the current player's level.
        var lvl = (act != null && act.LevelFixed > 0) ? act.LevelFixed : Mimenia.SDK.Player.Current.level;

        obj = GenerateQuest(lvl);
    }

    protected virtual void OnGenerate()
    {
    }

    protected sealed override void OnBegin()
    {
        InitObjectives();
        AddPause();
        if (obj != null)
        {
            if (ShouldAbandon())
            {
                Abandon();
            }
            else
            {
                OnStart();
            }
        }
        else
        {
            // When OnLvlUP fires, it clears obj and reruns OnBegin.
            Mimenia.SDK.Player.OnLevelUp += OnLvlUP;
        }
    }

    protected override void OnQuestBegin()
    {
        InitObjectives();
    }

    protected override void OnEnd()
    {
        // A stage stopped while still waiting for a level-up no longer hears it.
        Mimenia.SDK.Player.OnLevelUp -= OnLvlUP;
    }

    private void OnLvlUP(Mimenia.SDK.Player _player)
    {
        // Unsubscribing first means a retry that still finds nothing subscribes again only once.
        Mimenia.SDK.Player.OnLevelUp -= OnLvlUP;

        obj = null;
        OnBegin();
    }

    public override JsonObject Serialize()
    {
        JsonObject data = base.Serialize();

        JsonObject objData = obj != null ? obj.Serialize() : null;

        if (objData != null)
        {
            data["obj"] = objData;
        }

        return data;
    }

    public override void Deserialize(JsonObject _data)
    {
        // The objective is chosen from the current level first. Saved "obj" data then loads into
        // it, or into a new TObj if none matched.
        GenerateQuest();

        base.Deserialize(_data);

        JsonObject objData = JSONHelper.Get<JsonObject>(_data, "obj", null);

        if (objData != null && obj == null)
        {
            obj = new TObj();
        }

        if (obj != null)
        {
            obj.Deserialize(objData);
        }
    }
}
