using System;

/// <summary>
/// Events shared by the GUI: a recipe icon picked up or dropped (with its item id), and the main
/// interface shown or hidden.
/// </summary>
public static class UIEventManager
{
	public static Action<int> onReciepeDragStart;
	public static Action<int> onReciepeDragEnd;

	/// <summary>
	/// Raised with true when the main interface should show, false when it should hide.
	/// </summary>
	public static event Action<bool> OnUIVisibilityChanged;

	public static void SetUIHidden(bool _hidden)
	{
		if (OnUIVisibilityChanged != null)
			OnUIVisibilityChanged(!_hidden);
	}
}
