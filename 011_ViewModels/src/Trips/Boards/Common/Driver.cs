/*
 * Holds one driver's staff id and display name for a board, with a visibility flag that takes
 * effect only while the driver has trips; both flags start true and report changes through
 * PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using JetBrains.Annotations;
using Protocol.Data;

namespace ViewModels.Trips.Boards.Common
{
    public class Driver : INotifyPropertyChanged
	{
		public bool IsVisible
		{
			// Visible only when both the stored flag and HasTrips are true, so a driver without
			// trips is hidden without touching IsVisible.
			get => _IsVisible && HasTrips;
			set
			{
				// Compares against the stored flag, not the combined value, so setting true while
				// HasTrips is false is kept for later.
				if (_IsVisible == value) return;
				_IsVisible = value;
				OnPropertyChanged(nameof(IsVisible));
			}
		}

		public bool HasTrips
		{
			get => _HasTrips;
			set
			{
				if (_HasTrips == value) return;
				_HasTrips = value;
				OnPropertyChanged(nameof(HasTrips));
				// IsVisible is derived from HasTrips, so its bindings must be told as well.
				OnPropertyChanged(nameof(IsVisible));
			}
		}

		public override string ToString()
		{
			// Default text rendering of a driver shows its staff id.
			return StaffId;
		}

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#region Data

		public event PropertyChangedEventHandler PropertyChanged;

		public string StaffId { get; set; } = "";

		public string DisplayName { get; set; } = "";

		private bool _HasTrips = true;

		private bool _IsVisible = true;

		#endregion
	}
}
