// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine script base classes):
// component lookups forwarded to the GameObject, enabled with OnEnable/OnDisable, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject?.m_Transform;
		/// <summary>
		/// Unity's Component also exposes tag, SendMessage and TryGetComponent; this stub forwards
		/// only CompareTag and the lookups below to the GameObject.
		/// </summary>
		public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		/// <summary>
		/// Unity also has a GetComponent(string) overload that takes a type name, which this stub
		/// lacks.
		/// </summary>
		public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) => m_GameObject.GetComponentsInChildren(type, includeInactive);
		public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
		public T[] GetComponentsInParent<T>(bool includeInactive) => m_GameObject.GetComponentsInParent<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		[SerializeField] internal bool m_Enabled = true;
		internal bool m_Awakened, m_Started, m_Live;

		public bool enabled
		{
			get => m_Enabled;
			set { if (m_Enabled == value) return; m_Enabled = value; Engine.Refresh(this); }
		}
		public bool isActiveAndEnabled => m_Enabled && m_GameObject is not null && m_GameObject.ActiveChain;
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

		public static void print(object message) => Debug.Log(message);

		// ---- coroutines: run from the frame loop until done, stopped, or the object goes inactive ----
		public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = Engine.FindMethod(GetType(), methodName, value is null ? -1 : 1);
			if (m is null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			var args = m.GetParameters().Length == 0 ? null : new[] { value };
			return Coroutine.Start(this, (IEnumerator)m.Invoke(this, args), methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var c in m_Coroutines.ToArray()) if (ReferenceEquals(c.m_Root, routine)) c.Stop();
		}
		public void StopCoroutine(Coroutine routine)
		{
			if (routine is not null && ReferenceEquals(routine.m_Owner, this)) routine.Stop();
		}
		// Stops the coroutines started by that method name.
		public void StopCoroutine(string methodName)
		{
			foreach (var c in m_Coroutines.ToArray()) if (c.m_MethodName == methodName) c.Stop();
		}
		public void StopAllCoroutines()
		{
			foreach (var c in m_Coroutines.ToArray()) c.Stop();
		}
	}
}
