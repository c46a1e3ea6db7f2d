using System;
using System.Collections.Generic;
using Protocol.Data;

namespace ViewModels.ReportBrowser
{
    /// <summary>
    /// One report of the Report Browser and the choices it runs with. The browser lists one per
    /// report, named by Description, and fills in the choices from its form before running it.
    /// </summary>
    public class ReportSettings
    {
        /// <summary>
        /// The first entry of the package type, driver, operation and group lists: no filter.
        /// </summary>
        public const string All = "All";

        public string Description { get; set; } = "";

        public DateTimeOffset SelectedFrom { get; set; } = DateTimeOffset.Now;
        public DateTimeOffset SelectedTo { get; set; } = DateTimeOffset.Now;

        /// <summary>
        /// Status texts as STATUS.AsString() gives them, e.g. "PICKED UP".
        /// </summary>
        public string SelectedFromStatus { get; set; } = STATUS.UNSET.AsString();
        public string SelectedToStatus { get; set; } = STATUS.UNSET.AsString();

        public string SelectedDriver { get; set; } = All;
        public string SelectedPackageType { get; set; } = All;

        /// <summary>
        /// The operations (the part of a zone name before '-' or '+') the report covers.
        /// </summary>
        public List<string> SelectedOperations { get; set; } = new List<string> { All };

        /// <summary>
        /// { All }, or the chosen address groups as listed: description, a tab, member count.
        /// </summary>
        public List<string> SelectedGroups { get; set; } = new List<string> { All };

        /// <summary>
        /// Shipments older than this many days are marked.
        /// </summary>
        public int SelectedExceedDays { get; set; } = 7;

        public List<Zone> Zones { get; set; } = new List<Zone>();

        /// <summary>
        /// The company as the Web Reports list names it.
        /// </summary>
        public string CompanyCode { get; set; } = "";

        /// <summary>
        /// Free text: a shipment id or an invoice number.
        /// </summary>
        public string String1 { get; set; } = "";

        public override string ToString() => Description;
    }
}
