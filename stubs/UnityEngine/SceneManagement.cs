// Stand-in for UnityEngine.SceneManagement (Unity scene manager). No scene files exist here: there is one
// running scene ("Main") holding every root object; an additive load adds an empty scene by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal int m_Handle;
		public string name => isLoaded ? SceneManager.s_Names[m_Handle - 1] : null;
		public bool isLoaded => m_Handle > 0 && m_Handle <= SceneManager.s_Names.Count;
		public GameObject[] GetRootGameObjects() =>
			m_Handle == 1 ? Engine.Roots.Select(t => t.gameObject).ToArray() : new GameObject[0];
	}

	public static class SceneManager
	{
		internal static readonly List<string> s_Names = new List<string> { "Main" };

		public static event Action<Scene, Scene> activeSceneChanged;

		internal static void Reset()
		{
			s_Names.Clear();
			s_Names.Add("Main");
			activeSceneChanged = null;
		}
		internal static void Add(string name) { if (!s_Names.Contains(name)) s_Names.Add(name); }

		public static int sceneCount => s_Names.Count;
		public static Scene GetActiveScene() => new Scene { m_Handle = 1 };
		public static Scene GetSceneAt(int index) => new Scene { m_Handle = index + 1 };
		public static Scene GetSceneByName(string name) => new Scene { m_Handle = s_Names.IndexOf(name) + 1 };
	}
}
