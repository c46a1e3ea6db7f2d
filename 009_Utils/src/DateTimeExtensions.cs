/*
 * Extension helpers for calendar and clock arithmetic: finding a weekday's position in its month,
 * mapping weekdays to a Monday-first enum and three-letter codes, moving between server (UTC),
 * machine-local and Pacific wall-clock readings, converting to and from Unix-epoch counts, and
 * reading zone offsets. Many conversions keep only a clock reading and relabel it with offset zero
 * or the local offset, so callers must know which form a value is in. The Pacific helpers share
 * one lazily cached TimeZoneInfo, and every Pacific result is clamped so it is never earlier than
 * Epoch.
 */
using System;

namespace Utils
{
  public static class DateTimeExtensions
  {
    /// <summary>
    /// Numbers days from Monday = 1 to Sunday = 7 with UNKNOWN = 0, so the underlying values differ
    /// from System.DayOfWeek, where Sunday is 0.
    /// </summary>
    public enum WEEK_DAY : byte
    {
      UNKNOWN = 0,
      MONDAY,
      TUESDAY,
      WEDNESDAY,
      THURSDAY,
      FRIDAY,
      SATURDAY,
      SUNDAY
    }

    /// <summary>
    /// One millisecond short of midnight; Add on a midnight value gives 23:59:59.999 on that date.
    /// </summary>
    public static readonly TimeSpan END_OF_DAY = new TimeSpan(0, 23, 59, 59, 999);
    public static readonly TimeSpan START_OF_DAY = new TimeSpan();
    /// <summary>
    /// Built without a Kind, so it is DateTimeKind.Unspecified, and DateTime subtraction against it
    /// ignores the other value's Kind.
    /// </summary>
    public static readonly DateTime Epoch = new DateTime(1970, 1, 1);
    public static readonly TimeSpan ONE_HOUR = new TimeSpan(1, 0, 0);
    /// <summary>
    /// Filled on first read of PacificTimeZoneInfo and reused afterwards.
    /// </summary>
    private static TimeZoneInfo _PacificTimeZoneInfo = null;

    public const string PACIFIC_STANDARD_TIME = "Pacific Standard Time";
    public const string MONDAY_SHORT = "MON";
    public const string TUESDAY_SHORT = "TUE";
    public const string WEDNESDAY_SHORT = "WED";
    public const string THURSDAY_SHORT = "THU";
    public const string FRIDAY_SHORT = "FRI";
    public const string SATURDAY_SHORT = "SAT";
    public const string SUNDAY_SHORT = "SUN";

    public static (DayOfWeek DayOfWeek, int Ordinal) GetDayOfWeekAndOrdinal(this DateTimeOffset date)
    {
      // Midnight on day 1 of the same month, keeping the input's offset so both dates are in the
      // same calendar.
      var firstDayOfMonth = new DateTimeOffset(date.Year, date.Month, 1, 0, 0, 0, date.Offset);
      var first = firstDayOfMonth.DayOfWeek;
      var dayOfWeek = date.DayOfWeek;
      // Both branches count whole weeks before this day plus one, so the 1st to 7th give ordinal 1
      // and the 8th gives 2; for example a Sunday on the 12th is the second Sunday, because (12 +
      // 6) / 7 = 2.
      var dayNumberInWeek = first <= dayOfWeek
        ? ((date.Day - 1) / 7) + 1
        : (date.Day + 6) / 7;
      return (DayOfWeek: dayOfWeek, Ordinal: dayNumberInWeek);
    }

    public static int WeekOfMonth(this DateTimeOffset dateTime)
    {
      var beginningOfMonth = new DateTimeOffset(dateTime.Year, dateTime.Month, 1, 0, 0, 0, dateTime.Offset);

      // To cater for Monday as the first day of the week
      var daysOffset = (int)beginningOfMonth.DayOfWeek - 1;
      if (daysOffset < 0)
        daysOffset = 6;

      // Zero-based week index counted from Mondays: if the month starts on a Wednesday (offset 2),
      // the 6th, a Monday, gives (5 + 2) / 7 = 1, while the 1st to 5th give 0; the cast drops any
      // fraction of a day.
      return ((int)(dateTime - beginningOfMonth).TotalDays + daysOffset) / 7;
    }

