using UnityEngine;

/// <summary>
/// Easing curves: each gives the value between start (t = 0) and end (t = 1) at t.
/// </summary>
public static class Easing
{
	public delegate float EaseFunction(float start, float end, float t);

	public static float linear(float start, float end, float t)
	{
		return Mathf.LerpUnclamped(start, end, t);
	}

	/// <summary>
	/// Slow at both ends along quarter circles, fastest in the middle.
	/// </summary>
	public static float easeInOutCirc(float start, float end, float t)
	{
		float change = end - start;
		t *= 2f;
		if (t < 1f)
			return start - change * 0.5f * (Mathf.Sqrt(1f - t * t) - 1f);
		t -= 2f;
		return start + change * 0.5f * (Mathf.Sqrt(1f - t * t) + 1f);
	}

	/// <summary>
	/// Backs off a little past the start, then overshoots the end a little before settling.
	/// </summary>
	public static float easeInOutBack(float start, float end, float t)
	{
		const float overshoot = 1.70158f * 1.525f;
		float change = end - start;
		t *= 2f;
		if (t < 1f)
			return start + change * 0.5f * (t * t * ((overshoot + 1f) * t - overshoot));
		t -= 2f;
		return start + change * 0.5f * (t * t * ((overshoot + 1f) * t + overshoot) + 2f);
	}

	/// <summary>
	/// Reaches the end and bounces on it three times, each bounce smaller.
	/// </summary>
	public static float easeOutBounce(float start, float end, float t)
	{
		float change = end - start;
		const float n = 7.5625f;
		const float d = 2.75f;
		if (t < 1f / d)
			return start + change * (n * t * t);
		if (t < 2f / d)
		{
			t -= 1.5f / d;
			return start + change * (n * t * t + 0.75f);
		}
		if (t < 2.5f / d)
		{
			t -= 2.25f / d;
			return start + change * (n * t * t + 0.9375f);
		}
		t -= 2.625f / d;
		return start + change * (n * t * t + 0.984375f);
	}

	/// <summary>
	/// Springs past the end and swings around it, dying out.
	/// </summary>
	public static float easeOutElastic(float start, float end, float t)
	{
		float change = end - start;
		if (t <= 0f)
			return start;
		if (t >= 1f)
			return end;
		const float period = 0.3f;
		const float shift = period / 4f;
		return start + change * (Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - shift) * (2f * Mathf.PI) / period) + 1f);
	}
}
