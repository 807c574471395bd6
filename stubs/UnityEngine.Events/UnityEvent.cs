// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction): listener lists invoked in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		// Runtime listeners are not serialized: a clone of the owner starts with none.
		[NonSerialized] private List<Delegate> m_Listeners;
		private List<Delegate> listeners { get { return m_Listeners ?? (m_Listeners = new List<Delegate>()); } }

		protected void Add(Delegate call) { if (call != null) listeners.Add(call); }
		protected void Remove(Delegate call) { listeners.Remove(call); }
		public void RemoveAllListeners() { listeners.Clear(); }
		// A copy, so a listener may add or remove listeners while the event runs.
		protected Delegate[] Snapshot() { return listeners.ToArray(); }
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
	}

	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
	}
}