    /// <summary>
    /// The DateTimeOffset constructor gives Utc values offset zero and Local or Unspecified values
    /// the machine's local offset.
    /// </summary>
    public static int WeekOfMonth(this DateTime date) => WeekOfMonth(new DateTimeOffset(date));

    /// <summary>
    /// The local clock reading is kept but relabelled with offset zero.
    /// </summary>
    public static DateTimeOffset NowKindUnspecified => DateTimeOffset.Now.KindUnspecified();

    public static DateTimeOffset UtcNowKindUnspecified => DateTimeOffset.UtcNow.KindUnspecified();

    public static TimeZoneInfo PacificTimeZoneInfo
    {
      get
      {
        if (_PacificTimeZoneInfo == null)
          return _PacificTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(PACIFIC_STANDARD_TIME);
        else
          return _PacificTimeZoneInfo;
      }
    }

    public static string ShowAsLocalTime(this DateTimeOffset t, bool asLocal)
    {
      // With asLocal the value is shown in the machine's zone with no offset; otherwise in its own
      // offset, with "zz" adding the hours offset such as "+10".
      if (asLocal)
      {
        t = t.ToLocalTime();
        return $"{t:d} {t:h:mm:ss tt}";
      }
      else
        return $"{t:d} {t:h:mm:ss tt zz}";
    }

    public static WEEK_DAY ToWeekDay(DateTime time)
    {
      return time.DayOfWeek switch
      {
        DayOfWeek.Monday => WEEK_DAY.MONDAY,
        DayOfWeek.Tuesday => WEEK_DAY.TUESDAY,
        DayOfWeek.Wednesday => WEEK_DAY.WEDNESDAY,
        DayOfWeek.Thursday => WEEK_DAY.THURSDAY,
        DayOfWeek.Friday => WEEK_DAY.FRIDAY,
        DayOfWeek.Saturday => WEEK_DAY.SATURDAY,
        DayOfWeek.Sunday => WEEK_DAY.SUNDAY,
        _ => WEEK_DAY.UNKNOWN,
      };
    }

    public static WEEK_DAY ToWeekDayFromShortText(string weekDay)
    {
      // Input is trimmed and upper-cased before matching, so " mon " gives MONDAY, but full names
      // such as "Monday" give UNKNOWN.
      return weekDay.Trim().ToUpper() switch
      {
        MONDAY_SHORT => WEEK_DAY.MONDAY,
        TUESDAY_SHORT => WEEK_DAY.TUESDAY,
        WEDNESDAY_SHORT => WEEK_DAY.WEDNESDAY,
        THURSDAY_SHORT => WEEK_DAY.THURSDAY,
        FRIDAY_SHORT => WEEK_DAY.FRIDAY,
        SATURDAY_SHORT => WEEK_DAY.SATURDAY,
        SUNDAY_SHORT => WEEK_DAY.SUNDAY,
        _ => WEEK_DAY.UNKNOWN,
      };
    }

    /// <summary>
    /// date.Date is a DateTime without Kind, so the implicit conversion back to DateTimeOffset
    /// applies the machine's local offset, not the input's.
    /// </summary>
    public static DateTimeOffset ToEndOfDay(this DateTimeOffset date) => date.Date.Add(END_OF_DAY);

    public static DateTime ToEndOfDay(this DateTime date) => date.Date.Add(END_OF_DAY);

