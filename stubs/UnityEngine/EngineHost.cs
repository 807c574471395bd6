// Stand-in for the Unity player loop: EngineHost is what the host program and the tests drive (reset,
// startup, frames, pause, quit); Engine keeps the object registry and delivers the lifecycle messages
// (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, ...) by reflection, as the engine does.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace UnityEngine
{
	public static class EngineHost
	{
		static string s_DataPath;
		static bool s_StartupDone, s_SessionRan;

		/// <summary>Game time one frame advances (seconds).</summary>
		public const float FrameStep = 1f / 30f;

		/// <summary>Application.persistentDataPath: GAME_DATA_PATH, else a folder under the temp dir; set by Reset.</summary>
		public static string DataPath
		{
			get
			{
				if (s_DataPath == null)
				{
					var env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
					s_DataPath = Path.GetFullPath(string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "island-resort") : env);
				}
				Directory.CreateDirectory(s_DataPath);
				return s_DataPath;
			}
			private set { PlayerPrefs.Flush(); s_DataPath = string.IsNullOrEmpty(value) ? null : Path.GetFullPath(value); }
		}

		/// <summary>Root of the data set that Resources.Load reads (default: Resources/ beside the program).</summary>
		public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>Application.platform and Application.systemLanguage: GAME_PLATFORM / GAME_LANGUAGE (enum names), else LinuxPlayer / English.</summary>
		public static RuntimePlatform Platform { get; set; } = ParseEnv("GAME_PLATFORM", RuntimePlatform.LinuxPlayer);
		public static SystemLanguage Language { get; set; } = ParseEnv("GAME_LANGUAGE", SystemLanguage.English);

		/// <summary>Set by Application.Quit and Quit().</summary>
		public static bool QuitRequested { get; set; }

		static T ParseEnv<T>(string name, T fallback) where T : struct =>
			Enum.TryParse(Environment.GetEnvironmentVariable(name), true, out T v) ? v : fallback;

		/// <summary>Destroys every object (OnDisable/OnDestroy run), clears the engine's state and sets the data folder.</summary>
		public static void Reset(string persistentDataPath)
		{
			PlayerPrefs.Flush();
			Engine.DestroyAll();
			// The clock starts again before the statics do, as their initializers may read it. Before the
			// first session the statics are fresh already.
			Time.Reset();
			if (s_SessionRan) ReloadStatics();
			PlayerPrefs.Reset();
			Resources.Reset();
			SceneManagement.SceneManager.Reset();
			Application.ResetEvents();
			DataPath = persistentDataPath;
			QuitRequested = false;
			s_StartupDone = false;
		}

		/// <summary>Unity starts each play session in a fresh domain: the statics of the game and the plug-ins
		/// begin again from their initializers. Here the process lives on, so Reset puts every static field of
		/// those types back to its default and runs their static constructors again.</summary>
		static void ReloadStatics()
		{
			var stubs = typeof(Object).Assembly;
			var types = Engine.GameAssemblies().Where(a => a != stubs && a.GetTypes().Any(typeof(Object).IsAssignableFrom))
				.SelectMany(Engine.TypesOf).Concat(Engine.TypesOf(stubs).Where(x => !(x.Namespace ?? "").StartsWith("UnityEngine") && x.Namespace != "GameServer"))
				.SelectMany(x => { var chain = new List<Type>(); for (var b = x; b != null && b.Assembly != typeof(object).Assembly; b = b.BaseType) chain.Add(b); return chain; })
				.Where(x => !x.ContainsGenericParameters && !x.IsEnum && !x.IsInterface).Distinct().ToList();
			foreach (var x in types) Engine.Try(() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(x.TypeHandle));
			foreach (var f in types.SelectMany(x => x.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
				if (!f.IsLiteral && !f.IsInitOnly) Engine.Try(() => f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null));
			s_Deferred.Clear();
			foreach (var x in types.Where(x => x.TypeInitializer != null))
			{
				var rerun = new DynamicMethod("cctor", null, Type.EmptyTypes, x.Module, true);
				var il = rerun.GetILGenerator();
				il.Emit(OpCodes.Call, x.TypeInitializer);
				il.Emit(OpCodes.Ret);
				// A static constructor that needs the session (the current player, say) runs on first use in
				// Unity, long after the start: such a one runs again on the first frame.
				try { rerun.Invoke(null, null); }
				catch (TargetInvocationException) { s_Deferred.Add(rerun); }
			}
		}

		static readonly List<DynamicMethod> s_Deferred = new List<DynamicMethod>();

		/// <summary>Runs every [RuntimeInitializeOnLoadMethod] static method of the loaded game assemblies, once per Reset.</summary>
		public static void Startup()
		{
			if (s_StartupDone) return;
			s_StartupDone = s_SessionRan = true;
			var methods = Engine.GameAssemblies().SelectMany(Engine.TypesOf)
				.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0 && !m.ContainsGenericParameters)
				.OrderBy(m => m.DeclaringType.FullName, StringComparer.Ordinal).ThenBy(m => m.Name, StringComparer.Ordinal)
				.ToList();
			foreach (var m in methods) Engine.Try(() => m.Invoke(null, null));
		}

		/// <summary>A prefab: a GameObject outside the scene (no messages, not found by Find) to Instantiate from.</summary>
		public static GameObject NewPrefab(string name, params Type[] components) => new GameObject(name, true, components);

		/// <summary>One frame: Start for new behaviours, the input events (as the EventSystem delivers them
		/// before the scripts' Update), Update, coroutines, LateUpdate, end-of-frame coroutines, end-of-frame
		/// Destroy; time advances by FrameStep first.</summary>
		public static void Step(Action input = null)
		{
			Time.Advance(FrameStep);
			foreach (var rerun in s_Deferred) Engine.Try(() => rerun.Invoke(null, null));
			s_Deferred.Clear();
			Physics2D.Simulate();
			Engine.RunStarts();
			if (input != null) Engine.Try(input);
			Engine.Broadcast("Update");
			Coroutine.ResumeAll(false);
			Engine.Broadcast("LateUpdate");
			Engine.InEndOfFrame = true;
			try { Coroutine.ResumeAll(true); } finally { Engine.InEndOfFrame = false; }
			Engine.ProcessDestroys();
			PlayerPrefs.Flush();
			Engine.Compact();
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++) Step();
		}

		/// <summary>Runs frames until that many seconds of game time have passed (at least one frame).</summary>
		public static void Wait(float seconds)
		{
			double until = Time.s_Time + seconds;
			do Step(); while (Time.s_Time + Engine.Eps < until);
		}

		/// <summary>OnApplicationPause(paused) and OnApplicationFocus(!paused) to every active behaviour.</summary>
		public static void Pause(bool paused)
		{
			foreach (var mb in Engine.ActiveScripts()) Engine.SendMessageTo(mb, "OnApplicationPause", paused);
			foreach (var mb in Engine.ActiveScripts()) Engine.SendMessageTo(mb, "OnApplicationFocus", !paused);
		}

		/// <summary>OnApplicationQuit to every active behaviour, then PlayerPrefs are saved; QuitRequested becomes true.</summary>
		public static void Quit()
		{
			QuitRequested = true;
			foreach (var mb in Engine.ActiveScripts()) Engine.SendMessageTo(mb, "OnApplicationQuit", null);
			PlayerPrefs.Save();
		}
	}

	internal static class Engine
	{
		internal const double Eps = 1e-4;
		internal static readonly List<Object> All = new List<Object>();
		internal static readonly List<Behaviour> Behaviours = new List<Behaviour>();
		static readonly Dictionary<int, Object> s_ById = new Dictionary<int, Object>();
		internal static readonly List<Transform> Roots = new List<Transform>(), AssetRoots = new List<Transform>();
		internal static bool InEndOfFrame;
		static readonly List<Object> s_Pending = new List<Object>();
		static readonly List<(Object obj, double due)> s_Delayed = new List<(Object, double)>();
		static readonly object s_Lock = new object();

		// ---- registry ----
		internal static void Register(Object o)
		{
			lock (s_Lock)
			{
				All.Add(o);
				s_ById[o.m_InstanceID] = o;
				if (o is Behaviour b) Behaviours.Add(b);
			}
		}
		internal static void Unregister(Object o)
		{
			o.m_Destroyed = true;
			lock (s_Lock) s_ById.Remove(o.m_InstanceID);
		}
		internal static Object FindById(int id) { lock (s_Lock) return s_ById.TryGetValue(id, out var o) && o ? o : null; }

		internal static void Compact()
		{
			lock (s_Lock)
			{
				All.RemoveAll(o => o.m_Destroyed);
				Behaviours.RemoveAll(o => o.m_Destroyed);
			}
		}

		static Object[] Snapshot() { lock (s_Lock) return All.ToArray(); }

		internal static IEnumerable<Object> FindObjects(Type type, bool includeAll)
		{
			foreach (var o in Snapshot())
			{
				if (o.m_Destroyed || !type.IsInstanceOfType(o)) continue;
				if (!includeAll)
				{
					var go = o as GameObject ?? (o as Component)?.m_GameObject;
					if (go is not null && !go.LiveInScene) continue;
				}
				yield return o;
			}
		}

		internal static IEnumerable<MonoBehaviour> ActiveScripts()
		{
			Behaviour[] all;
			lock (s_Lock) all = Behaviours.ToArray();
			return all.OfType<MonoBehaviour>().Where(b => !b.m_Destroyed && b.m_Awakened && b.m_GameObject.LiveInScene);
		}

		// ---- messages ----
		static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> s_Methods = new ConcurrentDictionary<(Type, string, int), MethodInfo>();

		// The most derived instance method of that name (private ones included); argCount -1: any.
		internal static MethodInfo FindMethod(Type type, string name, int argCount) => s_Methods.GetOrAdd((type, name, argCount), k =>
		{
			for (var t = k.Item1; t is not null && t != typeof(Object); t = t.BaseType)
			{
				var ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == k.Item2 && !m.IsGenericMethodDefinition && (k.Item3 < 0 || m.GetParameters().Length == k.Item3))
					.OrderBy(m => m.GetParameters().Length).ToArray();
				if (ms.Length > 0) return ms[0];
			}
			return null;
		});

		internal static void Try(Action a)
		{
			try { a(); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
		}

		static void Call(Object target, MethodInfo m, object[] args)
		{
			try
			{
				var r = m.Invoke(target, args);
				if (r is IEnumerator e && target is MonoBehaviour mb && typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) mb.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
			catch (Exception e) { Debug.LogException(e, target); }
		}

		// A parameterless engine message (Awake, Start, Update, ...). Start may be a coroutine.
		internal static bool Message(Object target, string name)
		{
			var m = FindMethod(target.GetType(), name, 0);
			if (m is null) return false;
			Call(target, m, null);
			return true;
		}

		// SendMessage semantics: a method taking the value (or nothing).
		internal static bool SendMessageTo(MonoBehaviour target, string name, object value)
		{
			var m = (value is null ? FindMethod(target.GetType(), name, 0) : FindMethod(target.GetType(), name, 1)) ?? FindMethod(target.GetType(), name, -1);
			if (m is null) return false;
			var ps = m.GetParameters();
			if (ps.Length > 1) return false;
			if (ps.Length == 1 && value is not null && !ps[0].ParameterType.IsInstanceOfType(value)) return false;
			object[] args = ps.Length == 0 ? null : new[] { value ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			Call(target, m, args);
			return true;
		}

		// ---- lifecycle ----
		internal static void Refresh(Behaviour b)
		{
			if (b.m_Destroyed || b.m_GameObject is null) return;
			var go = b.m_GameObject;
			bool live = go.LiveInScene && !go.m_Destroying;
			if (live && !b.m_Awakened)
			{
				b.m_Awakened = true;
				Message(b, "Awake");
				if (b.m_Destroyed) return;
				live = go.LiveInScene && !go.m_Destroying;
			}
			bool want = live && b.m_Enabled && b.m_Awakened && !b.m_Destroying;
			if (want && !b.m_Live) { b.m_Live = true; Message(b, "OnEnable"); }
			else if (!want && b.m_Live) { b.m_Live = false; Message(b, "OnDisable"); }
			if (!live && b is MonoBehaviour mb && mb.m_Coroutines.Count > 0) mb.StopAllCoroutines();
		}

		internal static void RefreshTree(GameObject go)
		{
			foreach (var g in go.SelfAndDescendants(true).ToArray())
				foreach (var c in g.m_Components.ToArray())
					if (c is Behaviour b) Refresh(b);
		}

		internal static void RunStarts()
		{
			Behaviour[] all;
			lock (s_Lock) all = Behaviours.ToArray();
			foreach (var b in all)
				if (b.m_Live && !b.m_Started && !b.m_Destroyed)
				{
					b.m_Started = true;
					Message(b, "Start");
				}
		}

		internal static void Broadcast(string message)
		{
			Behaviour[] all;
			lock (s_Lock) all = Behaviours.ToArray();
			foreach (var b in all)
				if (b.m_Live && b.m_Started && !b.m_Destroyed) Message(b, message);
		}

		// ---- destruction ----
		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (t > 0f) s_Delayed.Add((obj, Time.s_Time + t));
			else if (!s_Pending.Contains(obj)) s_Pending.Add(obj);
		}

		internal static void ProcessDestroys()
		{
			foreach (var d in s_Delayed.ToArray())
				if (Time.s_Time + Eps >= d.due) { s_Delayed.Remove(d); DestroyNow(d.obj); }
			while (s_Pending.Count > 0)
			{
				var o = s_Pending[0];
				s_Pending.RemoveAt(0);
				DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (!Object.IsAlive(obj)) return;
			if (obj.m_Destroying)
			{
				// Destroyed again from an OnDestroy while its hierarchy goes: it leaves its parent at once,
				// so loops over the parent's children end.
				if (obj is GameObject g && g.m_Transform.m_Parent is not null) { g.m_Transform.m_Parent.m_Children.Remove(g.m_Transform); g.m_Transform.m_Parent = null; }
				return;
			}
			switch (obj)
			{
				case GameObject go: DestroyGameObject(go); break;
				case Transform _: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
				case Component c: DestroyComponent(c); break;
				default:
					obj.m_Destroying = true;
					if (obj is ScriptableObject so && so.m_Live) { so.m_Live = false; Message(so, "OnDisable"); }
					if (obj is ScriptableObject) Message(obj, "OnDestroy");
					Unregister(obj);
					break;
			}
		}

		static void Quiet(Behaviour b)
		{
			if (b.m_Live) { b.m_Live = false; Message(b, "OnDisable"); }
		}

		static void Finish(Component c)
		{
			if (c is MonoBehaviour mb) mb.StopAllCoroutines();
			Unregister(c);
		}

		static void DestroyComponent(Component c)
		{
			c.m_Destroying = true;
			if (c is Behaviour b)
			{
				Quiet(b);
				if (b.m_Awakened) Message(b, "OnDestroy");
			}
			c.m_GameObject.m_Components.Remove(c);
			Finish(c);
		}

		static void DestroyGameObject(GameObject go)
		{
			var gos = go.SelfAndDescendants(true).ToArray();
			foreach (var g in gos) g.m_Destroying = true;
			foreach (var g in gos)
				foreach (var c in g.m_Components.ToArray()) if (c is Behaviour b) Quiet(b);
			foreach (var g in gos)
				foreach (var c in g.m_Components.ToArray())
				{
					c.m_Destroying = true;
					if (c is Behaviour b && b.m_Awakened) Message(b, "OnDestroy");
				}
			var t = go.m_Transform;
			(t.m_Parent is not null ? t.m_Parent.m_Children : go.m_IsAsset ? AssetRoots : Roots).Remove(t);
			t.m_Parent = null;
			foreach (var g in gos)
			{
				foreach (var c in g.m_Components.ToArray()) Finish(c);
				Unregister(g);
			}
		}

		internal static void DestroyAll()
		{
			foreach (var r in Roots.ToArray()) DestroyNow(r.m_GameObject);
			foreach (var r in AssetRoots.ToArray()) DestroyNow(r.m_GameObject);
			foreach (var o in Snapshot()) DestroyNow(o);
			foreach (var o in Snapshot()) Unregister(o);
			lock (s_Lock) { All.Clear(); Behaviours.Clear(); s_ById.Clear(); }
			Roots.Clear(); AssetRoots.Clear();
			s_Pending.Clear(); s_Delayed.Clear();
			Coroutine.Running.Clear();
		}

		// ---- assemblies ----
		static bool IsFramework(string name) => name.StartsWith("System") || name.StartsWith("Microsoft") || name == "mscorlib"
			|| name == "netstandard" || name.StartsWith("xunit") || name.StartsWith("testhost") || name.StartsWith("NuGet");

		internal static IEnumerable<Assembly> GameAssemblies()
		{
			var stubs = typeof(Object).Assembly;
			var seen = new Dictionary<string, Assembly>();
			var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
			while (queue.Count > 0)
			{
				var a = queue.Dequeue();
				var n = a.GetName().Name;
				if (a.IsDynamic || IsFramework(n) || seen.ContainsKey(n)) continue;
				seen[n] = a;
				foreach (var r in a.GetReferencedAssemblies())
					if (!IsFramework(r.Name) && !seen.ContainsKey(r.Name))
						try { queue.Enqueue(Assembly.Load(r)); } catch { }
			}
			return seen.Values.Where(a => a == stubs || a.GetReferencedAssemblies().Any(r => r.Name == stubs.GetName().Name))
				.OrderBy(a => a.GetName().Name, StringComparer.Ordinal);
		}

		static Dictionary<string, List<Type>> s_Types;

		// A type by simple or full name ('.' or '+' for nested types) among the game's assemblies.
		internal static Type FindType(string name, Type baseType)
		{
			if (string.IsNullOrEmpty(name)) return null;
			for (int pass = 0; pass < 2; pass++)
			{
				if (s_Types == null || pass == 1)
				{
					s_Types = new Dictionary<string, List<Type>>();
					foreach (var t in GameAssemblies().SelectMany(TypesOf))
						foreach (var key in new[] { t.Name, t.FullName, t.FullName?.Replace('+', '.') }.Distinct())
							if (key != null) { if (!s_Types.TryGetValue(key, out var l)) s_Types[key] = l = new List<Type>(); l.Add(t); }
				}
				if (s_Types.TryGetValue(name, out var list))
				{
					var found = list.FirstOrDefault(x => x.FullName == name && baseType.IsAssignableFrom(x)) ?? list.FirstOrDefault(baseType.IsAssignableFrom);
					if (found != null) return found;
				}
			}
			return null;
		}

		internal static Type[] TypesOf(Assembly a)
		{
			try { return a.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
		}
	}
}
