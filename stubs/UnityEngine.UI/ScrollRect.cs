// Stand-in for Unity's UnityEngine.UI.ScrollRect: dragging moves the content inside the viewport,
// positions are kept in bounds, inertia decays, and onValueChanged reports the normalized position.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }
		[System.Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] private RectTransform m_Content;
		[SerializeField] private RectTransform m_Viewport;
		[SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		public bool horizontal = true;
		public bool vertical = true;
		public MovementType movementType = MovementType.Elastic;
		public bool inertia = true;
		public float decelerationRate = 0.135f;

		private Vector2 m_Velocity;
		private bool m_Dragging;
		private Vector2 m_PointerStartLocal;
		private Vector2 m_ContentStartPosition;
		private Vector2 m_PrevPosition;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

		private RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

		// The content's rect in the viewport's local space.
		private Rect ContentInView()
		{
			Vector3 a = viewRect.InverseTransformPoint(m_Content.TransformPoint(m_Content.rect.min));
			Vector3 b = viewRect.InverseTransformPoint(m_Content.TransformPoint(m_Content.rect.max));
			return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
		}

		// 0 at the left/bottom end, 1 at the right/top end.
		private float GetNormalized(int axis)
		{
			if (m_Content == null) return 0f;
			Rect v = viewRect.rect, c = ContentInView();
			float free = c.size[axis] - v.size[axis];
			if (free <= 0f) return v.min[axis] > c.min[axis] ? 1f : 0f;
			return (v.min[axis] - c.min[axis]) / free;
		}

		private void SetNormalized(float value, int axis)
		{
			if (m_Content == null) return;
			Rect v = viewRect.rect, c = ContentInView();
			float free = c.size[axis] - v.size[axis];
			Vector2 delta = Vector2.zero;
			delta[axis] = (v.min[axis] - value * free) - c.min[axis];
			m_Content.anchoredPosition += delta;
		}

		public Vector2 normalizedPosition
		{
			get { return new Vector2(GetNormalized(0), GetNormalized(1)); }
			set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
		}

		// The move that brings the content back in bounds (content smaller than the view is held by its pivot).
		private Vector2 OffsetToBounds()
		{
			Rect v = viewRect.rect, c = ContentInView();
			Vector2 offset = Vector2.zero, min = c.min, max = c.max;
			for (int axis = 0; axis < 2; axis++)
			{
				if (axis == 0 ? !horizontal : !vertical) continue;
				float excess = v.size[axis] - c.size[axis];
				if (excess > 0f)
				{
					min[axis] -= excess * m_Content.pivot[axis];
					max[axis] += excess * (1f - m_Content.pivot[axis]);
				}
				if (min[axis] > v.min[axis]) offset[axis] = v.min[axis] - min[axis];
				else if (max[axis] < v.max[axis]) offset[axis] = v.max[axis] - max[axis];
			}
			return offset;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocal);
			m_ContentStartPosition = m_Content.anchoredPosition;
			m_Velocity = Vector2.zero;
			m_Dragging = true;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
			Vector2 local;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out local)) return;
			Vector2 pos = m_ContentStartPosition + (local - m_PointerStartLocal);
			if (!horizontal) pos.x = m_Content.anchoredPosition.x;
			if (!vertical) pos.y = m_Content.anchoredPosition.y;
			Vector2 old = m_Content.anchoredPosition;
			m_Content.anchoredPosition = pos;
			// While dragging, Elastic content here follows the pointer past the bounds unchanged;
			// Unity shrinks that overshoot with a rubber-band effect, and this stub has no
			// elasticity setting.
			if (movementType == MovementType.Clamped) m_Content.anchoredPosition += OffsetToBounds();
			if (Time.unscaledDeltaTime > 0f) m_Velocity = (m_Content.anchoredPosition - old) / Time.unscaledDeltaTime;
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false;
		}

		void LateUpdate()
		{
			if (m_Content == null) return;
			float dt = Time.unscaledDeltaTime;
			if (!m_Dragging)
			{
				if (inertia && m_Velocity != Vector2.zero)
				{
					m_Content.anchoredPosition += m_Velocity * dt;
					m_Velocity *= Mathf.Pow(decelerationRate, dt);
					if (m_Velocity.magnitude < 1f) m_Velocity = Vector2.zero;
				}
				else m_Velocity = Vector2.zero;
				if (movementType != MovementType.Unrestricted)
				{
					Vector2 offset = OffsetToBounds();
					// Out-of-bounds content is moved straight back in the same frame and its
					// velocity dropped, for Elastic as well as Clamped; in Unity, Elastic content
					// springs back smoothly over the elasticity time.
					if (offset != Vector2.zero) { m_Content.anchoredPosition += offset; m_Velocity = Vector2.zero; }
				}
			}
			if (m_Content.anchoredPosition != m_PrevPosition)
			{
				m_PrevPosition = m_Content.anchoredPosition;
				m_OnValueChanged.Invoke(normalizedPosition);
			}
		}
	}
}
