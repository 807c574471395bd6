/*
 * Show activates the object and plays "Show". Hide plays "Hide" and marks the panel closing, and
 * AnimatorFinish deactivates it. IsOpen is false while the hide animation runs.
 */
using UnityEngine;

public class FakeWindow: MonoBehaviour
{
	[SerializeField]
	private Animation animator;

	private bool isClosing = false;

	public bool IsOpen
	{
		get
		{
			return gameObject.activeSelf && !isClosing;
		}
		set
		{
			if (value)
				Show();
			else
				Hide();
		}
	}

	public void Show()
	{
		isClosing = false;
		gameObject.SetActive(true);
		if (animator != null)
			animator.CrossFade("Show", 0);
	}

	public void Hide()
	{
		if (animator != null)
		{
			isClosing = true;
			animator.CrossFade("Hide", 0);
		}
		else
			AnimatorFinish();
	}

	/// <summary>
	/// Without an Animation, Hide calls this at once; with one, the panel stays active until this
	/// is called.
	/// </summary>
	protected void AnimatorFinish()
	{
		isClosing = false;
		gameObject.SetActive(false);
	}
}
