using System;
using System.Collections;
using System.Collections.Generic;
using File = System.IO.File;
using System.Linq;
using System.Reflection;
using System.Text;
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

	private static readonly string[] Databases = { "Units", "Items", "Entities", "Generators", "Tasks", "Quests" };

	/// <summary>
	/// Builds the scene and returns the home player's object.
	/// </summary>
	public static GameObject Boot()
	{
		// Camera and input.
		GameObject camera = Make("MainCamera", null, typeof(Camera), typeof(GameCamera));
		camera.tag = "MainCamera";
		Activate(camera);
		Activate(Make("EventSystem", null, typeof(EventSystem)));

		// The databases, before anything that reads them.
		Activate(MakeDataManager());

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
		GameObject trader = Make("Trader", null);
		GameObject canoe = Make("Tuzeme", trader.transform);
		Add(canoe, typeof(Tuzeme), Route("TuzemePath"), Route("TuzemeSpeedUpPath"));
		Add(canoe, typeof(TuzemeTempController));
		Add(trader, typeof(Trader), canoe.GetComponent<Tuzeme>());
		Activate(trader);
		GameObject boat = Make("Boat", null);
		Add(boat, typeof(Boat), Route("BoatPath"), Route("BoatTrainingPath"));
		Activate(boat);
		GameObject plane = Make("Airplane", null);
		Add(plane, typeof(Airplane), Route("AirplanePath"));
		Activate(plane);
		Activate(Make("Path", null, typeof(Path)));
		Activate(Make("TheRoad", null, typeof(TheRoad)));
		Activate(Make("EntityCollectableAnimations", null, typeof(EntityCollectableAnimations)));

		// Pools: "Mobs" is made on demand by the code.
		foreach (string pool in new[] { "clickers", "particles", "gui" })
			Activate(Make(pool + "Pool", null, typeof(SpawnPool)));

		// Plug-ins (turned on by PluginManager once the player has loaded), shop and bundle.
		GameObject plugins = Make("PluginManager", null, typeof(PluginManager));
		foreach (Type plugin in new[] { typeof(TapjoyMimenia), typeof(PushNotifications), typeof(Statistics), typeof(Polo), typeof(RemoteConfig), typeof(RemoteLogger) })
			Make(plugin.Name, plugins.transform, plugin);
		Activate(plugins);
		Activate(Make("BundleManager", null, typeof(BundleManager)));
		Activate(Make("BankBundles", null, typeof(BankBundles)));
		Activate(Make("SpecialOffers", null, typeof(SpecialOffers)));
		Activate(Make("IAP", null, typeof(IAPUnityWrapper)));

		// The home player: its stored parts sit configured on the folders Player looks for.
		GameObject players = Make("Players", null);
		GameObject player = MakePlayer(players.transform);
		Activate(players);
		Add(players, typeof(Players));

		// Scene objects kept as files: the tutorials.
		foreach (string file in new[] { "Data/Tutorials", SceneFolder + "Tutorials" })
		{
			if (!Exists(file)) continue;
			GameObject source = Resources.Load<GameObject>(file);
			GameObject copy = Object.Instantiate(source);
			copy.name = source.name;
			break;
		}

		// The GUI, once the player exists (the main interface reads it in Awake).
		Activate(MakeGUI());
		Activate(Make("DropContainer", null, typeof(RectTransform), typeof(DropContainer)));

		return player;
	}

	#region Scene objects

	private static GameObject MakeDataManager()
	{
		GameObject go = Make("DataManager", null);
		DataManager manager = go.AddComponent<DataManager>();
		FieldInfo[] fields = typeof(DataManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
		foreach (string name in Databases)
		{
			FieldInfo field = fields.First(f => f.Name == "_" + name.ToLowerInvariant());
			field.SetValue(manager, Resources.Load("Data/" + name, field.FieldType));
		}
		Configure(go, manager);
		FieldInfo levels = fields.First(f => f.FieldType == typeof(PlayerExperience));
		if ((Object)levels.GetValue(manager) == null)
		{
			PlayerExperience experience = go.AddComponent<PlayerExperience>();
			string text = Resources.Load<TextAsset>("Data/PlayerExperience").text;
			if (!string.IsNullOrEmpty(text)) JsonUtility.FromJsonOverwrite(text, experience);
			levels.SetValue(manager, experience);
		}
		return go;
	}

	/// <summary>
	/// A vehicle's route: a path object of its own (its nodes are its children), outside the
	/// vehicle that moves along it.
	/// </summary>
	private static BezierPath Route(string _name)
	{
		GameObject go = Make(_name, null, typeof(BezierPath));
		Activate(go);
		return go.GetComponent<BezierPath>();
	}

	private static GameObject MakePlayer(Transform _parent)
	{
		GameObject go = Make("Player", _parent);
		// Player.OnValidate adds the parts it does not find on its folders; the configured ones
		// are put there first, on folders named as Player names them.
		foreach (Type type in StoredTypes())
		{
			string folder = (string)type.GetField("NameFull", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
			Transform t = go.transform.Find(folder);
			GameObject child = t != null ? t.gameObject : Make(folder, go.transform);
			Add(child, type);
		}
		Add(go, typeof(Player));
		return go;
	}

	/// <summary>
	/// The PlayerStored parts every player gets (the optional ones are left to the code).
	/// </summary>
	private static IEnumerable<Type> StoredTypes()
	{
		return typeof(PlayerStored).Assembly.GetTypes()
			.Where(t => !t.IsAbstract && typeof(PlayerStored).IsAssignableFrom(t) && !typeof(PlayerStoredOptional).IsAssignableFrom(t))
			.Where(t => t.GetField("NameFull", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy) != null)
			.OrderBy(t => t.FullName, StringComparer.Ordinal);
	}

	private static GameObject MakeGUI()
	{
		GameObject canvas = Make("Canvas", null, typeof(RectTransform), typeof(Canvas));
		Transform root = canvas.transform;
		Make("MainInterface", root, typeof(RectTransform), typeof(UIMainInterface));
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

		// GUIManager wakes after the parts above and finds its windows already there.
		GameObject windows = Make("Windows", root, typeof(RectTransform));
		foreach (Type type in WindowTypes())
		{
			GameObject window = Make(type.Name, windows.transform, typeof(RectTransform));
			window.SetActive(false);
			Add(window, type);
		}
		Make("WindowBackground", windows.transform, typeof(RectTransform), typeof(Image), typeof(TweenAlpha), typeof(WindowBackground));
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
	/// Adds and configures a component; _links are scene objects it refers to, each put in the
	/// first blank serialized field of its type.
	/// </summary>
	private static Component Add(GameObject _go, Type _type, params Object[] _links)
	{
		if (typeof(Transform).IsAssignableFrom(_type)) return _go.AddComponent(_type);
		Component c = _go.GetComponent(_type) ?? _go.AddComponent(_type);
		foreach (Object link in _links)
		{
			FieldInfo field = SerializedFields(_type).FirstOrDefault(f => f.FieldType.IsInstanceOfType(link) && f.GetValue(c) as Object == null);
			if (field != null) field.SetValue(c, link);
		}
		Configure(_go, c);
		return c;
	}

	/// <summary>
	/// Applies the scene settings of the object to the component, then fills its blank references.
	/// </summary>
	private static void Configure(GameObject _go, Component _component)
	{
		string json = SceneSettings(_go.name, _component.GetType().Name);
		if (json != null) JsonUtility.FromJsonOverwrite(json, _component);
		// The player links its parts itself (and a blank PlayerPrefab means none).
		if (!(_component is Player)) Fill(_component, _component.GetType(), _go, 0);
	}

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
				doc = JsonDocument.Parse(text, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
			}
			settings[path] = doc;
		}
		JsonElement e;
		if (doc == null || !doc.RootElement.TryGetProperty(_component, out e)) return null;
		return e.GetRawText();
	}

	/// <summary>
	/// The object's own scene settings, under "GameObject": {"tag", "layer", "transform":
	/// {"localPosition", "localEulerAngles", "localScale"}}.
	/// </summary>
	private static void Place(GameObject _go)
	{
		string json = SceneSettings(_go.name, "GameObject");
		if (json == null) return;
		using (JsonDocument doc = JsonDocument.Parse(json))
		{
			JsonElement root = doc.RootElement, e, t;
			if (root.TryGetProperty("tag", out e)) _go.tag = e.GetString();
			if (root.TryGetProperty("layer", out e)) _go.layer = e.GetInt32();
			if (!root.TryGetProperty("transform", out t)) return;
			if (t.TryGetProperty("localPosition", out e)) _go.transform.localPosition = JsonUtility.FromJson<Vector3>(e.GetRawText());
			if (t.TryGetProperty("localEulerAngles", out e)) _go.transform.localEulerAngles = JsonUtility.FromJson<Vector3>(e.GetRawText());
			if (t.TryGetProperty("localScale", out e)) _go.transform.localScale = JsonUtility.FromJson<Vector3>(e.GetRawText());
		}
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
				// Hidden references are the code's to set.
				if (value as Object == null && _depth < PlaceholderDepth && !field.IsDefined(typeof(HideInInspector), false))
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
					else if (IsNested(element) && list[i] != null && _depth < PlaceholderDepth)
						Fill(list[i], element, _host, _depth + 1);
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
			go = new GameObject(_name);
			go.transform.SetParent(_host.transform, false);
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
			&& (_type.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(_type)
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
				if (f.IsNotSerialized || f.IsInitOnly) continue;
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
				yield return f;
			}
		}
	}

	#endregion
}
