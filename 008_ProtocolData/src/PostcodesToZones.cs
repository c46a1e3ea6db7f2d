/*
 * Maps a postal code to a zone of a route. The JSON keys are R, P and Z1, which the [JsonIgnore]
 * long names read and write. PostcodesToZonesList is typed on the base class, so it also holds
 * PostcodesToZones items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Protocol.Data
{
    /// <summary>
    /// Puts a postal code into a zone of a route.
    /// </summary>
    public class PostcodesToZonesBase
    {
        [JsonIgnore]
        public string RouteName { get => R; set => R = value; }
        public string R { get; set; } = "";
        [JsonIgnore]
        public string PostalCode { get => P; set => P = value; }
        public string P { get; set; } = "";
        [JsonIgnore]
        public string Zone1 { get => Z1; set => Z1 = value; }
        public string Z1 { get; set; } = "";
    }

    public class PostcodesToZones : PostcodesToZonesBase
    {
    }

    public class PostcodesToZonesList : List<PostcodesToZonesBase>
    {
    }
}
