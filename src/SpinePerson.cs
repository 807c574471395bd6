/*
 * Attaches GameObject effects to a Spine skeleton, and swaps or hides the images of its region
 * attachments. On Start, initEffects rebuilds an "effects" child, instantiates each linked prefab
 * under it and resolves each prefab's bone by name. Every LateUpdate then moves each
 * SpinePersonEffect to its bone or to this object. addEffect appends to the same linked_effects
 * list and expects the "effects" child to exist already. The two static methods work on any
 * SkeletonAnimation: they find a slot by bone (and slot) name in the data asset's "default" skin,
 * then edit that RegionAttachment in place, either collapsing it or remapping it to a tk2d sprite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Spine;
using UnityEngine;

public class SpinePerson : MonoBehaviour
{
	[HideInInspector]
	public SkeletonAnimation spine_anim;

	[HideInInspector]
	public List<Bone> bones;

	[HideInInspector]
	public SpinePerson self;

	/// <summary>
	/// Effects that initEffects instantiates and that LateUpdate moves every frame; addEffect
	/// appends to this list at runtime.
	/// </summary>
	public List<SpinePersonEffect> linked_effects;

	[HideInInspector]
	public int tex_max_size;

	[HideInInspector]
	public int tex_max_quality;

	[HideInInspector]
	public int tex_pack_method;

	[HideInInspector]
	public int tex_padding;

	private string test_atlas;

	private string test_star;

	private bool test_actihe_hand;

	public SpinePerson()
	{
		this.tex_max_size = 10;
		this.tex_max_quality = 10;
		this.tex_pack_method = 2;
		this.tex_padding = 1;
		this.test_atlas = "Assets/ExampleEffects/testReplaceAtlas Data/testReplaceAtlas.prefab";
		this.test_star = "Assets/ExampleEffects/star_sprite.prefab";
	}

	/// <summary>
	/// Finds the first slot whose bone name and slot name both match. It looks up that slot's
	/// region attachment in the "default" skin, first by the slot's attachment name and then by the
	/// slot's own name. Inactive zeroes the eight offset values (four corner x/y pairs), so the
	/// quad collapses to a point. Active rebuilds them with UpdateOffset from the stored size,
	/// scale and rotation. Logs and returns null when the slot or the attachment is missing.
	/// </summary>
	public static RegionAttachment setSpineImageActive(SkeletonAnimation _anim, string _boneName, string _slotName, bool _active, tk2dSpriteCollectionData _tk2d_atlas = null)
	{
		SkeletonDataAsset skeletonDataAsset = _anim.skeletonDataAsset;
		SkeletonData skeletonData = skeletonDataAsset.GetSkeletonData(true);
		SlotData slotData = null;
		int slotIndex = 0;
		int index = 0;
		while (index < skeletonData.Slots.Count)
		{
			SlotData candidate = skeletonDataAsset.GetSkeletonData(true).Slots[index];
			BoneData boneData = candidate.BoneData;
			if (boneData.Name == _boneName && candidate.Name == _slotName)
			{
				slotData = candidate;
				slotIndex = index;
				break;
			}
			index++;
		}
		if (slotData == null)
		{
			Debug.LogError("Error: bone with name '" + _boneName + "' or slot with name '" + _slotName + "', not found!");
			return null;
		}
		Skin skin = skeletonData.FindSkin("default");
		RegionAttachment region = skin.GetAttachment(slotIndex, slotData.AttachmentName) as RegionAttachment;
		if (region == null)
		{
			region = (skin.GetAttachment(slotIndex, slotData.Name) as RegionAttachment);
		}
		if (_tk2d_atlas == null)
		{
			_tk2d_atlas = skeletonDataAsset.spriteCollection;
		}
		if (region == null)
		{
			Debug.LogError("Error: region attachment for slot '" + _slotName + "' not found!");
			return null;
		}
		if (!_active)
		{
			region.offset = new float[8];
			return region;
		}
		region.UpdateOffset();
		return region;
	}

	/// <summary>
	/// Remaps the region attachment of the first slot bound to _boneName to the tk2d sprite
	/// _spriteName, then sets its position, scale, rotation and size from pixel values. A missing
	/// slot or attachment returns null. A missing sprite returns the attachment unchanged.
	/// </summary>
	public static RegionAttachment replaceSpineImage(SkeletonAnimation _anim, string _boneName, string _spriteName, tk2dSpriteCollectionData _tk2d_atlas = null, float _x = 0f, float _y = 0f, float _scaleX = 1f, float _scaleY = 1f, float _rotation = 0f, float _width = 64f, float _height = 64f)
	{
		SkeletonDataAsset skeletonDataAsset = _anim.skeletonDataAsset;
		SkeletonData skeletonData = skeletonDataAsset.GetSkeletonData(true);
		SlotData slotData = null;
		int slotIndex = 0;
		int index = 0;
		// Only the bone name is matched, so on a bone with several slots the lowest-index slot is
		// the one changed.
		while (index < skeletonData.Slots.Count)
		{
			SlotData candidate = skeletonDataAsset.GetSkeletonData(true).Slots[index];
			BoneData boneData = candidate.BoneData;
			if (boneData.Name == _boneName)
			{
				slotData = candidate;
				slotIndex = index;
				break;
			}
			index++;
		}
		if (slotData == null)
		{
			Debug.LogError("Error: bone with name '" + _boneName + "' not found!");
			return null;
		}
		Skin skin = skeletonData.FindSkin("default");
		RegionAttachment region = skin.GetAttachment(slotIndex, slotData.AttachmentName) as RegionAttachment;
		if (region == null)
		{
			region = (skin.GetAttachment(slotIndex, slotData.Name) as RegionAttachment);
		}
		if (_tk2d_atlas == null)
		{
			_tk2d_atlas = skeletonDataAsset.spriteCollection;
		}
		if (region == null)
		{
			Debug.LogError("Error: region attachment for bone '" + _boneName + "' not found!");
			return null;
		}
		tk2dSpriteDefinition spriteDefinition = _tk2d_atlas.inst.GetSpriteDefinition(_spriteName);
		if (spriteDefinition == null)
		{
			Debug.LogError("Error: Cant change bone texture, sprite with name '" + _spriteName + "' not found!");
			return region;
		}
		// Min starts at (1,1) and max at (0,0) so the first UV replaces both; e.g. UVs (0.25,0.5),
		// (0.5,0.5), (0.25,0.75), (0.5,0.75) give min (0.25,0.5) and max (0.5,0.75).
		Vector2 uvMin = new Vector2(1f, 1f);
		Vector2 uvMax = new Vector2(0f, 0f);
		for (int i = 0; i < spriteDefinition.uvs.Length; i++)
		{
			Vector2 uv = spriteDefinition.uvs[i];
			uvMin = Vector2.Min(uvMin, uv);
			uvMax = Vector2.Max(uvMax, uv);
		}
		// A sprite packed with tk2d's flip mode has its U bounds swapped, and the rotated flag is
		// passed on to SetUVs.
		bool rotated = spriteDefinition.flipped == tk2dSpriteDefinition.FlipMode.Tk2d;
		if (rotated)
		{
			float x = uvMin.x;
			uvMin.x = uvMax.x;
			uvMax.x = x;
		}
		// V is passed as max then min, so the top edge comes from uvMax.y; the example above
		// becomes SetUVs(0.25, 0.75, 0.5, 0.5, false).
		region.SetUVs(uvMin.x, uvMax.y, uvMax.x, uvMin.y, rotated);
		// Index 1 of the bounds data is a size in units, and dividing by texelSize gives pixels;
		// e.g. a size of 0.64 over a texel of 0.01 is 64.
		region.RegionOriginalWidth = (int)(spriteDefinition.untrimmedBoundsData[1].x / spriteDefinition.texelSize.x);
		region.RegionOriginalHeight = (int)(spriteDefinition.untrimmedBoundsData[1].y / spriteDefinition.texelSize.y);
		region.RegionWidth = (int)(spriteDefinition.boundsData[1].x / spriteDefinition.texelSize.x);
		region.RegionHeight = (int)(spriteDefinition.boundsData[1].y / spriteDefinition.texelSize.y);
		// Each left edge is center minus half size, and the offset is the trimmed edge minus the
		// untrimmed edge, in pixels. E.g. untrimmed center 0 with size 1.0 gives -0.5, trimmed
		// center 0.1 with size 0.6 gives -0.2, and 0.3/0.01 makes RegionOffsetX 30.
		float untrimmedLeft = spriteDefinition.untrimmedBoundsData[0].x - spriteDefinition.untrimmedBoundsData[1].x / 2f;
		float trimmedLeft = spriteDefinition.boundsData[0].x - spriteDefinition.boundsData[1].x / 2f;
		region.RegionOffsetX = (int)((trimmedLeft - untrimmedLeft) / spriteDefinition.texelSize.x);
		float untrimmedBottom = spriteDefinition.untrimmedBoundsData[0].y - spriteDefinition.untrimmedBoundsData[1].y / 2f;
		float trimmedBottom = spriteDefinition.boundsData[0].y - spriteDefinition.boundsData[1].y / 2f;
		region.RegionOffsetY = (int)((trimmedBottom - untrimmedBottom) / spriteDefinition.texelSize.y);
		region.RendererObject = spriteDefinition.material;
		// Converts the pixel arguments to skeleton units; with invOrthoSize 0.5, halfTargetHeight
		// 320 and scale 1, one pixel is 1/160, so the default width of 64 becomes 0.4.
		float unitsPerPixel = 1f / (_tk2d_atlas.invOrthoSize * _tk2d_atlas.halfTargetHeight) * skeletonDataAsset.scale;
		region.x = _x * unitsPerPixel;
		region.y = _y * unitsPerPixel;
		region.scaleX = _scaleX;
		region.scaleY = _scaleY;
		region.rotation = _rotation;
		region.width = _width * unitsPerPixel;
		region.height = _height * unitsPerPixel;
		// Recomputes the corner offsets from the new size, scale and rotation; without this call
		// the quad keeps its old geometry.
		region.UpdateOffset();
		return region;
	}

	private void Start()
	{
		this.initEffects();
	}

	/// <summary>
	/// The old "effects" child is destroyed immediately rather than at the end of the frame, so
	/// calling this again rebuilds cleanly. Each valid prefab is then instantiated under a fresh
	/// child with an identity transform.
	/// </summary>
	public void initEffects()
	{
		Transform oldEffects = base.transform.Find("effects");
		if (oldEffects != null)
		{
			UnityEngine.Object.DestroyImmediate(oldEffects.gameObject, false);
		}
		GameObject effects = new GameObject("effects");
		effects.transform.parent = base.transform;
		effects.transform.localPosition = Vector3.zero;
		effects.transform.localScale = Vector3.one;
		effects.transform.localRotation = Quaternion.identity;
		this.bones = this.spine_anim.skeleton.Bones;
		int count = this.bones.Count;
		// Name lookup for the bones; Add throws if two bones share a name.
		Dictionary<string, Bone> bonesByName = new Dictionary<string, Bone>();
		for (int i = 0; i < count; i++)
		{
			bonesByName.Add(this.bones[i].Data.Name, this.bones[i]);
		}
		for (int j = 0; j < this.linked_effects.Count; j++)
		{
			SpinePersonEffect spinePersonEffect = this.linked_effects[j];
			if (spinePersonEffect != null && spinePersonEffect.effect_prefab != null)
			{
				GameObject effect = UnityEngine.Object.Instantiate<GameObject>(spinePersonEffect.effect_prefab);
				spinePersonEffect.effect = effect;
				effect.transform.parent = effects.transform;
				// When bone_name matches no bone, bone and bone_id keep whatever values they
				// already had.
				if (bonesByName.ContainsKey(spinePersonEffect.bone_name))
				{
					spinePersonEffect.bone = bonesByName[spinePersonEffect.bone_name];
					spinePersonEffect.bone_id = this.bones.IndexOf(spinePersonEffect.bone);
				}
				// The instance's own scale is captured before update, because update overwrites
				// localScale with a product that includes this value.
				spinePersonEffect.scale = effect.transform.localScale;
				spinePersonEffect.update(base.transform);
			}
		}
	}

	/// <summary>
	/// Registers an effect at runtime, instantiating it first when _is_prefab is true. The effect
	/// is parented under "effects" by name, so it goes to the scene root if initEffects has not run
	/// yet. If FindBone finds nothing, bone stays null and update tracks this object instead;
	/// bone_id is not set here.
	/// </summary>
	public SpinePersonEffect addEffect(GameObject _effect, string _bone_name, bool _is_prefab)
	{
		SpinePersonEffect spinePersonEffect = new SpinePersonEffect();
		if (_is_prefab)
		{
			spinePersonEffect.effect_prefab = _effect;
			_effect = (spinePersonEffect.effect = (UnityEngine.Object.Instantiate(_effect) as GameObject));
		}
		else
		{
			spinePersonEffect.effect = _effect;
		}
		_effect.transform.parent = base.transform.Find("effects");
		spinePersonEffect.type = 1;
		spinePersonEffect.bone = this.spine_anim.skeleton.FindBone(_bone_name);
		spinePersonEffect.scale = _effect.transform.localScale;
		this.linked_effects.Add(spinePersonEffect);
		return spinePersonEffect;
	}

	/// <summary>
	/// Runs each frame after the Update calls, moving every effect to the current pose.
	/// </summary>
	private void LateUpdate()
	{
		this.setPosition();
	}

	private void setPosition()
	{
		for (int i = 0; i < this.linked_effects.Count; i++)
		{
			this.linked_effects[i].update(base.transform);
		}
	}
}
/// <summary>
/// Per-effect settings and runtime state; type 1 with a bone follows that bone, and any other case
/// follows the owner's transform.
/// </summary>
[Serializable]
public class SpinePersonEffect
{
	public GameObject effect_prefab;

	public GameObject effect;

	public string scene_path;

	/// <summary>
	/// When false, update replaces the final world z with fixed_z.
	/// </summary>
	public bool z_free;

	public float fixed_z;

	public Vector3 pivot;

	public Vector3 rotation;

	public Vector3 scale;

	/// <summary>
	/// Multiplied with scale, the captured base scale, to give the effect's localScale.
	/// </summary>
	public Vector3 to_scale;

	public int type;

	public Bone bone;

	public string bone_name;

	public int bone_id;

	public SpinePersonEffect()
	{
		this.pivot = default(Vector3);
		this.rotation = default(Vector3);
		this.scale = Vector3.one;
		this.to_scale = Vector3.one;
		this.bone_name = string.Empty;
		this.z_free = true;
	}

	/// <summary>
	/// Places the effect relative to _transform, and does nothing when no effect instance exists.
	/// </summary>
	public void update(Transform _transform)
	{
		if (this.effect != null)
		{
			if (this.type == 1 && this.bone != null)
			{
				// The bone's world rotation minus 90 degrees turns the pivot; e.g. a bone at 90
				// degrees leaves the pivot unturned.
				Vector3 eulerAngles = Vector3.zero;
				eulerAngles.z += this.bone.WorldRotation - 90f;
				Quaternion effectRotation = this.effect.transform.rotation;
				effectRotation.eulerAngles = eulerAngles;
				Vector3 turnedPivot = effectRotation * this.pivot;
				// The bone point plus the turned pivot is scaled by the owner's localScale,
				// rotated by its rotation, then offset by its position. E.g. bone (2,1), pivot
				// (0,0.5), scale (2,2,1), no rotation and position (10,0,0) give (14,3,0).
				Vector3 position = _transform.rotation * Vector3.Scale(new Vector3(this.bone.WorldX, this.bone.WorldY) + turnedPivot, _transform.localScale);
				// The extra rotation is added after the pivot is turned, so it spins the effect
				// without moving it.
				eulerAngles += this.rotation;
				effectRotation.eulerAngles = eulerAngles;
				this.effect.transform.localRotation = effectRotation;
				position += _transform.position;
				if (!this.z_free)
				{
					position.z = this.fixed_z;
				}
				this.effect.transform.position = position;
				this.effect.transform.localScale = Vector3.Scale(this.to_scale, this.scale);
			}
			else
			{
				// Without a bone, the effect copies the owner's world rotation plus the extra
				// angles. Pivot is a world-space offset that the owner's rotation and scale do not
				// change.
				Quaternion effectRotation = _transform.rotation;
				effectRotation.eulerAngles += this.rotation;
				this.effect.transform.rotation = effectRotation;
				Vector3 position = _transform.position + this.pivot;
				if (!this.z_free)
				{
					position.z = this.fixed_z;
				}
				this.effect.transform.position = position;
				Vector3 scaled = Vector3.Scale(_transform.localScale, this.scale);
				this.effect.transform.localScale = Vector3.Scale(scaled, this.to_scale);
			}
		}
	}
}
