using Newtonsoft.Json;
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
    }
}
