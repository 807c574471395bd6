using UnityEngine;

/// <summary>
/// Scales through several stages in turn over the tween's duration, e.g. 0 → 1.1 → 1 for a pop-in.
/// The stages are factors of BaseScale's size and carry their own sign, so a mirrored object keeps
/// its mirroring only when its stages say so.
/// </summary>
public class TweenScaleMulti : UITweener
{
	public Vector3 BaseScale = Vector3.one;
	public Vector3[] Stages = { Vector3.one };

	private void Awake()
	{
		BaseScale = transform.localScale;
	}

	/// <summary>
	/// The scale at _factor (0 = first stage, 1 = last), the stages evenly spread over it.
	/// </summary>
	public Vector3 Evaluate(float _factor)
	{
		if (Stages == null || Stages.Length == 0)
			return BaseScale;
		Vector3 size = new Vector3(Mathf.Abs(BaseScale.x), Mathf.Abs(BaseScale.y), Mathf.Abs(BaseScale.z));
		if (Stages.Length == 1)
			return Vector3.Scale(size, Stages[0]);

		float position = Mathf.Clamp01(_factor) * (Stages.Length - 1);
		int stage = Mathf.Min(Mathf.FloorToInt(position), Stages.Length - 2);
		Vector3 value = Vector3.LerpUnclamped(Stages[stage], Stages[stage + 1], position - stage);
		return Vector3.Scale(size, value);
	}

	protected override void OnUpdate(float _factor, bool _isFinished)
	{
		transform.localScale = Evaluate(_factor);
	}

	/// <summary>
	/// Plays the stages once on _go from the first over _duration seconds, relative to _baseScale.
	/// </summary>
	public static TweenScaleMulti Begin(GameObject _go, float _duration, Vector3 _baseScale, params Vector3[] _stages)
	{
		TweenScaleMulti tween = Begin<TweenScaleMulti>(_go, _duration);
		tween.BaseScale = _baseScale;
		tween.Stages = _stages;
		tween.Sample(0f, false);
		if (_duration <= 0f)
		{
			tween.Sample(1f, true);
			tween.enabled = false;
		}
		return tween;
	}
}
