// Stand-in for UnityEngine.SceneManagement (Unity scene manager). No scene files exist here: there is one
// running scene holding every root object; loading a scene by name only records it and raises the events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene : IEquatable<Scene>
	{
		internal int m_Handle;
		public int handle => m_Handle;
		public string name => IsValid() ? SceneManager.s_Names[m_Handle - 1] : null;
		public string path => IsValid() ? "Assets/" + name + ".unity" : null;
		public int buildIndex => IsValid() ? m_Handle - 1 : -1;
		public bool isLoaded => IsValid();
		public bool isDirty => false;
		public int rootCount => GetRootGameObjects().Length;
		public bool IsValid() => m_Handle > 0 && m_Handle <= SceneManager.s_Names.Count;
		public GameObject[] GetRootGameObjects() =>
			m_Handle == 1 ? Engine.Roots.Select(t => t.gameObject).ToArray() : new GameObject[0];
		public bool Equals(Scene o) => m_Handle == o.m_Handle;
		public override bool Equals(object o) => o is Scene s && Equals(s);
		public override int GetHashCode() => m_Handle;
		public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
		public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
	}

	public static class SceneManager
	{
		internal static readonly List<string> s_Names = new List<string> { "Main" };

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		internal static void Reset()
		{
			s_Names.Clear();
			s_Names.Add("Main");
			sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
		}

		public static int sceneCount => s_Names.Count;
		public static int sceneCountInBuildSettings => s_Names.Count;
		public static Scene GetActiveScene() => new Scene { m_Handle = 1 };
		public static Scene GetSceneAt(int index) => new Scene { m_Handle = index + 1 };
		public static Scene GetSceneByName(string name) => new Scene { m_Handle = s_Names.IndexOf(name) + 1 };
		public static Scene GetSceneByBuildIndex(int buildIndex) => GetSceneAt(buildIndex);
		public static bool SetActiveScene(Scene scene) => scene.IsValid();

		static string NameOf(int index) => index >= 0 && index < s_Names.Count ? s_Names[index] : "Scene" + index;
		public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);
		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (!s_Names.Contains(sceneName)) s_Names.Add(sceneName);
			sceneLoaded?.Invoke(GetSceneByName(sceneName), mode);
		}
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			LoadScene(sceneName, mode);
			return new AsyncOperation();
		}
		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			var s = GetSceneByName(sceneName);
			if (s.IsValid() && s.m_Handle > 1) { s_Names.RemoveAt(s.m_Handle - 1); sceneUnloaded?.Invoke(s); }
			return new AsyncOperation();
		}
	}
}
