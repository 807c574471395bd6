// Stand-in for UnityEngine.Input and Touch (Unity engine input): a state holder that the host or a
// test drives (SetMouse, SetTouches, SetAxis). Mouse changes are sampled once per frame, as Unity
// does: a press made between frames reads as "Down" for the whole next frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		// pending state, set by the host at any time
		static Vector3 s_PendingMouse;
		static readonly bool[] s_PendingButtons = new bool[3];
		static Touch[] s_Touches = new Touch[0];
		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

		// mouse state sampled for the current frame
		static int s_SampledFrame = -1;
		static Vector3 s_Mouse;
		static readonly bool[] s_Buttons = new bool[3], s_ButtonsDown = new bool[3], s_ButtonsUp = new bool[3];

		// ---- host side ----
		public static void SetMouse(Vector3 position, bool down) => SetMouse(position, 0, down);
		public static void SetMouse(Vector3 position, int button, bool down)
		{
			s_PendingMouse = position;
			s_PendingButtons[button] = down;
		}
		public static void SetTouches(params Touch[] touches) { s_Touches = touches ?? new Touch[0]; }
		// an axis keeps its value until set again
		public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }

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
		}

		// ---- game side ----
		public static Vector3 mousePosition { get { Sample(); return s_Mouse; } }
		public static bool GetMouseButton(int button) { Sample(); return s_Buttons[button]; }
		public static bool GetMouseButtonDown(int button) { Sample(); return s_ButtonsDown[button]; }
		public static bool GetMouseButtonUp(int button) { Sample(); return s_ButtonsUp[button]; }
		// no keyboard here: a held mouse button is the only key
		public static bool anyKey { get { Sample(); return s_Buttons[0] || s_Buttons[1] || s_Buttons[2]; } }

		public static int touchCount => s_Touches.Length;
		public static Touch GetTouch(int index) => s_Touches[index];

		public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out float v) ? v : 0f;
	}
}
