/*
 * Applies trip status changes to the drivers board and moves trips between drivers. ApplyUpdate
 * decides whether a status removes a trip or updates it, and UpdateTrip edits the trip list and
 * per-driver groups under the owner's UpdateLock before calling UpdateDriverList.
 */
using Protocol.Data;
using Utils;
using ViewModels.BaseViewModels;
using ViewModels.Trips.Boards.Common;

namespace ViewModels.Trips.Boards
{
	public partial class DriversBoardViewModel : AMessagingViewModel
	{
		private sealed partial class ReassignDriverState
		{
			internal async void ReassignTripDriver()
			{
				// The old driver is reported ACTIVE first, then the new driver gets the trip's
				// status; each send finishes before the next starts.
				await sendDriverStatus(trip.Driver, STATUS.ACTIVE);
				await sendDriverStatus(newDriver, (STATUS)trip.Status);
			}
		}

		private sealed class TripStatusUpdate
		{
			public DriversBoardViewModel Owner;

			public string tripId;

			public bool receivedByDevice;

			public bool readByDriver;

			public STATUS status;

			public STATUS1 status1;

			public STATUS2 status2;

			internal void UpdateTrip(bool delete)
			{
				lock (Owner.UpdateLock)
				{
					var removeTripFromDriver = "";
					var allTrips = Owner.Trips;
					var tripIndex = allTrips.Count;
					// Scans from the end and stops at the first id match, which supplies the
					// driver whose group must change.
					while (--tripIndex >= 0)
					{
						var trip = allTrips[tripIndex];
						if (trip.TripId != tripId) continue;
						removeTripFromDriver = trip.Driver;
						if (delete) allTrips.RemoveAt(tripIndex);
						break;
					}

					// An unknown trip id leaves this empty, so only the driver list call runs.
					if (removeTripFromDriver.IsNotNullOrWhiteSpace())
					{
						var allDrivers = Owner.TripsByDrivers;
						var driverIndex = allDrivers.Count;
						// Every group for that driver is checked, but within a group only the
						// first matching trip is changed.
						while (--driverIndex >= 0)
						{
							var driver = allDrivers[driverIndex];
							if (driver.Driver != removeTripFromDriver) continue;
							var driverTrips = driver.Trips;
							var driverTripIndex = driverTrips.Count;
							while (--driverTripIndex >= 0)
							{
								var trip = driverTrips[driverTripIndex];
								if (trip.TripId != tripId) continue;
								if (delete) driverTrips.RemoveAt(driverTripIndex);
								else
								{
									trip.ReceivedByDevice = receivedByDevice;
									trip.ReadByDriver = readByDriver;
									trip.Status = DisplayTrip.ToDisplayTripStatus(status, status1);
									if (Owner.SelectedTrip != null && Owner.SelectedTrip.TripId == tripId) Owner.WhenSelectedTripChangesDelayed();
									Owner.FixUpDisplayTrips(tripId, status, receivedByDevice, readByDriver);
								}

								break;
							}
						}
					}

					Owner.UpdateDriverList();
				}
			}

			internal void ApplyUpdate()
			{
				// An ACTIVE status flagged TEMPORARY removes the trip.
				if (status == STATUS.ACTIVE && (status2 & STATUS2.TEMPORARY) == STATUS2.TEMPORARY)
				{
					UpdateTrip(true);
					return;
				}

				// Relies on enum order: DELIVERED and later delete the trip, earlier non-ACTIVE
				// statuses update it in place, and a plain ACTIVE is ignored.
				if (status != STATUS.ACTIVE) UpdateTrip(status >= STATUS.DELIVERED);
			}
		}
	}
}
