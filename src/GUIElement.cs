using System;
using System.Collections.Generic;

/// <summary>
/// A GUI element of kind T (window, menu, screen). The elements of one kind that are open are kept
/// in Opened, in the order they opened; OnOpened and OnClosed tell when one joins or leaves it.
/// </summary>
public abstract class GUIElement<T> : GUIElementBase where T : GUIElement<T>
{
	public static readonly List<T> Opened = new List<T>();

	public static event Action<T> OnOpened;
	public static event Action<T> OnClosed;

	/// <summary>
	/// Adds this element to Opened; an element already there is not added or announced again.
	/// </summary>
	protected void MarkOpened()
	{
		T element = (T)this;
		if (Opened.Contains(element))
			return;
		Opened.Add(element);
		if (OnOpened != null)
			OnOpened(element);
	}

	/// <summary>
	/// Removes this element from Opened; only an element that was there is announced.
	/// </summary>
	protected void MarkClosed()
	{
		T element = (T)this;
		if (!Opened.Remove(element))
			return;
		if (OnClosed != null)
			OnClosed(element);
	}
}
