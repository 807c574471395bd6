// Stand-in for UnityEngine.Material and UnityEngine.Shader (Unity engine materials): a material
// holds the property values set on it (colour, main texture, its offset and scale, texture offsets)
// by property id; Shader.Find gives one shader object per name. Nothing is drawn.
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

		// a blank material (the placeholder for one the data set lacks)
		Material() { }
		public Material(Shader shader) { m_Shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			m_Props = new Dictionary<int, object>(source.m_Props);
			name = source.name;
		}

		T Get<T>(string name, T fallback) => m_Props.TryGetValue(Shader.PropertyToID(name), out object v) && v is T t ? t : fallback;
		// copy on write: a material copied by Instantiate never shares later changes
		void Set(string name, object value) => m_Props = new Dictionary<int, object>(m_Props) { [Shader.PropertyToID(name)] = value };

		public Color color { get => Get("_Color", Color.white); set => Set("_Color", value); }
		public Texture mainTexture { get => Get<Texture>("_MainTex", null); set => Set("_MainTex", value); }
		public Vector2 mainTextureOffset { get => Get("_MainTex_ST.offset", Vector2.zero); set => Set("_MainTex_ST.offset", value); }
		public Vector2 mainTextureScale { get => Get("_MainTex_ST.scale", Vector2.one); set => Set("_MainTex_ST.scale", value); }
		public void SetTextureOffset(string name, Vector2 value) => Set(name + "_ST.offset", value);
	}
}
