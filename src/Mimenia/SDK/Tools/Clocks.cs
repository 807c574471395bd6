using System;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
	/// <summary>
	/// Game time in whole seconds. time is the Unix time read once at start and carried on by the
	/// engine's clock, so timers run with the frames and still cover the time spent offline.
	/// UnixTime reads the device clock.
	/// </summary>
	public static class Clocks
	{
		private static readonly DateTime Epoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );
		private static readonly long startTime = UnixTime;
		private static readonly float startRealtime = Time.realtimeSinceStartup;

		public static long UnixTime
		{
			get { return (long)( DateTime.UtcNow - Epoch ).TotalSeconds; }
		}

		public static long time
		{
			get { return startTime + (long)( Time.realtimeSinceStartup - startRealtime ); }
		}

		private static long totalTimeBase;
		private static float totalTimeSetAt;

		/// <summary>
		/// Seconds played over all sessions: the loaded value plus the time since it was set.
		/// </summary>
		public static long totalTimeInGame
		{
			get { return totalTimeBase + (long)( Time.realtimeSinceStartup - totalTimeSetAt ); }
			set
			{
				totalTimeBase  = value;
				totalTimeSetAt = Time.realtimeSinceStartup;
			}
		}

		/// <summary>
		/// The last day boundary at _hour o'clock at or before _date: 04:00 with hour 5 gives 05:00
		/// of the day before.
		/// </summary>
		public static DateTime TrimmedDate( DateTime _date, int _hour )
		{
			DateTime boundary = _date.Date.AddHours( _hour );
			return boundary > _date ? boundary.AddDays( -1 ) : boundary;
		}

		/// <summary>
		/// Seconds until the next day change (Player.DateChangeHour).
		/// </summary>
		public static int TillDaily
		{
			get { return TillHour( Player.DateChangeHour ); }
		}

		/// <summary>
		/// Seconds from now until the next _hour o'clock.
		/// </summary>
		private static int TillHour( int _hour )
		{
			DateTime now = DateTime.Now;
			return (int)Math.Ceiling( ( TrimmedDate( now, _hour ).AddDays( 1 ) - now ).TotalSeconds );
		}

		/// <summary>
		/// The hour of the list that comes next from now; -1 for an empty list.
		/// </summary>
		public static int GetClosestHour( int[] _hours )
		{
			int best = -1;
			int bestWait = int.MaxValue;
			if( _hours == null ) return best;
			foreach( int hour in _hours )
			{
				int wait = TillHour( hour );
				if( wait < bestWait )
				{
					bestWait = wait;
					best     = hour;
				}
			}
			return best;
		}

		/// <summary>
		/// The time left until the next _hour o'clock, as SecToTime writes it.
		/// </summary>
		public static string HourToString( int _hour )
		{
			return _hour < 0 ? string.Empty : SecToTime( TillHour( _hour ) );
		}

		/// <summary>
		/// A timer text: "1d 02h" from a day on, "1:02:03" from an hour on, "02:03" below. Negative
		/// values show as zero.
		/// </summary>
		public static string SecToTime( this float _seconds )
		{
			long total = _seconds > 0 ? (long)Math.Ceiling( _seconds ) : 0;
			long days  = total / 86400;
			long hours = total % 86400 / 3600;
			long mins  = total % 3600 / 60;
			long secs  = total % 60;
			if( days > 0 ) return string.Format( "{0}d {1:00}h", days, hours );
			if( hours > 0 ) return string.Format( "{0}:{1:00}:{2:00}", hours, mins, secs );
			return string.Format( "{0:00}:{1:00}", mins, secs );
		}

		/// <summary>
		/// A countdown in whole minutes and seconds: 3725 gives "62:05".
		/// </summary>
		public static string MinuteCounter( long _seconds )
		{
			if( _seconds < 0 ) _seconds = 0;
			return string.Format( "{0:00}:{1:00}", _seconds / 60, _seconds % 60 );
		}
	}
}
