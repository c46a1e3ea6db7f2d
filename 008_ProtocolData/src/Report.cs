/*
 * Carries a report request with two date arguments, two decimal arguments, one string argument and
 * a landscape switch, and also the reply holding the HTML. Only the short keys reach the JSON;
 * each one backs a [JsonIgnore] long-named property.
 */
using Newtonsoft.Json;
using System;

namespace Protocol.Data
{
    /// <summary>
    /// Asks the server for the report called Name; what the arguments mean depends on the report.
    /// </summary>
    public class Report
    {
        [JsonIgnore]
        public string Name { get => N; set => N = value; }
        public string N { get; set; } = "";
        [JsonIgnore]
        public DateTimeOffset DateTimeArg1 { get => D1; set => D1 = value; }
        /// <summary>
        /// Both date arguments default to DateTimeOffset.MinValue and both decimals to zero. A
        /// report that uses fewer arguments is therefore still sent values for the rest.
        /// </summary>
        public DateTimeOffset D1 { get; set; } = DateTimeOffset.MinValue;
        [JsonIgnore]
        public DateTimeOffset DateTimeArg2 { get => D2; set => D2 = value; }
        public DateTimeOffset D2 { get; set; } = DateTimeOffset.MinValue;
        [JsonIgnore]
        public decimal DecimalArg1 { get => N1; set => N1 = value; }
        public decimal N1 { get; set; }
        [JsonIgnore]
        public decimal DecimalArg2 { get => N2; set => N2 = value; }
        public decimal N2 { get; set; }
        [JsonIgnore]
        public string StringArg1 { get => S1; set => S1 = value; }
        public string S1 { get; set; } = "";
        [JsonIgnore]
        public bool IsLandscape { get => L; set => L = value; }
        public bool L { get; set; }
    }

    /// <summary>
    /// The report, as an HTML page.
    /// </summary>
    public class ReportReply
    {
        [JsonIgnore]
        public string HtmlReport { get => H; set => H = value; }
        /// <summary>
        /// Starts as an empty string, so a reply without an H key leaves HtmlReport empty rather
        /// than null.
        /// </summary>
        public string H { get; set; } = "";
    }
}
