/*
 * Asks the server for trips in all zones whose status runs from NEW to DELIVERED and that were
 * updated within SinceHours. The search runs once in the background at start-up and again on each
 * Find. The reply replaces Trips and Summary on the dispatcher thread. IsNotSearching is false
 * while a request is under way.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using AzureRemoteService;
using Protocol.Data;
using Protocol.Data._Customers.Lanvaria;
using XamlViewModel.Wpf;

using Windows = Utils.Windows;

namespace ViewModels.Uplift.Shipments
{
    /// <summary>
    /// Lists the shipments of every zone that were updated within the chosen number of hours,
    /// from new to delivered, newest call time first.
    /// </summary>
    public class ShipmentsModel : ViewModelBase
    {
        public int SinceHours
        {
            get => Get(() => SinceHours, 24);
            set => Set(() => SinceHours, value);
        }

        public ObservableCollection<Trip> Trips
        {
            get => Get(() => Trips, new ObservableCollection<Trip>());
            set => Set(() => Trips, value);
        }

        public bool IsNotSearching
        {
            get => Get(() => IsNotSearching, true);
            set => Set(() => IsNotSearching, value);
        }

        public string Summary
        {
            get => Get(() => Summary, "");
            set => Set(() => Summary, value);
        }

        protected override void OnInitialised()
        {
            base.OnInitialised();

            // Task.Run keeps initialisation from waiting for the first search.
            if (!IsInDesignMode)
                Task.Run(Execute_Find);
        }

        public async Task Execute_Find()
        {
            IsNotSearching = false;
            try
            {
                // SinceSeconds is at least one hour: 0 or -5 hours give 3600, and 24 gives 86400.
                // The long literal keeps large hour counts from overflowing an int.
                TripList Found = await Azure.Client.RequestLANVARIA_FindTripsDetailedUpdatedSince(new LanvariaFindSince
                {
                    AllZones = true,
                    FromStatus = STATUS.NEW,
                    ToStatus = STATUS.DELIVERED,
                    SinceSeconds = Math.Max(1, SinceHours) * 3600L
                });

                Dispatcher.Invoke(() =>
                {
                    // A null reply shows an empty list; trips are ordered newest call time first.
                    Trips = new ObservableCollection<Trip>((Found ?? new TripList()).OrderByDescending(T => T.CallTime));
                    // The "@1" in the dictionary text is replaced with the number of trips found.
                    Summary = Globals.Dictionary.AsString("UpliftShipmentsSummary").Replace("@1", Trips.Count.ToString());
                });
            }
            catch (Exception Exception)
            {
                Windows.Logging.WriteLogLine(Exception);
            }
            finally
            {
                // Set in finally so that a failed search also turns searching off again.
                IsNotSearching = true;
            }
        }
    }
}
