using System;
using System.Globalization;
using System.Windows.Data;

namespace EvveRen.Convertors
{
    /// <summary>
    /// Converts a TimeSpan to a DateTime with the same ticks and back
    /// </summary>
    public class TimeSpanToDateTimeConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any input that is not a TimeSpan, null included, becomes 0 ticks, which is
            // DateTime.MinValue. A negative TimeSpan makes the DateTime constructor throw.
            long ticks = value is TimeSpan timeSpan ? timeSpan.Ticks : 0;

            return new DateTime(ticks);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any input that is not a DateTime yields TimeSpan.Zero, and the DateTime's Kind is
            // dropped.
            long ticks = value is DateTime time ? time.Ticks : 0;

            return new TimeSpan(ticks);
        }
    }
}
