/*
 * Drives the dispatch board. The code takes its view model from the DataContext, passes the grid's
 * selected rows and the dispatch and refresh buttons on to it, and opens a trip in trip entry on a
 * double click or from the menu. Disposing the page also disposes the model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModels.Trips.Boards.Common;

namespace ViewModels.Trips.Boards
{
    /// <summary>
    /// Dispatch board: undispatched trips, dispatched to a driver from here.
    /// </summary>
    public partial class DispatchBoard : Page, IDisposable
    {
        private readonly DispatchBoardViewModel Model;

        public DispatchBoard()
        {
            InitializeComponent();
            // The DataContext must already be a DispatchBoardViewModel after InitializeComponent,
            // or this cast throws.
            Model = (DispatchBoardViewModel)DataContext;
        }

        public void Dispose() => Model.Dispose();

        /// <summary>
        /// The whole selection is sent again on each change, and any row that is not a DisplayTrip
        /// is skipped.
        /// </summary>
        private void DgTrips_SelectionChanged(object sender, SelectionChangedEventArgs e) => Model.SelectedTrips = DgTrips.SelectedItems.OfType<DisplayTrip>().ToList();

        private async void BtnDispatch_Click(object sender, RoutedEventArgs e) => await Model.Execute_Dispatch();

        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => Model.Execute_Refresh();

        private void OpenSelectedTrip()
        {
            if (DgTrips.SelectedItem is DisplayTrip Trip)
                Globals.RunProgram(Globals.TRIP_ENTRY, Trip);
        }

        private void DgTrips_MouseDoubleClick(object sender, MouseButtonEventArgs e) => OpenSelectedTrip();

        private void MiOpen_Click(object sender, RoutedEventArgs e) => OpenSelectedTrip();
    }
}
