// Stands in for iTween (Bob Berkebile's tweening library) as the game uses it: MoveTo along a
// path given in an iTween.Hash, Stop, EaseType, and the path helpers PreparePath and Interp that
// the game's copy made public. A MoveTo adds an iTween component to the target that moves it a
// little every frame (Update, scaled time) and, at the end, sends "oncomplete" to the target.
// Paths are Catmull-Rom splines through the given points.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad,
		easeOutQuad,
		easeInOutQuad,
		easeInCubic,
		easeOutCubic,
		easeInOutCubic,
		easeInQuart,
		easeOutQuart,
		easeInOutQuart,
		easeInQuint,
		easeOutQuint,
		easeInOutQuint,
		easeInSine,
		easeOutSine,
		easeInOutSine,
		easeInExpo,
		easeOutExpo,
		easeInOutExpo,
		easeInCirc,
		easeOutCirc,
		easeInOutCirc,
		linear,
		spring,
		easeInBounce,
		easeOutBounce,
		easeInOutBounce,
		easeInBack,
		easeOutBack,
		easeInOutBack,
		easeInElastic,
		easeOutElastic,
		easeInOutElastic,
		punch,
	}

	/// <summary>Makes the argument table from name/value pairs.</summary>
	public static Hashtable Hash(params object[] args)
	{
		if (args.Length % 2 != 0)
			throw new ArgumentException("iTween.Hash needs name/value pairs");
		var table = new Hashtable(args.Length / 2);
		for (int i = 0; i < args.Length; i += 2)
			table[((string)args[i]).ToLowerInvariant()] = args[i + 1];
		return table;
	}

	/// <summary>Moves the target over "time" seconds (default 1) after "delay", eased by
	/// "easetype" (default easeOutExpo): along "path" (Transform[] or Vector3[]; from the current
	/// position first, unless "movetopath" is false) or to "position" (Vector3 or Transform).
	/// "orienttopath" turns it to face the way it goes, within "looktime" seconds (default 0).
	/// At the end "oncomplete" (a method name) is sent to "oncompletetarget" (default the target)
	/// with "oncompleteparams".</summary>
	public static void MoveTo(GameObject target, Hashtable args)
	{
		var tween = target.AddComponent<iTween>();
		tween.Setup(args);
	}

	/// <summary>Stops every iTween on the object at once.</summary>
	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
			tween.Kill();
	}

	/// <summary>Pads the points for Interp: one extra point before the first and after the last,
	/// continuing the end segments (or closing the loop when the path ends where it starts).</summary>
	public static Vector3[] PreparePath(Vector3[] path)
	{
		int n = path.Length;
		var padded = new Vector3[n + 2];
		Array.Copy(path, 0, padded, 1, n);
		if (n == 1)
		{
			padded[0] = padded[2] = path[0];
			return padded;
		}
		if (path[0] == path[n - 1])
		{
			// Closed path: the padding wraps around.
			padded[0] = path[n - 2];
			padded[n + 1] = path[1];
		}
		else
		{
			padded[0] = path[0] + (path[0] - path[1]);
			padded[n + 1] = path[n - 1] + (path[n - 1] - path[n - 2]);
		}
		return padded;
	}

	public static Vector3[] PreparePath(Transform[] path)
	{
		var points = new Vector3[path.Length];
		for (int i = 0; i < path.Length; i++)
			points[i] = path[i].position;
		return PreparePath(points);
	}

	/// <summary>The point at t (0..1) of the Catmull-Rom spline through a PreparePath'd array;
	/// the spline passes through every original point, evenly split by segment count.</summary>
	public static Vector3 Interp(Vector3[] pts, float t)
	{
		int sections = pts.Length - 3;
		if (sections < 1)
			return pts.Length > 1 ? pts[1] : pts[0];
		t = Mathf.Clamp01(t);
		int current = Mathf.Min(Mathf.FloorToInt(t * sections), sections - 1);
		float u = t * sections - current;

		Vector3 p0 = pts[current], p1 = pts[current + 1], p2 = pts[current + 2], p3 = pts[current + 3];
		float u2 = u * u, u3 = u2 * u;
		return 0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
	}

	// ---- one running tween ----

	Vector3[] path;      // padded spline points, or null for a straight move
	Vector3 from, to;
	float time = 1f;
	float delay;
	float elapsed;
	EaseType ease = EaseType.easeOutExpo;
	bool orientToPath;
	float lookTime;
	string onComplete;
	GameObject onCompleteTarget;
	object onCompleteParams;
	bool started;
	bool stopped;

	void Setup(Hashtable args)
	{
		time = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1f;
		delay = args.Contains("delay") ? Convert.ToSingle(args["delay"]) : 0f;
		if (args.Contains("easetype"))
		{
			object e = args["easetype"];
			ease = e is string ? (EaseType)Enum.Parse(typeof(EaseType), (string)e, true) : (EaseType)e;
		}
		orientToPath = args.Contains("orienttopath") && (bool)args["orienttopath"];
		lookTime = args.Contains("looktime") ? Convert.ToSingle(args["looktime"]) : 0f;
		onComplete = args["oncomplete"] as string;
		onCompleteTarget = args["oncompletetarget"] as GameObject ?? gameObject;
		onCompleteParams = args["oncompleteparams"];

		if (args.Contains("path"))
		{
			var points = new List<Vector3>();
			object p = args["path"];
			if (p is Transform[])
				foreach (Transform t in (Transform[])p) points.Add(t.position);
			else
				points.AddRange((Vector3[])p);
			bool moveToPath = !args.Contains("movetopath") || (bool)args["movetopath"];
			if (moveToPath && (points.Count == 0 || points[0] != transform.position))
				points.Insert(0, transform.position);
			path = PreparePath(points.ToArray());
		}
		else if (args.Contains("position"))
		{
			object p = args["position"];
			to = p is Transform ? ((Transform)p).position : (Vector3)p;
		}
		else
			to = transform.position;
	}

	void Kill()
	{
		stopped = true;
		enabled = false;
		Destroy(this);
	}

	void Update()
	{
		if (stopped)
			return;

		if (!started)
		{
			if (delay > 0f)
			{
				delay -= Time.deltaTime;
				return;
			}
			started = true;
			from = transform.position;
		}

		elapsed += Time.deltaTime;
		float percent = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
		float eased = Ease(ease, percent);
		Vector3 position = path != null ? Interp(path, eased) : Vector3.LerpUnclamped(from, to, eased);

		if (orientToPath)
		{
			Vector3 ahead = path != null ? Interp(path, Mathf.Min(1f, eased + 0.05f)) : to;
			Vector3 dir = ahead - position;
			if (dir.sqrMagnitude > 1e-8f)
			{
				Quaternion look = Quaternion.LookRotation(dir);
				transform.rotation = lookTime > 0f ? Quaternion.Slerp(transform.rotation, look, Time.deltaTime / lookTime) : look;
			}
		}
		transform.position = position;

		if (percent >= 1f)
		{
			stopped = true;
			Destroy(this);
			if (!string.IsNullOrEmpty(onComplete) && onCompleteTarget != null)
				onCompleteTarget.SendMessage(onComplete, onCompleteParams, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>Eases t (0..1) to 0..1 (some curves overshoot).</summary>
	static float Ease(EaseType type, float t)
	{
		const float PI = Mathf.PI;
		switch (type)
		{
			case EaseType.linear: return t;
			case EaseType.easeInQuad: return t * t;
			case EaseType.easeOutQuad: return t * (2f - t);
			case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
			case EaseType.easeInCubic: return t * t * t;
			case EaseType.easeOutCubic: return 1f - Mathf.Pow(1f - t, 3f);
			case EaseType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
			case EaseType.easeInQuart: return t * t * t * t;
			case EaseType.easeOutQuart: return 1f - Mathf.Pow(1f - t, 4f);
			case EaseType.easeInOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 4f) / 2f;
			case EaseType.easeInQuint: return t * t * t * t * t;
			case EaseType.easeOutQuint: return 1f - Mathf.Pow(1f - t, 5f);
			case EaseType.easeInOutQuint: return t < 0.5f ? 16f * t * t * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 5f) / 2f;
			case EaseType.easeInSine: return 1f - Mathf.Cos(t * PI / 2f);
			case EaseType.easeOutSine: return Mathf.Sin(t * PI / 2f);
			case EaseType.easeInOutSine: return -(Mathf.Cos(PI * t) - 1f) / 2f;
			case EaseType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
			case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case EaseType.easeInOutExpo:
				if (t <= 0f || t >= 1f) return t;
				return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
			case EaseType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
			case EaseType.easeOutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
			case EaseType.easeInOutCirc:
				return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (Mathf.Sqrt(1f - Mathf.Pow(-2f * t + 2f, 2f)) + 1f) / 2f;
			case EaseType.easeInBounce: return 1f - BounceOut(1f - t);
			case EaseType.easeOutBounce: return BounceOut(t);
			case EaseType.easeInOutBounce: return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) / 2f : (1f + BounceOut(2f * t - 1f)) / 2f;
			case EaseType.easeInBack: { const float c = 1.70158f; return (c + 1f) * t * t * t - c * t * t; }
			case EaseType.easeOutBack: { const float c = 1.70158f; float s = t - 1f; return 1f + (c + 1f) * s * s * s + c * s * s; }
			case EaseType.easeInOutBack:
			{
				const float c = 1.70158f * 1.525f;
				return t < 0.5f
					? (Mathf.Pow(2f * t, 2f) * ((c + 1f) * 2f * t - c)) / 2f
					: (Mathf.Pow(2f * t - 2f, 2f) * ((c + 1f) * (t * 2f - 2f) + c) + 2f) / 2f;
			}
			case EaseType.easeInElastic:
				if (t <= 0f || t >= 1f) return t;
				return -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((t * 10f - 10.75f) * (2f * PI / 3f));
			case EaseType.easeOutElastic:
				if (t <= 0f || t >= 1f) return t;
				return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * PI / 3f)) + 1f;
			case EaseType.easeInOutElastic:
			{
				if (t <= 0f || t >= 1f) return t;
				float c = 2f * PI / 4.5f;
				return t < 0.5f
					? -(Mathf.Pow(2f, 20f * t - 10f) * Mathf.Sin((20f * t - 11.125f) * c)) / 2f
					: Mathf.Pow(2f, -20f * t + 10f) * Mathf.Sin((20f * t - 11.125f) * c) / 2f + 1f;
			}
			case EaseType.spring:
			case EaseType.punch:
				// Overshoots and settles: a damped swing that ends at 1.
				return t >= 1f ? 1f : 1f - Mathf.Cos(t * PI * 4.5f) * Mathf.Exp(-6f * t);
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
}
