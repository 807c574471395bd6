// Stand-in for Unity's asset deserialization: reads the JSON form of the data set (Resources/<path>.json)
// and the JSON given to JsonUtility into objects. Plain fields follow Unity's rules (see JsonUtility.cs);
// a field of an engine-object type takes
//   {"$type":"T", "name":"n", ...fields}  a new object (T or the field's type): a ScriptableObject asset,
//                                          a prefab GameObject {"name","active","layer","tag","transform",
//                                          "components":[{"$type":..,"enabled":..,..}],"children":[..]}, ...
//   {"$ref":"path#name"}                   an object of another file (path) or of this one ("#name");
//                                          "#Obj/Component" a component on a named GameObject; a path with
//                                          no file gives Resources.Load's blank placeholder
//   {"instanceID":n} | "path"              a live object by id | Resources.Load(path)
// References are resolved once the whole file is read; then OnAfterDeserialize and the new
// ScriptableObjects' Awake/OnEnable run. JsonUtility.FromJsonOverwrite on a component: the GameObjects
// its JSON creates become children of that component's object (live with it, waking with it), and a
// "#name" not made by that JSON names a scene object (active or not).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
	internal sealed class AssetReader
	{
		// ---- files of the data set, loaded once ----
		static readonly Dictionary<string, AssetReader> s_Files = new Dictionary<string, AssetReader>();
		internal static void Reset() => s_Files.Clear();

		internal static string FilePath(string path)
		{
			var f = Path.Combine(EngineHost.ResourcesPath, path + ".json");
			return System.IO.File.Exists(f) ? f : null;
		}

		// The root object of Resources/<path>.json (read on first use); null when there is no such file.
		internal static AssetReader OfFile(string path, Type asked)
		{
			if (s_Files.TryGetValue(path, out var r) && (r.Root is null || r.Root)) return r;
			var file = FilePath(path);
			if (file == null) return null;
			r = new AssetReader(path);
			s_Files[path] = r;
			r.ReadFile(System.IO.File.ReadAllText(file), asked);
			return r;
		}

		readonly string m_Path;
		internal Object Root;
		bool m_Done;
		readonly Dictionary<string, Object> m_Names = new Dictionary<string, Object>();
		readonly List<(string reference, Type type, Action<Object> set)> m_Refs = new List<(string, Type, Action<Object>)>();
		readonly List<ISerializationCallbackReceiver> m_Receivers = new List<ISerializationCallbackReceiver>();
		readonly List<ScriptableObject> m_NewAssets = new List<ScriptableObject>();
		readonly List<GameObject> m_NewRoots = new List<GameObject>();
		Transform m_Owner;

		internal AssetReader(string path) { m_Path = path; }

		static JsonDocument Parse(string json) =>
			JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });

		void ReadFile(string json, Type asked)
		{
			using (var doc = Parse(json))
			{
				var e = doc.RootElement;
				Root = Create(e, asked, null);
			}
			Finish();
		}

		// JsonUtility.FromJson / FromJsonOverwrite.
		internal static object Overwrite(string json, object target, Type t)
		{
			var r = new AssetReader(null) { m_Owner = (target as Component)?.transform };
			using (var doc = Parse(json)) target = r.ReadInto(doc.RootElement, target, t);
			r.Finish();
			return target;
		}

		void Finish()
		{
			while (m_Refs.Count > 0)
			{
				var batch = m_Refs.ToArray();
				m_Refs.Clear();
				foreach (var (reference, type, set) in batch) set(Resolve(reference, type, true));
			}
			m_Done = true;
			foreach (var r in m_Receivers) Engine.Try(r.OnAfterDeserialize);
			foreach (var so in m_NewAssets) if (so) so.Wake();
			if (m_Owner is null) return;
			foreach (var go in m_NewRoots)
			{
				if (!go || go.m_Transform.m_Parent is not null) continue;
				go.m_Transform.SetParentRaw(m_Owner, false);
				foreach (var g in go.SelfAndDescendants(true)) g.m_IsAsset = false;
				Engine.RefreshTree(go);
			}
		}

		// ---- references ----
		internal static Object Coerce(Object o, Type t)
		{
			if (o is null || t.IsInstanceOfType(o)) return o;
			if (o is GameObject go && typeof(Component).IsAssignableFrom(t)) return go.GetComponent(t);
			if (o is Component c && t == typeof(GameObject)) return c.gameObject;
			return null;
		}

		Object Find(string name)
		{
			if (m_Names.TryGetValue(name, out var o)) return o;
			int slash = name.LastIndexOf('/');
			if (slash > 0 && m_Names.TryGetValue(name.Substring(0, slash), out o) && o is GameObject go)
				return go.GetComponent(name.Substring(slash + 1));
			return null;
		}

		// Resolves now if it can; otherwise (unless final) queues the assignment on the file being read.
		Object Resolve(string reference, Type type, bool final, Action<Object> set = null)
		{
			int hash = reference.IndexOf('#');
			string path = (hash < 0 ? reference : reference.Substring(0, hash)).Replace('\\', '/').Trim('/');
			string name = hash < 0 ? null : reference.Substring(hash + 1);
			AssetReader file = path.Length == 0 ? this : FilePath(path) != null ? OfFile(path, type) : null;
			if (file is null) return path.Length == 0 ? null : Resources.Load(path, type);
			Object o = name == null ? file.Root : file.Find(name);
			if (o is null && !final && set != null && !file.m_Done)
			{
				file.m_Refs.Add((name == null ? "" : "#" + name, type, set));
				return null;
			}
			if (o is null && file == this && m_Path == null && name != null) o = SceneFind(name);
			if (o is null) Debug.LogWarning("Unresolved reference '" + reference + "'" + (m_Path != null ? " in Resources/" + m_Path + ".json" : ""));
			return Coerce(o, type);
		}

		static Object SceneFind(string name)
		{
			var all = Engine.Roots.ToArray().SelectMany(r => r.m_GameObject.SelfAndDescendants(true)).ToList();
			var go = all.FirstOrDefault(g => g.name == name);
			if (go is not null) return go;
			int slash = name.LastIndexOf('/');
			if (slash <= 0) return null;
			go = all.FirstOrDefault(g => g.name == name.Substring(0, slash));
			return go?.GetComponent(name.Substring(slash + 1));
		}

		// ---- objects ----
		void Name(Object o, JsonElement e)
		{
			if (e.TryGetProperty("name", out var n) && n.ValueKind == JsonValueKind.String)
			{
				o.name = n.GetString();
				if (!m_Names.ContainsKey(o.name)) m_Names[o.name] = o;
			}
		}

		// A new engine object described inline (or a file's root); a component's new object is named after the field.
		Object Create(JsonElement e, Type declared, string fieldName)
		{
			Type t = declared;
			if (e.TryGetProperty("$type", out var tn))
			{
				t = Engine.FindType(tn.GetString(), typeof(Object));
				if (t is null) { Debug.LogWarning("Unknown $type '" + tn.GetString() + "'"); return null; }
			}
			else if (e.TryGetProperty("components", out _) || e.TryGetProperty("children", out _) || e.TryGetProperty("transform", out _))
				t = typeof(GameObject);
			if (t == typeof(Object)) t = typeof(GameObject);
			if (t.IsAbstract) { Debug.LogWarning("An object of abstract type " + t.Name + " needs a $type"); return null; }
			Object o;
			if (t == typeof(GameObject)) m_NewRoots.Add((GameObject)(o = ReadGameObject(e, null)));
			else if (typeof(Transform).IsAssignableFrom(t)) { var g = ReadGameObject(e, null); m_NewRoots.Add(g); o = g.transform; }
			else if (typeof(Component).IsAssignableFrom(t))
			{
				var go = EngineHost.NewPrefab(fieldName ?? t.Name);
				m_NewRoots.Add(go);
				Name(go, e);
				var c = go.GetComponent(t) ?? go.AddComponent(t);
				ReadComponent(e, c);
				o = c;
			}
			else if (typeof(ScriptableObject).IsAssignableFrom(t))
			{
				var so = ScriptableObject.CreateRaw(t);
				Name(so, e);
				ReadInto(e, so, t);
				m_NewAssets.Add(so);
				o = so;
			}
			else
			{
				o = (Object)SerializedData.New(t);
				Name(o, e);
				ReadInto(e, o, t);
			}
			return Coerce(o, declared);
		}

		void ReadComponent(JsonElement e, Component c)
		{
			if (c is Behaviour b && e.TryGetProperty("enabled", out var en)) b.m_Enabled = en.ValueKind != JsonValueKind.False;
			ReadInto(e, c, c.GetType());
		}

		static readonly string[] s_RectKeys = { "anchoredPosition", "sizeDelta", "anchorMin", "anchorMax", "pivot" };

		GameObject ReadGameObject(JsonElement e, Transform parent)
		{
			JsonElement tr = default;
			bool hasTr = e.TryGetProperty("transform", out tr) && tr.ValueKind == JsonValueKind.Object;
			bool rect = hasTr && ((tr.TryGetProperty("$type", out var tt) && tt.GetString() == "RectTransform") || s_RectKeys.Any(k => tr.TryGetProperty(k, out _)));
			var go = EngineHost.NewPrefab("GameObject", rect ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
			Name(go, e);
			if (e.TryGetProperty("active", out var a)) go.m_ActiveSelf = a.ValueKind != JsonValueKind.False;
			if (e.TryGetProperty("layer", out var l) && l.ValueKind == JsonValueKind.Number) go.layer = l.GetInt32();
			if (e.TryGetProperty("tag", out var tg) && tg.ValueKind == JsonValueKind.String) go.tag = tg.GetString();
			if (parent is not null) go.m_Transform.SetParentRaw(parent, false);
			if (hasTr) ReadTransform(tr, go.m_Transform);
			if (e.TryGetProperty("components", out var cs) && cs.ValueKind == JsonValueKind.Array)
			{
				var claimed = new HashSet<Component>();
				foreach (var ce in cs.EnumerateArray())
				{
					var t = ce.TryGetProperty("$type", out var n) ? Engine.FindType(n.GetString(), typeof(Component)) : null;
					if (t is null) { Debug.LogWarning("Component without a known $type in " + go.name); continue; }
					if (typeof(Transform).IsAssignableFrom(t)) { ReadTransform(ce, go.m_Transform); continue; }
					var c = go.m_Components.FirstOrDefault(x => x.GetType() == t && !claimed.Contains(x)) ?? go.AddComponent(t);
					if (c is null) continue;
					claimed.Add(c);
					ReadComponent(ce, c);
				}
			}
			if (e.TryGetProperty("children", out var ch) && ch.ValueKind == JsonValueKind.Array)
				foreach (var ce in ch.EnumerateArray()) ReadGameObject(ce, go.m_Transform);
			return go;
		}

		void ReadTransform(JsonElement e, Transform t)
		{
			T Get<T>(string key, T def) => e.TryGetProperty(key, out var v) ? (T)ReadValue(v, typeof(T), def, null, null) : def;
			t.m_LocalScale = Get("localScale", t.m_LocalScale);
			t.m_LocalRotation = Get("localRotation", t.m_LocalRotation);
			if (e.TryGetProperty("localEulerAngles", out _)) t.m_LocalRotation = Quaternion.Euler(Get("localEulerAngles", Vector3.zero));
			if (t is RectTransform rt)
			{
				rt.anchorMin = Get("anchorMin", rt.anchorMin);
				rt.anchorMax = Get("anchorMax", rt.anchorMax);
				rt.pivot = Get("pivot", rt.pivot);
				rt.sizeDelta = Get("sizeDelta", rt.sizeDelta);
				if (e.TryGetProperty("localPosition", out _)) rt.localPosition = Get("localPosition", Vector3.zero);
				rt.anchoredPosition = Get("anchoredPosition", rt.anchoredPosition);
			}
			else t.m_LocalPosition = Get("localPosition", t.m_LocalPosition);
		}

		// ---- fields ----
		internal object ReadInto(JsonElement e, object target, Type t)
		{
			if (e.ValueKind != JsonValueKind.Object) return target;
			foreach (var f in SerializedData.Fields(t))
			{
				if (!e.TryGetProperty(f.Name, out var p))
				{
					bool found = false;
					foreach (FormerlySerializedAsAttribute a in f.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false))
						if (e.TryGetProperty(a.oldName, out p)) { found = true; break; }
					if (!found) continue;
				}
				var field = f;
				var box = target;
				f.SetValue(target, ReadValue(p, f.FieldType, f.GetValue(target), o => field.SetValue(box, o), f.Name));
			}
			if (target is ISerializationCallbackReceiver r) m_Receivers.Add(r);
			return target;
		}

		object ReadValue(JsonElement e, Type ft, object existing, Action<Object> setLater, string fieldName)
		{
			var k = e.ValueKind;
			if (ft == typeof(string)) return k == JsonValueKind.String ? e.GetString() : k == JsonValueKind.Null ? null : e.GetRawText();
			if (ft == typeof(bool))
				return k == JsonValueKind.True || (k == JsonValueKind.Number && e.GetDouble() != 0) || (k == JsonValueKind.String && bool.TryParse(e.GetString(), out var b) && b);
			if (ft.IsEnum)
			{
				if (k == JsonValueKind.String) return Enum.Parse(ft, e.GetString(), true);
				return k == JsonValueKind.Number ? Enum.ToObject(ft, e.TryGetInt64(out var l) ? l : (long)e.GetDouble()) : existing;
			}
			if (ft.IsPrimitive)
			{
				if (k == JsonValueKind.String)
					return ft == typeof(char) ? (object)(e.GetString() + "\0")[0] : Convert.ChangeType(double.Parse(e.GetString(), CultureInfo.InvariantCulture), ft, CultureInfo.InvariantCulture);
				if (k != JsonValueKind.Number) return existing;
				if (ft == typeof(float) || ft == typeof(double)) return Convert.ChangeType(e.GetDouble(), ft, CultureInfo.InvariantCulture);
				if (ft == typeof(ulong)) return e.GetUInt64();
				return Convert.ChangeType(e.TryGetInt64(out var n) ? n : (long)Math.Round(e.GetDouble()), ft, CultureInfo.InvariantCulture);
			}
			if (typeof(Object).IsAssignableFrom(ft))
			{
				if (k == JsonValueKind.String) return Resources.Load(e.GetString(), ft);
				if (k != JsonValueKind.Object) return null;
				if (e.TryGetProperty("$ref", out var rf)) return Resolve(rf.GetString(), ft, false, setLater);
				if (e.TryGetProperty("instanceID", out var id) && id.TryGetInt32(out var i))
				{
					var o = Engine.FindById(i);
					return ft.IsInstanceOfType(o) ? o : null;
				}
				// An inline JSON object for an engine-object field builds a new object here, and a
				// "$ref" or a string path is looked up. Unity's JsonUtility reads such a field
				// only from its instanceID.
				return Create(e, ft, fieldName);
			}
			var et = SerializedData.ElementType(ft);
			if (et is not null)
			{
				if (k != JsonValueKind.Array) return existing;
				var elems = e.EnumerateArray().ToArray();
				IList dst = ft.IsArray ? Array.CreateInstance(et, elems.Length) : (IList)Activator.CreateInstance(ft);
				for (int j = 0; j < elems.Length; j++)
				{
					int idx = j;
					if (!ft.IsArray) dst.Add(et.IsValueType ? Activator.CreateInstance(et) : null);
					var v = ReadValue(elems[j], et, null, o => dst[idx] = o, fieldName);
					if (v != null || !et.IsValueType) dst[j] = v;
				}
				return dst;
			}
			if (k != JsonValueKind.Object) return existing;
			return ReadInto(e, existing ?? SerializedData.New(ft), ft);
		}
	}
}
