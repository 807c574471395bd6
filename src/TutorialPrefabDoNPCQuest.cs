/*
 * Guides the player through serving a quest NPC from the owner's target list and completes once
 * that NPC sells. A small state machine moves from WaitingForQuest to Click when a target NPC with
 * a usable quest is found, to Sell when the NPC window opens for a target, and to Complete on a
 * sale. A rejection, or closing the window during Sell, goes back to WaitingForQuest. With
 * AddRequiredItems, the quest's items are granted on entering Sell and taken back on leaving it or
 * when the action ends, unless the sale cleared the list first.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Extend;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialPrefabDoNPCQuest : TutorialAction
{
    public const string Name = "Misc/DoNPCQuest";

    /// <summary>
    /// When set, entering WaitingForQuest with no ready NPC tries to send target NPCs to a quest.
    /// </summary>
    public bool SendToQuestInstantly;
    /// <summary>
    /// When set, quests need not be ready: the required items are granted at the Sell stage.
    /// </summary>
    public bool AddRequiredItems;
    
    
    enum Stage
    {
        WaitingForQuest,
        Click,
        Sell,
        Complete
    }
    
    Stage currentStage;
    EntityNPC currentTarget ;
    UIShopInTouristZoneInterface NPCWindow;
    /// <summary>
    /// Items granted for the current Sell stage; null when nothing is outstanding to take back.
    /// </summary>
    List<Item> AddedItems;

    protected override void Begin()
    {
        NPCWindow = GUIManager.Instanse.GetWindow<UIShopInTouristZoneInterface>();
        
        EntityNPC.OnGlobalArrived += OnNPCArrive;
        EntityNPC.OnGlobalSold += OnNPCSell;
        EntityNPC.OnGlobalRejected += OnNPCReject;
        NPCWindow.OnThisOpened += OnNPCWindowOpened;
        NPCWindow.OnThisClosed += OnNPCWindowClosed;
        // The window's task items are registered as a UI target while this action runs.
        Owner.UITargets.Add(NPCWindow.taskItems.gameObject);
        
        currentTarget = null;
        // currentStage still holds its default, WaitingForQuest, whose end has no cleanup, so this
        // switch only runs the begin logic.
        SwitchToState(Stage.WaitingForQuest);
    }

    protected override void End()
    {
        EntityNPC.OnGlobalArrived -= OnNPCArrive;
        EntityNPC.OnGlobalSold -= OnNPCSell;
        EntityNPC.OnGlobalRejected -= OnNPCReject;
        NPCWindow.OnThisOpened -= OnNPCWindowOpened;
        NPCWindow.OnThisClosed -= OnNPCWindowClosed;
        Owner.UITargets.Remove(NPCWindow.taskItems.gameObject);
        
        // Items still outstanding when the action stops are taken back inside the effect delay
        // bracket.
        if (AddedItems != null)
        {
            Player.Current.Items.EffectDelayBegin();
            Player.Current.Items.RemoveItems(AddedItems, null, StatisticTag.TUTORIAL, DisplayType.Normal);
            Player.Current.Items.EffectDelayEnd();
            AddedItems = null;
        }

        FloatingGUI.Hide(Root);
    }

    void OnNPCArrive(EntityNPC _entityNpc)
    {
        // Only one NPC is followed at a time, and only NPCs in the owner's target list.
        if(currentTarget != null || 
           !Owner.Targets.Contains(_entityNpc))
            return;

        // An NPC whose quest is not ready counts only when the items will be added.
        if (AddRequiredItems || _entityNpc.Quest.ready)
        {
            currentTarget = _entityNpc;
            SwitchToState(Stage.Click);
        }

    }
    void OnNPCSell(EntityNPC _entityNpc, QuestInfo _questInfo)
    {
        if(currentTarget == _entityNpc)
        {
            // Cleared before the switch so the Sell-end cleanup does not remove the granted items.
            AddedItems = null;
            SwitchToState(Stage.Complete);
        }
    }

    void OnNPCReject(EntityNPC _entityNpc, QuestInfo _questInfo)
    {
        if (currentTarget != _entityNpc)
            return;
        
        // Drops the rejecting NPC so any target can be picked up again.
        currentTarget = null;
        SwitchToState(Stage.WaitingForQuest);
    }

    /// <summary>
    /// Always runs the old stage's cleanup before the new stage's setup; a setup may switch again,
    /// nesting a further call.
    /// </summary>
    void SwitchToState(Stage _newState)
    {
        OnStateEnd(currentStage);
        
        currentStage = _newState;
        OnStateBegin(currentStage);
    }
    void OnStateEnd(Stage _state)
    {
        switch (_state)
        {
            case Stage.Click:
                FloatingGUI.Hide(Root);
                break;
            case Stage.Sell:
                FloatingGUI.Hide(Root);
                // Leaving Sell without a sale takes the granted items back.
                if (AddedItems != null)
                {
                    Player.Current.Items.EffectDelayBegin();
                    Player.Current.Items.RemoveItems(AddedItems, null, StatisticTag.TUTORIAL, DisplayType.Normal);
                    Player.Current.Items.EffectDelayEnd();
                    AddedItems = null;
                }
                break;
        }
    }

    void OnStateBegin(Stage _state)
    {
        switch (_state)
        {
            case Stage.WaitingForQuest:
                GameCamera.instance.Zoom(GameCamera.ZoomLevel.Close);
                // An NPC already waiting is taken at once, switching to Click; the return keeps
                // the send-to-quest loop from running after that nested switch.
                foreach (var _target in Owner.Targets)
                {
                    var npc = _target as EntityNPC;
                    if (npc != null && npc.IsWaitingForQuest && (AddRequiredItems || npc.Quest.ready))
                    {
                        currentTarget = npc;
                        // From here on the nested switch has already set up Click.
                        SwitchToState(Stage.Click);
                        return;
                    }
                }
                
                //Send to quest?
                if(SendToQuestInstantly)
                    foreach (var _target in Owner.Targets)
                    {
                        var npc = _target as EntityNPC;
                        // Each target is tried in turn; the loop stops at the first NPC sent whose
                        // quest is usable, otherwise it keeps trying the next.
                        if (npc != null && npc.TrySendToQuest(true))
                        {
                            if(AddRequiredItems || npc.Quest.ready)
                                break;
                        }
                    }
                    
                break;
            
            case Stage.Click:
                GameCamera.instance.Follow(currentTarget.ViewObjectTransform);
                GameCamera.instance.Zoom(GameCamera.ZoomLevel.Middle);
                FloatingGUI.ArrowShow(Root, currentTarget.ViewObjectTransform, Vector3.up);
                break;
            case Stage.Sell:
                FloatingGUI.HandBegin(Root, NPCWindow.taskItems.Prefab.transform, Easing.easeInOutBack);
                FloatingGUI.HandAppend(Root, NPCWindow.npcBorders.transform, Easing.easeInOutBack);
                if(AddRequiredItems)
                {
                    // One item per quest task, with that task's id and count.
                    AddedItems = new List<Item>(currentTarget.Quest.tasks.Count);
                    foreach (var _questTask in currentTarget.Quest.tasks)
                    {
                        AddedItems.Add(new Item(_questTask.itemID, _questTask.itemCount));
                    }
                    // Added hidden and with NoCheck; the same list is used for removal later.
                    Player.Current.Items.AddItems(AddedItems, null, StatisticTag.TUTORIAL, ProcessMethod.NoCheck, DisplayType.Hidden );
                }
                break;
            case Stage.Complete:
                Complete();
                break;
        }
    }

    void OnNPCWindowOpened()
    {
        // Any stage is overridden when the window opens for a target NPC, which also becomes
        // currentTarget.
        if (Owner.Targets.Contains(NPCWindow.CurrentNPC))
        {
            currentTarget = NPCWindow.CurrentNPC;
            SwitchToState(Stage.Sell);
        }
    }
    
    void OnNPCWindowClosed()
    {
        // Closing the window without selling returns to waiting; the Sell cleanup runs through
        // SwitchToState.
        if (currentStage == Stage.Sell)
        {
            SwitchToState(Stage.WaitingForQuest);
        }
    }
    
}
