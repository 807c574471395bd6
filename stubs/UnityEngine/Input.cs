// Stand-in for UnityEngine.Input, Touch, TouchPhase and KeyCode (Unity engine input): a state holder
// that the host or a test drives (SetMouse, SetTouches, SetKey, SetAxis). Changes are sampled once
// per frame, as Unity does: a press made between frames reads as "Down" for the whole next frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	public static class Input
	{
		// pending state, set by the host at any time
		static Vector3 s_PendingMouse;
		static readonly bool[] s_PendingButtons = new bool[3];
		static readonly HashSet<KeyCode> s_PendingKeys = new HashSet<KeyCode>();
		static Touch[] s_PendingTouches = new Touch[0];
		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

		// state sampled for the current frame
		static int s_SampledFrame = -1;
		static Vector3 s_Mouse;
		static readonly bool[] s_Buttons = new bool[3], s_ButtonsDown = new bool[3], s_ButtonsUp = new bool[3];
		static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>(), s_KeysDown = new HashSet<KeyCode>(), s_KeysUp = new HashSet<KeyCode>();
		static Touch[] s_Touches = new Touch[0];

		public static bool multiTouchEnabled { get; set; } = true;
		public static bool simulateMouseWithTouches { get; set; } = true;
		public static bool touchSupported => true;
		public static bool mousePresent => true;

		// ---- host side ----
		public static void SetMouse(Vector3 position, bool down) => SetMouse(position, 0, down);
		public static void SetMouse(Vector3 position, int button, bool down)
		{
			s_PendingMouse = position;
			s_PendingButtons[button] = down;
		}
		public static void SetMousePosition(Vector3 position) { s_PendingMouse = position; }
		public static void SetTouches(params Touch[] touches) { s_PendingTouches = touches ?? new Touch[0]; }
		public static void SetKey(KeyCode key, bool down)
		{
			if (down) s_PendingKeys.Add(key); else s_PendingKeys.Remove(key);
		}
		public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }
		// forget all input (a test starting afresh)
		public static void ResetInputAxes()
		{
			for (int i = 0; i < 3; i++) s_PendingButtons[i] = false;
			s_PendingKeys.Clear();
			s_PendingTouches = new Touch[0];
			s_Axes.Clear();
			s_SampledFrame = -1;
			Sample();
		}

		static void Sample()
		{
			if (s_SampledFrame == Time.frameCount) return;
			s_SampledFrame = Time.frameCount;
			s_Mouse = s_PendingMouse;
			for (int i = 0; i < 3; i++)
			{
				s_ButtonsDown[i] = s_PendingButtons[i] && !s_Buttons[i];
				s_ButtonsUp[i] = !s_PendingButtons[i] && s_Buttons[i];
				s_Buttons[i] = s_PendingButtons[i];
			}
			s_KeysDown.Clear();
			s_KeysUp.Clear();
			foreach (KeyCode k in s_PendingKeys) if (!s_Keys.Contains(k)) s_KeysDown.Add(k);
			foreach (KeyCode k in s_Keys) if (!s_PendingKeys.Contains(k)) s_KeysUp.Add(k);
			s_Keys.Clear();
			s_Keys.UnionWith(s_PendingKeys);
			s_Touches = s_PendingTouches;
		}

		// ---- game side ----
		public static Vector3 mousePosition { get { Sample(); return s_Mouse; } }
		public static bool GetMouseButton(int button) { Sample(); return s_Buttons[button]; }
		public static bool GetMouseButtonDown(int button) { Sample(); return s_ButtonsDown[button]; }
		public static bool GetMouseButtonUp(int button) { Sample(); return s_ButtonsUp[button]; }

		public static int touchCount { get { Sample(); return s_Touches.Length; } }
		public static Touch[] touches { get { Sample(); return (Touch[])s_Touches.Clone(); } }
		public static Touch GetTouch(int index) { Sample(); return s_Touches[index]; }

		static bool Mouse(KeyCode key, bool[] set) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 && set[key - KeyCode.Mouse0];
		public static bool GetKey(KeyCode key) { Sample(); return s_Keys.Contains(key) || Mouse(key, s_Buttons); }
		public static bool GetKeyDown(KeyCode key) { Sample(); return s_KeysDown.Contains(key) || Mouse(key, s_ButtonsDown); }
		public static bool GetKeyUp(KeyCode key) { Sample(); return s_KeysUp.Contains(key) || Mouse(key, s_ButtonsUp); }
		public static bool anyKey { get { Sample(); return s_Keys.Count > 0 || s_Buttons[0] || s_Buttons[1] || s_Buttons[2]; } }
		public static bool anyKeyDown { get { Sample(); return s_KeysDown.Count > 0 || s_ButtonsDown[0] || s_ButtonsDown[1] || s_ButtonsDown[2]; } }

		public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out float v) ? v : 0f;
		public static float GetAxisRaw(string axisName) => GetAxis(axisName);
	}
}
