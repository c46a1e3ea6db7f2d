/*
 * Turns WPF's GridLengthConverter into a binding converter. Convert parses values through
 * ConvertFrom, and ConvertBack returns a GridLength's numeric Value, or 0 for anything else.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EvveRen.Convertors {
    public class GridLengthConverter : System.Windows.GridLengthConverter, IValueConverter {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture) =>
            ConvertFrom(value);

        /// <summary>
        /// The unit is dropped, so both 2* and 2 pixels give back 2.0.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture) =>
            value is GridLength gridLength
                ? gridLength.Value
                : (Object) 0d;
    }
}
