/*
 * Builds the rows of the invoice waybill report from an invoice's report settings, one row per
 * trip in settings.Trips, in that order. The invoice number and account id are repeated on every
 * row, and the other values are copied from the trip.
 */
using System;
using System.Collections.Generic;
using Protocol.Data;
using ViewModels.Invoicing;

namespace ViewModels.Reporting.DataSets
{
    /// <summary>
    /// One waybill (shipment) of an invoice.
    /// </summary>
    public class PhoenixInvoiceWaybillDetail
    {
        public long InvoiceNumber { get; set; }
        public string AccountId { get; set; } = "";
        public string BillingCompanyName { get; set; } = "";
        public string TripId { get; set; } = "";
        public string Reference { get; set; } = "";
        public DateTimeOffset CallTime { get; set; }
        public string ServiceLevel { get; set; } = "";
        public string PackageType { get; set; } = "";
        public string PickupCompany { get; set; } = "";
        public string PickupAddress { get; set; } = "";
        public string DeliveryCompany { get; set; } = "";
        public string DeliveryAddress { get; set; } = "";
        public decimal Pieces { get; set; }
        public decimal Weight { get; set; }
        public DateTimeOffset DeliveryTime { get; set; }
        public string POD { get; set; } = "";
        public decimal TotalAmount { get; set; }
    }

    /// <summary>
    /// The rows of the invoice waybill report (Reporting/Reports/Phoenix/PhoenixInvoiceWaybill.rdlc, data
    /// set DataSet1): one per shipment of the invoice.
    /// </summary>
    public class PhoenixInvoiceWaybillDetailsList : List<PhoenixInvoiceWaybillDetail>
    {
        /// <summary>
        /// An invoice with no trips gives an empty list.
        /// </summary>
        public PhoenixInvoiceWaybillDetailsList(InvoicingModel.InvoiceReportSettings settings)
        {
            foreach (var T in settings.Trips)
            {
                // Missing CallTime and DeliveryTime become DateTimeOffset.MinValue. Each address
                // joins the first line and the city with ", ", so an empty city leaves a trailing
                // ", ".
                Add(new PhoenixInvoiceWaybillDetail
                {
                    InvoiceNumber = settings.InvoiceNumber,
                    AccountId = settings.AccountId,
                    BillingCompanyName = T.BillingCompanyName,
                    TripId = T.TripId,
                    Reference = T.Reference,
                    CallTime = T.CallTime ?? DateTimeOffset.MinValue,
                    ServiceLevel = T.ServiceLevel,
                    PackageType = T.PackageType,
                    PickupCompany = T.PickupCompanyName,
                    PickupAddress = string.Join(", ", T.PickupAddressAddressLine1, T.PickupAddressCity),
                    DeliveryCompany = T.DeliveryCompanyName,
                    DeliveryAddress = string.Join(", ", T.DeliveryAddressAddressLine1, T.DeliveryAddressCity),
                    Pieces = T.Pieces,
                    Weight = T.Weight,
                    DeliveryTime = T.DeliveryTime ?? DateTimeOffset.MinValue,
                    POD = T.POD,
                    TotalAmount = T.TotalAmount
                });
            }
        }
    }
}
