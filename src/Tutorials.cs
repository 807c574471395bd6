using System;
using System.Collections.Generic;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Bookkeeping of tutorials: which are running, how often each was played (kept locally in
/// PlayerPrefs under its SavegameKey), and the per-frame update the stages listen to. While a
/// tutorial that is not weak runs, saving is vetoed.
/// </summary>
public static class Tutorials
{
    private const string PlayCountKey = "tutorial_";

    private static readonly List<Tutorial> playing = new List<Tutorial>();

    public static event Action<Tutorial, int> OnBegin;
    public static event Action<Tutorial, int> OnEnd;

    private static Action onUpdate;
    private static Pump pump;

    /// <summary>
    /// Raised every frame; the first subscriber creates the hidden object that pumps it.
    /// </summary>
    public static event Action OnUpdate
    {
        add
        {
            if (pump == null)
            {
                GameObject go = new GameObject("Tutorials");
                pump = go.AddComponent<Pump>();
            }
            onUpdate += value;
        }
        remove { onUpdate -= value; }
    }

    static Tutorials()
    {
        Mimenia.SDK.Player.CanSave += OnCanSave;
    }

    /// <summary>
    /// A tutorial that is not weak counts as played once more as soon as it begins.
    /// </summary>
    public static void Begin(Tutorial _tutorial)
    {
        if (playing.Contains(_tutorial)) return;

        playing.Add(_tutorial);
        int count = PlayCount(_tutorial);
        if (!_tutorial.IsWeak)
        {
            count++;
            PlayeCountSet(_tutorial, count);
        }
        OnBegin.Execute(_tutorial, count);
    }

    /// <summary>
    /// _save writes the play counts to disk at once.
    /// </summary>
    public static void Stop(Tutorial _tutorial, bool _save)
    {
        if (!playing.Remove(_tutorial)) return;

        if (_save) PlayerPrefs.Save();
        OnEnd.Execute(_tutorial, PlayCount(_tutorial));
    }

    public static bool IsPlaying(Tutorial _tutorial)
    {
        return playing.Contains(_tutorial);
    }

    public static bool IsPlaying(string _key)
    {
        playing.RemoveAll(_tutorial => _tutorial == null);
        foreach (Tutorial tutorial in playing)
        {
            if (tutorial.SavegameKey == _key) return true;
        }
        return false;
    }

    public static int PlayCount(Tutorial _tutorial)
    {
        return PlayCount(_tutorial.SavegameKey);
    }

    public static int PlayCount(string _key)
    {
        return PlayerPrefs.GetInt(PlayCountKey + _key, 0);
    }

    public static void PlayeCountSet(Tutorial _tutorial, int _count)
    {
        PlayerPrefs.SetInt(PlayCountKey + _tutorial.SavegameKey, _count);
    }

    private static void OnCanSave(ref bool _canSave)
    {
        // Destroyed tutorials are no longer running.
        playing.RemoveAll(_tutorial => _tutorial == null);
        foreach (Tutorial tutorial in playing)
        {
            if (!tutorial.IsWeak)
            {
                _canSave = false;
                return;
            }
        }
    }

    private sealed class Pump : MonoBehaviour
    {
        private void Update()
        {
            onUpdate.Execute();
        }
    }
}
