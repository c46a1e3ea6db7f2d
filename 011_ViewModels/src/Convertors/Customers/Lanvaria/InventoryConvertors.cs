/*
 * Converters that turn inventory row data into display values for bindings. One maps a row's edit
 * state to a highlight brush, and the other picks the text "Delete" or "Remove" for a button. Both
 * look up their resources on first use and keep them in static fields that every instance shares.
 * Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

using InventoryViewModel = ViewModels._Customers.Lanvaria.InventoryViewModel;

namespace ViewModels.Convertors.Customers.Lanvaria
{
    public class InventoryStateConvertor : IValueConverter
    {
        /// <summary>
        /// Shared by all instances and filled on first Convert, so resource lookups are not
        /// repeated for each row.
        /// </summary>
        private static SolidColorBrush NewBrush;
        private static SolidColorBrush ModifiedBrush;
        private static SolidColorBrush DeletedBrush;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only NewBrush is tested, so all three brushes are looked up again on later calls for
            // as long as that lookup gives null.
            if (NewBrush is null)
            {
                NewBrush = Globals.FindSolidColorBrush("NewBrush");
                ModifiedBrush = Globals.FindSolidColorBrush("ModifiedBrush");
                DeletedBrush = Globals.FindSolidColorBrush("DeletedBrush");
            }

            if (value is InventoryViewModel.DisplayInventory.STATE state)
            {
                switch (state)
                {
                    case InventoryViewModel.DisplayInventory.STATE.DELETED: return DeletedBrush;
                    case InventoryViewModel.DisplayInventory.STATE.MODIFIED: return ModifiedBrush;
                    case InventoryViewModel.DisplayInventory.STATE.NEW: return NewBrush;
                }
            }
            // States without their own brush, and values that are not a STATE, get a transparent
            // background.
            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
    public class DeleteRemoveConvertor : IValueConverter
    {
        private static string Remove;
        private static string Delete;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(Remove is null)
            {
                // In design mode the placeholder is returned before the cache is filled, so the
                // real lookup still runs once outside the designer.
                if(XamlViewModel.Wpf.ViewModelBase.IsInDesignMode) return "R/D";
                // If the resource lookup yields null, the English literal is used instead.
                Remove = Globals.FindStringResource.Invoke("Remove") ?? "Remove";
                Delete = Globals.FindStringResource.Invoke("Delete") ?? "Delete";
            }
            // Only a boolean true selects Delete; false, null and other types fall back to Remove.
            return (value is bool isDelete && isDelete) ? Delete : Remove;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}
