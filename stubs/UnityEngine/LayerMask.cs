// Stand-in for UnityEngine.LayerMask and SortingLayer (Unity engine layer tables). The project's own
// layer names are not here: Unity's built-in ones are known, and any other name gets the next free
// user slot the first time it is asked for, so every name keeps one number for the whole run.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] s_Names = new string[32];
		static LayerMask()
		{
			s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast"; s_Names[4] = "Water"; s_Names[5] = "UI";
		}

		[SerializeField] int m_Mask;

		public int value { get => m_Mask; set => m_Mask = value; }

		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

		public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_Names[layer] ?? "" : "";
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			for (int i = 0; i < 32; i++) if (s_Names[i] == layerName) return i;
			for (int i = 8; i < 32; i++) if (s_Names[i] == null) { s_Names[i] = layerName; return i; }
			return -1;
		}
		public static int GetMask(params string[] layerNames)
		{
			int m = 0;
			foreach (string n in layerNames)
			{
				int l = NameToLayer(n);
				if (l >= 0) m |= 1 << l;
			}
			return m;
		}
	}

	public struct SortingLayer
	{
		// in draw order; "Default" has id 0
		static readonly List<string> s_Names = new List<string> { "Default" };

		public int id { get; private set; }
		public string name => IDToName(id);
		public int value => GetLayerValueFromID(id);

		public static SortingLayer[] layers
		{
			get
			{
				var r = new SortingLayer[s_Names.Count];
				for (int i = 0; i < r.Length; i++) r[i] = new SortingLayer { id = i };
				return r;
			}
		}
		public static int NameToID(string name)
		{
			if (string.IsNullOrEmpty(name)) return 0;
			int i = s_Names.IndexOf(name);
			if (i < 0) { s_Names.Add(name); i = s_Names.Count - 1; }
			return i;
		}
		public static string IDToName(int id) => id >= 0 && id < s_Names.Count ? s_Names[id] : "<unknown layer>";
		public static bool IsValid(int id) => id >= 0 && id < s_Names.Count;
		public static int GetLayerValueFromID(int id) => IsValid(id) ? id : 0;
		public static int GetLayerValueFromName(string name) { int i = s_Names.IndexOf(name ?? ""); return i < 0 ? 0 : i; }
	}
}
