using Newtonsoft.Json;

namespace Protocol.Data._Customers.Lanvaria
{
    /// <summary>
    /// A configuration class to request results from a Find Since call.
    /// </summary>
    public class LanvariaFindSince
    {
        /// <summary>
        /// A flag to instruct to find all new orders regardless of Zone assignment.
        /// </summary>
        [JsonIgnore]
        public bool         AllZones            
        {
            // A defaults to false. Per the doc comment on Zones, a non-empty Z takes effect
            // regardless of this flag.
            get { return A;         }
            set { A = value;        }
        }

        /// <summary>
        /// A list of zone names to include in the find results.<br/>
        /// This list should be in the form "zone1,zone2,zone3..."<br/>
        /// Ignores AllZones setting.
        /// </summary>
        [JsonIgnore]
        public string       Zones               
        {
            // Z is one comma-joined string such as "a,b,c", not a list. A zone name that contains
            // a comma cannot be expressed.
            get { return Z;         }
            set { Z = value;        }
        }

        /// <summary>
        /// What state to search from (STATUS.NEW...STATUS.PICKUP) There is no specification for Service Level.
        /// </summary>
        [JsonIgnore]
        public STATUS       FromStatus
        {
            // Fs and Ts both default to STATUS.UNSET.
            get { return Fs;        }
            set { Fs = value;       }
        }

        /// <summary>
        /// What state to search to (STATUS.NEW...STATUS.DELIVERED). There is no specification for Service Level.
        /// </summary>
        [JsonIgnore]
        public STATUS       ToStatus
        {
            get { return Ts;        }
            set { Ts = value;       }
        }
        
        /// <summary>
        /// A list of service levels in the form "sl1,sl2,sl3..."<br/>
        /// </summary>
        [JsonIgnore]
        public string       ServiceLevels               
        {
            // V uses the same comma-joined form as Z.
            get { return V;         }
            set { V = value;        }
        }

        /// <summary>
        /// The number of seconds in the past to begin the search from, must be in the order of hours or more.<br/>
        /// This variable should be in lockstep with the polling rate of FindSince, ex. every 50 seconds.
        /// </summary>
        [JsonIgnore]
        public long         SinceSeconds
        {
            // S is a long count of seconds and defaults to 0. For example, three hours is 3 * 3600
            // = 10800.
            get { return S;       }
            set { S = value;      }
        }


        /// <summary>
        /// A flag to instruct to find all new orders regardless of Zone assignment.
        /// </summary>
        public bool         A           { get; set; }      
 
        /// <summary>
        /// A list of zone names to include in the find results.<br/>
        /// This list should be in the form "zone1,zone2,zone3..."<br/>
        /// Ignores AllZones setting.
        /// </summary>
        public string       Z           { get; set; } = "";
        /// <summary>
        /// What state to search from (STATUS.NEW...STATUS.PICKUP) There is no specification for Service Level.
        /// </summary>
        public STATUS       Fs          { get; set; } = STATUS.UNSET;

        /// <summary>
        /// What state to search to (STATUS.NEW...STATUS.DELIVERED). There is no specification for Service Level.
        /// </summary>
        public STATUS       Ts          { get; set; } = STATUS.UNSET;
        
        /// <summary>
        /// A list of service levels in the form "sl1,sl2,sl3..."<br/>
        /// </summary>
        public string       V           { get; set; } = "";

        /// <summary>
        /// The number of seconds in the past to begin the search from, must be in the order of hours or more.<br/>
        /// This variable should be in lockstep with the polling rate of FindSince, ex. every 50 seconds.
        /// </summary>
        public long         S           { get; set; } = 0;
    }
}
