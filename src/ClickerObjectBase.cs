/*
 * Base behaviour for tappable scene objects. It moves them to the clicker layer and keeps the
 * collider's enabled state tied to IsClickable. It plays a pop-in scale tween on init and a
 * squash-and-shrink tween with a particle puff on collect. After collect the object is despawned
 * to the clickers pool, or destroyed if it was not pooled.
 */
using UnityEngine;

public class ClickerObjectBase : MonoBehaviour
{
	[SerializeField] protected BoxCollider cldr;

	protected Vector3 initialScale = Vector3.one;

	/// <summary>
	/// The collider mirrors this flag, so a non-clickable object receives no taps at all.
	/// </summary>
	private bool isClickable = true;
	protected bool IsClickable
	{
		get { return isClickable; }
		set
		{
			isClickable = value;
			if (cldr != null) cldr.enabled = value;
		}
	}

	protected virtual void Awake()
	{
		gameObject.layer = LayersManager.clickerLayer;

		// The scale at Awake is the starting point of the pop-in tween on every later init,
		// including for pooled reuse.
		initialScale = transform.localScale;

		if (cldr != null) cldr.enabled = isClickable;
	}

	public virtual void Init()
	{
		OnInit();
	}

	protected virtual void OnInit()
	{
		// Clicks stay off until the pop-in tween finishes, which avoids collecting an object while
		// it is still growing.
		IsClickable = false;

		var _tween = TweenScaleMulti.Begin(gameObject, 0.3f, initialScale, Vector3.zero, Vector3.one * 1.1f, Vector3.one);
		_tween.onFinished.Add(new EventDelegate(() => IsClickable = true));
	}

	protected virtual void OnCollected()
	{
		IsClickable = false;

		// The sign of X is kept on every keyframe so a mirrored object does not flip during the
		// squash.
		var _dir = transform.localScale.x > 0 ? 1f : -1f;

		TweenScaleMulti.Begin(gameObject, 0.5f, transform.localScale,
			new Vector3(_dir * 1f, 1f, 1f),
			new Vector3(_dir * 1.2f, 0.9f, 1.2f),
			new Vector3(_dir * 1.15f, 0.95f, 1.15f),
			new Vector3(_dir * 1.1f, 1.1f, 1.1f),
			new Vector3(_dir * 1f, 1f, 1f),
			Vector3.zero);

		this.CallTimeout(PlayPuff, 0.5f);

		var _pool = PoolManager.Pools["clickers"];
		// Pooled objects return to the pool and others are destroyed, both after one second, once
		// the 0.5 s tween and the puff are done.
		if (_pool.IsSpawned(transform))
		{
			_pool.Despawn(transform, 1f);
		}
		else
		{
			Destroy(gameObject, 1f);
		}
	}

	protected void PlayPuff()
	{
		PlayPuff(transform.position);
	}
	/// <summary>
	/// Spawns the named effect from the particles pool and restarts all its particle systems,
	/// including inactive children, so a reused instance replays. It despawns the effect after 4
	/// seconds and returns its transform.
	/// </summary>
	public static Transform PlayPuff(Vector3 _position, string _effectName = "Puff")
	{
		var _pool = PoolManager.Pools["particles"];
		var _obj = _pool.Spawn(_effectName);
		_obj.transform.position = _position;

		foreach (var _part in _obj.GetComponentsInChildren<ParticleSystem>(true))
		{
			_part.Play();
		}
		_pool.Despawn(_obj, 4f);

		return _obj;
	}

	protected virtual void Reset()
	{
		// Runs when the component is added or reset in the editor: it uses an existing child
		// BoxCollider or adds one, and makes it a trigger.
		cldr = GetComponentInChildren<BoxCollider>() ?? gameObject.AddComponent<BoxCollider>();
		cldr.isTrigger = true;
	}
}
