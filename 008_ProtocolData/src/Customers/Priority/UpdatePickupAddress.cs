/*
 * Adds a trip id and program name to the inherited company data, so an address update can name its
 * trip.
 */
using Newtonsoft.Json;

namespace Protocol.Data.Customers.Priority
{
    public class UpdatePickupAddress : Company
    {
        [JsonIgnore]
        public string              TripId
        {
            get { return T;     }
            set { T = value;    }
        }

        [JsonIgnore]
        public string              ProgramName
        {
            get { return P0;     }
            set { P0 = value;    }
        }


        /// <summary>
        /// Only these short names are serialized; TripId and ProgramName are ignored aliases.
        /// </summary>
        public   string             T         { get; set; } = "";
        public   string             P0        { get; set; } = "";
    }
}
