// Stand-in for Unity's coroutine types (Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame,
// WaitUntil/WaitWhile, CustomYieldInstruction, AsyncOperation) and the scheduler that resumes them
// from the frame loop (EngineHost.Step).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		double m_Until;
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public float waitTime { get; set; }
		public override bool keepWaiting
		{
			get
			{
				if (m_Until == 0) m_Until = Time.s_Unscaled + waitTime;
				if (Time.s_Unscaled + Engine.Eps < m_Until) return true;
				m_Until = 0;
				return false;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => !m_Predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => m_Predicate();
	}

	// Scene loads and other background work complete at once here.
	public class AsyncOperation : YieldInstruction
	{
		public virtual bool isDone => true;
		public virtual float progress => isDone ? 1f : 0f;
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
		public event Action<AsyncOperation> completed
		{
			add { if (isDone) value?.Invoke(this); else m_Completed += value; }
			remove { m_Completed -= value; }
		}
		Action<AsyncOperation> m_Completed;
		protected void InvokeCompletionEvent() { var c = m_Completed; m_Completed = null; c?.Invoke(this); }
	}

	public sealed class Coroutine : YieldInstruction
	{
		enum Wait { None, NextFrame, Seconds, EndOfFrame, Until, Coroutine }

		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal string m_MethodName;
		internal bool m_Done;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		readonly List<Coroutine> m_Waiters = new List<Coroutine>();
		Wait m_Wait;
		int m_Frame;
		double m_Until;
		Func<bool> m_Ready;

		internal static readonly List<Coroutine> Running = new List<Coroutine>();

		Coroutine() { }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine is null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
			if (!owner || !owner.m_GameObject.LiveInScene)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner?.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
			c.m_Stack.Push(routine);
			owner.m_Coroutines.Add(c);
			Running.Add(c);
			c.Advance();
			return c;
		}

		internal void Stop()
		{
			if (m_Done) return;
			m_Done = true;
			m_Owner.m_Coroutines.Remove(this);
			Running.Remove(this);
		}

		void Finish()
		{
			Stop();
			foreach (var w in m_Waiters.ToArray()) if (!w.m_Done) w.Advance();
			m_Waiters.Clear();
		}

		// Runs the routine until its next yield and records what it waits for.
		void Advance()
		{
			m_Wait = Wait.None;
			while (true)
			{
				if (m_Done) return;
				if (m_Stack.Count == 0 || !m_Owner) { Finish(); return; }
				var e = m_Stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex, m_Owner); Finish(); return; }
				if (m_Done) return;
				if (!more) { m_Stack.Pop(); continue; }
				object y = e.Current;
				m_Frame = Time.s_FrameCount;
				switch (y)
				{
					case null: m_Wait = Wait.NextFrame; return;
					case WaitForSeconds ws: m_Wait = Wait.Seconds; m_Until = Time.s_Time + ws.m_Seconds; return;
					case WaitForEndOfFrame _: m_Wait = Wait.EndOfFrame; m_Frame = Engine.InEndOfFrame ? Time.s_FrameCount + 1 : Time.s_FrameCount; return;
					case Coroutine co:
						if (co.m_Done) { m_Wait = Wait.NextFrame; return; }
						m_Wait = Wait.Coroutine; co.m_Waiters.Add(this); return;
					case IEnumerator nested: m_Stack.Push(nested); continue;
					case AsyncOperation op: m_Wait = Wait.Until; m_Ready = () => op.isDone; return;
					default:
						m_Ready = ReadyProbe(y);
						m_Wait = m_Ready is null ? Wait.NextFrame : Wait.Until;
						return;
				}
			}
		}

		// Any yielded object with an isDone or keepWaiting notion waits until done.
		static Func<bool> ReadyProbe(object y)
		{
			var t = y.GetType();
			var p = t.GetProperty("isDone", BindingFlags.Public | BindingFlags.Instance);
			if (p is not null && p.PropertyType == typeof(bool)) return () => (bool)p.GetValue(y);
			p = t.GetProperty("keepWaiting", BindingFlags.Public | BindingFlags.Instance);
			if (p is not null && p.PropertyType == typeof(bool)) return () => !(bool)p.GetValue(y);
			return null;
		}

		// Called by the frame loop after Update (endOfFrame false) and at the frame's end (true).
		internal static void ResumeAll(bool endOfFrame)
		{
			foreach (var c in Running.ToArray())
			{
				if (c.m_Done) continue;
				if (!c.m_Owner) { c.Stop(); continue; }
				bool go;
				if (endOfFrame) go = c.m_Wait == Wait.EndOfFrame && c.m_Frame <= Time.s_FrameCount;
				else
				{
					switch (c.m_Wait)
					{
						case Wait.NextFrame: go = c.m_Frame < Time.s_FrameCount; break;
						case Wait.Seconds: go = c.m_Frame < Time.s_FrameCount && Time.s_Time + Engine.Eps >= c.m_Until; break;
						case Wait.Until:
							try { go = c.m_Frame < Time.s_FrameCount && c.m_Ready(); }
							catch (Exception ex) { Debug.LogException(ex, c.m_Owner); c.Stop(); go = false; }
							break;
						default: go = false; break;
					}
				}
				if (go) c.Advance();
			}
		}
	}
}
