/*
 * Holds the trips waiting for a driver and dispatches the selected ones. Execute_Refresh fetches
 * service levels, drivers and NEW or ACTIVE trips, then swaps them in on the UI thread. The
 * service level table is filled before any trip is wrapped, because ToDisplayTrip reads it. The
 * overrides for trip updates, removals and status changes keep the list current between refreshes.
 * Execute_Dispatch takes the selected trips off the board at once, then sends one DISPATCHED
 * status update per group of trips that share Status2 and Status3.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AzureRemoteService;
using Protocol.Data;
using Utils.Windows;
using ViewModels.BaseViewModels;
using ViewModels.Trips.Boards.Common;
using ServiceLevel = ViewModels.Trips.Boards.Common.ServiceLevel;

namespace ViewModels.Trips.Boards
{
    /// <summary>
    /// View model of the Dispatch Board: the trips not yet given to a driver, kept current from
    /// the trip-update feed; selected trips are dispatched to the chosen driver.
    /// </summary>
    public class DispatchBoardViewModel : AMessagingViewModel
    {
        /// <summary>
        /// Passed as the program name on every status update this board sends.
        /// </summary>
        public const string PROGRAM = Globals.DISPATCH_BOARD;

        /// <summary>
        /// Statuses of the trips the board holds; any other status takes a trip off it.
        /// </summary>
        private static readonly STATUS[] BoardStatuses = { STATUS.NEW, STATUS.ACTIVE };

        /// <summary>
        /// Keyed by each level's NewName, cleared and refilled on every refresh; trips whose level
        /// is not found here get a default ServiceLevel.
        /// </summary>
        private readonly Dictionary<string, ServiceLevel> ServiceLevels = new Dictionary<string, ServiceLevel>();

        /// <summary>
        /// The base class receives this board's messaging channel and every STATUS value that
        /// Enum.GetValues returns.
        /// </summary>
        public DispatchBoardViewModel() : base(Messaging.DISPATCH_BOARD, (STATUS[])Enum.GetValues(typeof(STATUS)))
        {
        }

        public string HelpUri => "https://help.example/wiki/spaces/I2P/pages/How+to+use+the+Dispatch+Tab";

        public ObservableCollection<DisplayTrip> Trips { get => Get(() => Trips, new ObservableCollection<DisplayTrip>()); set => Set(() => Trips, value); }

        public int TripCount { get => Get(() => TripCount, 0); set => Set(() => TripCount, value); }

        public List<DisplayTrip> SelectedTrips { get => Get(() => SelectedTrips, new List<DisplayTrip>()); set => Set(() => SelectedTrips, value); }

        public List<string> Drivers { get => Get(() => Drivers, new List<string>()); set => Set(() => Drivers, value); }

        public string SelectedDriver { get => Get(() => SelectedDriver, ""); set => Set(() => SelectedDriver, value); }

        public bool CanDispatch { get => Get(() => CanDispatch, false); set => Set(() => CanDispatch, value); }

        /// <summary>
        /// Re-evaluated when either selection property changes; a null SelectedTrips makes the
        /// comparison false, so the board cannot dispatch.
        /// </summary>
        [DependsUpon(nameof(SelectedTrips))]
        [DependsUpon(nameof(SelectedDriver))]
        public void WhenSelectionChanges() => CanDispatch = SelectedTrips?.Count > 0 && !string.IsNullOrWhiteSpace(SelectedDriver);

        protected override void OnInitialised()
        {
            base.OnInitialised();
            // In the designer no server calls are made and the lists stay empty.
            if (!IsInDesignMode)
                Execute_Refresh();
        }

        /// <summary>
        /// Reloads the service levels, the drivers and the undispatched trips.
        /// </summary>
        public async void Execute_Refresh()
        {
            // Being async void, nothing above can observe a failure, so every error is logged
            // here; since nothing is assigned until all three requests return, a failed request
            // leaves the board as it was.
            try
            {
                var Levels = await Azure.Client.RequestGetServiceLevelsDetailed();
                var Staff = await Azure.Client.RequestGetDrivers();
                // The three requests run one after another, not in parallel.
                var TripList = await Azure.Client.RequestGetTripsByStatus(new StatusRequest { STATUS.NEW, STATUS.ACTIVE });

                // The bound collections are replaced on the UI thread.
                Dispatcher.Invoke(() =>
                {
                    // Clearing and refilling must come before the trips are built below, or they
                    // would be wrapped with the old levels.
                    ServiceLevels.Clear();
                    if (Levels != null)
                        foreach (var L in Levels) ServiceLevels[L.NewName] = new ServiceLevel(L);

                    // A null staff list gives an empty driver list; ids are sorted in ordinal
                    // string order.
                    Drivers = Staff?.Select(S => S.StaffId).OrderBy(S => S).ToList() ?? new List<string>();
                    // Trips are ordered by TripId as strings, so for example "10" comes before
                    // "9".
                    Trips = new ObservableCollection<DisplayTrip>((TripList ?? new TripList()).OrderBy(T => T.TripId).Select(ToDisplayTrip));
                    TripCount = Trips.Count;
                });
            }
            catch (Exception E)
            {
                Logging.WriteLogLine("ERROR loading the dispatch board: " + E);
            }
        }

        /// <summary>
        /// A trip with no service level is looked up under the empty key and normally falls back to
        /// a default level.
        /// </summary>
        private DisplayTrip ToDisplayTrip(Trip t) => new DisplayTrip(t, ServiceLevels.TryGetValue(t.ServiceLevel ?? "", out var Sl) ? Sl : new ServiceLevel());

        /// <summary>
        /// Gives the selected trips to the selected driver: they leave this board and go to the
        /// drivers board and the driver's device.
        /// </summary>
        public async Task Execute_Dispatch()
        {
            var Driver = SelectedDriver;
            // A copy of the selection, so the list being dispatched stays fixed while trips are
            // removed and the awaits below run.
            var ToDispatch = new List<DisplayTrip>(SelectedTrips ?? new List<DisplayTrip>());
            if (ToDispatch.Count == 0 || string.IsNullOrWhiteSpace(Driver))
                return;

            // Trips leave the board before the server is asked, so they vanish from the grid at
            // once.
            foreach (var T in ToDispatch) RemoveTrip(T.TripId);

            // For example, three trips where two share one Status2/Status3 pair and one has
            // another pair give two calls, with lists of 2 and 1 trip ids.
            foreach (var Group in ToDispatch.GroupBy(T => new { T.Status2, T.Status3 }))
                await UpdateStatus(PROGRAM, STATUS.DISPATCHED, Group.Key.Status2, Group.Key.Status3, Group.Select(T => T.TripId).ToList(), Driver, TripUpdateStatus.BROADCAST.ALL);
        }

        private void RemoveTrip(string tripId)
        {
            // Walking backwards keeps RemoveAt from shifting entries not yet visited, so every
            // copy of the id is removed.
            for (var I = Trips.Count; --I >= 0;)
            {
                if (Trips[I].TripId == tripId)
                    Trips.RemoveAt(I);
            }
            TripCount = Trips.Count;
        }

        protected override void OnUpdateTrip(Trip trip)
        {
            // Removing first means an updated trip replaces its old entry and moves to the end,
            // while a trip whose Status1 is off the board just disappears.
            RemoveTrip(trip.TripId);
            if (BoardStatuses.Contains(trip.Status1))
            {
                Trips.Add(ToDisplayTrip(trip));
                TripCount = Trips.Count;
            }
        }

        /// <summary>
        /// Removal requests are moved onto the UI thread before the collection is touched.
        /// </summary>
        protected override void OnRemoveTrip(string tripId) => Dispatcher.Invoke(() => RemoveTrip(tripId));

        protected override void OnUpdateStatus(string tripId, STATUS status, STATUS1 status1, STATUS2 status2, bool receivedByDevice, bool readByDriver)
        {
            // A status outside NEW and ACTIVE drops the trip; otherwise each matching row gets its
            // shown status recomputed from status and status1.
            if (!BoardStatuses.Contains(status))
                RemoveTrip(tripId);
            else
            {
                foreach (var T in Trips.Where(T => T.TripId == tripId))
                    T.Status = DisplayTrip.ToDisplayTripStatus(status, status1);
            }
        }
    }
}
