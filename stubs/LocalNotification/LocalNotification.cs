// Stands in for the Android local-notification plug-in (class LocalNotification): it prints each
// notification it schedules or cancels, as the device would show it, and records them.
using System.Collections.Generic;
using UnityEngine;

public class LocalNotification
{
	public enum NotificationExecuteMode
	{
		Inexact = 0,
		Exact = 1,
		ExactAndAllowWhileIdle = 2,
	}

	public class Scheduled
	{
		public int id;
		public long delaySeconds;
		public string title;
		public string message;
		public Color bgColor;
		public bool sound;
		public bool vibrate;
		public bool lights;
		public string bigIcon;
		public NotificationExecuteMode executeMode;
	}

	/// <summary>Notifications now pending, by id (a new one with the same id replaces the old).</summary>
	public static readonly Dictionary<int, Scheduled> Pending = new Dictionary<int, Scheduled>();

	/// <summary>Every SendNotification call, in order.</summary>
	public static readonly List<Scheduled> Sent = new List<Scheduled>();

	/// <summary>Every id passed to CancelNotification, in order.</summary>
	public static readonly List<int> Cancelled = new List<int>();

	public static void SendNotification(int id, long delay, string title, string message, Color bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", NotificationExecuteMode executeMode = NotificationExecuteMode.Inexact)
	{
		var n = new Scheduled
		{
			id = id,
			delaySeconds = delay,
			title = title,
			message = message,
			bgColor = bgColor,
			sound = sound,
			vibrate = vibrate,
			lights = lights,
			bigIcon = bigIcon,
			executeMode = executeMode,
		};
		Pending[id] = n;
		Sent.Add(n);
		System.Console.WriteLine("notification " + id + " in " + delay + " s: " + title + ": " + message);
	}

	public static void CancelNotification(int id)
	{
		Cancelled.Add(id);
		if (Pending.Remove(id)) System.Console.WriteLine("notification " + id + " cancelled");
	}
}
