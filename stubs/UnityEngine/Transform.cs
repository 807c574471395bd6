// Stand-in for UnityEngine.Transform (Unity engine hierarchy and placement): parent/children,
// sibling order, local/world position, rotation and scale, point/direction conversion.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;

		internal Transform() { }

		// ---- hierarchy ----
		public Transform parent { get => m_Parent; set => SetParent(value, true); }
		internal Transform rootRaw { get { var t = this; while (t.m_Parent is not null) t = t.m_Parent; return t; } }
		public Transform root => rootRaw;
		public int childCount => m_Children.Count;
		public Transform GetChild(int index) => m_Children[index];
		public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

		public Transform Find(string n)
		{
			if (n == null) return null;
			Transform t = this;
			foreach (var part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (var c in t.m_Children) if (c.name == part) { next = c; break; }
				if (next is null) return null;
				t = next;
			}
			return t;
		}

		public bool IsChildOf(Transform p)
		{
			for (var t = this; t is not null; t = t.m_Parent) if (ReferenceEquals(t, p)) return true;
			return false;
		}

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p is not null && p.IsChildOf(this)) { Debug.LogError("SetParent: a transform cannot be its own descendant"); return; }
			if (ReferenceEquals(p, m_Parent)) return;
			SetParentRaw(p, worldPositionStays);
			Engine.RefreshTree(m_GameObject);
			foreach (var g in m_GameObject.SelfAndDescendants(true))
				foreach (var c in g.m_Components.ToArray())
					if (c is MonoBehaviour mb && mb.m_Awakened) Engine.SendMessageTo(mb, "OnTransformParentChanged", null);
		}

		internal void SetParentRaw(Transform p, bool worldPositionStays)
		{
			Vector3 wp = position, ls = lossyScale; Quaternion wr = rotation;
			Siblings.Remove(this);
			m_Parent = p;
			Siblings.Add(this);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				Vector3 ps = p is null ? Vector3.one : p.lossyScale;
				m_LocalScale = new Vector3(Div(ls.x, ps.x), Div(ls.y, ps.y), Div(ls.z, ps.z));
			}
		}
		static float Div(float a, float b) => b == 0f ? 0f : a / b;

		List<Transform> Siblings => m_Parent is not null ? m_Parent.m_Children : (m_GameObject.m_IsAsset ? Engine.AssetRoots : Engine.Roots);

		public int GetSiblingIndex() => Siblings.IndexOf(this);
		public void SetSiblingIndex(int index)
		{
			var s = Siblings;
			s.Remove(this);
			s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		internal void CopyLocal(Transform src)
		{
			m_LocalPosition = src.m_LocalPosition;
			m_LocalRotation = src.m_LocalRotation;
			m_LocalScale = src.m_LocalScale;
			if (this is RectTransform d && src is RectTransform s) d.CopyRect(s);
		}

		// Swaps this Transform for another kind (AddComponent<RectTransform> on a plain object).
		internal void ReplaceWith(Transform t)
		{
			var go = m_GameObject;
			t.m_GameObject = go;
			t.CopyLocal(this);
			t.m_Parent = m_Parent;
			var s = Siblings;
			s[s.IndexOf(this)] = t;
			foreach (var c in m_Children) { c.m_Parent = t; t.m_Children.Add(c); }
			m_Children.Clear();
			go.m_Components[go.m_Components.IndexOf(this)] = t;
			go.m_Transform = t;
			m_Destroyed = true;
			Engine.Unregister(this);
		}

		// ---- placement ----
		public virtual Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
		public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
		public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

		public Vector3 position
		{
			get => m_Parent is null ? localPosition : m_Parent.TransformPoint(localPosition);
			set => localPosition = m_Parent is null ? value : m_Parent.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => m_Parent is null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
			set => localRotation = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => m_Parent is null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;

		/// <summary>
		/// Private in this stub, unlike Unity, where Transform.localToWorldMatrix is a public
		/// property.
		/// </summary>
		Matrix4x4 localToWorldMatrix
		{
			get
			{
				var m = Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale);
				return m_Parent is null ? m : m_Parent.localToWorldMatrix * m;
			}
		}
		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		public Vector3 TransformPoint(Vector3 p)
		{
			var v = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
			return m_Parent is null ? v : m_Parent.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var v = m_Parent is null ? p : m_Parent.InverseTransformPoint(p);
			return InvScale(Quaternion.Inverse(m_LocalRotation) * (v - localPosition));
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformVector(Vector3 v)
		{
			var r = m_Parent is null ? v : m_Parent.InverseTransformVector(v);
			return InvScale(Quaternion.Inverse(m_LocalRotation) * r);
		}
		Vector3 InvScale(Vector3 v) => new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));

		public void Translate(Vector3 translation, Space relativeTo = Space.Self) => position += relativeTo == Space.World ? translation : TransformDirection(translation);
		public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			var q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
		public void Rotate(Vector3 axis, float angle) => localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
	}
}
