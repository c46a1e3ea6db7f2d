using System.Collections.Generic;
using Newtonsoft.Json;
using Protocol.Data;

namespace Protocol.Data.Customers.Priority
{
    /// <summary>
    /// A class that indicates status change to Driver Pickup, and allows for creating an Account if one does not exist,
    /// assigning the Driver to Trip, and setting a Route Id.
    /// </summary>
    public class PickupByBarcode
    {
        /// <summary>
        /// The Account to create if missing otherwise set the Trip as-is.
        /// </summary>
        [JsonIgnore]
        public string            AccountId  
        {
            // A is sent even when it is empty, and an empty account id is the default.
            get { return A;     }
            set { A = value;    }
        }

        /// <summary>
        /// The name of the driver that should be assigned to these Trips.
        /// </summary>
        [JsonIgnore]
        public string            Driver     
        {
            // Driver, ServiceLevel and Route forward to D, S and R. All three default to empty
            // strings.
            get { return D;    }
            set { D = value;   }
        }
        
        /// <summary>
        /// The name of the Service Level to set a trip to, as-is.
        /// </summary>
        [JsonIgnore]
        public string            ServiceLevel 
        {
            get { return S;    }
            set { S = value;   }
        }
        
        /// <summary>
        /// The name of the Route to assign to a Trip, as-is.
        /// </summary>
        [JsonIgnore]
        public string            Route        
        {
            get { return R;    }
            set { R = value;   }
        }
        
        /// <summary>
        /// One or more Package barcodes in a collection. At least one, and all must be the same.
        /// </summary>
        [JsonIgnore]
        public List<string>      TripIds  
        {
            // TripIds is the alias for L, which starts empty. The rules in the doc comment about
            // count and matching entries are not checked in this class.
            get { return L;    }
            set { L = value;   }
        }
        
        /// <summary>
        /// The name of the Program that owns the barcode list of trips.
        /// </summary>
        [JsonIgnore]
        public string            Program  
        {
            // Program forwards to P, the JSON key for the owning program.
            get { return P;    }
            set { P = value;   }
        }


        /// <summary>
        /// The Account to create if missing otherwise set the Trip as-is.
        /// </summary>
        public string            A         { get; set; } = "";

        /// <summary>
        /// The name of the driver that should be assigned to these Trips.
        /// </summary>
        public string            D         { get; set; } = "";
        
        /// <summary>
        /// The name of the Service Level to set a trip to, as-is.
        /// </summary>
        public string            S         { get; set; } = "";
        
        /// <summary>
        /// The name of the Route to assign to a Trip, as-is.
        /// </summary>
        public string            R         { get; set; } = "";
        
        /// <summary>
        /// One or more Package barcodes in a collection. At least one, and all must be the same.
        /// </summary>
        public List<string>      L         { get; set; } = new List<string>( );
        
        /// <summary>
        /// The name of the Program that owns the barcode list of trips.
        /// </summary>
        public string            P         { get; set; } = "";
    }
}
