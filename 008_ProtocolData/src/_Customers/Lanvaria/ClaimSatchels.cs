using System.Collections.Generic;
using Newtonsoft.Json;

namespace Protocol.Data._Customers.Lanvaria
{
    /// <summary>
    /// A class to transport a user's A specification indicating Trips to verify.
    /// </summary>
    public class ClaimSatchels : ClaimTrips
    {
        /// <summary>
        /// A collection of Satchel Ids to verify.
        /// </summary>
        [JsonIgnore]
        public List<string>            SatchelIds  
        {
            // SatchelIds has no storage of its own. It reads and writes the inherited TripIds, and
            // so the T key.
            get { return TripIds;   }
            set { TripIds = value;  }
        }

        /// <summary>
        /// The signature data of the person delivering to a Driver.
        /// </summary>
        [JsonIgnore]
        public Signature               Signature   
        {
            // S starts as a new Signature, so Signature is non-null by default.
            get { return S;         }
            set { S = value;        }
        }

        /// <summary>
        /// The proof of payment name.
        /// </summary>
        [JsonIgnore]
        public string                  POP         
        {
            // POP forwards to Po, which defaults to an empty string.
            get { return Po;        }
            set { Po = value;       }
        }


        /// <summary>
        /// The signature data of the person delivering to a Driver.
        /// </summary>
        public Signature               S         { get; set; } = new Signature();
    
        /// <summary>
        /// The proof of payment name.
        /// </summary>
        public string                  Po        { get; set; } = "";
    }
}
