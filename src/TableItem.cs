using System;
using UnityEngine;
using Candlelight;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

/// <summary>
/// One slot on an item table. It shows a drop or growth sprite and claims its drop when tapped.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(SpriteRenderer))]
public class TableItem : MonoBehaviour
{
	// Raised when a table item is tapped.
	public static event Action<TableItem> OnClick;

	public ItemTableController Owner;


	// If true, this item has had its properties changed from the defaults.
	// False if this item has all default properties.
	[UnityEngine.SerializeField]
	bool altered;

	/// <summary>
	/// The growth frames of this item. Must be assigned by the user.
	/// Item table bloock (crop plot, mine heap) will animate growing when assigned.
	/// It must containt:	fresh crop 	-> sprout 	-> half way -> fully grown.
	/// 											frame [0] 	  [n-2]	  [n-1]
	/// </summary>
	public Sprite[] CustomGrowthSprites = new Sprite[0];

	public Sprite CustomDropSprite;

	#region custom values

	public bool CustomGrowth
	{
		get
		{
			// Custom sprites apply only when this item is marked altered.
			return altered && CustomGrowthSprites.Length > 0;
		}
	}

	public bool CustomDrop
	{
		get
		{
			return altered && CustomDropSprite != null;
		}
	}
	#endregion


	const float targetScale = 0.4f;
	const float targetSize = 128f;


	// Whether this table should consider itself clickable and accept taps.
	// Excludes animating items.
	[UnityEngine.SerializeField]
	[HideInInspector]
	bool isClickable;

	/// <summary>
	/// Production that placed on this table item.
	/// </summary>
	public EntityProduction Drop;

	/// <summary>
	/// Whether or not should this item automatically rescale icon to fit into table nicely.
	/// </summary>
	[UnityEngine.SerializeField]
	[HideInInspector]
	bool autoScale = true;


	[UnityEngine.SerializeField]
	[HideInInspector]
	SpriteRenderer sprite;
	BoxCollider collider;

	void Awake()
	{
		collider = GetComponent<BoxCollider>();
	}

	void OnEnable()
	{
		if (Application.isPlaying)
			GameCamera.OnClickEntity += Entity;
	}

	void OnDisable()
	{
		// The event is static, so unsubscribe even when the camera is already gone, such
		// as on scene teardown.
		if (Application.isPlaying)
			GameCamera.OnClickEntity -= Entity;
	}

	Transform Entity(Transform _target, bool _isLongPress)
	{
		if (_isLongPress == false)
			return _target;

		// A long press on this item is redirected to the owning table.
		return _target == transform ? Owner.transform : _target;
	}

	public void Reset()
	{
		// Drop on this table item is over (maybe)
		Drop = null;

		// Store sprite renderer in field
		sprite = GetComponent<SpriteRenderer>();

		// Hide table item
		gameObject.SetActive(false);
	}

	public bool IsClickable
	{
		get
		{
			return isClickable;
		}
		set
		{
			isClickable = value;

			if (collider != null)
				collider.enabled = IsClickable;
		}
	}

	public bool AutoScale
	{
		get
		{
			return autoScale;
		}
		set
		{
			autoScale = value;

			// Update sprite
			if (sprite != null)
				Set(sprite.sprite, false);
		}
	}

	public void Set(EntityDrop _drop)
	{
		Set(_drop, _drop.AsItem != null ? _drop.AsItem.icon : null);
	}

	public void Set(EntityDrop _drop, Sprite _sprite)
	{
		Set(_sprite, true);
		Drop = _drop;
	}
		
	public void Set(Sprite _sprite, bool _resetDrop = true)
	{
		if(_resetDrop)
			Drop = null;

		// Hide this item when the sprite is removed.
		gameObject.SetActive(_sprite != null);

		// We just removed this item's sprite; no need to continue
		if (_sprite == null)
			return;

		// Current sprite not changed
		if (sprite.sprite == _sprite)
			return;

		// Sprite changed
		sprite.sprite = _sprite;

		// Scale probably modifed
		float scale;

		// Update table item size
		if (autoScale)
		{
			// Get sprite size ...
			Vector2 size = sprite.sprite.Size();

			// ... and get greater dimension
			float max = Mathf.Max(size.x, size.y);

			// Compute scale value
			scale = targetScale * (targetSize / max);

			// Update scale value for item
			transform.localScale = new Vector3(scale, scale, scale);
		}
		else
		{
			scale = transform.localScale.x;
		}
			

		if (isClickable && autoScale)
		{
			// Size is inverse to scale, so the collider stays 0.5 units in world space. At scale
			// 0.2 it is 2.5 local units.
			float size = 0.5f / scale;
			collider.size = new Vector3(size, size, size * 2);
			collider.center = new Vector3(0, 0, -size);
		}
	}


	void OnTap()
	{
		OnClick.Execute(this);
	}

	public bool TryClaim()
	{
		// Only drops can be claimed. A growing job cannot.
		EntityDrop drop = Drop as EntityDrop;

		if (drop == null)
			return false;

		Player player = Owner.View.Entity.Player;

		if (!player.IsCurrent())
			return false;

		// Drop is cleared before claiming and restored if the claim fails.
		Drop = null;

		if (Owner.Data.ClaimDrop(drop, Owner.SplitDrop))
		{
			return true;
		}
		else
		{
			Drop = drop;
			return false;
		}
	}
}
