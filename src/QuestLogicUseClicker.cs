/*
 * Quest step that counts clicks on clickers whose group index is in ClickerTypes and completes
 * when Count is reached. A static click listener is attached in OnQuestBegin and removed in OnEnd.
 * The tally is saved under the key "p", and OnStart completes at once when a restored tally
 * already meets Count. Show works through a chain of fallbacks to find something on screen to
 * point at.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Prime31;
using UnityEngine;

public class QuestLogicUseClicker : QuestLogic
{
    public const string Name = "Quests/UseClicker";

    public const string Description = "Использовать кликеры указанных типов нужное число раз";



    /// <summary>
    /// Group indices that count toward progress; a click in any other group is ignored.
    /// </summary>
    public List<int> ClickerTypes = new List<int>();

    public int Count = 10;

    /// <summary>
    /// ClickerName is the localized label in the objective title, and ClickerHint replaces the
    /// generated hint whenever its tag is set.
    /// </summary>
    public StringLocale ClickerName = "Clickers";
    public StringLocale ClickerHint = string.Empty;

    public Sprite Icon;


    int progress;


    protected override void OnQuestBegin()
    {
        base.OnQuestBegin();

        ClickerManager.OnClicked += OnClick;
    }

    protected override void OnStart()
    {
        if (progress >= Count) Complete();
    }

    protected override void OnEnd()
    {
        ClickerManager.OnClicked -= OnClick;
    }

    bool OnClick(ClickerManager.ClickerGroup _clickerGroup, object _element, GameObject _gameObject)
    {       
        // The handler returns true for every click, whether or not the group counts here.
        if (ClickerTypes.IndexOf(_clickerGroup.index) < 0) return true;

        if (++progress >= Count) Complete();

        onProgressUpdate.Execute();

        return true;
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

    public override QuestActions.Objective GetObjectivesInfo()
    {
        // With no hint tag, the hint comes from the first item ToolsDropper lists for the clicker
        // type read from ClickerTypes with Get(0, -1), if it lists any.
        string hint = string.IsNullOrEmpty(ClickerHint.Tag) ? null : ClickerHint;
        if(hint == null)
        {
            Item[] its = ToolsDropper.GetAllDropItems(ClickerTypes.Get(0, -1));
            if (its != null && its.Length > 0) hint = GetItemHint(its[0].Data);
        }

        return new QuestActions.Objective(this, Language.Get("QuestUseClicker") + ": " + ClickerName.Tag.CapitalLocalize() + " x " + Count,
            hint
            , 
            Icon,
            progress, Count);
    }

    public override void Show()
    {
        if (ClickerManager.Instance == null) return;

        // Entities are first requested with the flag set to true, then with false when that
        // returns none.
        var entities = ClickerManager.Instance.GetGroupEntities(ClickerTypes, true);

        if (entities.Count == 0)
        {
            entities = ClickerManager.Instance.GetGroupEntities(ClickerTypes, false);
        }

        if (entities.Count > 0) ShowObject(entities);
        else
        {
            // With no entities at all, each listed group is force-activated and the same two
            // lookups are repeated.
            foreach (var ct in ClickerTypes)
            {
                ClickerManager.ClickerGroup _cG = ClickerManager.Instance.FindGroup<ClickerManager.ClickerGroup>(ct);
                ClickerManager.Instance.ActivateForced(_cG, null);
            }

            entities = ClickerManager.Instance.GetGroupEntities(ClickerTypes, true);
            if (entities.Count == 0)
            {
                entities = ClickerManager.Instance.GetGroupEntities(ClickerTypes, false);
            }

            if (entities.Count > 0) ShowObject(entities);
            else
            {
                // As a last resort, the first type that has a non-null spawner gets a caption, and
                // one of its spawners, picked at random, is shown.
                foreach (var ct in ClickerTypes)
                {
                    var spawners = new List<ClickerArea>(ClickerManager.Instance.GetSpawner(ct));
                    spawners.Remove(null);
                    if (spawners.Count == 0) continue;

                    SoaringText.instance.Init(ClickerName.Tag.CapitalLocalize() + " " + Language.Get("clickerFoundHere"));
                    ShowObject(spawners.GetRandom().gameObject);

                    break;
                }
            }
        }
    }
}
