/*
 * Quest step that completes once the boat quests report a full load. It keeps that fact through
 * serialization, so a reloaded quest completes again at start.
 */
using UnityEngine;
using Prime31;
using Mimenia.SDK;

public class QuestLogicLoadShip : QuestLogic 
{
    public const string Name = "Quests/LoadShip";

    public const string Description = "Полностью загрузить корабль и отправить его";


    /// <summary>
    /// Set when a full load has been seen, and saved under the key "d".
    /// </summary>
    bool done;

    protected override void OnStart()
    {
        // A full load seen before a reload completes the step without subscribing again.
        if (done)
        {
            Complete();
            return;
        }
        Player.Current.BoatQuests.onFullLoad += OnFullLoad;
    }

    void OnFullLoad()
    {
        done = true;
        Complete();
        onProgressUpdate.Execute();
    }

    protected override void OnEnd()
    {
        // Detaches the full-load listener attached in OnStart.
        Player.Current.BoatQuests.onFullLoad -= OnFullLoad;
    }

    public override JsonObject Serialize()
    {
        JsonObject _data = base.Serialize();
        _data["d"] = done;
        return _data;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        done = _data.Get<bool>("d", false);
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        return new QuestActions.Objective(this, Language.Get("QuestLoadShip"), Language.Get("QuestLoadShip_hint"), done);
    }

    public override void Show()
    {
        ShowObject(Player.Current.Entities.GetEntity("Desk_ship"));
    }
}
