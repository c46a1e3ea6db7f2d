/*
 * Groups one driver's trips for the drivers board. Only Expanded raises PropertyChanged, so
 * replacing Driver, DriverAndName or the whole Trips collection is not signalled. Adding to or
 * removing from Trips is signalled through the ObservableCollection.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ViewModels.Trips.Boards.Common
{
	/// <summary>
	/// The trips of one driver on the drivers board.
	/// </summary>
	public class TripsByDriver : INotifyPropertyChanged
	{
		public string Driver { get; set; } = "";

		public string DriverAndName { get; set; } = "";

		public ObservableCollection<DisplayTrip> Trips { get; set; } = new ObservableCollection<DisplayTrip>();

		private bool _Expanded;
		public bool Expanded
		{
			get => _Expanded;
			set { _Expanded = value; OnPropertyChanged(); }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
