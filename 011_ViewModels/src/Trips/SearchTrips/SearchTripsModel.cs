/*
 * Runs a trip search page. The criteria properties feed Execute_Search, which sends one search
 * request and replaces Trips with the sorted results. OnInitialised loads the account, package
 * type and service level choices once, and LoadAddressNames reloads the address choices for each
 * account. The base constructor is given the search-trips channel and every STATUS value. The
 * OnUpdateTrip, OnRemoveTrip and OnUpdateStatus overrides patch rows of Trips matched by TripId,
 * and SaveTrips sends edited trips and swaps their rows. Results of awaited calls are assigned
 * inside Dispatcher.Invoke, so bound collections change on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AzureRemoteService;
using Protocol.Data;
using Utils.Windows;
using ViewModels.BaseViewModels;
using ViewModels.GlobalData;
using ViewModels.Trips.Boards.Common;

namespace ViewModels.Trips.SearchTrips
{
	/// <summary>
	/// View model of the Search Shipments page: builds a Protocol.Data.SearchTrips request from the
	/// criteria, shows the trips found and keeps them current from the trip-update feed.
	/// </summary>
	public class SearchTripsModel : AMessagingViewModel
	{
		public const string PROGRAM = Globals.SEARCH_TRIPS;
		/// <summary>
		/// The empty string means "no filter" in every text criterion and is the first entry of
		/// each choice list.
		/// </summary>
		public const string ALL = "";

		/// <summary>
		/// Enum.GetValues supplies every STATUS value, so no status is left out.
		/// </summary>
		public SearchTripsModel() : base(Messaging.SEARCH_TRIPS, (STATUS[])Enum.GetValues(typeof(STATUS)))
		{
		}

		public GlobalDataModel GlobalDataModel => Get(() => GlobalDataModel, GlobalDataModel.GetInstance());

		public List<STATUS> Statuses { get; } = Enum.GetValues(typeof(STATUS)).Cast<STATUS>().ToList();

		public STATUS StartStatus { get => Get(() => StartStatus, STATUS.NEW); set => Set(() => StartStatus, value); }
		/// <summary>
		/// By default the search covers statuses from NEW up to POSTED.
		/// </summary>
		public STATUS EndStatus { get => Get(() => EndStatus, STATUS.POSTED); set => Set(() => EndStatus, value); }

		public DateTime FromDate { get => Get(() => FromDate, DateTime.Today); set => Set(() => FromDate, value); }
		/// <summary>
		/// Only the date part is sent; Execute_Search stretches ToDate to the last tick of that
		/// day.
		/// </summary>
		public DateTime ToDate { get => Get(() => ToDate, DateTime.Today); set => Set(() => ToDate, value); }

		public bool ByCallTime { get => Get(() => ByCallTime, true); set => Set(() => ByCallTime, value); }
		public bool ByPUTime { get => Get(() => ByPUTime, false); set => Set(() => ByPUTime, value); }
		public bool ByDelTime { get => Get(() => ByDelTime, false); set => Set(() => ByDelTime, value); }
		public bool ByVerTime { get => Get(() => ByVerTime, false); set => Set(() => ByVerTime, value); }

		public string TripId { get => Get(() => TripId, ""); set => Set(() => TripId, value); }
		public string Reference { get => Get(() => Reference, ""); set => Set(() => Reference, value); }

		public List<string> Accounts { get => Get(() => Accounts, new List<string>()); set => Set(() => Accounts, value); }
		public string SelectedAccount { get => Get(() => SelectedAccount, ALL); set => Set(() => SelectedAccount, value); }

		public List<string> AddressNames { get => Get(() => AddressNames, new List<string>()); set => Set(() => AddressNames, value); }
		public string SelectedPickupAddress { get => Get(() => SelectedPickupAddress, ALL); set => Set(() => SelectedPickupAddress, value); }
		public string SelectedDeliveryAddress { get => Get(() => SelectedDeliveryAddress, ALL); set => Set(() => SelectedDeliveryAddress, value); }

		public List<string> PackageTypes { get => Get(() => PackageTypes, new List<string>()); set => Set(() => PackageTypes, value); }
		public string SelectedPackageType { get => Get(() => SelectedPackageType, ALL); set => Set(() => SelectedPackageType, value); }

		public List<string> ServiceLevels { get => Get(() => ServiceLevels, new List<string>()); set => Set(() => ServiceLevels, value); }
		public string SelectedServiceLevel { get => Get(() => SelectedServiceLevel, ALL); set => Set(() => SelectedServiceLevel, value); }

		public ObservableCollection<DisplayTrip> Trips { get => Get(() => Trips, new ObservableCollection<DisplayTrip>()); set => Set(() => Trips, value); }
		public List<DisplayTrip> SelectedTrips { get => Get(() => SelectedTrips, new List<DisplayTrip>()); set => Set(() => SelectedTrips, value); }

		public string Message { get => Get(() => Message, ""); set => Set(() => Message, value); }
		public bool Searching { get => Get(() => Searching, false); set => Set(() => Searching, value); }

		/// <summary>
		/// async void, so every failure is caught and logged here; nothing is loaded in design
		/// mode.
		/// </summary>
		protected override async void OnInitialised()
		{
			base.OnInitialised();
			if (!IsInDesignMode)
			{
				try
				{
					var Codes = await Azure.Client.RequestGetCustomerCodeList();
					var Data = GlobalDataModel;
					Dispatcher.Invoke(() =>
					{
						// Accounts are sorted by their lower-case form with the empty "all" entry
						// first; a null code list gives only that entry.
						Accounts = new[] { ALL }.Concat((Codes ?? new CustomerCodeList()).OrderBy(C => C.ToLower())).ToList();
						PackageTypes = new[] { ALL }.Concat(Data.PackageTypes.Cast<string>()).ToList();
						ServiceLevels = new[] { ALL }.Concat(Data.ServiceLevels).ToList();
					});
				}
				catch (Exception E)
				{
					Logging.WriteLogLine("ERROR loading search lists: " + E);
				}
			}
		}

		/// <summary>
		/// Loads the address names of the chosen account for the pickup and delivery criteria.
		/// </summary>
		public async Task LoadAddressNames()
		{
			// Read before the await, so a change of account during the request does not alter
			// which list is built.
			var Account = SelectedAccount;
			var Names = new List<string> { ALL };
			// A blank account skips the server call and leaves only the "all" entry.
			if (!string.IsNullOrWhiteSpace(Account))
			{
				var Summary = await Azure.Client.RequestGetCustomerCompaniesSummary(Account);
				if (Summary != null)
					Names.AddRange(Summary.Select(S => S.CompanyName).Distinct().OrderBy(N => N));
			}
			Dispatcher.Invoke(() =>
			{
				AddressNames = Names;
				// Both address filters go back to "all", because the previous names may not be in
				// the new list.
				SelectedPickupAddress = SelectedDeliveryAddress = ALL;
			});
		}

		private static string FindStringResource(string name)
		{
			// TryFindResource gives null when no resource has that name.
			return (string)Application.Current.TryFindResource(name);
		}

		public async Task Execute_Search()
		{
			// Searching stays true for the whole request; the finally block clears it on success
			// and on failure.
			Searching = true;
			Message = "";
			try
			{
				// TripId and Reference are trimmed, and their By flags are true only when they are
				// not blank. The dates cover whole days: FromDate becomes midnight, and a ToDate
				// of 14:30 becomes 23:59:59.9999999 of the same day.
				var Request = new Protocol.Data.SearchTrips
				{
					StartStatus = StartStatus,
					EndStatus = EndStatus,
					TripId = TripId.Trim(),
					ByTripId = !string.IsNullOrWhiteSpace(TripId),
					Reference = Reference.Trim(),
					ByReference = !string.IsNullOrWhiteSpace(Reference),
					ByPUTime = ByPUTime,
					ByDelTime = ByDelTime,
					ByVerTime = ByVerTime,
					FromDate = FromDate.Date,
					ToDate = ToDate.Date.AddDays(1).AddTicks(-1),
					CompanyCode = SelectedAccount ?? ALL,
					SelectedCompanyPUAddressName = SelectedPickupAddress ?? ALL,
					SelectedCompanyDelAddressName = SelectedDeliveryAddress ?? ALL,
					PackageType = SelectedPackageType ?? ALL,
					ServiceLevel = SelectedServiceLevel ?? ALL,
					UniqueUserId = UserName
				};
				// A null reply is treated as an empty list, so the message then reports 0.
				var Found = await Azure.Client.RequestSearchTrips(Request) ?? new TripList();
				Dispatcher.Invoke(() =>
				{
					// Rows are sorted by TripId as text, so "10" comes before "9".
					Trips = new ObservableCollection<DisplayTrip>(Found.OrderBy(T => T.TripId).Select(T => new DisplayTrip(T, new Boards.Common.ServiceLevel())));
					// "@1" in the resource text is replaced with the row count, for example 12.
					Message = FindStringResource("SearchTripsShipmentsFound").Replace("@1", Trips.Count.ToString());
				});
			}
			catch (Exception E)
			{
				Logging.WriteLogLine("ERROR searching trips: " + E);
				Message = FindStringResource("SearchTripsSearchFailed");
			}
			finally
			{
				Searching = false;
			}
		}

		public void Execute_Clear()
		{
			StartStatus = STATUS.NEW;
			EndStatus = STATUS.POSTED;
			FromDate = ToDate = DateTime.Today;
			ByCallTime = true;
			TripId = Reference = "";
			SelectedAccount = SelectedPackageType = SelectedServiceLevel = ALL;
			Trips = new ObservableCollection<DisplayTrip>();
			Message = "";
		}

		/// <summary>
		/// Saves trips changed in the Edit Selected Trips dialog and shows them as changed.
		/// </summary>
		public async Task SaveTrips(List<EditSelectedTrips.EditDisplayTrip> trips)
		{
			foreach (var T in trips)
			{
				// Each trip is stamped with this page's program name and flagged for broadcast
				// before it is sent.
				T.Program = PROGRAM;
				T.BroadcastToDispatchBoard = T.BroadcastToDriverBoard = T.BroadcastToDriver = true;
				// Trips are sent one at a time; an exception stops the loop, and the trips after
				// it are neither sent nor redrawn.
				await Azure.Client.RequestAddUpdateTrip(new TripUpdate(T));
				ReplaceTrip(T);
			}
		}

		/// <summary>
		/// Only the first row with the same TripId is replaced; a trip that is not in the results
		/// is ignored.
		/// </summary>
		private void ReplaceTrip(Trip trip)
		{
			for (var I = 0; I < Trips.Count; I++)
			{
				if (Trips[I].TripId == trip.TripId)
				{
					Trips[I] = new DisplayTrip(trip, new Boards.Common.ServiceLevel());
					break;
				}
			}
		}

		protected override void OnUpdateTrip(Trip trip) => ReplaceTrip(trip);

		protected override void OnRemoveTrip(string tripId) => Dispatcher.Invoke(() =>
		{
			// The loop counts down, so RemoveAt does not shift a row that is still to be checked;
			// every row with the id is removed.
			for (var I = Trips.Count; --I >= 0;)
			{
				if (Trips[I].TripId == tripId)
					Trips.RemoveAt(I);
			}
		});

		protected override void OnUpdateStatus(string tripId, STATUS status, STATUS1 status1, STATUS2 status2, bool receivedByDevice, bool readByDriver)
		{
			// Matching rows have their Status changed in place; no row is added or removed.
			foreach (var T in Trips.Where(T => T.TripId == tripId))
				T.Status = DisplayTrip.ToDisplayTripStatus(status, status1);
		}
	}
}
