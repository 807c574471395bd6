/*
 * Clicker object that idles by switching between random idle animations at random intervals. It
 * plays an optional spawn animation and, on collect, a random click animation before the base
 * shrink-and-despawn. It works with either an Animator or a SkeletonAnimation, whose references
 * are filled in Reset and, as a fallback, in Awake.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

[ExecuteInEditMode]
public class ClickerObjectAnimated : ClickerObject
{
	/// <summary>
	/// Hidden serialized references set by Reset in the editor, so no lookup is needed at runtime
	/// when they are already stored.
	/// </summary>
	[SerializeField, HideInInspector] Animator mechanim;
	[SerializeField, HideInInspector] SkeletonAnimation spine;

	[Tooltip("Время ожидания между сменами анимаций простоя. Нахоидтся случайное значение в указанном промежутке.")]
	public FloatPair AnimationChangeTimer = new FloatPair(3, 5);

	[Tooltip("Время перед уничтожением сущности после клика на неё")]
	public float DestroyTimeout = 1f;

	public string SpawnAnims = string.Empty;
	public string[] IdleAnims = { "Idle" };
	public string[] ClickAnims = { "Click" };


	protected override void Awake()
	{
		base.Awake();

		// Searches only when neither reference was stored, so an object that stored just one keeps
		// it as is.
		if (mechanim == null && spine == null)
		{
			mechanim = GetComponentInChildren<Animator>();
			spine = GetComponentInChildren<SkeletonAnimation>();
		}
	}

	protected override void OnInit()
	{
		base.OnInit();

		// An empty SpawnAnims skips Play on the Animator. The skeleton always receives the name,
		// empty or not.
		if (mechanim != null && SpawnAnims != string.Empty)
		{
			mechanim.Play(SpawnAnims);
		}

		if (spine != null)
		{
			spine.AnimationName = SpawnAnims;
		}
	}

	protected override void OnCollected()
	{
		IsClickable = false;

		// Stops the idle loop so a later idle switch cannot replace the click animation during
		// DestroyTimeout.
		StopAllCoroutines();

		if (mechanim != null)
		{
			if (ClickAnims.Length > 0)
			{
				mechanim.Play(ClickAnims.GetRandom());
			}

			this.CallTimeout(base.OnCollected, DestroyTimeout);
		}
		else if (spine != null)
		{
			if (ClickAnims.Length > 0)
			{
				spine.AnimationName = ClickAnims.GetRandom();
			}

			spine.Update();

			this.CallTimeout(base.OnCollected, DestroyTimeout);
		}
		else
		{
			base.OnCollected();
		}

	}

	private IEnumerator Animator()
	{
		// The first switch waits for the end of the first frame, then for a random interval. The
		// loop runs until OnDisable or OnCollected stops it.
		yield return new WaitForEndOfFrame();

		while (true)
		{
			yield return new WaitForSeconds(Random.Range(AnimationChangeTimer.Left, AnimationChangeTimer.Right));

			if (mechanim != null)
			{
				mechanim.Play(IdleAnims.GetRandom());
			}
			if (spine != null)
			{
				spine.AnimationName = IdleAnims.GetRandom();
				spine.Update();
			}
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// With no idle animations configured, the loop is never started.
		if (IdleAnims.Length > 0)
		{
			StartCoroutine(Animator());
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		
		StopAllCoroutines();
	}

	protected override void Reset()
	{
		base.Reset();

		mechanim = GetComponentInChildren<Animator>();
		spine = GetComponentInChildren<SkeletonAnimation>();
	}
}
