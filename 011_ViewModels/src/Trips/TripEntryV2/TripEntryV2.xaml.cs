/*
 * Code-behind for the trip entry page. The static constructor reads two localized strings once,
 * and the instance constructor wires the view model's help and cancel-confirmation callbacks to
 * the UI.
 */
using System;

using ViewModels.Trips.Boards.Common;

namespace ViewModels.Trips.TripEntryV2
{
    /// <summary>
    /// Interaction logic for TripEntryV2.xaml
    /// </summary>
    public partial class TripEntryV2
    {
        private static readonly String TripEntrySaveTripFirst;
        private static readonly String Warning;

        static TripEntryV2()
        {
            TripEntrySaveTripFirst = Globals.Dictionary.AsString("TripEntrySaveTripFirst");
            Warning = Globals.Dictionary.AsString("Warning");
        }

        public TripEntryV2()
        {
            InitializeComponent();

            // The cast throws if Root's DataContext is not a TripEntryV2ViewModel.
            TripEntryV2ViewModel myViewModel = (TripEntryV2ViewModel)Root.DataContext;
            myViewModel.OnHelpAction = () => { Help.Show(); };
            // Returns true only when the user presses OK in the warning box.
            myViewModel.OnConfirmCancel = () => Xceed.Wpf.Toolkit.MessageBox.Show(TripEntrySaveTripFirst, Warning, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.OK;
        }
    }
}
