/*
 * Binding converter that turns a DateTime or DateTimeOffset into a local-time DateTimeOffset.
 * Converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace EvveRen.Convertors
{
    public class UtcToLocalTimeConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any other input, including null, yields DateTimeOffset.MinValue. ToLocalTime leaves
            // a Local DateTime unchanged and treats an Unspecified one as UTC.
            var tmp = value is DateTime dateTime
                          ? (DateTimeOffset)dateTime.ToLocalTime()
                          : value is DateTimeOffset offset
                              ? offset.ToLocalTime()
                              : DateTimeOffset.MinValue;
            return tmp;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
