// Stands in for 2D Toolkit's sprite collection (tk2dSpriteCollectionData, tk2dSpriteDefinition):
// the sprite definitions of an atlas, looked up by name, and the collection's size settings.
// They hold state only; nothing is drawn.
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteDefinition
{
	public enum FlipMode
	{
		None,
		Tk2d,
		TPackerCW,
	}

	public string name;
	/// <summary>Texture coordinates of the sprite's corners.</summary>
	public Vector2[] uvs = new Vector2[0];
	public FlipMode flipped;
	/// <summary>[0] centre and [1] size of the trimmed sprite, in local units.</summary>
	public Vector3[] boundsData = new Vector3[2];
	/// <summary>[0] centre and [1] size of the sprite before trimming, in local units.</summary>
	public Vector3[] untrimmedBoundsData = new Vector3[2];
	/// <summary>Local units per texel.</summary>
	public Vector2 texelSize = new Vector2(1f, 1f);
	public Material material;
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
	public float invOrthoSize = 1f;
	public float halfTargetHeight = 1f;

	/// <summary>The collection in use (platform variants are not kept here: itself).</summary>
	public tk2dSpriteCollectionData inst
	{
		get { return this; }
	}

	/// <summary>The definition with this name, or null.</summary>
	public tk2dSpriteDefinition GetSpriteDefinition(string name)
	{
		foreach (tk2dSpriteDefinition def in spriteDefinitions)
		{
			if (def != null && def.name == name)
				return def;
		}
		return null;
	}
}
