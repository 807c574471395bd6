// Stands in for NGUI's EventDelegate: a callback kept in a list (e.g. UITweener.onFinished) and
// run when the event happens.
using System.Collections.Generic;

public class EventDelegate
{
	public delegate void Callback();

	Callback callback;

	public EventDelegate() { }

	public EventDelegate(Callback call)
	{
		callback = call;
	}

	public void Set(Callback call)
	{
		callback = call;
	}

	/// <summary>Runs the callback; false when there is none.</summary>
	public bool Execute()
	{
		if (callback == null)
			return false;
		callback();
		return true;
	}

	/// <summary>Runs every delegate of the list. The list may be changed (even replaced on its
	/// owner) by the callbacks: the ones present when it started all run once.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
			return;
		foreach (EventDelegate del in list.ToArray())
		{
			if (del != null)
				del.Execute();
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		var del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	/// <summary>Makes the callback the list's only delegate.</summary>
	public static void Set(List<EventDelegate> list, Callback callback)
	{
		list.Clear();
		list.Add(new EventDelegate(callback));
	}
}
