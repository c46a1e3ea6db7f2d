/*
 * Loads the dispatched and picked-up trips of the chosen driver, then sends their delivery
 * addresses and the chosen optimisation method to the directions service and turns the returned
 * legs into numbered stops with a kilometre total. Choosing a driver runs
 * WhenSelectedDriverChanges, which clears the old stops and refills Trips. Execute_Optimise reads
 * Trips and SelectedMethod and writes Stops, TotalKilometres and Message. Both methods are async
 * void, so their errors are caught and logged here and never reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AzureRemoteService;
using Protocol.Data;
using Utils.Windows;
using ViewModels.GlobalData;

namespace ViewModels.RouteShipments
{
    /// <summary>
    /// View model of the RouteShipments page: the trips of a driver are ordered into a route by
    /// the server's directions service, using the chosen optimisation method.
    /// </summary>
    public class RouteShipmentsModel : XamlViewModel.Wpf.ViewModelBase
    {
        /// <summary>
        /// One leg of the optimised route as shown.
        /// </summary>
        public class Stop
        {
            public int Number { get; set; }
            public string From { get; set; }
            public string To { get; set; }
            public decimal Kilometres { get; set; }
        }

        /// <summary>
        /// In design mode an empty list is used, so the designer makes no call to the global data.
        /// </summary>
        public List<string> Drivers => Get(() => Drivers, () => IsInDesignMode ? new List<string>() : GlobalDataModel.GetInstance().Drivers);
        public string SelectedDriver { get => Get(() => SelectedDriver, ""); set => Set(() => SelectedDriver, value); }

        /// <summary>
        /// Every OPTIMISATION_METHOD value is offered in the picker.
        /// </summary>
        public List<OPTIMISATION_METHOD> Methods { get; } = Enum.GetValues(typeof(OPTIMISATION_METHOD)).Cast<OPTIMISATION_METHOD>().ToList();
        public OPTIMISATION_METHOD SelectedMethod { get => Get(() => SelectedMethod, OPTIMISATION_METHOD.FURTHEST); set => Set(() => SelectedMethod, value); }

        public List<Trip> Trips { get => Get(() => Trips, new List<Trip>()); set => Set(() => Trips, value); }
        public List<Stop> Stops { get => Get(() => Stops, new List<Stop>()); set => Set(() => Stops, value); }
        public decimal TotalKilometres { get => Get(() => TotalKilometres, 0m); set => Set(() => TotalKilometres, value); }
        public string Message { get => Get(() => Message, ""); set => Set(() => Message, value); }

        [DependsUpon(nameof(SelectedDriver))]
        public async void WhenSelectedDriverChanges()
        {
            // Clearing these first means a route worked out for the previous driver is never shown
            // beside the new driver's trips.
            Stops = new List<Stop>();
            TotalKilometres = 0;
            try
            {
                // A blank driver sends no request. Found stays null, so Trips becomes empty on the
                // next line.
                var Found = string.IsNullOrWhiteSpace(SelectedDriver) ? null : await Azure.Client.RequestGetTripsForDriver(SelectedDriver);
                // Only trips still under way are kept, sorted by trip id. This is also the order
                // in which their addresses are sent for optimising.
                Trips = Found?.Where(T => T.Status1 == STATUS.DISPATCHED || T.Status1 == STATUS.PICKED_UP).OrderBy(T => T.TripId).ToList() ?? new List<Trip>();
                // The "@1" in the dictionary text is replaced by the count, so 3 trips puts "3" in
                // its place.
                Message = Globals.Dictionary.AsString("PricingPostingNumberOfTrips").Replace("@1", Trips.Count.ToString());
            }
            catch (Exception E)
            {
                // If the request fails, Trips and Message keep their earlier values and only the
                // log records the error.
                Logging.WriteLogLine("ERROR loading the driver's trips: " + E);
            }
        }

        /// <summary>
        /// Only the delivery address of a trip goes into the route. Pickup addresses are not sent.
        /// </summary>
        private static Company DeliveryOf(Trip t) => new Company
        {
            CompanyName = t.DeliveryCompanyName,
            Suite = t.DeliveryAddressSuite,
            AddressLine1 = t.DeliveryAddressAddressLine1,
            City = t.DeliveryAddressCity,
            Region = t.DeliveryAddressRegion,
            Country = t.DeliveryAddressCountry,
            PostalCode = t.DeliveryAddressPostalCode
        };

        /// <summary>
        /// Sends the delivery addresses, in trip order, and shows the legs in the order the route
        /// takes them.
        /// </summary>
        public async void Execute_Optimise()
        {
            // With no trips, no request is sent and the stops shown stay as they are.
            if (Trips.Count == 0)
                return;
            try
            {
                // The method is sent as the byte value of the enum.
                var Request = new RouteOptimisationAddresses
                {
                    Companies = Trips.Select(DeliveryOf).ToList(),
                    Method = (byte)SelectedMethod
                };
                var Legs = await Azure.Client.RequestDirections(Request);
                // A null answer means there is no route. The message changes, but the stops from
                // before are left in place.
                if (Legs == null)
                    Message = Globals.Dictionary.AsString("RouteShipmentsNoRoute");
                else
                {
                    // N numbers the legs from 1 in the order the service returned them, so three
                    // legs become stops 1, 2 and 3.
                    var N = 0;
                    // A missing From or To company adds nothing but the separator, because null
                    // joins as empty text, leaving just ", ".
                    Stops = Legs.Select(L => new Stop
                    {
                        Number = ++N,
                        From = L.FromCompany?.CompanyName + ", " + L.FromCompany?.AddressLine1,
                        To = L.ToCompany?.CompanyName + ", " + L.ToCompany?.AddressLine1,
                        Kilometres = L.DistanceInKilometres
                    }).ToList();
                    // The total is the sum of the leg distances. For example, legs of 4.5 and
                    // 12.25 give 16.75.
                    TotalKilometres = Stops.Sum(S => S.Kilometres);
                    Message = Globals.Dictionary.AsString("RouteShipmentsLegs").Replace("@1", Stops.Count.ToString());
                }
            }
            catch (Exception E)
            {
                // On any failure the error is logged and the failure text replaces the message,
                // while the stops stay as they were.
                Logging.WriteLogLine("ERROR optimising the route: " + E);
                Message = Globals.Dictionary.AsString("RouteShipmentsRouteFailed");
            }
        }
    }
}
