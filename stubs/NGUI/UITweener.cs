// Stands in for NGUI's tween components (UITweener, TweenScale, TweenAlpha, TweenColor), applied
// here to a transform's scale and to uGUI graphics. A tweener is a component that, while enabled,
// moves its value from `from` to `to` over `duration` seconds (after `delay`), one step per frame
// in Update, eased by `method`; in the Once style it then turns itself off and runs onFinished.
// PlayForward / PlayReverse run it towards `to` / back towards `from`.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
		BounceIn,
		BounceOut,
	}

	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	public Method method = Method.Linear;
	public Style style = Style.Once;
	/// <summary>Steps by unscaled time (so a paused game still tweens), as NGUI does.</summary>
	public bool ignoreTimeScale = true;
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float factor;
	float direction = 1f;
	bool started;
	float delayLeft;

	protected virtual void Start()
	{
		// The first frame already shows the starting value.
		if (!started)
			Begin();
		Sample(factor, false);
	}

	void Begin()
	{
		started = true;
		delayLeft = delay;
	}

	protected virtual void Update()
	{
		float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!started)
			Begin();
		if (delayLeft > 0f)
		{
			delayLeft -= dt;
			if (delayLeft > 0f)
				return;
			dt = -delayLeft;
		}

		factor += direction * (duration > 0f ? dt / duration : 1000f);

		if (style == Style.Loop)
		{
			if (factor > 1f) factor -= Mathf.Floor(factor);
			else if (factor < 0f) factor += Mathf.Ceil(-factor);
		}
		else if (style == Style.PingPong)
		{
			if (factor > 1f) { factor = 2f - factor; direction = -direction; }
			else if (factor < 0f) { factor = -factor; direction = -direction; }
			factor = Mathf.Clamp01(factor);
		}

		if (style == Style.Once && (factor >= 1f || factor <= 0f))
		{
			factor = Mathf.Clamp01(factor);
			Sample(factor, true);
			enabled = false;
			EventDelegate.Execute(onFinished);
			return;
		}
		Sample(factor, false);
	}

	/// <summary>Plays towards `to` (forward) or back towards `from`.</summary>
	public void Play(bool forward)
	{
		direction = forward ? 1f : -1f;
		enabled = true;
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	/// <summary>Goes back to the start of the current direction (from when playing forward, to
	/// when playing in reverse) and shows it; the delay runs again on the next play.</summary>
	public void ResetToBeginning()
	{
		started = false;
		factor = direction < 0f ? 1f : 0f;
		Sample(factor, false);
	}

	/// <summary>Shows the value at the given point (0..1) of the tween.</summary>
	public void Sample(float at, bool isFinished)
	{
		OnUpdate(Ease(method, Mathf.Clamp01(at)), isFinished);
	}

	/// <summary>Applies the eased factor (0 = from, 1 = to) to the tweened value.</summary>
	protected abstract void OnUpdate(float factor, bool isFinished);

	static float Ease(Method m, float t)
	{
		switch (m)
		{
			case Method.EaseIn: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
			case Method.EaseOut: return Mathf.Sin(t * Mathf.PI * 0.5f);
			case Method.EaseInOut: return (1f - Mathf.Cos(t * Mathf.PI)) * 0.5f;
			case Method.BounceIn: return 1f - BounceOut(1f - t);
			case Method.BounceOut: return BounceOut(t);
		}
		return t;
	}

	static float BounceOut(float t)
	{
		const float n = 7.5625f, d = 2.75f;
		if (t < 1f / d) return n * t * t;
		if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
		if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
		t -= 2.625f / d;
		return n * t * t + 0.984375f;
	}

	/// <summary>Gets (or adds) a T on the object, set to play once from the start over
	/// duration.</summary>
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null)
			comp = go.AddComponent<T>();
		comp.started = false;
		comp.duration = duration;
		comp.factor = 0f;
		comp.direction = 1f;
		comp.style = Style.Once;
		comp.enabled = true;
		return comp;
	}
}

/// <summary>Tweens the transform's localScale.</summary>
public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	protected override void OnUpdate(float f, bool isFinished)
	{
		value = from * (1f - f) + to * f;
	}

	/// <summary>Scales from the current scale to `scale` over duration (at once if duration is 0
	/// or less).</summary>
	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = Begin<TweenScale>(go, duration);
		comp.from = comp.value;
		comp.to = scale;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}

/// <summary>Tweens the alpha of the object's uGUI Graphic (Image, Text...).</summary>
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public float value
	{
		get
		{
			Graphic graphic = GetComponent<Graphic>();
			return graphic != null ? graphic.color.a : 1f;
		}
		set
		{
			Graphic graphic = GetComponent<Graphic>();
			if (graphic != null)
			{
				Color c = graphic.color;
				c.a = value;
				graphic.color = c;
			}
		}
	}

	protected override void OnUpdate(float f, bool isFinished)
	{
		value = Mathf.Lerp(from, to, f);
	}
}

/// <summary>Tweens the colour of the object's uGUI Graphic.</summary>
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	public Color value
	{
		get
		{
			Graphic graphic = GetComponent<Graphic>();
			return graphic != null ? graphic.color : Color.white;
		}
		set
		{
			Graphic graphic = GetComponent<Graphic>();
			if (graphic != null)
				graphic.color = value;
		}
	}

	protected override void OnUpdate(float f, bool isFinished)
	{
		value = Color.LerpUnclamped(from, to, f);
	}

	/// <summary>Colours from the current colour to `color` over duration (at once if duration is
	/// 0 or less).</summary>
	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
