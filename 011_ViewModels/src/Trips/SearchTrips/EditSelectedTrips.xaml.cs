/*
 * Dialog that applies one set of field values (driver, status, POD, POP, pickup, delivery and call
 * times) to a batch of trips held by the EditSelectedTripsModel that serves as DataContext. Each
 * "select" button toggles its input control: locking the control copies its value into the model
 * and marks that field as chosen, and unlocking clears it again. After each toggle the model's
 * SetApplyButtonState is called. Apply checks that a status needing a driver is not given to trips
 * without one, then calls UpdateTrips and closes. Cancel empties the model's trip list before
 * closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Protocol.Data;
using Utils.Windows;
using ViewModels.Trips.Boards.Common;

namespace ViewModels.Trips.SearchTrips
{
	/// <summary>
	/// Interaction logic for EditSelectedTrips.xaml
	/// </summary>
	public partial class EditSelectedTrips : Window
	{
		/// <summary>
		/// Copy of a DisplayTrip that keeps the driver it had when copied and its status as display
		/// text.
		/// </summary>
		public class EditDisplayTrip : DisplayTrip
		{
			/// <summary>
			/// Readonly, so later edits to Driver on this object leave it unchanged.
			/// </summary>
			public readonly string OriginalDriver;
			public string DisplayStatus;

			public EditDisplayTrip(DisplayTrip trip)
				: base(trip)
			{
				this.OriginalDriver = trip.Driver;
				this.DisplayStatus = trip.Status1.AsString();
			}
		}

		/// <summary>
		/// The model gets a copy of the list, so trips removed during Apply stay in the caller's
		/// list. ShowDialog blocks until the window closes. The model's list is returned only when
		/// AnyTripsChanged is true. Otherwise, or when DataContext is not the model, the result is
		/// null.
		/// </summary>
		public List<EditDisplayTrip> ShowEditSelectedTrips(List<EditDisplayTrip> trips)
		{
			EditSelectedTripsModel vm = DataContext as EditSelectedTripsModel;
			if (vm != null)
			{
				vm.Trips = new List<EditDisplayTrip>(trips);
				this.ShowDialog();
				return (vm.AnyTripsChanged ? vm.Trips : null);
			}

			return null;
		}

		/// <summary>
		/// InitializeComponent must run before DataContext is read, since the model is expected to
		/// come from the XAML. If DataContext is not the model, the trips are ignored.
		/// </summary>
		public EditSelectedTrips(Window owner, IEnumerable<EditDisplayTrip> trips)
		{
			this.Owner = owner;

			this.InitializeComponent();

			EditSelectedTripsModel vm = DataContext as EditSelectedTripsModel;
			if (vm != null)
				vm.Trips = new List<EditDisplayTrip>(trips);
		}

		/// <summary>
		/// Apply handler. Example: 5 trips set to Delivered with no driver chosen, 2 of them with
		/// blank drivers; those 2 are removed and listed in a warning, and the other 3 are updated.
		/// If all 5 are blank, an error is shown and the dialog stays open.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			EditSelectedTripsModel vm = DataContext as EditSelectedTripsModel;
			if (vm != null)
			{
				bool okay = true;
				if (vm.IsStatusSelected)
				{
					if ((vm.SelectedStatus == DisplayTrip.STATUS.DISPATCHED.AsString()) ||
						(vm.SelectedStatus == DisplayTrip.STATUS.PICKED_UP.AsString()) ||
						(vm.SelectedStatus == DisplayTrip.STATUS.DELIVERED.AsString()) ||
						(vm.SelectedStatus == DisplayTrip.STATUS.VERIFIED.AsString()) )
					{
						List<EditDisplayTrip> missingDriver = new List<EditDisplayTrip>();
						// When a driver is being set, this list stays empty and the driver check
						// passes.
						if (!vm.IsDriverSelected)
						{
							foreach (EditDisplayTrip trip in vm.Trips)
							{
								if (trip.Driver.Trim() == String.Empty)
									missingDriver.Add(trip);
							}
						}

						// This also holds when vm.Trips is empty (0 == 0), so an empty batch with
						// a driver-requiring status shows the error.
						if (missingDriver.Count == vm.Trips.Count)
						{
							string msg = FindStringResource("EditSelectedTripsErrorStatusChangedNoDriverSelected");
							msg = msg.Replace("@1", vm.SelectedStatus);
							MessageBox.Show(msg, FindStringResource("EditSelectedTripsErrorStatusTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
							okay = false;
						}
						else if (missingDriver.Count > 0)
						{
							// Remove these trips from the list of trips to update and then save the rest
							string msg = FindStringResource("EditSelectedTripsErrorStatusChangedNoDriverNotUpdated");
							msg = msg.Replace("@1", vm.SelectedStatus);
							// The loop runs over missingDriver rather than vm.Trips, so removing
							// from vm.Trips inside it is allowed.
							foreach (EditDisplayTrip trip in missingDriver)
							{
								Logging.WriteLogLine("NOT updating trip because there is no driver: " + trip.TripId);
								msg += "\n\tTripId: " + trip.TripId + " - Company: " + trip.BillingCompanyName;
								vm.Trips.Remove(trip);
							}

							MessageBox.Show(msg, FindStringResource("EditSelectedTripsWarningStatusTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
						}
					}
				}

				// When okay is false, nothing is updated and the window stays open for another
				// choice.
				if (okay)
				{
					vm.UpdateTrips();
					this.Close();
				}
			}
		}

		/// <summary>
		/// Cancel handler: clearing the list before closing leaves nothing for a later update to
		/// apply.
		/// </summary>
		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			EditSelectedTripsModel vm = DataContext as EditSelectedTripsModel;
			if (vm != null)
			{
				vm.Trips.Clear();
				vm.SetApplyButtonState();
			}

			this.Close();
		}

		/// <summary>
		/// Driver toggle. The combo's IsEnabled state serves as the flag: enabled means not yet
		/// chosen. The button label and colour are switched to match.
		/// </summary>
		private void Button_Click_2(object sender, RoutedEventArgs e)
		{
			Button button = sender as Button;
			EditSelectedTripsModel vm;
			if ((button != null) && ((vm = DataContext as EditSelectedTripsModel) != null))
			{
				if (comboDrivers.IsEnabled)
				{
					button.Content = FindStringResource("EditSelectedTripsSelected");
					comboDrivers.IsEnabled = false;
					vm.SelectedDriver = (string)comboDrivers.SelectedItem;
					vm.IsDriverSelected = true;
					button.Background = Brushes.LightGreen;
				}
				else
				{
					button.Content = FindStringResource("EditSelectedTripsSelect");
					comboDrivers.IsEnabled = true;
					vm.SelectedDriver = null;
					vm.IsDriverSelected = false;
					button.Background = Brushes.White;
				}

				vm.SetApplyButtonState();
			}
		}

		/// <summary>
		/// POD toggle; the text is trimmed when locked, and null is stored when unlocked.
		/// </summary>
		private void Button_Click_3(object sender, RoutedEventArgs e)
		{
			Button button = sender as Button;
			EditSelectedTripsModel vm;
			if ((button != null) && ((vm = DataContext as EditSelectedTripsModel) != null))
			{
				if (tbPOD.IsEnabled)
				{
					button.Content = FindStringResource("EditSelectedTripsSelected");
					tbPOD.IsEnabled = false;
					vm.SelectedPOD = tbPOD.Text.Trim();
					vm.IsPODSelected = true;
					button.Background = Brushes.LightGreen;
				}
				else
				{
					button.Content = FindStringResource("EditSelectedTripsSelect");
					tbPOD.IsEnabled = true;
					vm.SelectedPOD = null;
					vm.IsPODSelected = false;
					button.Background = Brushes.White;
				}

				vm.SetApplyButtonState();
			}
		}

		/// <summary>
		/// Pickup time toggle. The handler does nothing at all while the picker has no value, even
		/// when unlocking. Unlocking stores DateTime.MinValue.
		/// </summary>
		private void Button_Click_4(object sender, RoutedEventArgs e)
		{
			Button button = sender as Button;
			EditSelectedTripsModel vm;
			if ((button != null) && ((vm = DataContext as EditSelectedTripsModel) != null) && (dtpPU.Value != null))
			{
				if (dtpPU.IsEnabled)
				{
					button.Content = FindStringResource("EditSelectedTripsSelected");
					dtpPU.IsEnabled = false;
					vm.SelectedTPu = dtpPU.Value.Value;
					vm.IsTPuSelected = true;
					button.Background = Brushes.LightGreen;
				}
				else
				{
					button.Content = FindStringResource("EditSelectedTripsSelect");
					dtpPU.IsEnabled = true;
					vm.SelectedTPu = DateTime.MinValue;
					vm.IsTPuSelected = false;
					button.Background = Brushes.White;
				}

				vm.SetApplyButtonState();
			}
		}

		/// <summary>
		/// Delivery time toggle, following the same rules as the pickup toggle.
		/// </summary>
		private void Button_Click_5(object sender, RoutedEventArgs e)
		{
			Button button = sender as Button;
			EditSelectedTripsModel vm;
			if ((button != null) && ((vm = DataContext as EditSelectedTripsModel) != null) && (dtpDel.Value != null))
			{
				if (dtpDel.IsEnabled)
				{
					button.Content = FindStringResource("EditSelectedTripsSelected");
					dtpDel.IsEnabled = false;
					vm.SelectedTDel = dtpDel.Value.Value;
					vm.IsTDelSelected = true;
					button.Background = Brushes.LightGreen;
				}
				else
				{
					button.Content = FindStringResource("EditSelectedTripsSelect");
					dtpDel.IsEnabled = true;
					vm.SelectedTDel = DateTime.MinValue;
					vm.IsTDelSelected = false;
					button.Background = Brushes.White;
				}

				vm.SetApplyButtonState();
			}
		}

		/// <summary>
		/// Call time toggle, following the same rules as the pickup toggle.
		/// </summary>
		private void Button_Click_6(object sender, RoutedEventArgs e)
		{
			Button button = sender as Button;
			EditSelectedTripsModel vm;
			if ((button != null) && ((vm = DataContext as EditSelectedTripsModel) != null) && (dtpCallTime.Value != null))
			{
				if (dtpCallTime.IsEnabled)
				{
					button.Content = FindStringResource("EditSelectedTripsSelected");
					dtpCallTime.IsEnabled = false;
					vm.SelectedCallTime = dtpCallTime.Value.Value;
					vm.IsCallTimeSelected = true;
					button.Background = Brushes.LightGreen;
				}
				else
				{
					button.Content = FindStringResource("EditSelectedTripsSelect");
					dtpCallTime.IsEnabled = true;
					vm.SelectedCallTime = DateTime.MinValue;
					vm.IsCallTimeSelected = false;
					button.Background = Brushes.White;
				}

				vm.SetApplyButtonState();
			}
		}

		/// <summary>
		/// POP toggle, handled like the POD toggle.
		/// </summary>
		private void Button_Click_7(object sender, RoutedEventArgs e)
		{
			Button button = sender as Button;
			EditSelectedTripsModel vm;
			if ((button != null) && ((vm = DataContext as EditSelectedTripsModel) != null))
			{
				if (tbPOP.IsEnabled)
				{
					button.Content = FindStringResource("EditSelectedTripsSelected");
					tbPOP.IsEnabled = false;
					vm.SelectedPOP = tbPOP.Text.Trim();
					vm.IsPOPSelected = true;
					button.Background = Brushes.LightGreen;
				}
				else
				{
					button.Content = FindStringResource("EditSelectedTripsSelect");
					tbPOP.IsEnabled = true;
					vm.SelectedPOP = null;
					vm.IsPOPSelected = false;
					button.Background = Brushes.White;
				}

				vm.SetApplyButtonState();
			}
		}

		/// <summary>
		/// TryFindResource returns null for a missing key, and casting null to string gives null. A
		/// resource that is not a string throws InvalidCastException here.
		/// </summary>
		private string FindStringResource(string name)
		{
			return (string)Application.Current.TryFindResource(name);
		}

		/// <summary>
		/// Status toggle. Unlocking also resets the combo to its first item.
		/// </summary>
		private void Button_Click_8(object sender, RoutedEventArgs e)
		{
			Button button = sender as Button;
			EditSelectedTripsModel vm;
			if ((button != null) && ((vm = DataContext as EditSelectedTripsModel) != null))
			{
				if (cbStatus.IsEnabled)
				{
					button.Content = FindStringResource("EditSelectedTripsSelected");
					cbStatus.IsEnabled = false;
					// The text stored here is compared in Apply with the STATUS values' AsString
					// text.
					vm.SelectedStatus = (string)cbStatus.SelectedItem;
					vm.IsStatusSelected = true;
					button.Background = Brushes.LightGreen;
				}
				else
				{
					button.Content = FindStringResource("EditSelectedTripsSelect");
					cbStatus.IsEnabled = true;
					cbStatus.SelectedIndex = 0;
					vm.SelectedStatus = null;
					vm.IsStatusSelected = false;
					button.Background = Brushes.White;
				}

				vm.SetApplyButtonState();
			}
		}
	}
}
