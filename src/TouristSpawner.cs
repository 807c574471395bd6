/*
 * Spawns tourist entities for the active player over time and removes them outside scheduled
 * hours. Awake expands Shedule into an hour table, sets the static Instance and subscribes to
 * player load, save and serialization events. After a load, the player's saved tourists are sorted
 * into per-kind lists, then SpawnByShedule clears or dismisses tourists if an off-schedule hour
 * has passed and otherwise starts the spawn coroutine. The coroutine filters kinds by level and
 * required buildings and creates one tourist per round at random intervals, forced kinds first, up
 * to the MaxMobs formula. SpeedUp opens a two-hour window, saved with the player, during which the
 * schedule is ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using Random = UnityEngine.Random;

public class TouristSpawner : MonoBehaviour {
    /// <summary>
    /// A configured tourist kind with a level gate, a per-kind cap and required buildings; Existing
    /// is rebuilt at runtime and is not serialized.
    /// </summary>
    [Serializable]
    class MobKind {
        /// <summary>
        /// Mob type data
        /// </summary>
        [DatabaseEntryFilter("Tourist")]
        [Tooltip("Тип моба")]
        public EntityData Entity;

        /// <summary>
        /// Already existing entities of this kind
        /// </summary>
        [NonSerialized]
        public List<EntityBase> Existing;

        /// <summary>
        /// Player's level to spawn this kind of mobs
        /// </summary>
        [Tooltip("Уровень игрока, необходимый чтобы данный тип мобов начал появляться")]
        public int Level = 1;

        /// <summary>
        /// Maximum mobs of this kind
        /// </summary>
        [Tooltip("Максимальное число мобов данного типа на карте.")]
        public int MaxCount = 3;

        /// <summary>
        /// What player should have in his zoo to spawn specific tourist 
        /// </summary>
        [Tooltip("Здания, которые игрок должен иметь на карте прежде чем данный тип мобов появится. Должны быть ВСЕ хотя бы по одному.")]
        public EntityData[] PlayerGot = new EntityData[0];
    }

    /// <summary>
    /// Set in Awake; the static SpeedUp goes through it, so it needs a spawner to have awakened
    /// first.
    /// </summary>
    public static TouristSpawner Instance;

    /// <summary>
    /// Spawn point
    /// </summary>
    [VectorPositioner]
    public Vector3 EnterPoint;

    /// <summary>
    /// Leave point
    /// </summary>
    [VectorPositioner]
    public Vector3 ExitPoint;

    /// <summary>
    /// Formula for the maximum number of tourists in the scene.
    /// </summary>
    [Tooltip("Максимальное число мобов на карте")]
    [ExpressionArgument("S", 2, "Количество киосков у игрока")]
    [ExpressionArgument("A", 5, "Количество животных у игрока")]
    [ExpressionArgument("D", 10, "Количество декоративных объектов у игрока")]
    [ExpressionArgument("L", 16, "Уровень игрока")]
    public Expression MaxMobs = new Expression("ceil(S * 0.5 + A * 0.5 + D * 0.1)");

    /// <summary>
    /// Shedule in 24-hour time locale. Left is the starting hour, Right is the ending hour (exclusive).
    /// If Left is greater than Right, then the range wraps over midnight.
    /// </summary>
    [Tooltip("Расписание прибытия и убытия туристов.")]
    public IntPair[] Shedule = new IntPair[] {new IntPair(10, 14), new IntPair(15, 19), new IntPair(20, 9)};

    /// <summary>
    /// Indexed by hour of day 0..23; true means tourists may be present in that hour. It is filled
    /// once in Awake.
    /// </summary>
    private bool[] sheduleParsed = new bool[24];

    /// <summary>
    /// Mob kinds that are spawned first
    /// </summary>
    [SerializeField]
    MobKind[] forcedMobs = new MobKind[0];

    /// <summary>
    /// Mob kinds that are spawned at random
    /// </summary>
    [SerializeField]
    MobKind[] mobs = new MobKind[0];

    /// <summary>
    /// Mobs currently active on the scene
    /// </summary>
    List<EntityBase> existing;

    /// <summary>
    /// While DateTime.Now is before this, SpawnByShedule spawns without checking the schedule.
    /// SpeedUp sets it and it is saved under the "tspw" key.
    /// </summary>
    DateTime? invalidTill;

    /// <summary>
    /// Time of the last schedule check; on load it is seeded from the player's LastSave so that
    /// hours spent offline are checked too.
    /// </summary>
    DateTime lastUpdate;

    /// <summary>
    /// Mobs spawner coroutine
    /// </summary>
    Coroutine loading;

    /// <summary>
    /// When false, DoSpawn does nothing.
    /// </summary>
    bool isEnabled = true;

    /// <summary>
    /// The handlers are kept so that OnDestroy can unsubscribe the same delegate instances.
    /// </summary>
    Action<Player, bool> onAfterLoaded, onBeforeLoad;
    Action<Player> onSaved;

    /// <summary>
    /// Calculate total number of tourists in specified player's zoo. 
    /// Factors: player's level and current amount of objects in zoo
    /// </summary>
    public int MaxMobsFinal(Player _player) {
        // The animal count A is the total number of units across all of the player's aviaries.
        int aviaryToTouristRation = 0;
        foreach (EntityAviary aviary in _player.Entities.GetEntities<EntityAviary>(EntityCategory.Aviary)) {
            aviaryToTouristRation += aviary.Units.Count;
        }
        // The formula result is rounded to the nearest int.
        return Mathf.RoundToInt(MaxMobs.Evaluate(
            new Expression.Arg("S", _player.Entities.GetEntities(EntityCategory.Shop).Count),
            new Expression.Arg("A", aviaryToTouristRation),
            new Expression.Arg("L", _player.level)
        ));
    }

    /// <summary>
    /// Calculate total number of tourists in specified player's zoo. Complex check.
    /// Factors: player's level and current amount of objects in zoo, kinds of tourists availible for player.
    /// </summary>
    public int MaxMobsComplex(Player _player) {
        // Returns the smaller of the formula cap and the summed caps of level-unlocked kinds;
        // required buildings are not checked here. Example: formula 6, forced caps 3 and random
        // caps 2 give 5.
        return Mathf.Min(MaxMobsFinal(_player), MaxMobsComplex(_player, forcedMobs) + MaxMobsComplex(_player, mobs));
    }

    /// <summary>
    /// Sums MaxCount over the kinds whose Level is at or below the player's level.
    /// </summary>
    int MaxMobsComplex(Player _player, MobKind[] _kinds) {
        int res = 0;
        for (int i = _kinds.Length - 1; i >= 0; --i) {
            if (_player.level < _kinds[i].Level) continue;
            res += _kinds[i].MaxCount;
        }
        return res;
    }

    public bool IsEnabled {
        get {
            return isEnabled;
        }
        set {
            // Setting the same value returns early, so cleanup or spawning runs only on a real
            // change. Disabling destroys all tracked tourists, and enabling starts a spawn for
            // Player.Active.
            if (isEnabled == value) return;
            isEnabled = value;
            if (!isEnabled) CleanupMobs();
            else DoSpawn(Player.Active);
        }
    }

    void Awake() {
        // Example with the default schedule: (10,14) marks hours 10-13, (15,19) marks 15-18, and
        // (20,9) wraps to mark 0-8 and 20-23, which leaves hours 9, 14 and 19 off.
        foreach (IntPair ip in Shedule) {
            if (ip.Left <= ip.Right) {
                for (int i = Math.Max(0, ip.Left); i < Math.Min(ip.Right, 24); ++i) {
                    sheduleParsed[i] = true;
                }
            } else {
                for (int i = 0; i < ip.Right; ++i) {
                    sheduleParsed[i] = true;
                }
                
                for (int i = ip.Left; i < 24; ++i) {
                    sheduleParsed[i] = true;
                }
            }
        }
        
        Instance = this;
        
        // Rebuilds tracking from the tourists stored with the loaded player. Leftovers from a
        // previous player are destroyed first.
        Player.OnAfterLoaded += onAfterLoaded = delegate(Player _player, bool _b) {
            if (existing != null && existing.Count > 0) {
                Debug.LogWarning("Tourist still exists even after cleanup!");
                CleanupMobs();
            }
            existing = new List<EntityBase>(10);
                    
            foreach (MobKind mob in forcedMobs) {
                if (mob.Existing != null) mob.Existing.Clear();
            }
                    
            foreach (MobKind mob in mobs) {
                if (mob.Existing != null) mob.Existing.Clear();
            }

            // Each saved tourist goes to the first forced kind with the same EntityDataActual if
            // that kind is under its cap. Otherwise it goes to the matching random kind, which has
            // no cap check.
            foreach (EntityBase mob in _player.Entities.GetEntities(EntityCategory.Tourist)) {
                existing.Add(mob);
                bool success = false;
                foreach (MobKind mobKind in forcedMobs) {
                    if (mobKind.Entity == mob.EntityDataActual) {
                        if (mobKind.Existing == null) mobKind.Existing = new List<EntityBase>(mobKind.MaxCount);
                        if (mobKind.Existing.Count < mobKind.MaxCount) {
                            mobKind.Existing.Add(mob);
                            success = true;
                        }
                                
                        // The loop stops at the first matching forced kind even when that kind is
                        // full, so a surplus tourist falls through to the random kinds.
                        break;
                    }
                }
                
                if (success) continue;
                
                foreach (MobKind mobKind in mobs) {
                    if (mobKind.Entity == mob.EntityDataActual) {
                        if (mobKind.Existing == null) mobKind.Existing = new List<EntityBase>(mobKind.MaxCount);
                        mobKind.Existing.Add(mob);
                                
                        break;
                    }
                }
            }
        
            // Seeding from LastSave makes SpawnByShedule check every hour between the save and
            // now.
            lastUpdate = _player.LastSave;
            SpawnByShedule();
        };

        Player.OnSaved += onSaved = delegate(Player _player) {
            // Each save re-runs the schedule check while the active player is current.
            if (Player.Active.IsCurrent()) SpawnByShedule();
        };
        
        Player.OnBeforeLoad += onBeforeLoad = delegate (Player _player, bool _b) {
            // Tracked tourists are destroyed before another player's data loads.
            CleanupMobs(true);
        };

        // Registers the "tspw" key so that invalidTill round-trips with the player data through
        // OnSerialize and OnDeserialize.
        PlayerData.SerializationSubscribe<string>("tspw", OnSerialize, OnDeserialize);
    }

    void OnDestroy() {
        Player.OnAfterLoaded -= onAfterLoaded;
        Player.OnSaved -= onSaved;
        Player.OnBeforeLoad -= onBeforeLoad;
        PlayerData.SerializationUnsubscribe("tspw");
    }

    void OnDeserialize(Player _player, string _data) {
        // Reset first, so an empty or unparsable string leaves no speed-up window; the value is in
        // DateTime.ToBinary form.
        invalidTill = null;
        long invRes;
        if (!string.IsNullOrEmpty(_data) && long.TryParse(_data, out invRes)) {
            invalidTill = DateTime.FromBinary(invRes);
        }
    }

    string OnSerialize(Player _player) {
        // Writes nothing when there is no window or it has already expired.
        if (invalidTill == null || DateTime.Now >= invalidTill.Value) return null;
        return invalidTill.Value.ToBinary().ToString();
    }

    void SpawnByShedule() {
        // A null list means no player has loaded yet, so nothing is scheduled.
        if (existing == null) return;

        // During a speed-up window the code spawns and returns without updating lastUpdate.
        if (invalidTill != null && DateTime.Now < invalidTill) {
            DoSpawn(Player.Active);
            return;
        }

        // Checks every hour from the last check up to, but not including, the current hour.
        // Example: last check at 13 and now 16 checks 13, 14 and 15; with the default schedule
        // hour 14 is off, so all tourists are destroyed. Only the hour of day is compared, so
        // equal hours skip the check.
        int hour = lastUpdate.Hour;
        lastUpdate = DateTime.Now;
        int nowHour = lastUpdate.Hour;
        if (hour < nowHour) {
            for (int i = hour; i < nowHour; ++i) {
                if (!sheduleParsed[i]) {
                    CleanupMobs(true);
                    break;
                }
            }
        } else if (hour > nowHour) {
            // When the last hour is greater than the current one, midnight has passed, so hours
            // 0..nowHour-1 and lastHour..23 are checked.
            for (int i = 0 ; i < nowHour; ++i) {
                if (!sheduleParsed[i]) {
                    CleanupMobs(true);
                    break;
                }
            }
            for (int i = hour; i < 24; ++i) {
                if (!sheduleParsed[i]) {
                    CleanupMobs(true);
                    break;
                }
            }
        }

        // In an off hour, tourists are sent away through Leave and any other entity is destroyed.
        // The lists are then cleared without destroying, because the tourists are already leaving.
        if (sheduleParsed[nowHour]) {
            DoSpawn(Player.Active);
        } else if (existing.Count > 0) {
            foreach (EntityBase mob in existing) {
                EntityTourist et = mob as EntityTourist;
                if (et == null) mob.Destroy(false, true);
                else et.Leave();
            }
            CleanupMobs(false);
        }
    }

    /// <summary>
    /// Stops the spawn coroutine first so it can't add tourists during cleanup. The existing list
    /// is cleared, not nulled, so later schedule checks still run.
    /// </summary>
    void CleanupMobs(bool _doDestroy = true) {
        if (loading != null) {
            StopCoroutine(loading);
            loading = null;
        }
        
        foreach (MobKind mob in forcedMobs) {
            if (mob.Existing != null) mob.Existing.Clear();
        }
        
        foreach (MobKind mob in mobs) {
            if (mob.Existing != null) mob.Existing.Clear();
        }

        if (existing != null) {
            if (_doDestroy) {
                foreach (EntityBase mob in existing) {
                    if (mob != null) mob.Destroy(false, true);
                }
            }
            existing.Clear();
        }
    }

    void CreateMob(IList<MobKind> _kinds, Player _player) {
        // Picks a random kind from the filtered list and does nothing if none is returned. A kind
        // already at its cap is removed from the list, and no tourist is created in this round.
        MobKind mobKind = _kinds.GetRandom();
        if (mobKind == null) return;
        if (mobKind.Existing != null && mobKind.Existing.Count >= mobKind.MaxCount) {
            _kinds.Remove(mobKind);
            return;
        }

        // New tourists appear at EnterPoint and are tracked in both the per-kind list and
        // existing. A kind that reaches its cap is removed, so the filtered lists shrink until the
        // coroutine stops.
        EntityBase mob = EntityBase.Create(mobKind.Entity, EnterPoint, null, _player.Entities);
        
        if (mobKind.Existing == null) mobKind.Existing = new List<EntityBase>(mobKind.MaxCount);
        mobKind.Existing.Add(mob);
        existing.Add(mob);
        if (mobKind.Existing.Count >= mobKind.MaxCount) {
            _kinds.Remove(mobKind);
        }
    }

    public static void SpeedUp() {
        Debug.Log("Spawning tourists");
        // Opens a two-hour window from now during which the schedule is ignored, then spawns for
        // Player.Current.
        Instance.invalidTill = DateTime.Now + new TimeSpan(2, 0, 0);
        Instance.DoSpawn(Player.Current);
    }

    void DoSpawn(Player _player) {
        if (!isEnabled) return;
        // Starting a new spawn replaces any running routine, so at most one runs at a time.
        if (loading != null) {
            StopCoroutine(loading);
        }
        loading = StartCoroutine(MobSpawnRoutine(_player));
    }

    IEnumerator MobSpawnRoutine(Player _player) {
        // Filtering is spread across frames with short waits.
        List<MobKind> kndForced = FilterMobs(_player, forcedMobs);
        yield return new WaitForSeconds(0.15f);

        List<MobKind> kndRandom = FilterMobs(_player, mobs);
        yield return new WaitForSeconds(0.15f);

        // The loop runs rounds+1 times, which equals the cap minus the current tourists. Example:
        // cap 6 with 2 tourists gives rounds 3 and four attempts. An attempt may create nothing if
        // the picked kind is full.
        int rounds = MaxMobsFinal(_player) - 1 - _player.Entities.GetEntities(EntityCategory.Tourist).Count;
        while (rounds >= 0) {
            if (kndForced.Count == 0 && kndRandom.Count == 0) break;

            // Forced kinds are drawn until none remain, and only then random ones.
            CreateMob(kndForced.Count > 0 ? kndForced : kndRandom, _player);

            yield return new WaitForSeconds(Random.Range(1f, 4f));
            rounds -= 1;
        }

        // Cleared so that a finished routine isn't stopped later.
        loading = null;
    }

    /// <summary>
    /// Keeps a kind when the player's level reaches its Level and every entity in PlayerGot has at
    /// least one instance; here skip being true means the kind is kept. An empty PlayerGot always
    /// passes.
    /// </summary>
    static List<MobKind> FilterMobs(Player _player, MobKind[] _list) {
        List<MobKind> res = new List<MobKind>(_list.Length);

        foreach (MobKind kind in _list) {
            if (_player.level < kind.Level) continue;

            bool skip = true;
            foreach (EntityData pto in kind.PlayerGot) {
                if (_player.Entities.GetEntities(pto).Count == 0) {
                    skip = false;
                }

                if (!skip) break;
            }

            if (skip) {
                res.Add(kind);
            }
        }

        return res;
    }
}
