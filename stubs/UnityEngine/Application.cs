// Stand-in for UnityEngine.Application (Unity engine application info) and its enums. The data folder,
// platform, language, reachability and build facts come from EngineHost settings; Quit and OpenURL are
// recorded for the host (nothing is opened).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
		WindowsEditor = 7, IPhonePlayer = 8, XBOX360 = 10, PS3 = 9, Android = 11, NaCl = 12, FlashPlayer = 15,
		LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20,
		TizenPlayer = 23, PSP2 = 24, PS4 = 25, PSM = 26, XboxOne = 27, SamsungTVPlayer = 28, WiiU = 30, tvOS = 31, Switch = 32
	}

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
		public static event LogCallback logMessageReceivedThreaded;
		[ThreadStatic] static bool s_InLog;
		// A handler's own logging is not sent round again, and its faults do not reach the logging code.
		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			if (s_InLog) return;
			s_InLog = true;
			try
			{
				logMessageReceived?.Invoke(condition, stackTrace, type);
				logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
			}
			catch (Exception e) { Console.Out.WriteLine("Exception in a log handler: " + e); }
			finally { s_InLog = false; }
		}
		internal static void ResetEvents() { logMessageReceived = null; logMessageReceivedThreaded = null; }

		public static string persistentDataPath => EngineHost.DataPath;
		public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
		public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
		public static string temporaryCachePath
		{
			get { var p = Path.Combine(EngineHost.DataPath, "Cache"); Directory.CreateDirectory(p); return p; }
		}

		public static string version => EngineHost.Version;
		public static string identifier => EngineHost.Identifier;
		[Obsolete("bundleIdentifier is deprecated. Please use identifier instead.")]
		public static string bundleIdentifier => EngineHost.Identifier;
		public static string productName => EngineHost.ProductName;
		public static string companyName => EngineHost.CompanyName;
		public static string unityVersion => "2017.4.40f1";
		public static string buildGUID => "00000000000000000000000000000000";
		public static string installerName => null;
		public static ApplicationInstallMode installMode => ApplicationInstallMode.Unknown;
		public static string cloudProjectId => "";
		public static string absoluteURL => "";

		public static RuntimePlatform platform => EngineHost.Platform;
		public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
		public static bool isConsolePlatform => false;
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static bool isFocused => !EngineHost.Paused;
		public static bool isBatchMode => true;
		public static NetworkReachability internetReachability => EngineHost.Reachability;
		public static SystemLanguage systemLanguage => EngineHost.Language;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }

		public static string[] GetBuildTags() => EngineHost.BuildTags.ToArray();
		public static void SetBuildTags(string[] buildTags) { EngineHost.BuildTags.Clear(); EngineHost.BuildTags.AddRange(buildTags); }

		public static void Quit() { EngineHost.QuitRequested = true; }
		public static void OpenURL(string url)
		{
			EngineHost.OpenedUrls.Add(url);
			Console.WriteLine("OpenURL: " + url);
		}

		// Scenes are not rebuilt: a level load only raises SceneManager.sceneLoaded and completes at once.
		public static int loadedLevel => SceneManagement.SceneManager.GetActiveScene().buildIndex;
		public static string loadedLevelName => SceneManagement.SceneManager.GetActiveScene().name;
		public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);
		public static void LoadLevel(string name) => SceneManagement.SceneManager.LoadScene(name);
		public static void LoadLevelAdditive(int index) => SceneManagement.SceneManager.LoadScene(index, SceneManagement.LoadSceneMode.Additive);
		public static void LoadLevelAdditive(string name) => SceneManagement.SceneManager.LoadScene(name, SceneManagement.LoadSceneMode.Additive);
		public static AsyncOperation LoadLevelAsync(int index) => SceneManagement.SceneManager.LoadSceneAsync(index);
		public static AsyncOperation LoadLevelAsync(string name) => SceneManagement.SceneManager.LoadSceneAsync(name);
		public static AsyncOperation LoadLevelAdditiveAsync(int index) => SceneManagement.SceneManager.LoadSceneAsync(index, SceneManagement.LoadSceneMode.Additive);
		public static AsyncOperation LoadLevelAdditiveAsync(string name) => SceneManagement.SceneManager.LoadSceneAsync(name, SceneManagement.LoadSceneMode.Additive);
		public static bool CanStreamedLevelBeLoaded(string levelName) => true;
		public static bool CanStreamedLevelBeLoaded(int levelIndex) => true;
	}
}
