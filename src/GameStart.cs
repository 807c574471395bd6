using System;
using System.Collections;
using System.Collections.Generic;
using File = System.IO.File;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Mimenia.SDK;
using Mimenia.SDK.Config;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Road;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The game's start: builds what the scene held, in the order the code needs, and sets it going.
/// Call after EngineHost.Reset and EngineHost.Startup; then run frames (the player loads on the
/// first ones). Every object is made inactive, given its components, configured from
/// Resources/Scene/&lt;object name&gt;.json ({"ComponentType": {fields}, ...}, applied with
/// JsonUtility.FromJsonOverwrite) and its remaining blank references filled with placeholders,
/// and only then activated, so Awake sees it complete.
/// </summary>
public static class GameStart
{
	public const string SceneFolder = "Scene/";

	/// <summary>How deep placeholders get placeholders of their own.</summary>
	private const int PlaceholderDepth = 4;

	/// <summary>
	/// Scene components whose content is kept with the data set, applied after their scene settings.
	/// </summary>
	private static readonly Dictionary<Type, string> DataSettings = new Dictionary<Type, string>
	{
		{ typeof(PlayerExperience), "Data/PlayerExperience" },
		{ typeof(Mimenia.SDK.Quests.AchievementManager), "Data/Achievements" },
	};

	/// <summary>
	/// Builds the scene and returns the home player's object.
	/// </summary>
	public static GameObject Boot()
	{
		settings.Clear();
		// Camera and input.
		Activate(Make("MainCamera", null, typeof(Camera), typeof(GameCamera)));
		Activate(Make("EventSystem", null, typeof(EventSystem)));
		// Sound, with the player's sound and music settings.
		Activate(Make("AudioController", null, typeof(AudioController)));
		SoundManager.Apply();

		// The databases, before anything that reads them; the level table beside them.
		Activate(Make("DataManager", null, typeof(PlayerExperience), typeof(DataManager)));

		// The map and what lives on it; the vehicles before the player (the board quests listen
		// to the plane in their Awake).
		Activate(Make("AstarPath", null, typeof(AstarPath)));
		Activate(Make("Map", null, typeof(Map)));
		Activate(Make("AreaManager", null, typeof(AreaManager)));
		Activate(Make("ClickerManager", null, typeof(ClickerManager)));
		Activate(Make("ToolsDropper", null, typeof(ToolsDropper)));
		Activate(Make("TouristSpawner", null, typeof(TouristSpawner)));
		Activate(Make("CustomerSpawner", null, typeof(CustomerSpawner)));
		Activate(Make("AncientManager", null, typeof(AncientManager)));
		// The vehicles' routes are objects of their own, outside the vehicles that move along them.
		foreach (string route in new[] { "TuzemePath", "TuzemeSpeedUpPath", "BoatPath", "BoatTrainingPath", "AirplanePath" })
			Activate(Make(route, null, typeof(BezierPath)));
		GameObject trader = Make("Trader", null);
		Make("Tuzeme", trader.transform, typeof(BoxCollider), typeof(Tuzeme), typeof(TuzemeTempController));
		Add(trader, typeof(Trader));
		Activate(trader);
		Activate(Make("Boat", null, typeof(BoxCollider), typeof(Boat)));
		Activate(Make("Airplane", null, typeof(BoxCollider), typeof(Airplane)));
		Activate(Make("Path", null, typeof(Path)));
		Activate(Make("TheRoad", null, typeof(TheRoad)));
		Activate(Make("EntityCollectableAnimations", null, typeof(EntityCollectableAnimations)));

		// Pools: "Mobs" is made on demand by the code; "gui" sits on the canvas.
		foreach (string pool in new[] { "clickers", "particles" })
			Activate(Make(pool + "Pool", null, typeof(SpawnPool)));

		// Plug-ins (turned on by PluginManager once the player has loaded, each with the mask of
		// the platforms it runs on), shop and bundle.
		GameObject plugins = Make("PluginManager", null, typeof(PluginManager));
		foreach (Type plugin in new[] { typeof(TapjoyMimenia), typeof(PushNotifications), typeof(Statistics), typeof(RemoteConfig), typeof(RemoteLogger) })
			Make(plugin.Name, plugins.transform, typeof(Plugin), plugin);
		Activate(plugins);
		// Polo sits outside them: it reads its save data from the first load on.
		Activate(Make("Polo", null, typeof(Plugin), typeof(Polo)));
		Activate(Make("BundleManager", null, typeof(BundleManager)));
		Activate(Make("BankBundles", null, typeof(BankBundles)));
		Activate(Make("SpecialOffers", null, typeof(SpecialOffers)));
		Activate(Make("IAP", null, typeof(IAPUnityWrapper)));
		// What a new version of the game gives or changes on a player's first load after it.
		Activate(Make("VersionUpdates", null, typeof(VCGiveItems).Assembly.GetTypes()
			.Where(t => !t.IsAbstract && t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(VCReactor<>))
			.OrderBy(t => t.Name, StringComparer.Ordinal).ToArray()));

		// The home player: its stored parts sit configured on the folders Player looks for.
		GameObject players = Make("Players", null);
		GameObject player = MakePlayer(players.transform);
		Activate(players);
		Add(players, typeof(Players));

		// The tutorials, kept with the data set.
		GameObject tutorials = Resources.Load<GameObject>("Data/Tutorials");
		Object.Instantiate(tutorials).name = tutorials.name;

		// The fonts each language swaps in, before the texts that swap them.
		Activate(Make("LanguageFontSwapperSettings", null, typeof(LanguageFontSwapperSettings)));

		// The GUI, once the player exists (the main interface reads it in Awake).
		Activate(MakeGUI());

		return player;
	}

