/*
 * Maps a binding value to an opacity: boolean true gives full opacity 1.0, and false, null or any
 * non-bool value gives half opacity 0.5.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ViewModels.Convertors
{

    public class BoolToPoint5OpacityConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool isOpaque && isOpaque) ? 1.0 : 0.5;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}
