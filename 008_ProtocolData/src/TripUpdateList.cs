using System.Collections.Generic;
using Newtonsoft.Json;

namespace Protocol.Data
{
    /// <summary>
    /// A List of TripUpdates objects. Used when creating New Trips in bulk.<br/>
    /// This class can also be used as input to error handling or updating list routines.
    /// </summary>
    public class TripUpdateList
    {
        /// <summary>
        /// The name of the program the TripUpdates belong to.
        /// </summary>
        [JsonIgnore]
        public           string               Program 
        {
            // Program only forwards to Pg. Pg is the name written to JSON, so renaming it changes
            // the message format.
            get { return Pg;    }
            set { Pg = value;   }
        }

        /// <summary>
        /// The collection of TripUpdate objects.
        /// </summary>
        public           List<TripUpdate>     Trips    { get; set;                  } = new List<TripUpdate>( );
        /// <summary>
        /// Pg is the JSON key behind Program. It starts empty rather than null.
        /// </summary>
        public           string               Pg       { get; set;                  } = "";
    }
}