    public static DateTimeOffset ServerTimeToLocalTime(this DateTime serverTime)
    {
      // The minimum date maps to DateTimeOffset.MinValue and dates before 1970 are not converted;
      // otherwise ToLocalTime treats an Unspecified value as UTC.
      var s = serverTime.Date == DateTime.MinValue
        ? DateTimeOffset.MinValue
        : serverTime.Date < Epoch.Date ? serverTime : serverTime.ToLocalTime();
      // Keeps the local clock reading but labels it with offset zero, the same shape
      // KindUnspecified produces.
      s = new DateTimeOffset(DateTime.SpecifyKind(s.DateTime, DateTimeKind.Unspecified), TimeSpan.Zero);

      return s;
    }

    public static DateTime LocalTimeToServerTime(this DateTimeOffset serverTime)
    {
      // Reverses ServerTimeToLocalTime: the clock reading is taken as machine-local and converted
      // to UTC, except that dates before 1970 come back unconverted.
      var local = DateTime.SpecifyKind(serverTime.DateTime, DateTimeKind.Local);
      return local < Epoch.Date ? serverTime.DateTime : local.ToUniversalTime();
    }

    /// <summary>
    /// For example 10:00+02:00 becomes 10:00+00:00: the clock reading is kept and the instant
    /// moves.
    /// </summary>
    public static DateTimeOffset KindUnspecified(this DateTimeOffset time) => new DateTimeOffset(DateTime.SpecifyKind(time.DateTime, DateTimeKind.Unspecified), TimeSpan.Zero);

    public static string ToTzDateTime(this DateTimeOffset date) => date.ToString("dd/MM/yyyy hh:mm tt zz");

    /// <summary>
    /// Subtracting DateTime values ignores Kind, so the clock reading is measured against
    /// 1970-01-01 00:00; the cast truncates toward zero and earlier dates give negative counts.
    /// </summary>
    public static long UnixTicksSeconds(this DateTime time) => (long)(time - Epoch).TotalSeconds;

    /// <summary>
    /// Compares instants against a UTC epoch, so the input's offset is taken into account.
    /// </summary>
    public static long UnixTicksSeconds(this DateTimeOffset time) => (long)(time - new DateTimeOffset(Epoch, TimeSpan.Zero)).TotalSeconds;

    public static long UnixTicksMilliSeconds(this DateTime time) => (long)(time - Epoch).TotalMilliseconds;

    public static long UnixTicksMilliSeconds() => DateTime.UtcNow.UnixTicksMilliSeconds();

    public static long UnixTicksMilliSeconds(this DateTimeOffset time) => (long)(time - new DateTimeOffset(Epoch, TimeSpan.Zero)).TotalMilliseconds;

    /// <summary>
    /// Reads the count as milliseconds, so it pairs with UnixTicksMilliSeconds; the result has Kind
    /// Unspecified.
    /// </summary>
    public static DateTime UnixTicksToDateTime(this long ticks) => Epoch + TimeSpan.FromMilliseconds(ticks);

    /// <summary>
    /// 10:15:42.123 becomes 10:15:00.000; ticks below one millisecond are kept.
    /// </summary>
    public static DateTime NoSeconds(this DateTime time) => time.AddSeconds(-time.Second).AddMilliseconds(-time.Millisecond);

    public static DateTimeOffset AsPacificStandardTime(this DateTime time)
    {
      if (time < Epoch) return Epoch;
      // ToUniversalTime treats Unspecified as local time; the Kind is cleared so the shifted value
      // can be paired with a non-zero offset below.
      var utcTime = DateTime.SpecifyKind(time.ToUniversalTime(), DateTimeKind.Unspecified);
      var utcOffset = PacificTimeZoneInfo.BaseUtcOffset;
      // Clock = UTC + standard offset; with a -8 hour offset, 20:00 UTC becomes 12:00-08:00.
      var utcZone = new DateTimeOffset(utcTime.Add(utcOffset), utcOffset);
      // Daylight saving is judged for the instant just built, and the clock and offset are both
      // moved one hour, giving 13:00-07:00 in the example above.
      if (PacificTimeZoneInfo.IsDaylightSavingTime(utcZone))
      {
        utcOffset += ONE_HOUR;
        utcZone = new DateTimeOffset(utcTime.Add(utcOffset), utcOffset);
      }

      return utcZone.FixDateTime();
    }

