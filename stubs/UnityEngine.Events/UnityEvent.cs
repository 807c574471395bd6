// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction): the persistent calls wired in the
// editor (read from the data set: target, method name, argument), then the runtime listeners, in order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// A call wired in the editor: the method of that name on the target object (a component or a
	// GameObject), with no parameter, the event's argument, or the one argument of its type set here.
	[Serializable]
	public class PersistentCall
	{
		public Object m_Target;
		public string m_MethodName;
		public Object m_ObjectArgument;
		public int m_IntArgument;
		public float m_FloatArgument;
		public string m_StringArgument;
		public bool m_BoolArgument;

		internal void Invoke(object[] eventArgs)
		{
			if (!m_Target || string.IsNullOrEmpty(m_MethodName)) return;
			foreach (var m in m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == m_MethodName))
			{
				var ps = m.GetParameters();
				if (ps.Length == 0) { m.Invoke(m_Target, null); return; }
				if (ps.Length != 1) continue;
				if (eventArgs.Length == 1 && (eventArgs[0] == null || ps[0].ParameterType.IsInstanceOfType(eventArgs[0]))) { m.Invoke(m_Target, eventArgs); return; }
				object arg = Argument(ps[0].ParameterType);
				if (arg != null) { m.Invoke(m_Target, new[] { arg }); return; }
			}
			Debug.LogError("Missing method " + m_Target.GetType().Name + "." + m_MethodName + " of a persistent call");
		}

		object Argument(Type t)
		{
			if (t == typeof(int)) return m_IntArgument;
			if (t == typeof(float)) return m_FloatArgument;
			if (t == typeof(string)) return m_StringArgument ?? "";
			if (t == typeof(bool)) return m_BoolArgument;
			if (typeof(Object).IsAssignableFrom(t) && (!m_ObjectArgument || t.IsInstanceOfType(m_ObjectArgument))) return m_ObjectArgument;
			return null;
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		// Runtime listeners are not serialized: a clone of the owner starts with none.
		[NonSerialized] private List<Delegate> m_Listeners;
		private List<Delegate> listeners { get { return m_Listeners ?? (m_Listeners = new List<Delegate>()); } }

		protected void Add(Delegate call) { if (call != null) listeners.Add(call); }
		protected void Remove(Delegate call) { listeners.Remove(call); }
		// The persistent calls stay, as in Unity.
		public void RemoveAllListeners() { listeners.Clear(); }
		// The persistent calls first, then a copy of the listeners, so a listener may add or remove
		// listeners while the event runs.
		protected Delegate[] Snapshot(params object[] args)
		{
			if (m_PersistentCalls != null)
				foreach (var call in m_PersistentCalls.ToArray()) call?.Invoke(args);
			return listeners.ToArray();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot(arg0)) a(arg0); }
	}
}
