/*
 * Keeps a GUI list of buttons in step with the current player's running quest orders. When the
 * current player loads, every button is cleared and the current orders are re-added one at a time
 * from a coroutine; a newly begun quest adds a button directly. Quests begun without save data are
 * remembered as new until a button drops them through RemoveFromNew. The list is hidden while
 * blocking windows are open or while a player other than the current one is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIActiveQuest : MonoBehaviour
{
    [SerializeField]
    GUIList questGuiList;

    /// <summary>
    /// Set in Awake; buttons reach the shared new-quest set through it.
    /// </summary>
    public static UIActiveQuest instance;

    /// <summary>
    /// Quest data whose buttons show a new badge; it is emptied on each load of the current player.
    /// </summary>
    List<QuestData> _newsList = new List<QuestData>();

    void Awake()
    {
        instance = this;

        Mimenia.SDK.Player.OnBeforeLoad += Cleanup;
        Mimenia.SDK.Player.OnAfterLoaded += OnPlayerLoaded;
        Mimenia.SDK.Player.OnActiveChanged += OnPlayerChanged;
        Mimenia.SDK.GUI.GUIManager.OnWindowOpened += GUIManager_OnWindowOpened;
        Mimenia.SDK.GUI.GUIManager.OnWindowClosed += GUIManager_OnWindowClosed;

        CBQuestManager.OnQuestBegin += OnQuestBegin;
    }

    void OnDestroy()
    {
        Mimenia.SDK.Player.OnBeforeLoad -= Cleanup;
        Mimenia.SDK.Player.OnAfterLoaded -= OnPlayerLoaded;
        Mimenia.SDK.Player.OnActiveChanged -= OnPlayerChanged;
        Mimenia.SDK.GUI.GUIManager.OnWindowOpened -= GUIManager_OnWindowOpened;
        Mimenia.SDK.GUI.GUIManager.OnWindowClosed -= GUIManager_OnWindowClosed;

        CBQuestManager.OnQuestBegin -= OnQuestBegin;
    }

    /// <summary>
    /// Shows the list again only if it is hidden, no window blocks it, the closed window is not a
    /// secondary one and the active player is current. It is also called with null on a player
    /// change.
    /// </summary>
    void GUIManager_OnWindowClosed(Mimenia.SDK.GUI.WindowBase _obj = null)
    {
        if (questGuiList.gameObject.activeSelf)
            return;
        if (Mimenia.SDK.GUI.GUIManager.Instance.AnyWindowsOpened(true,true))
            return;
        if (_obj != null && Mimenia.SDK.GUI._WindowssHelper.IsSecondary(_obj.Settings))
            return;
        if (Mimenia.SDK.Player.Active.IsCurrent())
        {
            questGuiList.gameObject.SetActive(true);
        }
    }
    void GUIManager_OnWindowOpened(Mimenia.SDK.GUI.WindowBase _obj = null)
    {
        if (!questGuiList.gameObject.activeSelf)
            return;
        if (!Mimenia.SDK.GUI.GUIManager.Instance.AnyWindowsOpened(false, true))
            return;
        if (_obj != null && Mimenia.SDK.GUI._WindowssHelper.IsSecondary(_obj.Settings))
            return;
        questGuiList.gameObject.SetActive(false);
    }

    void OnPlayerChanged(Mimenia.SDK.Player player)
    {
        if (player.IsCurrent())
        {
            GUIManager_OnWindowClosed();
        }
        else
        {
            questGuiList.gameObject.SetActive(false);
        }
    }

    void Cleanup(Mimenia.SDK.Player _player, bool _b)
    {
        // Walks from the last item down to the first and disables every button, so none of them
        // keeps a quest order.
        for (var i = questGuiList.count - 1; i >= 0; i--)
            ((UiActiveQuestButton)questGuiList[i]).DisableObject();
    }

    void OnPlayerLoaded(Mimenia.SDK.Player _player, bool _isFirstLoad)
    {
        if (_player.IsCurrent())
        {
            questGuiList.gameObject.SetActive(true);
            _newsList.Clear();
            Reset();
        }
        else
        {
            questGuiList.gameObject.SetActive(false);
        }
    }

    void OnQuestBegin(QuestActionsOrder _quest)
    {
        if (!Mimenia.SDK.Player.Active.IsCurrent())
            return;
        // An order with no save data has only just started, so its quest is flagged as new.
        if (!_quest.GotSavedata)
        {
            _newsList.Add(_quest.OwnerQuest);
        }

        AddToList(_quest);
    }

    private void AddToList(QuestActionsOrder _quest)
    {
        // A button gets the new badge only if its quest is in the new set and allows it. The
        // predicate asks the list for an item whose order is null, which is a button freed by
        // DisableObject.
        var isNew = _newsList.Contains(_quest.OwnerQuest) && _quest.OwnerQuest.CanBeNew;
        ((UiActiveQuestButton)questGuiList.GetItem((_elem) => (((UiActiveQuestButton)_elem).QuestActionsOrder == null)))
            .Init(_quest, isNew);
    }
    
    void Reset()
    {
        for (var i = questGuiList.count - 1; i >= 0; i--)
            ((UiActiveQuestButton)questGuiList[i]).DisableObject();
        questGuiList.Clear();
        
        var lst = new List<QuestActionsOrder>();
        foreach (var _list in Mimenia.SDK.Player.Current.Quests.AllQuests)
            lst.AddRange(_list.GetCurrents());
        // Stopping any earlier fill keeps two loads in a row from adding the same orders twice.
        StopAllCoroutines();
        StartCoroutine(ResetRoutine(lst));
    }

    IEnumerator ResetRoutine(List<QuestActionsOrder> _quests)
    {
        // Waits two frames before filling, then adds one button every 0.2 s, so ten orders take
        // about two seconds to appear.
        yield return null;
        yield return null;
        var waiter = new WaitForSeconds(0.2f);
        foreach (var quest in _quests)
        {
            AddToList(quest);
            yield return waiter;
        }
    }

    public void RemoveFromNew(QuestData _order)
    {
        _newsList.Remove(_order);
    }
}
