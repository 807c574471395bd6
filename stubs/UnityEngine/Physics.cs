// Stand-in for UnityEngine.Physics, RaycastHit, Collider, BoxCollider, SphereCollider, Rigidbody and
// the 2D bodies (Unity engine physics): queries are real tests against the live, enabled colliders'
// shapes in world space, honouring the layer mask; 3D bodies hold their settings (no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		public Transform transform => collider != null ? collider.transform : null;
		public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = -1;
		public static bool queriesHitTriggers { get; set; } = true;
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		static IEnumerable<Collider> Live(int layerMask, QueryTriggerInteraction q)
		{
			bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger))
					yield return c;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Live(layerMask, queryTriggerInteraction))
				if (c.Raycast(ray, out RaycastHit h, maxDistance)) hits.Add(h);
			return hits.ToArray();
		}
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
			=> RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);

		// the nearest hit
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = default;
			bool any = false;
			foreach (RaycastHit h in RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction))
				if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
			return any;
		}
		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
			=> Raycast(ray, out _, maxDistance, layerMask, queryTriggerInteraction);
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
			=> Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
			=> Raycast(new Ray(origin, direction), out _, maxDistance, layerMask, queryTriggerInteraction);

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			var res = new List<Collider>();
			foreach (Collider c in Live(layerMask, queryTriggerInteraction))
				if ((c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) res.Add(c);
			return res.ToArray();
		}
		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			// tested as the world bounds of the rotated query box against each collider's bounds
			Bounds q = new Bounds(center, Vector3.zero);
			for (int i = 0; i < 8; i++)
				q.Encapsulate(center + orientation * new Vector3((i & 1) == 0 ? -halfExtents.x : halfExtents.x, (i & 2) == 0 ? -halfExtents.y : halfExtents.y, (i & 4) == 0 ? -halfExtents.z : halfExtents.z));
			var res = new List<Collider>();
			foreach (Collider c in Live(layerMask, queryTriggerInteraction))
				if (c.bounds.Intersects(q)) res.Add(c);
			return res.ToArray();
		}
		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) => OverlapBox(center, halfExtents, Quaternion.identity);
		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
			=> OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;
	}

	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] bool m_IsTrigger;

		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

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

		public virtual Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
		public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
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

		public override Vector3 ClosestPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 p = t.InverseTransformPoint(position), lo = m_Center - m_Size * 0.5f, hi = m_Center + m_Size * 0.5f;
			return t.TransformPoint(Vector3.Max(lo, Vector3.Min(hi, p)));
		}
	}

	public class SphereCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] float m_Radius = 0.5f;

		public Vector3 center { get => m_Center; set => m_Center = value; }
		public float radius { get => m_Radius; set => m_Radius = value; }

		Vector3 WorldCenter => transform.TransformPoint(m_Center);
		float WorldRadius { get { Vector3 s = transform.lossyScale; return m_Radius * Mathf.Max(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); } }

		public override Bounds bounds { get { float r = WorldRadius; return new Bounds(WorldCenter, new Vector3(r, r, r) * 2f); } }

		internal override bool HitShape(Ray ray, out float distance, out Vector3 normal)
		{
			Vector3 c = WorldCenter, oc = ray.origin - c;
			float r = WorldRadius, b = Vector3.Dot(oc, ray.direction), cc = oc.sqrMagnitude - r * r, disc = b * b - cc;
			distance = 0f;
			normal = Vector3.zero;
			if (disc < 0f) return false;
			float s = (float)Math.Sqrt(disc), t = -b - s;
			if (t < 0f) t = cc <= 0f ? 0f : -b + s;
			if (t < 0f) return false;
			distance = t;
			normal = cc <= 0f ? -ray.direction : (ray.GetPoint(t) - c).normalized;
			return true;
		}

		public override Vector3 ClosestPoint(Vector3 position)
		{
			Vector3 c = WorldCenter, d = position - c;
			float r = WorldRadius;
			return d.sqrMagnitude <= r * r ? position : c + d.normalized * r;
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
