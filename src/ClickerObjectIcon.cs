/*
 * Clicker object shown as a sprite whose image comes from Info.Icon at init. On collect it plays a
 * short grow-out tween and returns to the clickers pool almost at once.
 */
using UnityEngine;

public class ClickerObjectIcon : ClickerObject
{
	[SerializeField] private SpriteRenderer image;

	protected override void OnInit()
	{
		base.OnInit();

		image.sprite = Info.Icon;
	}

	protected override void Reset()
	{
		base.Reset();

		// A thin 1 by 1 collider matches a flat sprite, and the Billboard keeps it facing the
		// camera.
		cldr.size = new Vector3(1, 1, 0.1f);

		if (!GetComponentInChildren<Billboard>())
		{
			gameObject.AddComponent<Billboard>();
		}

		image = GetComponentInChildren<SpriteRenderer>() ?? gameObject.AddComponent<SpriteRenderer>();
	}

	protected override void OnCollected()
	{
		IsClickable = false;

		var _dir = transform.localScale.x > 0 ? 1f : -1f;

		// Much shorter than the base animation: the grow finishes in 0.08 s, and the object is
		// despawned 0.1 s after the collect. This path always uses the clickers pool.
		TweenScaleMulti.Begin(gameObject, 0.08f, transform.localScale,
			new Vector3(_dir * 1f, 1f, 1f),
			new Vector3(_dir * 1.2f, 0.9f, 1.2f),
			new Vector3(_dir * 1.15f, 1.15f, 1.15f),
			new Vector3(_dir * 1.3f, 1.3f, 1.3f));

		this.CallTimeout(PlayPuff, 0.08f);

		PoolManager.Pools["clickers"].Despawn(transform, 0.1f);
	}
}
