// Stand-in for UnityEngine.Application (Unity engine application info) and its enums. The data folder is
// EngineHost's; platform is EngineHost.Platform (the setting GAME_PLATFORM) and language the setting GAME_LANGUAGE
// (enum names; else LinuxPlayer / English); the build facts are fixed; Quit is recorded for the host (EngineHost.QuitRequested)
// and OpenURL only prints (nothing is opened).
using System;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, tvOS = 31 }

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public enum SystemLanguage
	{
		Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
		Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
		Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25,
		Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33,
		Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40,
		ChineseTraditional = 41, Unknown = 42
	}

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public enum ApplicationInstallMode { Unknown = 0, Store = 1, DeveloperBuild = 2, Adhoc = 3, Enterprise = 4, Editor = 5 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;
		[ThreadStatic] static bool s_InLog;
		// A handler's own logging is not sent round again, and its faults do not reach the logging code.
		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			if (s_InLog) return;
			s_InLog = true;
			try { logMessageReceived?.Invoke(condition, stackTrace, type); }
			catch (Exception e) { Console.Out.WriteLine("Exception in a log handler: " + e); }
			finally { s_InLog = false; }
		}
		internal static void ResetEvents() { logMessageReceived = null; }

		public static string persistentDataPath => EngineHost.DataPath;
		public static string version => "1.0";
		public static string identifier => "com.example.islandresort";
		public static string productName => "Island Resort";
		public static string unityVersion => "2017.4.40f1";
		public static string buildGUID => "00000000000000000000000000000000";
		public static string installerName => null;
		public static ApplicationInstallMode installMode => ApplicationInstallMode.Unknown;
		public static RuntimePlatform platform => EngineHost.Platform;
		public static bool isPlaying => true;
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
		public static SystemLanguage systemLanguage { get; } = Setting("GAME_LANGUAGE", SystemLanguage.English);
		static T Setting<T>(string name, T fallback) where T : struct =>
			Enum.TryParse(Environment.GetEnvironmentVariable(name), true, out T v) ? v : fallback;
		public static string[] GetBuildTags() => new string[0];

		public static void Quit() { EngineHost.QuitRequested = true; }
		public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }

		// Scenes are not rebuilt: an additive level load only names a new (empty) scene and completes at once.
		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			SceneManagement.SceneManager.Add(name);
			return new AsyncOperation();
		}
	}
}
