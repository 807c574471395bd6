// Stand-in for UnityEngine.Resources and TextAsset (Unity engine asset loading). Assets come from the
// data set folder (the output's Resources/, EngineHost.ResourcesPath): <path>.json is read as
// AssetReader.cs describes, a TextAsset is the text of <path>.<any extension>; anything the data set
// lacks (art, prefabs) is a blank placeholder of the asked type. Loads of one path return the same asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset() : this("") { }
		public TextAsset(string text) { this.text = text ?? ""; }
		public string text { get; }
		public override string ToString() => text;
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		internal static void Reset() { s_Cache.Clear(); AssetReader.Reset(); }

		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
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

		static Object Make(string path, Type type)
		{
			if (type == typeof(TextAsset))
			{
				string full = Path.Combine(EngineHost.ResourcesPath, path);
				string dir = Path.GetDirectoryName(full);
				string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault() : null;
				return new TextAsset(file != null ? File.ReadAllText(file) : "");
			}
			var asset = AssetReader.OfFile(path, type);
			if (asset != null) return AssetReader.Coerce(asset.Root, type);
			if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) return ScriptableObject.CreateInstance(type);
			if (type == typeof(GameObject) || type == typeof(Object)) return EngineHost.NewPrefab(Path.GetFileName(path));
			if (typeof(Component).IsAssignableFrom(type))
			{
				var go = EngineHost.NewPrefab(Path.GetFileName(path));
				return go.GetComponent(type) ?? go.AddComponent(type);
			}
			if (type.IsAbstract) return null;
			try { return (Object)SerializedData.New(type); }
			catch (Exception e) { Debug.LogWarning("Resources.Load: no placeholder for " + type + ": " + e.Message); return null; }
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.FindObjects(typeof(T), true).Cast<T>().ToArray();
	}
}
