// Stands in for the Android local-notification plug-in (class LocalNotification): it prints each
// notification it schedules or cancels, as the device would show it.
using UnityEngine;

public class LocalNotification
{
	public enum NotificationExecuteMode
	{
		Inexact = 0,
		Exact = 1,
		ExactAndAllowWhileIdle = 2,
	}

	public static void SendNotification(int id, long delay, string title, string message, Color bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", NotificationExecuteMode executeMode = NotificationExecuteMode.Inexact)
	{
		System.Console.WriteLine("notification " + id + " in " + delay + " s: " + title + ": " + message);
	}

	public static void CancelNotification(int id)
	{
		System.Console.WriteLine("notification " + id + " cancelled");
	}
}
