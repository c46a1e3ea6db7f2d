using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Protocol.Data._Customers.Lanvaria
{
    /// <summary>
    /// A transport container to specify the trips to updates to status change.
    /// </summary>
    public class Futile
    {
        /// <summary>
        /// The Program name to associate the Trip changes to.
        /// </summary>
        [JsonIgnore]
        public string                  ProgramName 
        {
            // ProgramName and Reason forward to P and R. Both default to empty strings.
            get { return P;         }
            set { P = value;        }
        }

        /// <summary>
        /// A collection of Trip IDs to update.
        /// </summary>
        [JsonIgnore]
        public List<string>            TripIds     
        {
            // TripIds forwards to T, which starts as an empty list.
            get { return T;         }
            set { T = value;        }
        }

        /// <summary>
        /// The Delivery Status to set the Trip to.
        /// </summary>
        [JsonIgnore]
        public STATUS                  Status      
        {
            // S defaults to STATUS.NEW, not STATUS.UNSET as in the search classes. Set the status
            // explicitly before sending.
            get { return S;         }
            set { S = value;        }
        }

        /// <summary>
        /// A reason for setting Futse.
        /// </summary>
        [JsonIgnore]
        public string                  Reason      
        {
            get { return R;         }
            set { R = value;        }
        }

        /// <summary>
        /// The date & time the the Futile event occurs.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset          DateTime    
        {
            // D defaults to DateTimeOffset.MinValue until the event time is set.
            get { return D;         }
            set { D = value;        }
        }


        /// <summary>
        /// The Program name to associate the Trip changes to.
        /// </summary>
        public string                  P         { get; set; } = "";

        /// <summary>
        /// A collection of Trip IDs to update.
        /// </summary>
        public List<string>            T         { get; set; } = new List<string>();

        /// <summary>
        /// The Delivery Status to set the Trip to.
        /// </summary>
        public STATUS                  S         { get; set; } = STATUS.NEW;

        /// <summary>
        /// A reason for setting Futse.
        /// </summary>
        public string                  R         { get; set; } = "";

        /// <summary>
        /// The date & time the the Futile event occurs.
        /// </summary>
        public DateTimeOffset          D         { get; set; } = DateTimeOffset.MinValue;
    }
}
