using System;
using System.Collections.Generic;
using Protocol.Data;

namespace ViewModels.Reporting.DataSets
{
    /// <summary>
    /// One step of a trip's progress: what happened, when, and who signed or handled it.
    /// </summary>
    public class TrackingDetail
    {
        public string TripId { get; set; } = "";
        public string Event { get; set; } = "";
        public DateTimeOffset Time { get; set; }
        public string Driver { get; set; } = "";
        public string Name { get; set; } = "";
        public string Location { get; set; } = "";
    }

    /// <summary>
    /// The rows of the tracking report (Reporting/Reports/TrackingReport.rdlc, data set DataSet1): the steps
    /// the trip has reached, in order. A step without a time has not happened and is left out.
    /// </summary>
    public class TrackingDetailsList : List<TrackingDetail>
    {
        public TrackingDetailsList(Trip trip)
        {
            string Pickup = string.Join(", ", trip.PickupCompanyName, trip.PickupAddressAddressLine1, trip.PickupAddressCity);
            string Delivery = string.Join(", ", trip.DeliveryCompanyName, trip.DeliveryAddressAddressLine1, trip.DeliveryAddressCity);

            AddStep(trip, "Called", trip.CallTime, trip.CallerName, Pickup);
            AddStep(trip, "Ready", trip.ReadyTime, "", Pickup);
            AddStep(trip, "Picked up", trip.PickupTime, trip.POP, Pickup);
            AddStep(trip, "Delivered", trip.DeliveryTime, trip.POD, Delivery);
            AddStep(trip, "Verified", trip.VerifiedTime, "", Delivery);
        }

        void AddStep(Trip trip, string step, DateTimeOffset? time, string name, string location)
        {
            if (time is DateTimeOffset T && T > DateTimeOffset.MinValue)
                Add(new TrackingDetail { TripId = trip.TripId, Event = step, Time = T, Driver = trip.Driver, Name = name, Location = location });
        }
    }
}