	#region Scene objects

	/// <summary>
	/// The home player, and as its PlayerPrefab the same player as a prefab: the copy a friend's
	/// profile is loaded into.
	/// </summary>
	private static GameObject MakePlayer(Transform _parent)
	{
		GameObject prefab = EngineHost.NewPrefab("Player");
		AddStoredParts(prefab);
		Add(prefab, typeof(Player));
		GameObject go = Make("Player", _parent);
		AddStoredParts(go);
		Add(go, typeof(Player));
		go.GetComponent<Player>().PlayerPrefab = prefab;
		return go;
	}

	/// <summary>
	/// Player.OnValidate adds the parts it does not find on its folders; the configured ones are
	/// put there first, on folders named as Player names them.
	/// </summary>
	private static void AddStoredParts(GameObject _player)
	{
		foreach (Type type in StoredTypes())
		{
			string folder = (string)type.GetField("NameFull", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
			Transform t = _player.transform.Find(folder);
			Add(t != null ? t.gameObject : Make(folder, _player.transform), type);
		}
	}

	/// <summary>
	/// The PlayerStored parts every player gets: the ones not optional, and those Player links.
	/// </summary>
	private static IEnumerable<Type> StoredTypes()
	{
		IEnumerable<Type> linked = typeof(Player).GetFields(BindingFlags.Instance | BindingFlags.Public).Select(f => f.FieldType);
		return typeof(PlayerStored).Assembly.GetTypes()
			.Where(t => !t.IsAbstract && typeof(PlayerStored).IsAssignableFrom(t) && !typeof(PlayerStoredOptional).IsAssignableFrom(t))
			.Concat(linked.Where(t => !t.IsAbstract && typeof(PlayerStored).IsAssignableFrom(t)))
			.Distinct()
			.Where(t => t.GetField("NameFull", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy) != null)
			.OrderBy(t => t.FullName, StringComparer.Ordinal);
	}

	private static GameObject MakeGUI()
	{
		GameObject canvas = Make("Canvas", null, typeof(RectTransform), typeof(Canvas));
		Transform root = canvas.transform;
		Make("MainInterface", root, typeof(RectTransform), typeof(UIMainInterface), typeof(LanguageFontSwapper));
		Make("HUD", root, typeof(RectTransform), typeof(HUD));
		Make("SoaringText", root, typeof(RectTransform), typeof(SoaringText));
		Make("FloatingGUI", root, typeof(RectTransform), typeof(FloatingGUI));
		Make("Bubbles", root, typeof(RectTransform), typeof(Bubbles));
		Make("UIActiveQuest", root, typeof(RectTransform), typeof(UIActiveQuest));
		Make("UIQuestNotification", root, typeof(RectTransform), typeof(UIQuestNotification));
		Make("ShopButton", root, typeof(RectTransform), typeof(ShopButton));
		Make("UIAncientButton", root, typeof(RectTransform), typeof(UIAncientButton));
		Make("ResourceDropController", root, typeof(RectTransform), typeof(ResourceDropController));
		Make("ScreenMessage", root, typeof(RectTransform), typeof(ScreenMessage));
		Make("DropContainer", root, typeof(RectTransform), typeof(DropContainer));
		// The tutorial's arrow and hand are placed in the canvas's space.
		Make("guiPool", root, typeof(RectTransform), typeof(SpawnPool));

		// GUIManager wakes after the parts above and finds its windows already there.
		GameObject windows = Make("Windows", root, typeof(RectTransform));
		foreach (Type type in WindowTypes())
		{
			GameObject window = Make(type.Name, windows.transform, typeof(RectTransform));
			window.SetActive(false);
			Add(window, type);
		}
		// Hidden, as whenever no window shows.
		Make("WindowBackground", windows.transform, typeof(RectTransform), typeof(Image), typeof(TweenAlpha), typeof(WindowBackground)).GetComponent<Image>().enabled = false;
		Add(windows, typeof(GUIManager));
		return canvas;
	}

	/// <summary>
	/// Every concrete window of the game.
	/// </summary>
	private static IEnumerable<Type> WindowTypes()
	{
		return typeof(WindowBase).Assembly.GetTypes()
			.Where(t => t != typeof(WindowBase) && !t.IsAbstract && !t.ContainsGenericParameters && typeof(WindowBase).IsAssignableFrom(t))
			.OrderBy(t => t.Name, StringComparer.Ordinal);
	}

	#endregion

	#region Building blocks

	/// <summary>
	/// A new object: a root is made inactive, a child stays active under its (inactive) parent.
	/// The components are added and configured.
	/// </summary>
	private static GameObject Make(string _name, Transform _parent, params Type[] _components)
	{
		GameObject go = new GameObject(_name);
		if (_parent != null) go.transform.SetParent(_parent, false);
		else go.SetActive(false);
		Place(go);
		foreach (Type type in _components)
			Add(go, type);
		return go;
	}

	/// <summary>
	/// Adds and configures a component.
	/// </summary>
	private static Component Add(GameObject _go, Type _type)
	{
		if (typeof(Transform).IsAssignableFrom(_type)) return _go.AddComponent(_type);
		Component c = _go.GetComponent(_type) ?? _go.AddComponent(_type);
		Configure(_go, c);
		return c;
	}

	/// <summary>
	/// Applies the scene settings of the object to the component, then fills its blank references.
	/// </summary>
	private static void Configure(GameObject _go, Component _component)
	{
		string json = SceneSettings(_go.name, _component.GetType().Name);
		string data;
		if (DataSettings.TryGetValue(_component.GetType(), out data) && Exists(data))
			data = Resources.Load<TextAsset>(data).text;
		else data = null;
		List<GameObject> made = new List<GameObject>();
		blanks.Clear();
		// A unit's Trans is the code's: left blank, it is the unit's own transform.
		blanks.UnionWith(new[] { "TownUnit.Trans", "YardUnit.Trans" });
		foreach (string text in new[] { json, data })
		{
			if (text == null) continue;
			HashSet<GameObject> before = new HashSet<GameObject>(Resources.FindObjectsOfTypeAll<GameObject>());
			JsonUtility.FromJsonOverwrite(text, _component);
			made.AddRange(Resources.FindObjectsOfTypeAll<GameObject>().Where(g => !before.Contains(g)));
			using (JsonDocument doc = JsonDocument.Parse(text, JsonOptions))
				FindBlanks(doc.RootElement, _component.GetType().Name);
		}
		// The player links its parts itself (and a blank PlayerPrefab means none).
		if (_component is Player) return;
		Fill(_component, _component.GetType(), _go, 0);
		// The objects the settings made (children, prefabs) get their blank parts too.
		foreach (GameObject go in made)
			foreach (Component c in go.GetComponents<Component>())
				if (!(c is Transform)) Fill(c, c.GetType(), go, 1);
	}

	/// <summary>
	/// "Type.field" of the references the settings leave blank on purpose (given as null), which
	/// get no placeholder.
	/// </summary>
	private static readonly HashSet<string> blanks = new HashSet<string>();

	private static void FindBlanks(JsonElement _e, string _type)
	{
		if (_e.ValueKind == JsonValueKind.Array)
		{
			foreach (JsonElement item in _e.EnumerateArray())
				FindBlanks(item, null);
			return;
		}
		if (_e.ValueKind != JsonValueKind.Object) return;
		JsonElement t;
		if (_e.TryGetProperty("$type", out t) && t.ValueKind == JsonValueKind.String)
			_type = t.GetString();
		foreach (JsonProperty p in _e.EnumerateObject())
		{
			if (p.Value.ValueKind == JsonValueKind.Null && _type != null) blanks.Add(_type + "." + p.Name);
			else FindBlanks(p.Value, null);
		}
	}

	private static readonly JsonDocumentOptions JsonOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

	private static readonly Dictionary<string, JsonDocument> settings = new Dictionary<string, JsonDocument>();

	/// <summary>
	/// The settings of one component of a scene object, or null.
	/// </summary>
	private static string SceneSettings(string _object, string _component)
	{
		string path = SceneFolder + _object;
		JsonDocument doc;
		if (!settings.TryGetValue(path, out doc))
		{
			doc = null;
			if (Exists(path))
			{
				string text = Resources.Load<TextAsset>(path).text;
				doc = JsonDocument.Parse(text, JsonOptions);
			}
			settings[path] = doc;
		}
		JsonElement e;
		if (doc == null || !doc.RootElement.TryGetProperty(_component, out e)) return null;
		return e.GetRawText();
	}

	/// <summary>
	/// The object's own scene settings, under "GameObject": {"tag", "layer", "transform":
	/// {"localPosition", "localEulerAngles", "localScale"}, "children": [GameObjects]}; the
	/// children are made before its components, so their settings may refer to them by name.
	/// </summary>
	private static void Place(GameObject _go)
	{
		string json = SceneSettings(_go.name, "GameObject");
		if (json == null) return;
		using (JsonDocument doc = JsonDocument.Parse(json, JsonOptions))
		{
			JsonElement root = doc.RootElement, e, t;
			if (root.TryGetProperty("tag", out e)) _go.tag = e.GetString();
			if (root.TryGetProperty("layer", out e)) _go.layer = e.GetInt32();
			if (root.TryGetProperty("transform", out t))
			{
				if (t.TryGetProperty("localPosition", out e)) _go.transform.localPosition = JsonUtility.FromJson<Vector3>(e.GetRawText());
				if (t.TryGetProperty("localEulerAngles", out e)) _go.transform.localEulerAngles = JsonUtility.FromJson<Vector3>(e.GetRawText());
				if (t.TryGetProperty("localScale", out e)) _go.transform.localScale = JsonUtility.FromJson<Vector3>(e.GetRawText());
			}
			if (root.TryGetProperty("children", out e))
			{
				// The engine's reader makes them as children of the object it fills.
				Children holder = _go.AddComponent<Children>();
				JsonUtility.FromJsonOverwrite("{\"children\":" + e.GetRawText() + "}", holder);
				List<GameObject> made = holder.children;
				Object.DestroyImmediate(holder);
				foreach (GameObject child in made)
					foreach (GameObject go in child.GetComponentsInChildren<Transform>(true).Select(x => x.gameObject))
						foreach (Component c in go.GetComponents<Component>())
							if (!(c is Transform)) Fill(c, c.GetType(), go, 1);
			}
		}
	}

	/// <summary>
	/// Takes the children an object's settings list.
	/// </summary>
	private sealed class Children : MonoBehaviour
	{
		public List<GameObject> children = new List<GameObject>();
	}

	private static bool Exists(string _resource)
	{
		return File.Exists(System.IO.Path.Combine(EngineHost.ResourcesPath, _resource + ".json"));
	}

	private static void Activate(GameObject _go)
	{
		_go.SetActive(true);
	}

	#endregion

	#region Placeholders

	/// <summary>
	/// Gives every blank serialized reference of _target to a component or object a placeholder
	/// (a child named after the field holding that component; a prefab when the name says so), and
	/// blank serialized lists and nested classes an empty value, as the engine's serializer does.
	/// </summary>
	private static void Fill(object _target, Type _type, GameObject _host, int _depth)
	{
		foreach (FieldInfo field in SerializedFields(_type))
		{
			Type type = field.FieldType;
			object value = field.GetValue(_target);
			if (IsPart(type))
			{
				// Hidden references are the code's to set; some the settings keep blank.
				if (value as Object == null && _depth < PlaceholderDepth && !field.IsDefined(typeof(HideInInspector), false)
					&& !blanks.Contains(_target.GetType().Name + "." + field.Name))
					field.SetValue(_target, Placeholder(_host, field.Name, type, _depth, true));
			}
			else if (ElementType(type) != null)
			{
				Type element = ElementType(type);
				IList list = (IList)value;
				if (list == null)
				{
					list = type.IsArray ? (IList)Array.CreateInstance(element, 0) : (IList)Activator.CreateInstance(type);
					field.SetValue(_target, list);
				}
				for (int i = 0; i < list.Count; i++)
				{
					if (IsPart(element))
					{
						if (list[i] as Object == null && _depth < PlaceholderDepth)
							list[i] = Placeholder(_host, field.Name + i, element, _depth, false);
					}
					else if (IsNested(element) && _depth < PlaceholderDepth)
					{
						// The engine's serializer never leaves an element of a nested class blank.
						if (list[i] == null) list[i] = Activator.CreateInstance(element, true);
						Fill(list[i], element, _host, _depth + 1);
					}
				}
			}
			else if (IsNested(type) && _depth < PlaceholderDepth)
			{
				if (value == null)
				{
					value = Activator.CreateInstance(type, true);
					field.SetValue(_target, value);
				}
				Fill(value, type, _host, _depth + 1);
			}
			else if (type == typeof(string) && value == null)
			{
				field.SetValue(_target, string.Empty);
			}
		}
	}

	private static Object Placeholder(GameObject _host, string _name, Type _type, int _depth, bool _sameObject)
	{
		Type type = Concrete(_type);
		if (type == null) return null;
		bool component = type != typeof(GameObject) && !typeof(Transform).IsAssignableFrom(type);
		// A part the object or its parents carry (its animator, the canvas) is that one.
		if (component && _sameObject)
		{
			Component own = _host.GetComponentInParent(type, true);
			if (own != null) return own;
		}

		GameObject go;
		string lower = _name.ToLowerInvariant();
		if (lower.Contains("prefab") || lower.Contains("template"))
		{
			go = EngineHost.NewPrefab(_name);
		}
		else
		{
			// A part sits in a holder of its own, as parts do in a scene (code switches a label's
			// parent on and off as its badge).
			Transform parent = _host.transform;
			if (component)
			{
				GameObject holder = new GameObject(_name + "Holder");
				holder.transform.SetParent(parent, false);
				if (parent is RectTransform) holder.AddComponent<RectTransform>();
				parent = holder.transform;
			}
			go = new GameObject(_name);
			go.transform.SetParent(parent, false);
		}
		if (_host.transform is RectTransform || typeof(RectTransform).IsAssignableFrom(type) || typeof(Graphic).IsAssignableFrom(type))
			go.AddComponent<RectTransform>();

		if (type == typeof(GameObject)) return go;
		if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
		Component c = go.AddComponent(type);
		if (c != null) Fill(c, type, go, _depth + 1);
		return c;
	}

	/// <summary>
	/// The type itself, or for an abstract one the first concrete type that is one (by name).
	/// </summary>
	private static Type Concrete(Type _type)
	{
		if (!_type.IsAbstract) return _type;
		return new[] { typeof(Object).Assembly, typeof(Player).Assembly, _type.Assembly }.Distinct()
			.SelectMany(a => a.GetTypes())
			.Where(t => !t.IsAbstract && !t.ContainsGenericParameters && _type.IsAssignableFrom(t))
			.OrderBy(t => t.Name, StringComparer.Ordinal)
			.FirstOrDefault();
	}

	/// <summary>
	/// A reference a placeholder may stand in for: an object or a component, but not a tutorial (a
	/// blank one is no tutorial: the code tests for none).
	/// </summary>
	private static bool IsPart(Type _type)
	{
		return _type == typeof(GameObject) || typeof(Component).IsAssignableFrom(_type) && !typeof(Mimenia.SDK.Tutorial.TutorialBase).IsAssignableFrom(_type);
	}

	private static bool IsNested(Type _type)
	{
		return _type.IsClass && !typeof(Object).IsAssignableFrom(_type) && _type != typeof(string)
			&& _type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(_type)
			&& !_type.IsAbstract && !_type.ContainsGenericParameters
			&& (_type.Namespace == null || !_type.Namespace.StartsWith("System"));
	}

	private static Type ElementType(Type _type)
	{
		if (_type.IsArray) return _type.GetElementType();
		if (_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(List<>)) return _type.GetGenericArguments()[0];
		return null;
	}

	/// <summary>
	/// The fields the engine serializes: public or [SerializeField], not [NonSerialized].
	/// </summary>
	private static IEnumerable<FieldInfo> SerializedFields(Type _type)
	{
		for (Type t = _type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
				yield return f;
			}
		}
	}

	#endregion
}
