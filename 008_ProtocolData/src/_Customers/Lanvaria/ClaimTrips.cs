using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Protocol.Data._Customers.Lanvaria
{
    /// <summary>
    /// A class to transport a user's A specification indicating Trips to claim.
    /// </summary>
    public class ClaimTrips
    {
        /// <summary>
        /// The name of the program to use for data caching.
        /// </summary>
        [JsonIgnore]
        public string                  ProgramName 
        {
            // ProgramName, UserName and Cage forward to P, U and C. All three default to empty
            // strings.
            get { return P;         }
            set { P = value;        }
        }

        /// <summary>
        /// The name of the person claiming the Trips
        /// </summary>
        [JsonIgnore]
        public string                  UserName
        {
            get { return U;         }
            set { U = value;        }
        }

        /// <summary>
        /// A collection of Trip Ids to lay claim to.
        /// </summary>
        [JsonIgnore]
        public List<string>            TripIds     
        {
            // ClaimSatchels reuses this list for satchel ids, so the same T key carries either
            // kind.
            get { return T;         }
            set { T = value;        }
        }

        /// <summary>
        /// The caging bag or trolley content name.
        /// </summary>
        [JsonIgnore]
        public string                  Cage        
        {
            get { return C;         }
            set { C = value;        }
        }

        /// <summary>
        /// The time at which it is claimed.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset          ClaimTime
        {
            // Ct defaults to DateTimeOffset.MinValue. An unset claim time is sent as that value,
            // not the current time.
            get { return Ct;        }
            set { Ct = value;       }
        }

        /// <summary>
        /// The position of the event where the claim is invoked. 
        /// </summary>
        [JsonIgnore]
        public double                  Latitude 
        {
            // La and Lo are doubles that default to 0. An unset position reads as 0,0 rather than
            // as missing.
            get { return La;        }
            set { La = value;       }
        }

        /// <summary>
        /// The position of the event where the claim is invoked. 
        /// </summary>
        [JsonIgnore]
        public double                  Longitude 
        {
            get { return Lo;        }
            set { Lo = value;       }
        }


        /// <summary>
        /// The name of the program to use for data caching.
        /// </summary>
        public string                  P           { get; set; } = "";

        /// <summary>
        /// The name of the person claiming the Trips
        /// </summary>
        public string                  U           { get; set; } = "";

        /// <summary>
        /// A collection of Trip Ids to lay claim to.
        /// </summary>
        public List<string>            T           { get; set; } = new List<string>();

        /// <summary>
        /// The caging bag or camping trolley content name.
        /// </summary>
        public string                  C           { get; set; } = "";

        /// <summary>
        /// The time claiming occurs. 
        /// </summary>
        public DateTimeOffset          Ct          { get; set; } = DateTimeOffset.MinValue;

        /// <summary>
        /// The position of the event where the claim is invoked.
        /// </summary>
        public double                  La           { get; set; }

        /// <summary>
        /// The position of the event where the claim is invoked.
        /// </summary>
        public double                  Lo          { get; set; }
    }
}
