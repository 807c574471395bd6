/*
 * Schedules Android local notifications while the app is paused and cancels them on resume or
 * start. GenPushes records, for each entity category, the longest remaining job time. It sorts
 * these ascending and schedules category notifications spaced more than minNextTime apart. It then
 * adds localized daily reminders for days 1 to 13 and one for the daily entity's current job.
 * Texts that contain "#!#" count as missing translations and are skipped.
 */
using UnityEngine;
using Mimenia.SDK.Entities;
using Comparison = System.Comparison<Mimenia.SDK.Plugins.PushNotifications.timeState>;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.Plugins
{
	public class PushNotifications : MonoBehaviour
	{
		public static int nextSec = 0;
		/// <summary>
		/// Minimum gap in seconds (4 hours) between two scheduled category notifications.
		/// </summary>
		int minNextTime = 14400;

		void GenPushes()
		{
			clearLocalNotifications();

			int n = 1;

			System.Collections.Generic.List<timeState> bonusTimers = new System.Collections.Generic.List<timeState>();

			int timer = 0;

			long time = Clocks.time;

			System.Collections.Generic.List<EntityBase> entities = Player.Current.Entities.GetEntities();

			foreach (var entity in entities)
			{
				ComponentJobQueueData jobData = entity.GetData<ComponentJobQueueData>();
				if (jobData == null || !jobData.GotJob()) continue;
				EntityJob[] jobs = jobData.GetJobs().ToArray();
				EntityJob job = jobs.Last(null);
				if (job == null || job.endingTime <= time) continue;
				timer = (int) (job.endingTime - time);
				foreach (timeState t in bonusTimers)
				{
					if (t.type == entity.EntityData.Category)
					{
						// A category already listed keeps the larger remaining time. Timer is
						// zeroed so no second entry is added.
						if (t.timer < timer) t.timer = timer;
						timer = 0;
						break;
					}
				}

				if (timer > 0 && entity.EntityData.Category != EntityCategory.None) bonusTimers.Add(new timeState(entity.EntityData.Category, timer));
			}

			bonusTimers.Sort((Comparison) compByTime);

			timer = 0;

			foreach (timeState t in bonusTimers)
			{
				// Example: timers 3000, 20000 and 30000. 3000 is skipped, 20000 is scheduled, and
				// 30000 is skipped because 30000 - 20000 is not more than 14400. n advances on
				// every attempt, even a failed one.
				if (t.timer - timer > minNextTime)
				{
					if (setNotif(t, n++))
					{
						timer = t.timer;
					}
				}
			}

			// If no category passed the gap test, the longest timer is still scheduled.
			if (timer == 0 && bonusTimers.Count > 0)
			{
				setNotif(bonusTimers[bonusTimers.Count - 1], n++);
			}

			for (int i = 1; i < 14; i++)
			{
				string text = Language.Get("NOTIF_DAY" + i);
				if (!text.Contains("#!#"))
				{
					// Day reminders use IDs 6 to 18 and fire i days ahead.
					scheduleLocalNotification(text, i*24*60*60, 5 + i);
				}
			}
			
			if (EntityDaily.Current.CurrentJob != null)
			{
				// The daily-entity reminder uses ID 19.
				scheduleLocalNotification(Language.Get("NOTIF_Sappling"), (int) (EntityDaily.Current.CurrentJob.endingTime-Clocks.time),19);
			}
		}

		bool setNotif(timeState t, int pID)
		{
			string text = Language.Get("NOTIF_" + t.type);
			if (!text.Contains("#!#"))
			{
				scheduleLocalNotification(text, t.timer, pID);

				return true;
			}
			else
			{
				Debug.LogError("translation not found for " + text);
			}

			return false;
		}

		#region overrice
		public void clearLocalNotifications()
		{
			if(Application.platform!=RuntimePlatform.Android) return;
			// Cancels IDs 0 to 19, which covers the fixed reminder IDs above.
			for (int i = 0; i < 20; i++)
			{
				LocalNotification.CancelNotification(i);
			}
		}

		public void scheduleLocalNotification( string message, long seconds, int ID )
		{
			if(Application.platform!=RuntimePlatform.Android) return;
			LocalNotification.SendNotification(ID, seconds, Config.CurrentBundle.name, message, Color.gray, true, true, true, null, LocalNotification.NotificationExecuteMode.ExactAndAllowWhileIdle);
		}
		#endregion

		public class timeState
		{
			public EntityCategory type;
			public int timer;

			public timeState(EntityCategory et, int t)
			{
				this.type = et;
				this.timer = t;
			}
		}

		public static int compByTime(timeState x, timeState y)
		{
			// Sorts ascending by remaining time.
			return ((System.Math.Sign(x.timer - y.timer)));
		}

		void OnApplicationPause(bool p)
		{
			// Pending notifications exist only while the app is in the background.
			if (!p)
				clearLocalNotifications();
			else GenPushes();
		}
		
		void Start()
		{
			OnApplicationPause(false);
		}
	}
}
