using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModels.Trips.Boards.Common;

namespace ViewModels.Trips.SearchTrips
{
	/// <summary>
	/// Search Shipments page: finds trips by dates, statuses, account, addresses, package type,
	/// service level, id or reference; found trips open in Shipment Entry or are edited together.
	/// </summary>
	public partial class SearchTrips : Page, IDisposable
	{
		private readonly SearchTripsModel Model;

		public SearchTrips()
		{
			InitializeComponent();
			Model = (SearchTripsModel)DataContext;
		}

		public void Dispose() => Model.Dispose();

		/// <summary>
		/// Reloads the address names of the chosen account; also called with null arguments when
		/// the address book changes.
		/// </summary>
		public async void ComboBox_SelectionChanged_2Async(object sender, SelectionChangedEventArgs e) => await Model.LoadAddressNames();

		private async void BtnSearch_Click(object sender, RoutedEventArgs e) => await Model.Execute_Search();

		private void BtnClear_Click(object sender, RoutedEventArgs e) => Model.Execute_Clear();

		private async void BtnEditSelected_Click(object sender, RoutedEventArgs e)
		{
			var Selected = Model.SelectedTrips.Select(T => new EditSelectedTrips.EditDisplayTrip(T)).ToList();
			if (Selected.Count > 0)
			{
				var Changed = new EditSelectedTrips(Window.GetWindow(this), Selected).ShowEditSelectedTrips(Selected);
				if (Changed != null)
					await Model.SaveTrips(Changed);
			}
		}

		private void DgTrips_SelectionChanged(object sender, SelectionChangedEventArgs e) => Model.SelectedTrips = DgTrips.SelectedItems.OfType<DisplayTrip>().ToList();

		private void OpenSelectedTrip()
		{
			if (DgTrips.SelectedItem is DisplayTrip Trip)
				Globals.RunProgram(Globals.TRIP_ENTRY, Trip);
		}

		private void DgTrips_MouseDoubleClick(object sender, MouseButtonEventArgs e) => OpenSelectedTrip();

		private void MiOpen_Click(object sender, RoutedEventArgs e) => OpenSelectedTrip();
	}
}
