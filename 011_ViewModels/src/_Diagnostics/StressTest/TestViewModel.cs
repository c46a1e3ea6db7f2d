using Protocol.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommandViewModel;
using Ids;
using XamlViewModel.Wpf;
using AzureRemoteService;

namespace ViewModels._Diagnostics.StressTest
{
    /// <summary>
    /// Implements the view model for stress testing trip creation.
    /// </summary>
    public class TestViewModel : ViewModelBase
    {
        /// <summary>
        /// Constants representing the button caption values.
        /// </summary>
        private const string GO = "Go";
        private const string STOP = "Stop";

        /// <summary>
        /// Used to pick a driver for each created trip.
        /// </summary>
        private readonly Random DriverRand = new Random();

        /// <summary>
        /// DP holding the location used for the pickup and delivery barcodes.
        /// </summary>
        public string Location
        {
            // The location is prefixed with "P" and "D" to form the pickup and delivery barcodes,
            // so "1234" gives "P1234" and "D1234".
            get => Get<string>(() => Location, "1234");
            set => Set(() => Location, value);
        }

        /// <summary>
        /// DP holding the number of trips to create.
        /// </summary>
        public decimal TripCount
        {
            // Counted down once per created trip; a value of zero or less creates no trips.
            get => Get(() => TripCount, 10M);
            set => Set(() => TripCount, value);
        }

        /// <summary>
        /// DP holding the number of pieces for each trip.
        /// </summary>
        public decimal Pieces
        {
            get => Get(() => Pieces, 1M);
            set => Set(() => Pieces, value);
        }

        /// <summary>
        /// DP holding all known drivers.
        /// </summary>
        public ObservableCollection<string> Drivers
        {
            get => Get(() => Drivers, new ObservableCollection<string>());
            set => Set(() => Drivers, value);
        }

        /// <summary>
        /// DP holding the drivers selected for the test. When empty, all drivers are used.
        /// </summary>
        public IList<string> SelectedDrivers
        {
            // Null until the view binds a selection; both null and empty fall back to every driver
            // in Drivers.
            get => Get<IList<string>>(() => SelectedDrivers, (IList<string>)null);
            set => Set(() => SelectedDrivers, value);
        }

        /// <summary>
        /// DP holding the trips created so far.
        /// </summary>
        public ObservableCollection<TripDisplayEntry> Trips
        {
            get => Get(() => Trips, new ObservableCollection<TripDisplayEntry>());
            set => Set(() => Trips, value);
        }

        /// <summary>
        /// DP representing the button caption - usually Go or Stop.
        /// </summary>
        public string GoButtonCaption
        {
            get => Get(() => GoButtonCaption, GO);
            set => Set(() => GoButtonCaption, value);
        }

        /// <summary>
        /// A DP controlling whether a task is running or no. Used to terminate the task in responsive way.
        /// </summary>
        public bool Running
        {
            get => Get(() => Running, false);
            set => Set(() => Running, value);
        }

        /// <summary>
        /// Loads the list of drivers.
        /// </summary>
        protected override void OnInitialised()
        {
            base.OnInitialised();
            if (!IsInDesignMode)
            {
                Task.Run(async () =>
                {
                    // Runs off the UI thread, so the results are handed to the Dispatcher before
                    // touching the bound collection.
                    var Drvs = await ((IdsClient)Azure.Client).RequestGetDrivers();
                    Dispatcher.Invoke(() =>
                    {
                        foreach (var Driver in Drvs)
                            Drivers.Add(Driver.StaffId);
                    });
                });
            }
        }

        /// <summary>
        /// Called when the Running property changes. Used to start/stop processing.
        /// </summary>
        [DependsUpon(nameof(Running))]
        public void WhenRunningChanges()
        {
            // Setting Running to true starts the loop; setting it false makes the loop exit before
            // its next trip.
            if (Running)
            {
                GoButtonCaption = STOP;
                // A fresh collection per run so trips from an earlier run are not mixed into the
                // display.
                Trips = new ObservableCollection<TripDisplayEntry>();
                Task.Run(async () =>
                {
                    try
                    {
                        // Inputs are captured once so edits made while the test runs do not affect
                        // trips already queued.
                        var TripPieces = Pieces;
                        var TripLocation = Location;
                        // Copied into a new list so later changes to the selection or the driver
                        // list cannot alter the run.
                        var DriverList = new List<string>(SelectedDrivers != null && SelectedDrivers.Count != 0
                                                              ? SelectedDrivers
                                                              : Drivers.Select(D => D).ToList());
                        // With no drivers at all, Next(0) returns 0 and indexing the empty list
                        // throws, which ends the run through the catch below.
                        var DriverCount = DriverList.Count;
                        var Count = TripCount;

                        // Running is checked before the count so a Stop takes effect after the
                        // current trip completes; Count-- stops after exactly TripCount trips.
                        while (Running && Count-- > 0)
                        {
                            // Each trip asks the server for its own id, one round trip per trip,
                            // which is part of the load being generated.
                            var TripId = await ((IdsClient)Azure.Client).RequestGetNextTripId();
                            var DriverIndex = DriverRand.Next(DriverCount);
                            var Now = DateTimeOffset.Now;

                            var Trip = new TripDisplayEntry
                            {
                                TripId = TripId,
                                PickupAddressBarcode = "P" + TripLocation,
                                DeliveryAddressBarcode = "D" + TripLocation,
                                Pieces = TripPieces,
                                BroadcastToDispatchBoard = true,
                                Driver = DriverList[DriverIndex],
                                PickupCompanyName = "Pickup Company",
                                DeliveryCompanyName = "Delivery Company",
                                CallTime = Now,
                                DueTime = Now,
                                ReadyTime = Now,
                                PickupZone = "Pickup Zone",
                                DeliveryZone = "Delivery Zone",
                                ServiceLevel = "Service Level",
                                Status1 = STATUS.ACTIVE
                            };

                            // The trip is shown before it is sent, so it appears in the list even
                            // if the send then fails.
                            Dispatcher?.Invoke(() => Trips.Add(Trip));
                            await ((IdsClient)Azure.Client).RequestAddUpdateTrip(Trip);
                        }

                        // Clearing Running on normal completion resets the caption through
                        // WhenRunningChanges.
                        Running = false;
                    }
                    catch (Exception Exception)
                    {
                        // On failure Running stays true, so the caption keeps showing Stop until
                        // the user presses it.
                        Console.WriteLine(Exception);
                    }
                });
            }
            else
                GoButtonCaption = GO;
        }
    }
}
