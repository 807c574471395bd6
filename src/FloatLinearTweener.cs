using System;
using UnityEngine;

/// <summary>
/// Moves a float at a steady pace: forward towards `to`, in reverse back towards `from`. A whole
/// run from one end to the other takes 1/forwardSpeed (or 1/reverseSpeed) seconds. Every new value
/// goes to onApplyValue; reaching the end goes to onFinished with the direction played (true =
/// forward).
/// </summary>
public class FloatLinearTweener : MonoBehaviour
{
	public float from;
	public float to = 1f;
	public float forwardSpeed = 1f;
	public float reverseSpeed = 1f;

	public Action<float> onApplyValue;
	public Action<bool> onFinished;

	private float current;
	private bool playing;

	/// <summary>
	/// The direction last played: true forward, false reverse.
	/// </summary>
	[NonSerialized]
	public bool direction = true;

	/// <summary>
	/// Setting the value shows it at once and leaves any run going from there.
	/// </summary>
	public float value
	{
		get { return current; }
		set
		{
			current = value;
			Apply();
		}
	}

	/// <summary>
	/// Sets everything up without showing the value.
	/// </summary>
	public void Set(float _value, float _from, float _to, float _forwardSpeed, float _reverseSpeed, Action<float> _onApplyValue, Action<bool> _onFinished = null)
	{
		current = _value;
		from = _from;
		to = _to;
		forwardSpeed = _forwardSpeed;
		reverseSpeed = _reverseSpeed;
		onApplyValue = _onApplyValue;
		onFinished = _onFinished;
		playing = false;
	}

	public void Play(bool _forward)
	{
		direction = _forward;
		playing = true;
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	/// <summary>
	/// Goes back to the start of the last direction (`from` forward, `to` in reverse) and shows it.
	/// </summary>
	public void ResetToBeginning()
	{
		playing = false;
		value = direction ? from : to;
	}

	private void Update()
	{
		if (!playing)
			return;

		float target = direction ? to : from;
		float speed = direction ? forwardSpeed : reverseSpeed;
		float range = Mathf.Abs(to - from);
		// With both ends the same there is no way to go, so the end is reached at once.
		current = range > 0f ? Mathf.MoveTowards(current, target, range * speed * Time.deltaTime) : target;
		Apply();

		if (current == target)
		{
			playing = false;
			if (onFinished != null)
				onFinished(direction);
		}
	}

	private void Apply()
	{
		if (onApplyValue != null)
			onApplyValue(current);
	}
}
