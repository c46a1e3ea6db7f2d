/*
 * Turns a bool selection flag into a row brush. A selected row gets the SelectedItemBackground of
 * the LookupComboBoxBase passed as the binding parameter, and an unselected row gets its
 * Background. Any other input gives red, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace EvveRen.Combos
{
    public class BoolToComboSelectedBackgroundConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool Selected && parameter is LookupComboBoxBase W)
            {
                return Selected ? W.SelectedItemBackground : W.Background;
            }

            return Brushes.Red;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
