/*
 * Holds the values and per-field "selected" flags of a bulk trip edit and copies only the selected
 * values into every trip in Trips. SetApplyButtonState enables Apply only when there is at least
 * one trip and at least one flag is set. UpdateTrips then writes each flagged field and logs each
 * trip. It sets AnyTripsChanged by the same test, so the caller can tell whether anything needs
 * saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AzureRemoteService;
using Protocol.Data;
using Utils.Windows;
using ViewModels.GlobalData;
using ViewModels.Trips.Boards.Common;
using static ViewModels.Trips.SearchTrips.EditSelectedTrips;

namespace ViewModels.Trips.SearchTrips
{
	/// <summary>
	/// Model of the Edit Selected Trips dialog: each value whose Select button is pressed is
	/// written into every trip on Apply; the caller saves the changed trips.
	/// </summary>
	public class EditSelectedTripsModel : XamlViewModel.Wpf.ViewModelBase
	{
		public List<EditDisplayTrip> Trips { get => Get(() => Trips, new List<EditDisplayTrip>()); set => Set(() => Trips, value); }

		public bool AnyTripsChanged { get => Get(() => AnyTripsChanged, false); set => Set(() => AnyTripsChanged, value); }

		/// <summary>
		/// Fetched on first read: an empty list in the designer, otherwise the global data model's
		/// driver list.
		/// </summary>
		public List<string> Drivers => Get(() => Drivers, () => IsInDesignMode ? new List<string>() : GlobalDataModel.GetInstance().Drivers);

		/// <summary>
		/// Seven statuses in this fixed order, as names; UpdateTrips turns SelectedStatus back into
		/// a STATUS with AsStatus.
		/// </summary>
		public List<string> Statuses { get; } = new[] { STATUS.NEW, STATUS.ACTIVE, STATUS.DISPATCHED, STATUS.PICKED_UP, STATUS.DELIVERED, STATUS.VERIFIED, STATUS.DELETED }
												.Select(S => S.AsString()).ToList();

		public string SelectedDriver { get; set; }
		public string SelectedStatus { get; set; }
		public string SelectedPOD { get; set; }
		public string SelectedPOP { get; set; }
		public DateTime SelectedTPu { get; set; }
		public DateTime SelectedTDel { get; set; }
		public DateTime SelectedCallTime { get; set; }

		public bool IsDriverSelected { get; set; }
		public bool IsStatusSelected { get; set; }
		public bool IsPODSelected { get; set; }
		public bool IsPOPSelected { get; set; }
		public bool IsTPuSelected { get; set; }
		public bool IsTDelSelected { get; set; }
		public bool IsCallTimeSelected { get; set; }

		public bool IsApplyButtonEnabled { get => Get(() => IsApplyButtonEnabled, false); set => Set(() => IsApplyButtonEnabled, value); }

		public void SetApplyButtonState()
		{
			IsApplyButtonEnabled = Trips.Count > 0 && (IsDriverSelected || IsStatusSelected || IsPODSelected || IsPOPSelected || IsTPuSelected || IsTDelSelected || IsCallTimeSelected);
		}

		public void UpdateTrips()
		{
			foreach (var T in Trips)
			{
				// A null driver is written as an empty string; the other strings are copied as
				// they are, null included.
				if (IsDriverSelected) T.Driver = SelectedDriver ?? "";
				if (IsCallTimeSelected) T.CallTime = SelectedCallTime;
				if (IsPOPSelected) T.POP = SelectedPOP;
				if (IsPODSelected) T.POD = SelectedPOD;
				if (IsTPuSelected) T.PickupTime = SelectedTPu;
				if (IsTDelSelected) T.DeliveryTime = SelectedTDel;
				if (IsStatusSelected)
				{
					T.Status1 = SelectedStatus.AsStatus();
					// Status is rebuilt from the new Status1 and the trip's existing Status2, so
					// the displayed status follows the edit.
					T.Status = DisplayTrip.ToDisplayTripStatus(T.Status1, T.Status2);
				}
				Logging.WriteLogLine("Edited trip: " + T.TripId);
			}

			// Same test as the Apply button: with no flag set the loop writes nothing and this
			// stays false.
			AnyTripsChanged = Trips.Count > 0 && (IsDriverSelected || IsStatusSelected || IsPODSelected || IsPOPSelected || IsTPuSelected || IsTDelSelected || IsCallTimeSelected);
		}
	}
}
