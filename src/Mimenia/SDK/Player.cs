/*
 * Holds one player profile as a Unity component that owns a set of PlayerStored components, each
 * on its own child folder object, and loads and saves their state as named JSON strings through
 * ServerDataTransfer and PlayerPrefs. The static constructor gathers the PlayerStored subtypes,
 * and Awake and OnValidate reconcile the component list against them and fill the typed fields.
 * Load runs as a coroutine: it reads a profile cache from the server or from one of the
 * PlayerPrefs slots, restores level, session, version and date fields, deserializes every
 * component and raises the load events in a fixed order. Save serializes components into a shared
 * static dictionary and writes it to slot data_0; it is called by the autosave timer, on pause and
 * on quit, and only the Current player gets past its first check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Config;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Quests;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using Prime31;
using UnityEngine;
using UnityEngine.Events;

namespace Mimenia.SDK
{
  [ExecuteInEditMode]
  public class Player : MonoBehaviour
  {
    /// <summary>
    /// Handlers receive a flag that starts as true and may clear it to block a save that is not
    /// forced.
    /// </summary>
    public delegate void CanSaveDelegate(ref bool _canSave);
    public static event CanSaveDelegate CanSave;
    /// <summary>
    /// The bool passed to the three load events is the firstLoad flag: true only for the first load
    /// of the default profile on this instance.
    /// </summary>
    public static event Action<Player, bool> OnBeforeLoad;
    public static event Action<Player, bool> OnLoaded;
    public static event Action<Player, bool> OnAfterLoaded;
    /// <summary>
    /// Both version events fire only when the stored version is older than the running one: the
    /// first before OnLoaded, the second after OnAfterLoaded, each with the loaded version.
    /// </summary>
    public static event Action<Player, GameVersion> OnBeforeVersionChanged;
    public static event Action<Player, GameVersion> OnVersionChanged;
    public static event Action<Player> OnSaved;
    public static event Action<Player> OnLevelUp;
    public static event Action<Player> OnLevelUpAnimation;

    /// <summary>
    /// Serializers without the PlayerStoredOptional subtypes; CheckComponents adds every type
    /// listed here.
    /// </summary>
    private static readonly List<Type> SerializersForced;
    private static readonly List<Type> Serializers;

    static Player()
    {
      // A component whose type is missing from Serializers is removed by CheckComponents; the copy
      // is walked backwards so RemoveAt does not skip the element after each removal.
      Serializers = ScriptInfo.Get(typeof(PlayerStored), false).Subtypes;
      SerializersForced = new List<Type>(Serializers);
      for (int i = SerializersForced.Count - 1; i >= 0; i--)
        if (typeof(PlayerStoredOptional).IsAssignableFrom(SerializersForced[i]))
          SerializersForced.RemoveAt(i);
      // These handlers are attached once for the whole type, so the save throttle and the
      // post-load hook apply to every Player instance.
      CanSave += OnCanSave;
      OnLoaded += OnLoad;
    }
    public static Player Current { get; private set; }

    private static Player _active;
    public static event Action<Player> OnActiveChanged;

    [HideInInspector, NotNull]
    public Transform Transform;

    [HideInInspector, NotNull]
    public EntitiesController Entities;

    [HideInInspector, NotNull]
    public PlayerItems Items;

    [HideInInspector, NotNull]
    public QuestManagerCitizen CitizenQuests;

    [HideInInspector, NotNull]
    public QuestManagerBoard BoardQuests;

    [HideInInspector, NotNull]
    public QuestManagerBoat BoatQuests;

    [HideInInspector, NotNull]
    public AchievementManager Achievements;

    [HideInInspector, NotNull]
    public ClickerSavedata Clickers;

    [HideInInspector, NotNull]
    public CBQuestManager Quests;

    [HideInInspector, NotNull]
    public ZooRewards Zoo;

    public bool Loaded { get; private set; }
    /// <summary>
    /// OnActiveChanged fires only when the reference changes; Awake writes the backing field
    /// directly, so the first player becomes active without raising the event.
    /// </summary>
    public static Player Active
    {
      get { return _active; }
      set
      {
        if (_active == value) return;
        _active = value;
        OnActiveChanged.Execute(_active);
      }
    }

    public static GameVersion VersionCurrent
    {
      get { return GameVersion.Current; }
    }

    public GameVersion VersionLoaded { get; private set; }

    /// <summary>
    /// A new or server-fetched profile with no stored version gets VersionLoaded equal to the
    /// current version, so this stays false for it.
    /// </summary>
    public bool IsVersionChanged
    {
      get { return VersionCurrent > VersionLoaded; }
    }

    /// <summary>
    /// Set in doLoad from the days between load time and the trimmed last-save date; IsDaily below
    /// is set the same way.
    /// </summary>
    [NonSerialized]
    public bool IsDateChanged;

    [NonSerialized]
    public bool IsDaily;

    /// <summary>
    /// LastSave is the time stored in the profile; LastSaveUpdated is set at load and after each
    /// successful save, so IsTimeReachedNow measures from this session and IsTimeReachedOffline
    /// from the previous one.
    /// </summary>
    public DateTime LastSave;
    public DateTime LastSaveUpdated;

    /// <summary>
    /// Hour passed to Clocks.TrimmedDate, used as the day boundary for the date-change checks.
    /// </summary>
    public const int DateChangeHour = 5;

    public bool IsDateChangedNow
    {
      get { return IsTimeReachedNow(DateChangeHour); }
    }

    /// <summary>
    /// True once at least one full day has passed since LastSaveUpdated trimmed to the given hour;
    /// any exception is logged and counted as reached.
    /// </summary>
    public bool IsTimeReachedNow(int hour)
    {
      try
      {
        // Update IsDateChanged
        TimeSpan timeSpan = DateTime.Now - Clocks.TrimmedDate(LastSaveUpdated, hour);
        return timeSpan.TotalDays >= 1;
      }
      catch (Exception ex)
      {
        Debug.LogError("IsTimeReachedNow Error! " + ex);
        return true;
      }
    }

    /// <summary>
    /// Same test measured from LastSave, the time restored from the profile, so it reflects time
    /// spent outside the game.
    /// </summary>
    public bool IsTimeReachedOffline(int hour)
    {
      try
      {
        TimeSpan timeSpan = DateTime.Now - Clocks.TrimmedDate(LastSave, hour);
        return timeSpan.TotalDays >= 1;
      }
      catch (Exception ex)
      {
        Debug.LogError("IsTimeReachedOffline Error! " + ex);
        return true;
      }
    }

    public bool IsNewProfile { get; private set; }

    // Level -->

    [SerializeField, HideInEditor]
    private int _level = 1;
    public static event Action NewBuildingListUpdate;

    [HideInPlay, Tooltip("Для дебага. Начальный уровень игрока")]
    public int LevelDefault = 1;

    /// <summary>
    /// Attached to PlayerExperience.LevelUpEvent by Awake of the current player; it collects ids of
    /// entities that are new or whose capacity grew at the current level, skips ids already listed,
    /// then notifies listeners.
    /// </summary>
    private void UpdateNewsList()
    {
      EntityDatabase.NewsReport rep = EntityDatabase.GetNews(level);
      foreach (EntityDatabase.NewsReport.EntityCapacity entityData in rep.IncreasedCapacity)
      {
        if (!NewBuildingList.Contains(entityData.Entity.id))
          NewBuildingList.Add(entityData.Entity.id);
      }
      foreach (EntityData entityData in rep.NewEntities)
      {
        if (!NewBuildingList.Contains(entityData.id))
          NewBuildingList.Add(entityData.id);
      }
      if (NewBuildingListUpdate != null)
      {
        NewBuildingListUpdate();
      }
    }

    /// <summary>
    /// The update event fires even when none of the shown ids were in the list.
    /// </summary>
    public void RemoveFromNews(List<int> shown)
    {
      NewBuildingList.RemoveAll(i => shown.Contains(i));
      if (NewBuildingListUpdate != null)
      {
        NewBuildingListUpdate();
      }
    }

    [SerializeField, Id(typeof(EntityDatabase))]
    private List<int> NewBuildingList = new List<int>();
    /// <summary>
    /// Every entry of tabContent is counted, duplicates included: for tabContent {3, 3, 5} and a
    /// list holding only 3 the result is 2.
    /// </summary>
    public int NewsInList(List<int> tabContent)
    {
      int cnt = 0;
      foreach (int i in tabContent)
        if (NewBuildingList.Contains(i))
          ++cnt;
      return cnt;
    }
    public bool IsNewBuilding(int id)
    {
      return NewBuildingList.Contains(id);
    }

    /// <summary>
    /// Raising the level removes WaitForLvlUp before adding it, so the handler is never attached
    /// twice, then raises OnLevelUp; an equal or lower value is just stored. doLoad writes _level
    /// directly, so loading raises no level-up.
    /// </summary>
    public int level
    {
      get { return _level; }
      set
      {
        if (value > _level)
        {
          _level = value;

          UICountSlider.OnAnimationEnd -= WaitForLvlUp;
          UICountSlider.OnAnimationEnd += WaitForLvlUp;

          OnLevelUp.Execute(this);
        }
        else _level = value;
      }
    }
    // <-- Level

    //   Raw Data >>

    /// <summary>
    /// Only usedif NOT logged in! Specify username before Load to enable multiple profiles
    /// </summary>
    private string userID;
    /// <summary>
    /// The id set by Load wins, then the social platform id, then the device id.
    /// </summary>
    public string UserId
    {
      get
      {
        if (userID != null) return userID;
        if (!string.IsNullOrEmpty(SocialManager.id)) return SocialManager.id;
        return IMEI;
      }
    }

    private string _IMEI;
    /// <summary>
    /// Read from NativeTools once and cached; doLoad overwrites the cache with the stored value, or
    /// null so the next read asks NativeTools again.
    /// </summary>
    public string IMEI
    {
      get
      {
        if (_IMEI != null) return _IMEI;
        _IMEI = NativeTools.IMEI;
        return _IMEI;
      }
    }

    /// <summary>
    /// While this handle is set, OnCanSave blocks unforced saves; OnLoad stops the coroutine and
    /// clears it.
    /// </summary>
    private static Coroutine saveTimeout;

    //  <<  Raw Data

    private static Transform Group;

    /// <summary>
    /// When set on Current, Create clones this prefab instead of building an empty object.
    /// </summary>
    public GameObject PlayerPrefab;
    /// <summary>
    /// Restored from the "sno" entry, incremented on the first load and after a pause longer than
    /// AutosaveInterval.
    /// </summary>
    public int sessionNumber;
    private long pauseTime;

    /// <summary>
    /// Cache key and profile id for the default profile, used whenever Load gets no user id.
    /// </summary>
    private const string Sole = "ParadiseDayFile";

    /// <summary>
    /// Rebuilt at runtime by CheckComponents and AddComponent; its order is the order of
    /// deserialization, serialization and activation.
    /// </summary>
    [NonSerialized]
    private readonly List<PlayerStored> Components = new List<PlayerStored>();


    public bool IsCurrent()
    {
      return ReferenceEquals(this, Current);
    }

    /// <summary>
    /// Attached to OnLoaded in the static constructor; stops a pending save throttle on Current, so
    /// saving is not blocked after a load, then checks the language settings.
    /// </summary>
    private static void OnLoad(Player _player, bool _b)
    {
      if (saveTimeout != null)
      {
        Current.StopCoroutine(saveTimeout);
        saveTimeout = null;
      }

      Language.CheckLanguageSettings();
    }

    private static void OnSave(Player _player)
    {
      saveTimeout = Current.CallTimeout(() => saveTimeout = null, 0.1f);
    }

    /// <summary>
    /// The AND keeps a refusal from an earlier handler.
    /// </summary>
    private static void OnCanSave(ref bool _canSave)
    {
      _canSave = _canSave && saveTimeout == null;
    }

    /// <summary>
    /// Raises the level-up animation when the slider animation that ends is the experience item's,
    /// then detaches itself so it runs once per level-up.
    /// </summary>
    private void WaitForLvlUp(Items.Item _item)
    {
      if (_item.id == Current.Items.Experience.id)
      {
        Player.OnLevelUpAnimation.Execute(this);
        UICountSlider.OnAnimationEnd -= WaitForLvlUp;
      }
    }

    /// <summary>
    /// After RemoveComponent drops an entry the next one shifts into its index, so the index is
    /// stepped back. Forced types are then added; AddComponent reuses any component already
    /// present.
    /// </summary>
    private void CheckComponents()
    {
      for (int i = 0; i < Components.Count; ++i)
      {
        Type t = Components[i].GetType();
        if (!Serializers.Contains(t))
        {
          RemoveComponent(t);
          --i;
        }
      }

      foreach (Type forcedType in SerializersForced)
      {
        AddComponent(forcedType);
      }
    }

    /// <summary>
    /// Hides the Unity method of the same name and searches only Components: the first entry that
    /// is a T, subclasses included. The overload below needs an exact type match.
    /// </summary>
    public T GetComponent<T>()
    {
      return Components.Find(_t => _t is T).Cast<T>();
    }

    public PlayerStored GetComponent(Type _type)
    {
      return Components.Find(_t => _t.GetType() == _type);
    }

    private TComponent AddComponent<TComponent>() where TComponent : PlayerStored
    {
      return (TComponent) AddComponent(typeof(TComponent));
    }
    /// <summary>
    /// The type's static NameFull names its child folder; an existing component of that type on the
    /// folder is reused, otherwise one is added. Null or abstract types give null, and the list
    /// never gets the same instance twice.
    /// </summary>
    private PlayerStored AddComponent(Type _type)
    {
      if (_type == null || _type.IsAbstract) return null;
      string file = _type.GetStaticFieldValue<string>("NameFull");
      Transform folder = GetFolder(file);

      PlayerStored ps = ((PlayerStored) (folder.gameObject.GetComponent(_type) ?? folder.gameObject.AddComponent(_type)));
      if (ps == null) return null;
      ps.Player = this;
      if (!Components.Contains(ps)) Components.Add(ps);

      return ps;
    }
    private void RemoveComponent(Type _type)
    {
      PlayerStored ps = GetComponent(_type);
      Components.Remove(ps);
      RemoveFolder(_type.Name);
    }

    /// <summary>
    /// Clones Current's prefab when there is one, otherwise builds an empty object;
    /// player.Transform is only non-null here once Awake has run on the new object.
    /// </summary>
    public static Player Create()
    {
      Player player;
      if (Current == null || Current.PlayerPrefab == null)
      {
        player = new GameObject().AddComponent<Player>();
      }
      else
      {
        player = Instantiate(Current.PlayerPrefab).GetComponent<Player>();
      }

      player.Transform.SetParent(Player.Group);

      return player;
    }

    /// <summary>
    /// The first player to wake becomes Current and Active, and its scene parent becomes Group, the
    /// parent of every later player. Only the current player starts autosave, loads the default
    /// profile with fallback and follows level-ups for the news list.
    /// </summary>
    private void Awake()
    {
      if (Current == null) Current = this;
      if (Player._active == null) Player._active = this;

      Transform = gameObject.transform;
      if (Group == null) Group = Transform.parent;

      OnValidate();

      gameObject.transform.SetParent(Player.Group, false);

      if (IsCurrent())
      {
        AutosaveBegin();
        Load(null, true);

        PlayerExperience.LevelUpEvent += UpdateNewsList;
      }
    }

    /// <summary>
    /// Unity calls this in the editor when inspector values change, and Awake calls it too; because
    /// AddComponent reuses existing components, repeated calls only refill the fields.
    /// </summary>
    private void OnValidate()
    {
      Transform = gameObject.transform;
      CheckComponents();

      Entities = AddComponent<EntitiesController>();
      Items = AddComponent<PlayerItems>();
      Achievements = AddComponent<AchievementManager>();
      Clickers = AddComponent<ClickerSavedata>();
      Quests = AddComponent<CBQuestManager>();
      CitizenQuests = AddComponent<QuestManagerCitizen>();
      BoardQuests = AddComponent<QuestManagerBoard>();
      BoatQuests = AddComponent<QuestManagerBoat>();
      Zoo = AddComponent<ZooRewards>();
    }

    /// <summary>
    /// A component whose hook throws is still enabled or disabled; all errors are gathered into one
    /// report dialog that is opened with backup restore turned off.
    /// </summary>
    public void SetEnabled(bool _isEnabled)
    {
      string errorMessages = string.Empty;
      foreach (PlayerStored ps in Components)
      {
        try
        {
          if (_isEnabled) ps.OnActivated();
          else ps.OnDeactivated();
        }
        catch (Exception ex)
        {
          Debug.LogError("Error when " + (_isEnabled ? "activating" : "deactivating") + " in " + ps.GetNameFull() + ": " + ex);
          errorMessages += ex + "\n" + ex.StackTrace + "\n";
        }

        ps.enabled = _isEnabled;
      }

      if (errorMessages != string.Empty)
        ShowReportDialog(errorMessages, false);
    }

    private readonly Dictionary<string, Transform> folders = new Dictionary<string, Transform>();
    /// <summary>
    /// Caches folders by name; a child of that name is reused if found, otherwise created, and
    /// either way parented to this player.
    /// </summary>
    public Transform GetFolder(string _name)
    {
      Transform t;
      if (!folders.TryGetValue(_name, out t))
      {
        t = Transform.Find(_name);
        if (t == null) t = new GameObject(_name).transform;
        t.SetParent(Transform, false);
        folders.Add(_name, t);
      }

      return t;
    }
    /// <summary>
    /// GetFolder creates the folder if it is missing, so after this call there is never a folder or
    /// cache entry under that name.
    /// </summary>
    private void RemoveFolder(string _name)
    {
      Transform t = GetFolder(_name);
      UnityEngine.Object.DestroyImmediate(t.gameObject);
      folders.Remove(_name);
    }

    private void OnApplicationQuit()
    {
      Save();
    }

    /// <summary>
    /// Saves on both pause and resume; Save itself returns for a non-current or unloaded player. A
    /// resume more than AutosaveInterval after the pause starts a new session: paused at 1000,
    /// resumed at 1200, 200 exceeds 180, so sessionNumber goes up.
    /// </summary>
    private void OnApplicationPause(bool _isPaused)
    {
      Save();

      if (!IsCurrent()) return;

      if (_isPaused)
      {
        pauseTime = Clocks.UnixTime;
        AutosaveStop();
      }
      else
      {
        AutosaveBegin();
        if (pauseTime > 0 && Loaded && Clocks.UnixTime - pauseTime > AutosaveInterval)
        {
          pauseTime = Clocks.UnixTime;
          sessionNumber++;
        }
      }
    }

    /// <summary>
    /// Autosave period in seconds; also the pause length that counts as a new session.
    /// </summary>
    private const float AutosaveInterval = 180f;

    /// <summary>
    /// Stopping before starting keeps a single Autosave coroutine running; the string form is
    /// needed so StopCoroutine can find it by name.
    /// </summary>
    private void AutosaveBegin()
    {
      if (!Application.isPlaying) return;
      if (!IsCurrent()) return;

      StopCoroutine("Autosave");
      StartCoroutine("Autosave");
    }

    private void AutosaveStop()
    {
      if (!IsCurrent()) return;

      StopCoroutine("Autosave");
    }

    /// <summary>
    /// Runs until stopped by name, saving once per interval.
    /// </summary>
    private IEnumerator Autosave()
    {
      while (true)
      {
        yield return new WaitForSeconds(AutosaveInterval);
        Save();
      }
    }

    public Coroutine CheckUploadedProfile(Action<CloudInfo> _onComplete)
    {
      return StartCoroutine(checkUploadedProfile(_onComplete));
    }
    /// <summary>
    /// The server reply is colon-separated: server time, save time and level, the times as seconds
    /// from 1970. SaveTime is shifted by local now minus server time: server 1000, save 400, local
    /// now 1010 gives SaveTime 410. Any parse failure passes null to the callback.
    /// </summary>
    private IEnumerator checkUploadedProfile(Action<CloudInfo> _onComplete)
    {
      string ev = ServerConfig.uServer + ServerConfig.uProfile;
      int mode = (byte) ServerModeName.GetPlayerId;
      MessageArgs ma = new MessageArgs
      {
        {StoreParamName.Id, UserId}
      };

      WWW www = new WWW(ev, ServerDataTransfer.makeRequest((ServerModeName) mode, ma));
      yield return www;

      string[] elems = www.text.Split(':');

      int serverTime, saveTime, level;
      if (elems.Length > 2 &&
        int.TryParse(elems[0], out serverTime) && int.TryParse(elems[1], out saveTime) && int.TryParse(elems[2], out level))
      {
        DateTime utcEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        utcEpoch = utcEpoch.AddSeconds(serverTime);

        DateTime saveEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        saveEpoch = saveEpoch.AddSeconds(saveTime);

        CloudInfo ci = new CloudInfo();
        ci.Level = level;
        ci.SaveTime = saveEpoch + (DateTime.Now - utcEpoch);

        _onComplete.Execute(ci);
        yield break;
      }

      _onComplete.Execute(null);
    }

    public class CloudInfo
    {
      public int Level;
      public DateTime SaveTime;
    }

    /// <summary>
    /// Slots data_0 to data_2: data_0 is the live save, the others are backups.
    /// </summary>
    public const int SavesCount = 3;
    public Coroutine Load(string _userID = null, bool _loadDefaultOnError = false)
    {
      return StartCoroutine(doLoad(_userID, _loadDefaultOnError));
    }

    /// <summary>
    /// Holds the whole serialized profile for all Player instances: doLoad copies the loaded cache
    /// into it for the current player, and Save updates entries in place, so a component that is
    /// skipped or fails keeps its last value.
    /// </summary>
    static Dictionary<string, string> param = new Dictionary<string, string>();

    public byte[] ToByte(string pID)
    {
      zipLoader SAV = new zipLoader();
      return SAV.getZip(pID, param);
    }

    /// <summary>
    /// Counts the legacy "data" key as a save as well as any numbered slot.
    /// </summary>
    public static bool HaveSaves
    {
      get
      {
        if (PlayerPrefs.HasKey("data")) return true;
        for (int i = 0; i < SavesCount; ++i)
          if (PlayerPrefs.HasKey("data_" + i)) return true;
        return false;
      }
    }

    private IEnumerator doLoad(string _userID = null, bool _loadDefaultOnError = false)
    {
      // The load starts on the next frame, so Load returns before any profile state changes.
      yield return null;

      
      userID = _userID;
      string saveKey = _userID ?? Sole;
      // True only for the first load of the default profile on this instance; it drives session
      // counting, backup rotation and upload.
      bool firstLoad = !Loaded && _userID == null;

      // Save refuses while Loaded is false, so nothing is written mid-load.
      Loaded = false;
      VersionLoaded = VersionCurrent;

      bool sendReport = false;
      string errorMessages = string.Empty;
      
      bool gotProfile = false;
      bool fromBackup = false;

      // The local pref cache is tried first; the server is asked only when it has no copy.
      if (_userID != null)
      {
        if (!ServerDataTransfer.getDataFromPref(_userID, _userID))
        {
          yield return StartCoroutine(ServerDataTransfer.getDataFromServer(_userID));
        }
        
        gotProfile = !string.IsNullOrEmpty(ServerDataTransfer.lastUID);
        // If a server profile can't be fetched and no fallback was asked for, the load stops
        // before Active has changed: Loaded stays false and UserId names the profile, which
        // Players.WaitForLoad reports as not loaded.
        if (!gotProfile && !_loadDefaultOnError) yield break;
      }
      Active = this;

      string tempError = OnBeforeLoad.TryExecute(this, firstLoad);
      if (tempError != null) errorMessages += "OnBeforeLoaded: \n" + tempError + "\n";
      yield return null;

      // When no slot exists, legacy keys are moved into slots before loading.
      if (_userID == null)
      {
        gotProfile = HaveSaves;
        if (!gotProfile)
        {
          if (PlayerPrefs.HasKey("data"))
          {
            PlayerPrefs.SetString("data_0", PlayerPrefs.GetString("data"));
            PlayerPrefs.DeleteKey("data");
            gotProfile = true;
          }
          if (PlayerPrefs.HasKey("work_data"))
          {
            PlayerPrefs.SetString("data_1", PlayerPrefs.GetString("work_data"));
            PlayerPrefs.DeleteKey("work_data");
            gotProfile = true;
          }
        }
        if (gotProfile)
        {
          // Slots are tried in order and the first that loads wins; each failure before it sets
          // fromBackup. If data_0 fails and data_1 loads, fromBackup is true and backup rotation
          // is skipped.
          for (int i = 0; i < SavesCount; ++i)
          {
            bool isSuccess;
            try { isSuccess = ServerDataTransfer.getDataFromPref(Sole, "data_" + i); }
            catch (Exception ex)
            {
              isSuccess = false;
              Debug.LogError("Err " + ex.Message);
            }
            if (isSuccess) break;
            Debug.LogError("Failed to load Profile #" + i);
            fromBackup = true;
          }
        }
      }

      IsNewProfile = !gotProfile;

      string val = ServerDataTransfer.getCachedString(saveKey, "lvl");
      // A missing level falls back to LevelDefault; the field is written directly so no level-up
      // is raised.
      _level = !string.IsNullOrEmpty(val) ? int.Parse(val) : LevelDefault;

      val = ServerDataTransfer.getCachedString(saveKey, "sno");
      sessionNumber = !string.IsNullOrEmpty(val) ? int.Parse(val) : 0;
      if (firstLoad) ++sessionNumber;

      val = ServerDataTransfer.getCachedString(saveKey, "time");
      if (!string.IsNullOrEmpty(val))
      {
        Clocks.totalTimeInGame = long.Parse(val);
      }

      // A stored version that parses as undefined becomes 1.66; a local profile with no version
      // entry counts as 1.0, so the version events fire, while new and server profiles take the
      // current version.
      val = ServerDataTransfer.getCachedString(saveKey, "ver");
      if (!string.IsNullOrEmpty(val))
      {
        VersionLoaded = new GameVersion(val);
        if (!VersionLoaded.IsDefined()) VersionLoaded = new GameVersion(1, 66);
      }
      else VersionLoaded = gotProfile && _userID == null ? new GameVersion(1, 0) : VersionCurrent;

      val = ServerDataTransfer.getCachedString(saveKey, "imei");
      _IMEI = !string.IsNullOrEmpty(val) ? val : null;

      val = ServerDataTransfer.getCachedString(saveKey, "last");
      LastSaveUpdated = DateTime.Now;
      if (!string.IsNullOrEmpty(val))
      {
        // The entry is a DateTime binary value; the current time's binary value is handed to Cast
        // as its fallback.
        LastSave = DateTime.FromBinary(val.Cast<long>(DateTime.Now.ToBinary()));

        double days;
        try
        {
          // Example: last save trimmed to yesterday 05:00, loaded today at 10:00, gives about 1.2
          // days: date changed and daily. At 2.5 days the date changed but IsDaily is false. A
          // parse failure uses 1.1, which counts as both.
          TimeSpan timeSpan = LastSaveUpdated - Clocks.TrimmedDate(LastSave, DateChangeHour);
          days = timeSpan.TotalDays;
        }
        catch (Exception ex)
        {
          Debug.LogError("Date Parse Error! " + ex);
          days = 1.1;
        }

        IsDateChanged = days >= 1;
        IsDaily = days < 2;

        if (days < 0 && _userID == null)
        {
          if (SocialManager.player == null)
            Debug.LogError("Clock is going backward. Probably a cheater: " + UserId);
          else Debug.LogError("Clock is going backward. Probably a cheater: " + SocialManager.player.name + ", " + SocialManager.player.id);
        }
      }
      else
      {
        // A profile with no timestamp counts as a changed date that is not daily.
        LastSave = DateTime.Now;
        IsDateChanged = true;
        IsDaily = false;
      }

      {
        // Every component gets BeforeDeserialize before any component is deserialized.
        foreach (PlayerStored ps in Components)
        {
          try
          {
            ps.BeforeDeserialize();
          }
          catch (Exception ex)
          {
            sendReport = true;
            errorMessages += "BeforeDeserialization error for component " + ps.GetNameFull() + ": " + ex + "\n";
          }
        }

        foreach (PlayerStored ps in Components)
        {
          JsonObject json = null;
          string name = ps.GetNameShort();
          // A component with no stored string is deserialized with null.
          val = ServerDataTransfer.getCachedString(saveKey, name);
          if (!string.IsNullOrEmpty(val))
          {
            json = Json.decode<JsonObject>(val);
          }

          try
          {
            ps.Deserialize(json);
          }
          catch (Exception ex)
          {
            sendReport = true;
            errorMessages += "Deserialization error for component " + ps.GetNameFull() + ": " + ex + "\n";
          }
        }
      }

      if (IsCurrent() && ServerDataTransfer.GetCachedString(saveKey) != null)
        foreach (KeyValuePair<string, string> _data in ServerDataTransfer.GetCachedString(saveKey))
          param[_data.Key] = _data.Value;

      yield return null;

      // Any component error leaves Loaded false, so Save refuses to overwrite the profile.
      Loaded = !sendReport;

      if (IsVersionChanged)
      {
        OnBeforeVersionChanged.Execute(this, VersionLoaded);
      }

      tempError = OnLoaded.TryExecute(this, firstLoad);
      if (tempError != null) errorMessages += "OnLoaded: \n" + tempError + "\n";
      yield return null;

      tempError = OnAfterLoaded.TryExecute(this, firstLoad);
      if (tempError != null) errorMessages += "OnAfterLoaded: \n" + tempError + "\n";

      if (IsVersionChanged)
      {
        OnVersionChanged.Execute(this, VersionLoaded);
      }

      if (!string.IsNullOrEmpty(errorMessages)) Debug.LogError(errorMessages);

      // For the default profile, errors open the report dialog and end the load, skipping backup
      // rotation and upload; errors in a profile loaded by id only reach the log.
      if (sendReport && _userID == null)
      {
        ShowReportDialog(errorMessages);
        yield break;
      }

      yield return null;

      if (firstLoad)
      {

        // Backup rotation runs only after a load with no errors: data_0 is copied to data_1, then
        // data_1 to data_2, starting from the top so no slot is overwritten before it has been
        // copied. A load that failed returns earlier, and a load that fell back to a backup
        // skips it, so a corrupt data_0 never spreads into the backups.
        for (int i = SavesCount - 2; i >= 0 && !fromBackup; --i)
        {
          if (PlayerPrefs.HasKey("data_" + i))
            PlayerPrefs.SetString("data_" + (i + 1), PlayerPrefs.GetString("data_" + i));
        }
        PlayerPrefs.Save();
        if (SocialManager.player != null && !string.IsNullOrEmpty(SocialManager.player.id))
        {

          string ev = ServerDataTransfer.UIDatServer;
          // The upload gets a copy of param, so later saves do not change what is sent.
          Dictionary<string, string> dic = new Dictionary<string, string>(param);
          MessageArgs ma = new MessageArgs {
           {StoreParamName.Id, ServerDataTransfer.UIDatServer}
          };
          StartCoroutine(ServerDataTransfer.SaveDataOnServer(ev, dic, ma)); 
        }

       
      }
    }

    /// <summary>
    /// Offers a report with the error text or a fix; the fix restores from backups unless
    /// _useBackup is false.
    /// </summary>
    public static void ShowReportDialog(string _message = null, bool _useBackup = true)
    {
      UIDialog.ShowQueued(
        "Error".Localize(),
        "LoadError".Localize(),
        new UIDialog.ButtonInfo("make_report".Localize(), () => UISettingsInterface.MakeReport(_message), UIDialog.ButtonType.Blue),
        new UIDialog.ButtonInfo("fix".Localize(), () => TryFix(_useBackup))
      );
    }
    /// <summary>
    /// Shifts the slots down and moves the old data_0 to the last slot: data_1 goes to data_0,
    /// data_2 to data_1, the old data_0 to data_2; then reloads the default profile without
    /// fallback.
    /// </summary>
    private static void TryFix(bool _useBackup = true)
    {
      if (_useBackup)
      {
        string bak = PlayerPrefs.GetString("data_0");
        for (int i = 1; i < SavesCount; ++i)
        {
          if (PlayerPrefs.HasKey("data_" + i))
            PlayerPrefs.SetString("data_" + (i - 1), PlayerPrefs.GetString("data_" + i));
        }
        PlayerPrefs.SetString("data_" + (SavesCount - 1), bak);
        PlayerPrefs.Save();
      }

      Current.Load(null, false);
    }

    /// <summary>
    /// _forced only skips the CanSave handlers; an unloaded or non-current player still cannot
    /// save.
    /// </summary>
    public void Save(bool _forced = false, bool _toServer = false)
    {

      if (!IsCurrent()) return;
      if (!Loaded)
      {
        Debug.LogError("Can't save - not loaded yet.");
        return;
      }

      if (!_forced && CanSave != null)
      {
        bool canSave = true;
        CanSave(ref canSave);
        if (!canSave)
        {
          Debug.LogWarning("Saving was blocked. Not really an error.");
          return;
        }
      }

      foreach (PlayerStored ps in Components)
      {
        // Components that refuse keep their previous entry in param.
        if (!ps.CanSave()) continue;

        try
        {
          JsonObject _val = ps.Serialize();
          // A null result from Serialize is stored as an empty string.
          string option = _val != null ? Facebook.Unity.Utilities.ToJson(_val) : string.Empty;

          if (option == null)
          {
            Debug.LogError("Json Serialization error for component " + ps.GetNameFull());
            continue;
          }

          param[ps.GetNameShort()] = option;
        }
        catch (Exception ex)
        {
          Debug.LogError("Attention! Serialization error in " + ps.GetNameFull() + " " + ex.Message);
        }
      }

      // The write is abandoned when the "en" or "it" entry is missing or shorter than two
      // characters, so "{}" passes and "" does not.
      if (!param.ContainsKey("en") || param["en"].Length < 2)
        Debug.LogError("Warning! Empty Entities!");

      else if (!param.ContainsKey("it") || param["it"].Length < 2)
        Debug.LogError("Warning! Empty Items!");

      else
      {
        param["lvl"] = level.ToString();
        param["time"] = Clocks.totalTimeInGame.ToString();
        param["last"] = DateTime.Now.ToBinary().ToString();
        param["imei"] = IMEI;
        param["sno"] = sessionNumber.ToString();
        param["ver"] = CurrentBundle.version;


        param["zip"] = "fix";

        // Only data_0 is written here; the backup slots change only through rotation on the first
        // clean load or through TryFix.
        ServerDataTransfer.SaveDataOnPref(Sole, param, "data_0");
        PlayerPrefs.Save();


        // Resets the point IsTimeReachedNow measures from.
        LastSaveUpdated = DateTime.Now;
        OnSaved.Execute(this);
      }
    }    

    /// <summary>
    /// In play mode the slots are cleared to empty strings instead of deleted; in the editor the
    /// keys are removed.
    /// </summary>
    public void Delete()
    {
      for (int i = SavesCount - 1; i >= 0; --i)
      {
        if (Application.isPlaying) PlayerPrefs.SetString("data_" + i, string.Empty);
        else PlayerPrefs.DeleteKey("data_" + i);
      }

      PlayerPrefs.Save();
    }

    /// <summary>
    /// Removes every PlayerPrefs key, not just the save slots.
    /// </summary>
    public static void DeleteFull()
    {
      PlayerPrefs.DeleteAll();
      PlayerPrefs.Save();
    }

    /// <summary>
    /// Reads top-level PlayerPrefs keys named after the components, not the numbered save slots.
    /// </summary>
    public void Print()
    {
      Debug.Log("Level:"+(PlayerPrefs.HasKey("lvl") ? PlayerPrefs.GetInt("lvl") : LevelDefault));

      foreach (PlayerStored ps in Components)
      {
        if (PlayerPrefs.HasKey(ps.GetNameShort()))
          Debug.Log(ps.GetNameShort() + " : " + PlayerPrefs.GetString(ps.GetNameShort(), "null"));
      }
    }
  }
}
