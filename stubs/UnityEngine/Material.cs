// Stand-in for UnityEngine.Material and UnityEngine.Shader (Unity engine materials): a material
// holds the property values set on it (colour, textures, offsets, floats, vectors) by property id;
// Shader.Find gives one shader object per name. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		Shader() { }

		public static Shader Find(string name)
		{
			if (name == null) return null;
			if (!s_Shaders.TryGetValue(name, out Shader s)) s_Shaders[name] = s = new Shader { name = name };
			return s;
		}

		public static int PropertyToID(string name)
		{
			if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
			return id;
		}
	}

	public class Material : Object
	{
		Dictionary<int, object> m_Props = new Dictionary<int, object>();
		[SerializeField] Shader m_Shader;
		[SerializeField] int m_RenderQueue = -1;

		public Material(Shader shader) { m_Shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			m_RenderQueue = source.m_RenderQueue;
			m_Props = new Dictionary<int, object>(source.m_Props);
			name = source.name;
		}

		public Shader shader { get => m_Shader; set => m_Shader = value; }
		public int renderQueue { get => m_RenderQueue >= 0 ? m_RenderQueue : 2000; set => m_RenderQueue = value; }

		T Get<T>(string name, T fallback) => m_Props.TryGetValue(Shader.PropertyToID(name), out object v) && v is T t ? t : fallback;
		// copy on write: a material copied by Instantiate never shares later changes
		void Set(string name, object value) => m_Props = new Dictionary<int, object>(m_Props) { [Shader.PropertyToID(name)] = value };

		public bool HasProperty(string name) => m_Props.ContainsKey(Shader.PropertyToID(name)) || name == "_Color" || name == "_MainTex";
		public bool HasProperty(int nameID) => m_Props.ContainsKey(nameID) || nameID == Shader.PropertyToID("_Color") || nameID == Shader.PropertyToID("_MainTex");

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
		public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

		public void SetColor(string name, Color value) => Set(name, value);
		public Color GetColor(string name) => Get(name, name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f));
		public void SetFloat(string name, float value) => Set(name, value);
		public float GetFloat(string name) => Get(name, 0f);
		public void SetInt(string name, int value) => Set(name, (float)value);
		public int GetInt(string name) => (int)Get(name, 0f);
		public void SetVector(string name, Vector4 value) => Set(name, value);
		public Vector4 GetVector(string name) => Get(name, Vector4.zero);
		public void SetTexture(string name, Texture value) => Set(name, value);
		public Texture GetTexture(string name) => Get<Texture>(name, null);
		public void SetTextureOffset(string name, Vector2 value) => Set(name + "_ST.offset", value);
		public Vector2 GetTextureOffset(string name) => Get(name + "_ST.offset", Vector2.zero);
		public void SetTextureScale(string name, Vector2 value) => Set(name + "_ST.scale", value);
		public Vector2 GetTextureScale(string name) => Get(name + "_ST.scale", Vector2.one);
	}
}
