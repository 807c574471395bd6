using System;
using UnityEngine;

/// <summary>
/// Runs onTap when GameCamera taps this object's collider.
/// </summary>
public class OnTapListener : MonoBehaviour
{
	public Action onTap;

	void OnTap()
	{
		if (onTap != null)
			onTap();
	}
}
