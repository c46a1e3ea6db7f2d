/*
 * Turns the trips selected by CreateLanrezoShipmentReport.FindTrips into rows for the on-screen
 * Lanrezo shipment report. The list stays empty after construction until Load is awaited; Load
 * fetches the data, clears the list and adds one row per trip, oldest CallTime first. Each row's
 * constructor copies and trims the trip's fields, splits the pickup zone into operation and
 * region, and works out ages and piece counts against a single "now" shared by every row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Protocol.Data;
using ViewModels.ReportBrowser;
using ViewModels.ReportBrowser.CreateExcel;

namespace ViewModels.Reporting.DataSets
{
    /// <summary>
    /// One shipment of the Lanrezo shipment report, with the columns of the Excel version.
    /// </summary>
    public class LanrezoShipmentReportDetail
    {
        public string DateEntered { get; set; } = "";
        public string ShipmentId { get; set; } = "";
        public string BillingNotes { get; set; } = "";
        public string Driver { get; set; } = "";
        public string Operation { get; set; } = "";
        public string Region { get; set; } = "";
        public string PickupCompany { get; set; } = "";
        public string PickupAddress { get; set; } = "";
        public string PickupCity { get; set; } = "";
        public string Status { get; set; } = "";
        public int DaysOld { get; set; }
        public int DaysSinceStatus { get; set; }
        public string PickupDate { get; set; } = "";
        public string PickupNotes { get; set; } = "";
        public decimal PlannedPieces { get; set; }
        public decimal ActualPieces { get; set; }
        public decimal Variance { get; set; }

        public LanrezoShipmentReportDetail(Trip t, DateTimeOffset now)
        {
            // A trip with no CallTime shows the DateTimeOffset.MinValue date, "01/01/0001".
            DateEntered = (t.CallTime ?? DateTimeOffset.MinValue).ToString("dd/MM/yyyy");
            ShipmentId = t.TripId.Trim();
            BillingNotes = t.BillingNotes.Trim();
            Driver = t.Driver.Trim();
            (Operation, Region) = CreateLanrezoShipmentReport.ExtractOperationRegion(t.PickupZone);
            PickupCompany = t.PickupCompanyName.Trim();
            PickupAddress = t.PickupAddressAddressLine1.Trim();
            PickupCity = t.PickupAddressCity.Trim();
            Status = t.Status1.AsString();
            // This counts whole elapsed days, so a call made 3.5 days ago gives 3. A missing
            // CallTime yields a very large age.
            DaysOld = (now - (t.CallTime ?? DateTimeOffset.MinValue)).Days;
            // Days since the status was reached are counted for picked up and verified shipments only.
            if (t.Status1 == STATUS.PICKED_UP && t.PickupTime < now)
                DaysSinceStatus = (now - (t.PickupTime ?? DateTimeOffset.MinValue)).Days;
            else if (t.Status1 == STATUS.VERIFIED && t.VerifiedTime < now)
                DaysSinceStatus = (now - t.VerifiedTime).Days;
            // A missing pickup time prints as "01/01/0001", as DateEntered does.
            PickupDate = (t.PickupTime ?? DateTimeOffset.MinValue).ToString("dd/MM/yyyy");
            PickupNotes = t.PickupNotes;
            // The planned count is the sum of Original over every item of every package.
            PlannedPieces = t.Packages.SelectMany(P => P.Items).Sum(I => I.Original);
            ActualPieces = t.Pieces;
            // The variance is negative when fewer pieces arrived than were planned. For example,
            // 10 planned and 8 actual gives -2.
            Variance = ActualPieces - PlannedPieces;
        }
    }

    /// <summary>
    /// The rows of the on-screen Lanrezo shipment report (Reporting/Reports/LanrezoShipmentReport.rdlc, data
    /// set DataSet1): the shipments the report settings select, oldest first.
    /// </summary>
    public class LanrezoShipmentReportDetailsList : List<LanrezoShipmentReportDetail>
    {
        /// <summary>
        /// These settings are passed to FindTrips on each Load.
        /// </summary>
        readonly ReportSettings Settings;

        public LanrezoShipmentReportDetailsList(ReportSettings settings)
        {
            Settings = settings;
        }

        public async Task<LanrezoShipmentReportDetailsList> Load()
        {
            var Report = await new CreateLanrezoShipmentReport().Load();
            // All rows measure their ages against this single moment, so rows from one Load agree
            // with each other.
            var Now = DateTimeOffset.Now;
            // Clearing first lets Load be called again without duplicating rows.
            Clear();
            AddRange(Report.FindTrips(Settings).OrderBy(T => T.CallTime).Select(T => new LanrezoShipmentReportDetail(T, Now)));
            return this;
        }
    }
}
