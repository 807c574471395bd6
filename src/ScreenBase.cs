/*
 * A GUI screen whose open state is simply its GameObject being active. Open and Close record the
 * state with MarkOpened/MarkClosed before toggling it.
 */
using UnityEngine;

public class ScreenBase : GUIElement<ScreenBase>
{
	public bool IsOpened { get { return gameObject.activeSelf; } }

	public override void Init()
	{
		// Briefly activating the object lets Unity run its Awake once, then leaves the screen
		// hidden.
		gameObject.SetActive(true);
		gameObject.SetActive(false);
	}

	protected virtual void Awake() { }

	public virtual void Open()
	{
		MarkOpened();
		gameObject.SetActive(true);
	}

	public virtual void Close()
	{
		MarkClosed();
		gameObject.SetActive(false);
	}
}
