/*
 * Carries GPS positions and a request for one driver's positions over a date range. Each
 * long-named property is marked [JsonIgnore] and forwards to a short twin, so Newtonsoft.Json
 * writes only the short keys such as La, Lo, D, F and T.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Protocol.Data
{
    public class GpsPoint
    {
        [JsonIgnore]
        public double Latitude { get => La; set => La = value; }
        public double La { get; set; }
        [JsonIgnore]
        public double Longitude { get => Lo; set => Lo = value; }
        public double Lo { get; set; }
    }

    /// <summary>
    /// A driver's trail of positions, oldest first.
    /// </summary>
    public class GpsPoints : List<GpsPoint>
    {
    }

    public class GpsDriverDateRange
    {
        [JsonIgnore]
        public string Driver { get => D; set => D = value; }
        public string D { get; set; } = "";
        [JsonIgnore]
        public DateTimeOffset FromDate { get => F; set => F = value; }
        /// <summary>
        /// Both ends of the range default to DateTimeOffset.MinValue, so a request whose dates are
        /// never set is sent with that minimum for F and T alike.
        /// </summary>
        public DateTimeOffset F { get; set; } = DateTimeOffset.MinValue;
        [JsonIgnore]
        public DateTimeOffset ToDate { get => T; set => T = value; }
        public DateTimeOffset T { get; set; } = DateTimeOffset.MinValue;
    }
}
