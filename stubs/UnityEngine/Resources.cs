// Stand-in for UnityEngine.Resources and TextAsset (Unity engine asset loading). Assets come from the
// data set folder (the output's Resources/, EngineHost.ResourcesPath): a ScriptableObject type is filled
// from <path>.json by JsonUtility, a TextAsset reads <path>.<any extension>; anything the data set lacks
// (art, prefabs) is a blank placeholder of the asked type. Loads of one path return the same asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public string text => Encoding.UTF8.GetString(m_Bytes);
		public byte[] bytes => m_Bytes;
		public override string ToString() => text;
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		internal static void Reset() { s_Cache.Clear(); AssetReader.Reset(); }

		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			path = path.Replace('\\', '/').Trim('/');
			string key = systemTypeInstance.FullName + ":" + path;
			if (s_Cache.TryGetValue(key, out var cached) && cached) return cached;
			var asset = Make(path, systemTypeInstance);
			if (asset is not null) { if (asset.name.Length == 0) asset.name = Path.GetFileName(path); s_Cache[key] = asset; }
			return asset;
		}

		static string FindFile(string path, params string[] extensions)
		{
			string full = Path.Combine(EngineHost.ResourcesPath, path);
			string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return null;
			return Directory.GetFiles(dir, name + ".*").OrderBy(f => f, StringComparer.Ordinal)
				.FirstOrDefault(f => extensions.Length == 0 || extensions.Contains(Path.GetExtension(f).ToLowerInvariant()));
		}

		static Object Make(string path, Type type)
		{
			if (type != typeof(TextAsset))
			{
				var asset = AssetReader.OfFile(path, type);
				if (asset != null) return AssetReader.Coerce(asset.Root, type);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) return ScriptableObject.CreateInstance(type);
			if (type == typeof(TextAsset) || type == typeof(Object))
			{
				var file = FindFile(path);
				if (file != null) return new TextAsset(File.ReadAllBytes(file));
				if (type == typeof(TextAsset)) return new TextAsset();
				return EngineHost.NewPrefab(Path.GetFileName(path));
			}
			if (type == typeof(GameObject)) return EngineHost.NewPrefab(Path.GetFileName(path));
			if (typeof(Component).IsAssignableFrom(type))
			{
				var go = EngineHost.NewPrefab(Path.GetFileName(path));
				return go.GetComponent(type) ?? go.AddComponent(type);
			}
			if (type.IsAbstract) return null;
			try { return (Object)SerializedData.New(type); }
			catch (Exception e) { Debug.LogWarning("Resources.Load: no placeholder for " + type + ": " + e.Message); return null; }
		}

		public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			path = (path ?? "").Replace('\\', '/').Trim('/');
			string dir = Path.Combine(EngineHost.ResourcesPath, path);
			if (!Directory.Exists(dir)) return new Object[0];
			bool so = typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance);
			return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
				.Where(f => !so || Path.GetExtension(f).ToLowerInvariant() == ".json")
				.Select(f => Path.GetRelativePath(EngineHost.ResourcesPath, f).Replace('\\', '/'))
				.Select(f => f.Substring(0, f.Length - Path.GetExtension(f).Length))
				.Distinct()
				.Select(p => Load(p, systemTypeInstance))
				.Where(o => o is not null)
				.ToArray();
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.FindObjects(typeof(T), true).Cast<T>().ToArray();
		public static Object[] FindObjectsOfTypeAll(Type type) => Engine.FindObjects(type, true).ToArray();

		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
		public static void UnloadAsset(Object assetToUnload) { }
	}
}