    public static DateTimeOffset AsPacificStandardTime(this DateTimeOffset time)
    {
      if (time < Epoch) return Epoch;
      var utcTime = DateTime.SpecifyKind(time.UtcDateTime, DateTimeKind.Unspecified);
      // Only the whole-hour part of the standard offset is added to the clock, while the full
      // offset is used as the label.
      utcTime = utcTime.AddHours(PacificTimeZoneInfo.BaseUtcOffset.Hours);
      var utcZone = new DateTimeOffset(utcTime, PacificTimeZoneInfo.BaseUtcOffset);
      if (PacificTimeZoneInfo.IsDaylightSavingTime(utcZone))
        utcZone = utcZone.ToOffset(utcZone.Offset + ONE_HOUR);

      return utcZone.FixDateTime();
    }

    public static DateTimeOffset FromPacificStandardTime(this DateTime time)
    {
      if (time < Epoch) return Epoch;
      // The DateTimeOffset constructor throws ArgumentException if time.Kind is Utc or Local and
      // its offset differs from the standard offset, so input is expected to be Unspecified.
      var timeOffset = new DateTimeOffset(time, PacificTimeZoneInfo.BaseUtcOffset);
      if (PacificTimeZoneInfo.IsDaylightSavingTime(timeOffset))
        timeOffset = timeOffset.AddHours(-1);
      var utcZone = timeOffset.ToLocalTime();

      return utcZone.FixDateTime();
    }

    /// <summary>
    /// Null gives DateTimeOffset.MinValue, which is not clamped to Epoch.
    /// </summary>
    public static DateTimeOffset AsPacificStandardTime(this DateTime? deviceTime) => deviceTime == null ? DateTimeOffset.MinValue : deviceTime.Value.AsPacificStandardTime();

    public static DateTimeOffset AsPacificStandardTime(this DateTimeOffset? deviceTime) => deviceTime == null ? DateTimeOffset.MinValue : deviceTime.Value.AsPacificStandardTime();

    public static DateTimeOffset StartOfDay(this DateTimeOffset date) => date.Date;

    public static DateTime StartOfDay(this DateTime date) => date.Date;

    /// <summary>
    /// Same local-offset rule as ToEndOfDay: the new DateTime has no Kind, so its implicit
    /// conversion applies the machine's offset.
    /// </summary>
    public static DateTimeOffset EndOfDay(this DateTimeOffset date) => new DateTime(date.Year, date.Month, date.Day, 23, 59, 59, 999);

    public static DateTimeOffset GetStartOfDay(this DateTimeOffset dateTime) => dateTime.StartOfDay();

    public static DateTimeOffset GetEndOfDay(this DateTimeOffset dateTime) => dateTime.EndOfDay();

    private static DateTimeOffset FixDateTime(this DateTimeOffset t) => t < Epoch ? Epoch : t;

    public static TimeSpan TimeZoneToTimeSpan(this string timeZone)
    {
      TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById(timeZone);
      // Offset in effect at this moment, so it includes daylight saving when active; an unknown ID
      // throws TimeZoneNotFoundException.
      return tzi.GetUtcOffset(DateTime.UtcNow);
    }

    /// <summary>
    /// Casts truncate toward zero: a +05:30 zone gives 330 minutes and 5 hours.
    /// </summary>
    public static int TimeZoneToMinutesOffset(this string timeZone) => (int)timeZone.TimeZoneToTimeSpan().TotalMinutes;

    public static int TimeZoneToHoursOffset(this string timeZone) => (int)timeZone.TimeZoneToTimeSpan().TotalHours;
  }
}
