using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One shared material per MaterialType, loaded from Resources/Materials/&lt;type&gt; or, when the
/// data set has none, made from the matching shader. Made once and reused.
/// </summary>
public static class Materials
{
	private static readonly Dictionary<MaterialType, Material> cache = new Dictionary<MaterialType, Material>();

	public static Material Get(MaterialType _type)
	{
		Material material;
		if (cache.TryGetValue(_type, out material) && material != null)
		{
			return material;
		}

		material = Resources.Load<Material>("Materials/" + _type);
		if (material == null)
		{
			material = new Material(Shader.Find(_type == MaterialType.Grayscale ? "Sprites/Grayscale" : "Sprites/Default"));
			material.name = _type.ToString();
		}
		cache[_type] = material;
		return material;
	}
}
