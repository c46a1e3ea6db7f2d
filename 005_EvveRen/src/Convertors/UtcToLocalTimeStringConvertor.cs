/*
 * Performs the same local-time conversion as UtcToLocalTimeConvertor but returns the result as
 * text. Converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace EvveRen.Convertors
{
    public class UtcToLocalTimeStringConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var tmp = value is DateTime dateTime
                          ? (DateTimeOffset)dateTime.ToLocalTime()
                          : value is DateTimeOffset offset
                              ? offset.ToLocalTime()
                              : DateTimeOffset.MinValue;
            // The g pattern gives a short date and short time in the current thread culture, not
            // in the culture argument. Unsupported input prints MinValue in that format.
            return string.Format("{0:g}", tmp);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
