/*
 * Models invoices, lists of them and a request for invoices by number, account and date range.
 * Every long-named property is marked [JsonIgnore] and forwards to a short key, so the JSON
 * carries I, D, B, E, A and Ti.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Protocol.Data
{
    /// <summary>
    /// An invoice sent to a billing company. EmailAddress may hold several addresses separated by
    /// commas.
    /// </summary>
    public class Invoice
    {
        [JsonIgnore]
        public long InvoiceNumber { get => I; set => I = value; }
        public long I { get; set; }
        [JsonIgnore]
        public DateTimeOffset InvoiceDateTime { get => D; set => D = value; }
        public DateTimeOffset D { get; set; } = DateTimeOffset.MinValue;
        [JsonIgnore]
        public string BillingCompanyName { get => B; set => B = value; }
        public string B { get; set; } = "";
        [JsonIgnore]
        public string EmailAddress { get => E; set => E = value; }
        public string E { get; set; } = "";
        [JsonIgnore]
        public string AccountId { get => A; set => A = value; }
        public string A { get; set; } = "";
        [JsonIgnore]
        public List<string> TripIds { get => Ti; set => Ti = value; }
        /// <summary>
        /// Starts as an empty list rather than null, so trip ids can be added to a new Invoice
        /// without first creating the list.
        /// </summary>
        public List<string> Ti { get; set; } = new List<string>();
    }

    public class Invoices : List<Invoice>
    {
    }

    public class GetInvoices
    {
        [JsonIgnore]
        public long InvoiceNumber { get => I; set => I = value; }
        public long I { get; set; }
        [JsonIgnore]
        public string AccountId { get => A; set => A = value; }
        public string A { get; set; } = "";
        [JsonIgnore]
        public DateTimeOffset FromDate { get => F; set => F = value; }
        public DateTimeOffset F { get; set; } = DateTimeOffset.MinValue;
        [JsonIgnore]
        public DateTimeOffset ToDate { get => T; set => T = value; }
        public DateTimeOffset T { get; set; } = DateTimeOffset.MaxValue;
    }

    public class InvoiceAndTripsList
    {
    }
}
