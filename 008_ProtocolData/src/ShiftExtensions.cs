/*
 * Tests and measures weekly shift windows given as a start and end day plus time of day; ALL_DAYS
 * in either day makes the window a plain daily time range. Otherwise both ends are placed on one
 * week scale, day offset plus time of day, and an end that falls earlier is pushed a week on so
 * windows can wrap past the week's end. Overloads taking ints or StaffShift data convert their
 * arguments and delegate to these, the StaffShift ones after a service level match.
 */
using System;
using System.Collections.Generic;

namespace Protocol.Data
{
    public static class ShiftExtensions
    {
        private const string ALL_DAYS = "Every Day";
        /// <summary>
        /// The day's number is cast straight to DayOfWeek, so ALL_DAYS, which has no weekday, is
        /// first replaced by SUNDAY.
        /// </summary>
        public static DayOfWeek ToDayOfWeek(this DAY_OF_WEEK dow)
        {
            return (DayOfWeek)(dow == DAY_OF_WEEK.ALL_DAYS ? DAY_OF_WEEK.SUNDAY : dow);
        }
        public static string AsString(this DAY_OF_WEEK dow)
        {
            return dow == DAY_OF_WEEK.ALL_DAYS ? ALL_DAYS : ((DayOfWeek)dow).ToString();
        }
        public static TimeSpan Duration(DAY_OF_WEEK startDay, TimeSpan startTime, DAY_OF_WEEK endDay, TimeSpan endTime)
        {
            // With ALL_DAYS the times are ordered before subtracting, so the result is never
            // negative and never wraps: 22:00 and 06:00 give 16 hours, not 8.
            if (startDay == DAY_OF_WEEK.ALL_DAYS || endDay == DAY_OF_WEEK.ALL_DAYS)
            {
                if (startTime > endTime)
                {
                    var d = endTime;
                    endTime = startTime;
                    startTime = d;
                }
                return endTime - startTime;
            }
            var startDateTime = new DateTime(startTime.Ticks).AddDays((short)startDay);
            var endDateTime = new DateTime(endTime.Ticks).AddDays((short)endDay);
            // An end earlier on the scale means the shift crosses the week's end: start at day
            // offset 5, 22:00 and end at offset 1, 06:00 gives 1d06:00 < 5d22:00, so the end
            // becomes 8d06:00 and the result is 2 days 8 hours.
            if (endDateTime < startDateTime) endDateTime = endDateTime.AddDays(7);
            return new TimeSpan((endDateTime - startDateTime).Ticks);
        }

        public static TimeSpan Duration(int startDay, TimeSpan startTime, int endDay, TimeSpan endTime) => Duration((DAY_OF_WEEK)(short)(startDay - 1), startTime, (DAY_OF_WEEK)(short)(endDay - 1), endTime);

        public static bool InShift(DateTimeOffset time, DAY_OF_WEEK startDay, TimeSpan startTime, DAY_OF_WEEK endDay, TimeSpan endTime)
        {
            if (startDay == DAY_OF_WEEK.ALL_DAYS || endDay == DAY_OF_WEEK.ALL_DAYS)
            {
                var dTime = time.TimeOfDay;
                // Both bounds are inclusive and there is no wrap past midnight, so a start later
                // than the end matches no time.
                return (dTime >= startTime && dTime <= endTime);
            }
            // convert the different days of the week to a date to compare times
            var startDateTime = new DateTime(startTime.Ticks).AddDays((short)startDay);
            var endDateTime = new DateTime(endTime.Ticks).AddDays((short)endDay);
            if (endDateTime < startDateTime) endDateTime = endDateTime.AddDays(7);
            // The window is built on the same base date as Duration, so the time is placed on that
            // same scale by its weekday and time of day before comparing.
            var weekTime = new DateTime(time.TimeOfDay.Ticks).AddDays((int)time.DayOfWeek);
            // For the window from offset 5, 22:00 to offset 1, 06:00, a time at offset 0, 03:00 is
            // moved to 7d03:00 and so falls inside.
            if (weekTime < startDateTime) weekTime = weekTime.AddDays(7);
            return (weekTime >= startDateTime && weekTime <= endDateTime);
        }

        public static bool InShift(StaffShifts shifts, string serviceLevel, DateTimeOffset dateTime)
        {
            foreach (var shift in shifts)
            {
                if (InShift(shift, serviceLevel, dateTime)) return true;
            }
            return false;
        }

        public static bool InShift(DateTimeOffset time, int startDay, TimeSpan startTime, int endDay, TimeSpan endTime) => InShift(time, (DAY_OF_WEEK)(short)startDay, startTime, (DAY_OF_WEEK)(short)endDay, endTime);

        public static bool InShift(StaffShift shift, string serviceLevel, DateTimeOffset dateTime) => string.Compare(shift.ServiceLevel.Trim(), serviceLevel.Trim(), StringComparison.OrdinalIgnoreCase) == 0 && InShift(dateTime, shift.StartDay, shift.Start, shift.EndDay, shift.End);
    
        public static readonly List<string> DAY_OF_WEEK_AS_LIST = new List<string> { ALL_DAYS, DAY_OF_WEEK.SUNDAY.AsString(), DAY_OF_WEEK.MONDAY.AsString(), DAY_OF_WEEK.TUESDAY.AsString(), DAY_OF_WEEK.WEDNESDAY.AsString(), DAY_OF_WEEK.THURSDAY.AsString(), DAY_OF_WEEK.FRIDAY.AsString(), DAY_OF_WEEK.SATURDAY.AsString() };
    }
}
