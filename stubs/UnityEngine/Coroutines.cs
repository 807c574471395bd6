// Stand-in for Unity's coroutine types (Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame,
// CustomYieldInstruction, AsyncOperation) and the scheduler that resumes them from the frame loop
// (EngineHost.Step).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	// Scene loads complete at once here: a coroutine yielding one goes on next frame.
	public class AsyncOperation : YieldInstruction
	{
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
	}

	public sealed class Coroutine : YieldInstruction
	{
		enum Wait { None, NextFrame, Seconds, EndOfFrame, Coroutine }

		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal string m_MethodName;
		internal bool m_Done;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		readonly List<Coroutine> m_Waiters = new List<Coroutine>();
		Wait m_Wait;
		int m_Frame;
		double m_Until;

		internal static readonly List<Coroutine> Running = new List<Coroutine>();

		Coroutine() { }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine is null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
			if (!owner || !owner.m_GameObject.LiveInScene)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner?.name + "' is " + (owner ? "inactive!" : "destroyed!"));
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
				// Unity resumes coroutines in the order they last yielded (its delayed-call queue), not the order they started.
				if (Running.Remove(this)) Running.Add(this);
				m_Frame = Time.s_FrameCount;
				switch (y)
				{
					case null: m_Wait = Wait.NextFrame; return;
					case WaitForSeconds ws: m_Wait = Wait.Seconds; m_Until = Time.s_Time + ws.m_Seconds; return;
					case WaitForEndOfFrame _: m_Wait = Wait.EndOfFrame; m_Frame = Engine.InEndOfFrame ? Time.s_FrameCount + 1 : Time.s_FrameCount; return;
					case Coroutine co:
						if (co.m_Done) { m_Wait = Wait.NextFrame; return; }
						m_Wait = Wait.Coroutine; co.m_Waiters.Add(this); return;
					// A nested routine (also a CustomYieldInstruction such as WWW, waiting while keepWaiting) runs in place.
					case IEnumerator nested: m_Stack.Push(nested); continue;
					default: m_Wait = Wait.NextFrame; return;
				}
			}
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
						default: go = false; break;
					}
				}
				if (go) c.Advance();
			}
		}
	}
}
