using Newtonsoft.Json;

namespace Protocol.Data
{
    /// <summary>
    /// A class to specify the details when requesting to do a Trip Service Level Update.
    /// </summary>
    public class TripServiceLevelUpdate
    {

        /// <summary>
        /// The Tirp Id to update.
        /// </summary>
        [JsonIgnore]
        public string              TripId    
        {
            // Each readable property here forwards to a one-letter twin. The twins T, S and P are
            // the JSON keys.
            get { return T;       }
            set { T = value;      }
        }

        /// <summary>
        /// The new Service Level to set for the Trip.
        /// </summary>
        [JsonIgnore]
        public string              ServiceLevel 
        {
            get { return S;       }
            set { S = value;      }
        }

        /// <summary>
        /// The name of the program to set.<br/>
        /// The Trip's ID will be prepended with this Program's Cache Namne.
        /// </summary>
        [JsonIgnore]
        public string              Program 
        {
            // Program only stores the name in P. No prefixing of the trip id happens in this
            // class.
            get { return P;       }
            set { P = value;      }
        }


        /// <summary>
        /// The Tirp Id to update.
        /// </summary>
        public string              T          { get; set; } = "";

        /// <summary>
        /// The new Service Level to set for the Trip.
        /// </summary>
        public string              S          { get; set; } = "";

        /// <summary>
        /// The name of the program to set.<br/>
        /// The Trip's ID will be prepended with this Program's Cache Namne.
        /// </summary>
        public string              P          { get; set; } = "";
    }
}
