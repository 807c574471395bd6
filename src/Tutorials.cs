using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;
using Prime31;
using UnityEngine;

/// <summary>
/// Bookkeeping of tutorials: which are running, how often each was played (by SavegameKey, kept
/// in the home player's save, so a count stays unsaved with the rest while its tutorial vetoes
/// saving), and the per-frame update the stages listen to. While a tutorial that is not weak runs,
/// saving is vetoed.
/// </summary>
public static class Tutorials
{
    private const string SaveKey = "tut";

    private static readonly List<Tutorial> playing = new List<Tutorial>();
    private static readonly Dictionary<string, int> playCounts = new Dictionary<string, int>();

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
    /// _save saves the player at once, with the play count and what the tutorial gave.
    /// </summary>
    public static void Stop(Tutorial _tutorial, bool _save)
    {
        if (!playing.Remove(_tutorial)) return;

        if (_save) Player.Current.Save();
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
        int count;
        return playCounts.TryGetValue(_key, out count) ? count : 0;
    }

    public static void PlayeCountSet(Tutorial _tutorial, int _count)
    {
        playCounts[_tutorial.SavegameKey] = _count;
    }

    [RuntimeInitializeOnLoadMethod]
    private static void InitSave()
    {
        PlayerData.SerializationSubscribe<JsonObject>(SaveKey, OnSerialize, OnDeserialize);
    }

    private static JsonObject OnSerialize(Player _player)
    {
        JsonObject data = new JsonObject();
        foreach (KeyValuePair<string, int> count in playCounts)
        {
            data[count.Key] = count.Value;
        }
        return data;
    }

    /// <summary>
    /// Only the home player's counts are kept: a friend's profile starts no tutorial.
    /// </summary>
    private static void OnDeserialize(Player _player, JsonObject _data)
    {
        if (!_player.IsCurrent()) return;

        playCounts.Clear();
        if (_data == null) return;
        foreach (KeyValuePair<string, object> count in _data)
        {
            playCounts[count.Key] = count.Value.Cast<int>();
        }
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
