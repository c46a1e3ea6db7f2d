using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Protocol.Data._Customers.Lanvaria
{
    /// <summary>
    /// A brief summary of the Satchel information.<br/>
    /// Used in viewing and assignment to Driver. Not used for creating new Satchels
    /// </summary>
    public class Satchel
    {
        /// <summary>
        /// The name of the program the Satchel is associated with.
        /// </summary>
        [JsonIgnore]
        public string                  ProgramName 
        {
            // Every readable property in Satchel forwards to a short key. S is the satchel id
            // here, so the signature uses Si.
            get { return P;     }
            set { P = value;    }
        }

        /// <summary>
        /// A string identifying the Satchel.
        /// </summary>
        [JsonIgnore]
        public string                  SatchelId   
        {
            get { return S;    }
            set { S = value;   }
        }

        /// <summary>
        /// The driver assigned to pickup or deliver the satchel.
        /// </summary>
        [JsonIgnore]
        public string                  Driver      
        {
            get { return D;    }
            set { D = value;   }
        }

        /// <summary>
        /// A collection of Trip Ids listing every Trip in the satchel (for future use).
        /// </summary>
        [JsonIgnore]
        public List<string>            TripIds     
        {
            // T and Pa are created empty, so neither list is null by default.
            get { return T;    }
            set { T = value;   }
        }

        /// <summary>
        /// A collection of package barcodes for a shipment. Exactly one TripPackage entry.
        /// </summary>
        [JsonIgnore]
        public List<TripPackage>       Packages    
        {
            // The doc comment expects exactly one TripPackage. The list starts empty, so the
            // sender must add that entry.
            get { return Pa;    }
            set { Pa = value;   }
        }

        /// <summary>
        /// The pickup time at which the satchel was collected.<br/>
        /// Also known as The Status pickup time.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset          PickupTime  
        {
            // Pu defaults to DateTimeOffset.MinValue until a pickup time is recorded.
            get { return Pu;    }
            set { Pu = value;   }
        }

        /// <summary>
        /// The pickup time geographical Latitude of the driver pickup operation.
        /// </summary>
        [JsonIgnore]
        public double                  PickupLatitude  
        {
            // PLa and Plo differ in letter case. Serialization writes the keys exactly as spelled,
            // so keep both spellings fixed.
            get { return PLa;   }
            set { PLa = value;  }
        }

        /// <summary>
        /// The pickup time geographical Longitude of the driver pickup operation.
        /// </summary>
        [JsonIgnore]
        public double                  PickupLongitude 
        {
            get { return Plo;   }
            set { Plo = value;  }
        }

        /// <summary>
        /// The cass box or camping trolley barcode the satchel has been caged in.
        /// </summary>
        [JsonIgnore]
        public string                  POP         
        {
            get { return Po;    }
            set { Po = value;   }
        }

        /// <summary>
        /// A Signature banch of data collected when the Driver delivers the Satchel to its determined destination.
        /// </summary>
        [JsonIgnore]
        public Signature               Signature   
        {
            // Si starts as a new Signature, so Signature is non-null by default.
            get { return Si;    }
            set { Si = value;   }
        }


        /// <summary>
        /// The name of the program the Satchel is associated with.
        /// </summary>
        public string                  P         { get; set;         } = "";

        /// <summary>
        /// A string identifying the Satchel.
        /// </summary>
        public string                  S         { get; set;         } = "";

        /// <summary>
        /// The driver assigned to pickup or deliver the satchel.
        /// </summary>
        public string                  D         { get; set;         } = "";

        /// <summary>
        /// A collection of Trip Ids listing every Trip in the satchel (for future use).
        /// </summary>
        public List<string>            T         { get; set;         } = new List<string>();

        /// <summary>
        /// A collection of package barcodes for a shipment. Exactly one TripPackage entry.
        /// </summary>
        public List<TripPackage>       Pa        { get; set;         } = new List<TripPackage>();

        /// <summary>
        /// The pickup time at which the satchel was collected.<br/>
        /// Also known as The Status pickup time.
        /// </summary>
        public DateTimeOffset          Pu        { get; set;         } = DateTimeOffset.MinValue;

        /// <summary>
        /// The pickup time geographical Latitude of the driver pickup operation.
        /// </summary>
        public double                  PLa       { get; set;         }

        /// <summary>
        /// The pickup time geographical Longitude of the driver pickup operation.
        /// </summary>
        public double                  Plo       { get; set;         }

        /// <summary>
        /// The cass box or camping trolley barcode the satchel has been caged in.
        /// </summary>
        public string                  Po        { get; set;         } = "";

        /// <summary>
        /// A Signature banch of data collected when the Driver delivers the Satchel to its determined destination.
        /// </summary>
        public Signature               Si        { get; set;         } = new Signature();
    }
}
