// Stand-in for UnityEngine.ScriptableObject (Unity engine data asset): CreateInstance runs Awake and
// OnEnable as the engine does; Destroy runs OnDisable and OnDestroy.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		internal bool m_Live;

		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = CreateRaw(type);
			so?.Wake();
			return so;
		}

		internal static ScriptableObject CreateRaw(Type type)
		{
			if (type is null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
			{
				Debug.LogError("Instance of " + type + " couldn't be created because it is not a creatable ScriptableObject type.");
				return null;
			}
			return (ScriptableObject)Activator.CreateInstance(type, true);
		}

		internal void Wake()
		{
			Engine.Message(this, "Awake");
			if (m_Destroyed) return;
			m_Live = true;
			Engine.Message(this, "OnEnable");
		}
	}
}
