// Stand-in for UnityEngine.Renderer, SpriteRenderer, MeshRenderer, MeshFilter and Mesh (Unity engine
// renderers): they hold materials, sorting and sprite state and report world bounds and whether a
// camera sees them. Nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] Material[] m_Materials = new Material[0];
		[SerializeField] int m_SortingOrder;
		[SerializeField] int m_SortingLayerID;
		// the materials this renderer made for itself (the .material instances)
		Material[] m_Instances;

		public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
		public int sortingLayerID { get => m_SortingLayerID; set => m_SortingLayerID = value; }

		// the renderer's own copies of its materials (a blank one when it has none), made on first use
		public Material material
		{
			get { Material[] m = materials; return m[0]; }
			set { m_Materials = m_Materials.Length == 0 ? new Material[1] : (Material[])m_Materials.Clone(); m_Materials[0] = value; }
		}
		public Material[] materials
		{
			get
			{
				if (m_Materials.Length == 0) m_Materials = new Material[] { new Material(Shader.Find("Standard")) };
				else m_Materials = (Material[])m_Materials.Clone();
				if (m_Instances == null || m_Instances.Length != m_Materials.Length) m_Instances = new Material[m_Materials.Length];
				for (int i = 0; i < m_Materials.Length; i++)
				{
					if (m_Materials[i] == null) m_Materials[i] = new Material(Shader.Find("Standard"));
					if (!ReferenceEquals(m_Materials[i], m_Instances[i]))
					{
						m_Instances[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
						m_Materials[i] = m_Instances[i];
					}
				}
				return (Material[])m_Materials.Clone();
			}
		}

		// world-space box around what is drawn
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

		// seen by an enabled camera: the bounds' centre lies inside its view
		public bool isVisible
		{
			get
			{
				if (!gameObject.activeInHierarchy) return false;
				Vector3 c = bounds.center;
				foreach (Camera cam in Camera.allCameras)
				{
					Vector3 v = cam.WorldToViewportPoint(c);
					if (v.z >= cam.nearClipPlane && v.z <= cam.farClipPlane && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f) return true;
				}
				return false;
			}
		}

		internal static Bounds WorldBox(Transform t, Bounds local)
		{
			Vector3 c = local.center, e = local.extents;
			Bounds b = new Bounds(t.TransformPoint(c), Vector3.zero);
			for (int i = 0; i < 8; i++)
				b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
			return b;
		}
	}

	public class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] Color m_Color = Color.white;

		public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
		public Color color { get => m_Color; set => m_Color = value; }

		public override Bounds bounds
		{
			get
			{
				return m_Sprite == null ? new Bounds(transform.position, Vector3.zero) : WorldBox(transform, m_Sprite.bounds);
			}
		}
	}

	public class MeshRenderer : Renderer
	{
		public override Bounds bounds
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				return f != null && f.sharedMesh != null ? WorldBox(transform, f.sharedMesh.bounds) : base.bounds;
			}
		}
	}

	public class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;
		public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
	}

	// vertices, uvs and triangle indices; bounds from RecalculateBounds
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector2[] m_Uv = new Vector2[0];
		int[] m_Triangles = new int[0];

		public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
		public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = (Vector2[])(value ?? new Vector2[0]).Clone(); }
		public int[] triangles
		{
			get => (int[])m_Triangles.Clone();
			set
			{
				value = value ?? new int[0];
				foreach (int i in value)
					if (i < 0 || i >= m_Vertices.Length)
					{
						Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
						return;
					}
				m_Triangles = (int[])value.Clone();
			}
		}
		public Bounds bounds { get; set; }

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
			bounds = b;
		}
	}
}
