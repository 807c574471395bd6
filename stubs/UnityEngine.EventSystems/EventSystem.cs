// Stand-in for Unity's UnityEngine.EventSystems.EventSystem and UIBehaviour. Nothing is drawn, so nothing
// is ray-cast: the host states which UI objects are under the pointer (objectsUnderPointer, topmost first).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		// Set by the host: the UI objects under the pointer, topmost first.
		public readonly List<GameObject> objectsUnderPointer = new List<GameObject>();

		private GameObject m_CurrentSelected;

		void OnEnable() { if (current == null) current = this; }
		void OnDisable() { if (current == this) current = null; }

		// The object losing the selection gets IDeselectHandler.OnDeselect.
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (selected == m_CurrentSelected) return;
			var old = m_CurrentSelected;
			m_CurrentSelected = selected;
			ExecuteEvents.Execute(old, pointer, ExecuteEvents.deselectHandler);
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }

		public bool IsPointerOverGameObject(int pointerId)
		{
			foreach (var go in objectsUnderPointer)
				if (go != null && go.activeInHierarchy) return true;
			return false;
		}

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (var go in objectsUnderPointer)
			{
				if (go == null || !go.activeInHierarchy) continue;
				raycastResults.Add(new RaycastResult
				{
					gameObject = go,
					screenPosition = eventData != null ? eventData.position : Vector2.zero,
					worldPosition = go.transform.position
				});
			}
		}
	}
}
