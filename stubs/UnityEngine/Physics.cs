// Stand-in for UnityEngine.Physics, RaycastHit, Collider, BoxCollider and Rigidbody (Unity engine
// physics): queries are real tests against the live, enabled colliders' shapes in world space,
// honouring the layer mask; a body holds its settings (no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Each ray query collects one hit per qualifying collider, and Raycast keeps the nearest;
	/// boxes are tested exactly in their own space, other colliders as a zero-size box at their
	/// position.
	/// </summary>
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		public Transform transform => collider != null ? collider.transform : null;
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		static IEnumerable<Collider> Live(int layerMask)
		{
			// triggers are hit too, as by Unity's default
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0)
					yield return c;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Live(layerMask))
				if (c.Raycast(ray, out RaycastHit h, maxDistance)) hits.Add(h);
			return hits.ToArray();
		}

		// the nearest hit
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default;
			bool any = false;
			foreach (RaycastHit h in RaycastAll(ray, maxDistance, layerMask))
				if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
			return any;
		}
	}

	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] bool m_IsTrigger;

		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }

		// world-space axis-aligned box around the shape
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default;
			if (!HitShape(ray, out float d, out Vector3 n) || d > maxDistance) return false;
			hitInfo = new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = this };
			return true;
		}
		internal virtual bool HitShape(Ray ray, out float distance, out Vector3 normal)
		{
			normal = -ray.direction;
			return bounds.IntersectRay(ray, out distance);
		}
	}

	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] Vector3 m_Size = Vector3.one;

		public Vector3 center { get => m_Center; set => m_Center = value; }
		public Vector3 size { get => m_Size; set => m_Size = value; }

		public override Bounds bounds
		{
			get
			{
				Transform t = transform;
				Bounds b = new Bounds(t.TransformPoint(m_Center), Vector3.zero);
				Vector3 e = m_Size * 0.5f;
				for (int i = 0; i < 8; i++)
					b.Encapsulate(t.TransformPoint(m_Center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return b;
			}
		}

		// slab test in the box's own space, so a rotated or scaled box is hit exactly
		internal override bool HitShape(Ray ray, out float distance, out Vector3 normal)
		{
			Transform t = transform;
			Vector3 o = t.InverseTransformPoint(ray.origin), d = t.InverseTransformVector(ray.direction);
			Vector3 lo = m_Center - m_Size * 0.5f, hi = m_Center + m_Size * 0.5f;
			// Because tmin starts at 0, a ray whose origin lies inside the box hits it at distance
			// 0, with the normal facing back along the ray; Unity's raycasts do not detect a
			// collider the ray starts inside.
			float tmin = 0f, tmax = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			distance = 0f;
			normal = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < lo[i] || o[i] > hi[i]) return false;
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i], s = -1f;
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; s = 1f; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
				tmax = Math.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			// d is the world unit direction in local units, so local t equals world distance
			distance = tmin;
			Vector3 ln = Vector3.zero;
			if (axis >= 0) ln[axis] = sign;
			normal = axis >= 0 ? t.TransformDirection(ln).normalized : -ray.direction;
			return true;
		}
	}

	public class Rigidbody : Component
	{
		[SerializeField] bool m_IsKinematic;
		[SerializeField] bool m_UseGravity = true;

		public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
		public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
	}
}
