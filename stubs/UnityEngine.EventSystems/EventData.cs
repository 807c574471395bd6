// Stand-in for Unity's UnityEngine.EventSystems event data: BaseEventData, PointerEventData, RaycastResult.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		protected EventSystem m_EventSystem;
		public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }

		public bool used { get; private set; }
		public void Use() { used = true; }
	}

	// Filled in by whoever delivers the event (the host plays the input module).
	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public GameObject pointerPress;
		public GameObject pointerDrag;
		public RaycastResult pointerCurrentRaycast;
		public RaycastResult pointerPressRaycast;
		public List<GameObject> hovered = new List<GameObject>();
		/// <summary>
		/// Starts true here; Unity's constructor sets it false.
		/// </summary>
		public bool eligibleForClick = true;
		public int pointerId = -1;
		public Vector2 position;
		public Vector2 delta;
		public Vector2 pressPosition;
		public int clickCount;
		public bool dragging;
		public InputButton button;

		/// <summary>
		/// Unity gets this from the press raycast's module; here the raycast stores the camera.
		/// </summary>
		public Camera pressEventCamera { get { return pointerPressRaycast.eventCamera; } }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
		public Camera eventCamera;
		public float distance;
		public Vector3 worldPosition;
		public Vector2 screenPosition;
	}
}
