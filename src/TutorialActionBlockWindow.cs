/*
 * Makes chosen windows refuse to open while a tutorial stage runs, showing BlockText instead.
 * blockers maps each window to the actions blocking it. A window's CanOpen is hooked when its
 * first blocker arrives and unhooked when its list empties. Begin first drops every blocker from
 * the same root, so each Block action replaces the root's previous set, and the root's stop event
 * releases the rest.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;
using System;
using System.Collections.Generic;

/// <summary>
/// Blocks immediate opening of targeted windows.
/// </summary>
public class TutorialActionBlockWindow : TutorialAction
{
    #region — Constants —

    public const string Name = "Windows/Block";

    #endregion

    #region — Fields —

    [TypeSerialisedFilter(typeof(WindowBase), false)]
    public TypeSerialized[] Types;
    public StringLocale
        BlockText;

    #endregion

    #region — Static —

    private static Dictionary<WindowBase, List<TutorialActionBlockWindow>> blockers = new Dictionary<WindowBase, List<TutorialActionBlockWindow>>();
    #endregion

    protected override void Begin()
    {
        UnlockWindows();

        if (Types.Length > 0)
        {
            Root.OnStopEvent += OnTutorialEnd;

            // A window listed twice in Types adds this action to its list twice.
            for (int i = Types.Length - 1; i >= 0; --i)
            {
                var window = GUIManager.Instance.GetWindow(Types[i]);

                if (!blockers.TryGetValue(window, out List<TutorialActionBlockWindow> actions))
                {
                    actions = new List<TutorialActionBlockWindow>();

                    window.CanOpen += CanOpen;

                    blockers.Add(window, actions);
                }

                actions.Add(this);
            }
        }

        Complete();
    }

    private void UnlockWindows()
    {
        Root.OnStopEvent -= OnTutorialEnd;

        List<WindowBase> windowsToUnlock = null;
        foreach (var windowPair in blockers)
        {
            // Walking backwards keeps indices valid across RemoveAt. Emptied windows are only
            // collected here, because removing keys inside the foreach would invalidate the
            // dictionary enumerator.
            for (int i = windowPair.Value.Count - 1; i >= 0; --i)
            {
                var action = windowPair.Value[i];
                if (action.Root == (object)Root)
                    windowPair.Value.RemoveAt(i);
            }

            if (windowPair.Value.Count == 0)
            {
                if (windowsToUnlock == null) windowsToUnlock = new List<WindowBase>(blockers.Count);
                windowsToUnlock.Add(windowPair.Key);
            }
        }

        if (windowsToUnlock != null)
        {
            foreach (var window in windowsToUnlock)
            {
                window.CanOpen -= CanOpen;
                blockers.Remove(window);
            }
        }
    }

    private static bool CanOpen(WindowBase _wnd)
    {
        // The earliest registered blocker supplies the message, and returning false refuses the
        // opening.
        var behaviour = blockers[_wnd].First();

        SoaringText.instance.Init(behaviour.BlockText);

        return false;
    }

    private void OnTutorialEnd(ITutorialStageController _tutorialStageController)
    {
        List<TutorialActionBlockWindow> toClear = null;

        // Matches are collected first because UnlockWindows edits these lists, which cannot change
        // while they are being enumerated.
        foreach (var behaviourPair in blockers)
        {
            foreach (var behaviour in behaviourPair.Value)
            {
                if (!ReferenceEquals(behaviour.Root, _tutorialStageController)) continue;

                if (toClear == null) toClear = new List<TutorialActionBlockWindow>();

                toClear.Add(behaviour);
            }
        }

        if (toClear != null)
            foreach (var behaviour in toClear)
                behaviour.UnlockWindows();
    }
}
