// Stand-in for Unity's animation types (Animator, AnimatorStateInfo, AnimatorControllerParameter,
// RuntimeAnimatorController, legacy Animation, AnimationState, AnimationClip, AnimationEvent).
// Nothing is sampled: an Animator holds its parameters and the current state. A state its controller
// lists runs for that state's length in game time, and its events are sent (SendMessage to the
// animator's object) once the state's time reaches theirs, as a clip's events are; a state the
// controller lacks, or any state without a controller, completes at once. An Animation state runs for
// its clip's length in game time and sends the clip's events the same way.
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

	public class AnimatorControllerParameter
	{
		public string name;
		public AnimatorControllerParameterType type;
		public int nameHash { get { return Animator.StringToHash(name); } }
	}

	// A clip's event: the method sent to the animated object when the clip's time reaches time.
	[System.Serializable]
	public class AnimationEvent
	{
		public string functionName;
		public float time;
	}

	// The controller's states, as the data set lists them: each with its length and events.
	public class RuntimeAnimatorController : Object
	{
		[System.Serializable]
		public class State
		{
			public string name;
			public float length;
			public AnimationEvent[] events = new AnimationEvent[0];
		}

		public State[] states = new State[0];

		internal State Find(int hash)
		{
			foreach (var st in states) if (st != null && Animator.StringToHash(st.name) == hash) return st;
			return null;
		}
	}

	internal static class AnimationEvents
	{
		// Sends the events whose time lies in (from, to], or [from, to] for a state just begun.
		internal static void Send(GameObject go, AnimationEvent[] events, float from, float to, bool begun)
		{
			if (events == null || go == null) return;
			foreach (var e in events)
				if (e != null && !string.IsNullOrEmpty(e.functionName) && e.time <= to && (e.time > from || begun && e.time >= from))
					go.SendMessage(e.functionName, SendMessageOptions.DontRequireReceiver);
		}
	}

	public struct AnimatorStateInfo
	{
		internal int m_Name;
		internal float m_NormalizedTime, m_Length;

		public int shortNameHash { get { return m_Name; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
		public float length { get { return m_Length; } }
		// A state plays once and stays at its end (see Animator.Update).
		public bool loop { get { return false; } }
	}

	public class Animator : Behaviour
	{
		private static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
		private static readonly uint[] s_Crc = MakeCrcTable();

		private static uint[] MakeCrcTable()
		{
			var table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				table[i] = c;
			}
			return table;
		}

		// A stable hash of the name (CRC-32 of its UTF-8 bytes); the name is remembered for the parameter list.
		public static int StringToHash(string name)
		{
			if (name == null) name = string.Empty;
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name)) crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
			int hash = (int)(crc ^ 0xFFFFFFFFu);
			lock (s_Names) s_Names[hash] = name;
			return hash;
		}

		private static string NameOf(int hash)
		{
			string name;
			lock (s_Names) return s_Names.TryGetValue(hash, out name) ? name : hash.ToString();
		}

		private class Param { public AnimatorControllerParameterType type; public float f; public int i; public bool b; }

		private readonly Dictionary<int, Param> m_Params = new Dictionary<int, Param>();
		private readonly HashSet<int> m_VisitedStates = new HashSet<int>();
		private int m_State;
		// The time in the current state, and whether it has been stepped since it began.
		private float m_StateTime;
		private bool m_Stepped;

		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;

		public bool isInitialized { get { return runtimeAnimatorController != null; } }
		public int layerCount { get { return 1; } }

		public AnimatorControllerParameter[] parameters
		{
			get
			{
				var list = new List<AnimatorControllerParameter>();
				foreach (var p in m_Params)
					list.Add(new AnimatorControllerParameter { name = NameOf(p.Key), type = p.Value.type });
				return list.ToArray();
			}
		}

		private Param Get(int id, AnimatorControllerParameterType type)
		{
			Param p;
			if (!m_Params.TryGetValue(id, out p)) m_Params[id] = p = new Param { type = type };
			return p;
		}

		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { Get(id, AnimatorControllerParameterType.Trigger).b = true; }
		public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
		public void ResetTrigger(int id) { Get(id, AnimatorControllerParameterType.Trigger).b = false; }
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value) { Get(id, AnimatorControllerParameterType.Bool).b = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { Param p; return m_Params.TryGetValue(id, out p) && p.b; }
		public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
		public void SetInteger(int id, int value) { Get(id, AnimatorControllerParameterType.Int).i = value; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { Param p; return m_Params.TryGetValue(id, out p) ? p.i : 0; }
		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value) { Get(id, AnimatorControllerParameterType.Float).f = value; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { Param p; return m_Params.TryGetValue(id, out p) ? p.f : 0f; }

		// The state begins from its start; one the controller does not list is finished at once.
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			m_State = stateNameHash;
			m_VisitedStates.Add(stateNameHash);
			m_StateTime = 0f;
			m_Stepped = false;
		}

		private RuntimeAnimatorController.State Current
		{
			get { return runtimeAnimatorController != null ? runtimeAnimatorController.Find(m_State) : null; }
		}

		public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateName, layer); }
		public void CrossFade(int stateNameHash, float transitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateNameHash, layer); }

		// A state is known once the animator has been in it (there is no controller graph to ask).
		public bool HasState(int layerIndex, int stateID) { return layerIndex == 0 && m_VisitedStates.Contains(stateID); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			var state = Current;
			if (state == null || state.length <= 0f) return new AnimatorStateInfo { m_Name = m_State, m_NormalizedTime = 1f, m_Length = 0f };
			return new AnimatorStateInfo { m_Name = m_State, m_NormalizedTime = m_StateTime / state.length, m_Length = state.length };
		}

		// Steps the current state by deltaTime: the events it passes are sent. Parameter changes already
		// took effect when made.
		public void Update(float deltaTime)
		{
			var state = Current;
			if (state == null) return;
			float from = m_StateTime;
			bool begun = !m_Stepped;
			m_Stepped = true;
			m_StateTime = Mathf.Min(state.length, m_StateTime + deltaTime * speed);
			if (m_StateTime > from || begun) AnimationEvents.Send(gameObject, state.events, from, m_StateTime, begun);
		}

		// The engine steps an enabled animator once a frame.
		private void Update() { Update(Time.deltaTime); }

		// Back to the entry state with every parameter at its default.
		public void Rebind()
		{
			m_State = 0;
			m_StateTime = 0f;
			foreach (var p in m_Params.Values) { p.f = 0f; p.i = 0; p.b = false; }
		}
	}

	public class AnimationClip : Object
	{
		public float length;
		public AnimationEvent[] events = new AnimationEvent[0];
	}

	// A state plays its clip once in game time; time is read lazily, and the events it passes wait for
	// the Animation's next frame to be sent.
	public class AnimationState
	{
		private float m_Time, m_Stamp;
		private bool m_Enabled;
		internal readonly List<string> m_Passed = new List<string>();

		public string name;
		public AnimationClip clip;
		public float speed = 1f;

		public float length { get { return clip != null ? clip.length : 0f; } }

		internal void Advance()
		{
			float now = Time.time;
			if (m_Enabled)
			{
				float from = m_Time;
				m_Time += (now - m_Stamp) * speed;
				if (clip != null && clip.events != null && speed > 0f)
					foreach (var e in clip.events)
						if (e != null && e.time <= Mathf.Min(m_Time, length) && (e.time > from || from == 0f && e.time == 0f && m_Time > 0f))
							m_Passed.Add(e.functionName);
				// At its end the clip stops and rewinds.
				if (speed != 0f && (m_Time >= length || m_Time < 0f)) { m_Enabled = false; m_Time = 0f; }
			}
			m_Stamp = now;
		}

		public bool enabled
		{
			get { Advance(); return m_Enabled; }
			// A state stopped drops the events it passed and has not yet sent.
			set { Advance(); m_Enabled = value; if (!value) m_Passed.Clear(); }
		}

		public float time
		{
			get { Advance(); return m_Time; }
			set { Advance(); m_Time = value; }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 1f; }
			set { time = value * length; }
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		private readonly List<AnimationState> m_States = new List<AnimationState>();

		public AnimationClip clip;
		public bool playAutomatically = true;
		// The clips the data set gives it, each a state of its name.
		[SerializeField] private AnimationClip[] m_Animations = new AnimationClip[0];

		public AnimationState this[string name]
		{
			get
			{
				foreach (var s in m_States) if (s.name == name) return s;
				if (m_Animations != null)
					foreach (var c in m_Animations)
						if (c != null && c.name == name) { var state = new AnimationState { name = name, clip = c }; m_States.Add(state); return state; }
				return null;
			}
		}

		// Sends the events the playing states have passed since the last frame.
		private void Update()
		{
			foreach (var s in m_States.ToArray())
			{
				s.Advance();
				var passed = s.m_Passed.ToArray();
				s.m_Passed.Clear();
				foreach (var name in passed)
					if (!string.IsNullOrEmpty(name)) gameObject.SendMessage(name, SendMessageOptions.DontRequireReceiver);
			}
		}

		public IEnumerator GetEnumerator() { return m_States.GetEnumerator(); }

		public void AddClip(AnimationClip clip, string newName)
		{
			var state = this[newName];
			if (state == null) m_States.Add(state = new AnimationState { name = newName });
			state.clip = clip;
		}

		public bool Play() { return clip != null && Play(clip.name); }

		// Stops the others; a state already playing goes on without rewinding. No clip: nothing plays.
		public bool Play(string animation)
		{
			if (this[animation] == null && clip != null && clip.name == animation) AddClip(clip, animation);
			var state = this[animation];
			if (state == null) return false;
			foreach (var s in m_States) if (s != state) s.enabled = false;
			if (!state.enabled) { state.time = 0f; state.enabled = state.length > 0f; }
			return true;
		}

		public void CrossFade(string animation, float fadeLength = 0.3f) { Play(animation); }

		public void Stop() { foreach (var s in m_States) { s.enabled = false; s.time = 0f; } }

		public bool IsPlaying(string name)
		{
			var s = this[name];
			return s != null && s.enabled;
		}

		public bool isPlaying
		{
			get
			{
				foreach (var s in m_States) if (s.enabled) return true;
				return false;
			}
		}
	}
}
