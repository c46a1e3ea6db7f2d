/*
 * Extensions that reduce TimeSpan and DateTime values to a time of day and format a TimeSpan as an
 * ISO 8601 duration.
 */
using System;

namespace Utils
{
	public static class TimeSpansExtensions
	{
		public static TimeSpan DbTimeSpan(this TimeSpan t)
		{
			// Going through DateTime drops whole days, so 1 day 2 h 30 min becomes 2:30:00; a
			// negative span throws ArgumentOutOfRangeException.
			DateTime d = new DateTime(t.Ticks);
			return new TimeSpan(0, d.Hour, d.Minute, d.Second, d.Millisecond);
		}

		public static TimeSpan TimeOfDayNoSeconds(this DateTime time)
		{
			return time.NoSeconds().TimeOfDay;
		}

		public static TimeSpan TimeOfDayNoSeconds(this TimeSpan time)
		{
			return new DateTime(time.Ticks).TimeOfDayNoSeconds();
		}

		public static string ToIso8601(this TimeSpan time)
		{
			// Milliseconds are padded to three digits, so 5 ms prints as "0.005S".
			return time.Days == 0 ? $"PT{time.Hours}H{time.Minutes}M{time.Seconds}.{time.Milliseconds:D3}S" : $"P{time.Days}DT{time.Hours}H{time.Minutes}M{time.Seconds}.{time.Milliseconds:D3}S";
		}
	}
}
