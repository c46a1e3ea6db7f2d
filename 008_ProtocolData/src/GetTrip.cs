using Newtonsoft.Json;

namespace Protocol.Data
{
    /// <summary>
    /// Use this object to instruct the data transfer what kind Trip to create.<br/>
    /// This is useful for reducing traffic load.
    /// </summary>
    public class GetTrip
    {
        /// <summary>
        /// The trip identification to retrieve.
        /// </summary>
        [JsonIgnore]
        public string               TripId     
        {
            // TripId forwards to T, the JSON key, which defaults to an empty string.
            get { return T;         }
            set { T = value;        }
        }

        /// <summary>
        /// Indicate to include signature information in the Trip, or not.
        /// </summary>
        public bool                 S          { get; set; }
        /// <summary>
        /// Indicate to include signature information in the Trip, or not.
        /// </summary>
        [JsonIgnore]
        public bool                 Signatures 
        {
            // Signatures forwards to S. It defaults to false, and false is still sent.
            get { return S;         }
            set { S = value;        }
        }


        
        /// <summary>
        /// The trip identification to retrieve.
        /// </summary>
        public string               T          { get; set; } = "";
    }
}
