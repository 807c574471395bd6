// Stand-in for UnityEngine.PlayerPrefs (Unity key/value preferences), kept in the file
// PlayerPrefs.json under Application.persistentDataPath: loaded on first use, written at the end of
// every frame that changed it, on Save() and on quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> Int { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, string> String { get; set; } = new Dictionary<string, string>();
		}

		static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions { WriteIndented = true };
		static Store s_Store;
		static string s_Path;
		static bool s_Dirty;

		static string FilePath => Path.Combine(EngineHost.DataPath, "PlayerPrefs.json");

		static Store Data
		{
			get
			{
				if (s_Store is not null && s_Path == FilePath) return s_Store;
				s_Path = FilePath;
				s_Dirty = false;
				s_Store = null;
				try { if (File.Exists(s_Path)) s_Store = JsonSerializer.Deserialize<Store>(File.ReadAllText(s_Path), s_Options); }
				catch (Exception e) { Debug.LogWarning("PlayerPrefs: unreadable " + s_Path + ": " + e.Message); }
				if (s_Store == null) s_Store = new Store();
				return s_Store;
			}
		}

		static void Remove(string key) { var d = Data; d.Int.Remove(key); d.String.Remove(key); }
		static void Changed() { s_Dirty = true; }

		public static void SetInt(string key, int value) { Remove(key); Data.Int[key] = value; Changed(); }
		public static void SetString(string key, string value) { Remove(key); Data.String[key] = value ?? ""; Changed(); }

		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) => Data.Int.TryGetValue(key, out var v) ? v : defaultValue;
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => Data.String.TryGetValue(key, out var v) ? v : defaultValue;

		public static bool HasKey(string key) { var d = Data; return d.Int.ContainsKey(key) || d.String.ContainsKey(key); }
		public static void DeleteKey(string key) { if (HasKey(key)) { Remove(key); Changed(); } }
		public static void DeleteAll() { s_Store = new Store(); s_Path = FilePath; Changed(); }

		public static void Save()
		{
			if (s_Store is null) return;
			Directory.CreateDirectory(Path.GetDirectoryName(s_Path));
			var tmp = s_Path + ".tmp";
			File.WriteAllText(tmp, JsonSerializer.Serialize(s_Store, s_Options));
			File.Move(tmp, s_Path, true);
			s_Dirty = false;
		}

		internal static void Flush() { if (s_Dirty) Save(); }
		internal static void Reset() { s_Store = null; s_Path = null; s_Dirty = false; }
	}
}
