using System;
using Newtonsoft.Json;

namespace Protocol.Data.Customers.Priority
{
    /// <summary>
    /// A web request that will return all driver commissions in a time range for one or all drivers.
    /// </summary>
    public class PriorityDriverCommissionRange
    {
        /// <summary>
        /// The name of the driver to search for. or all by providing an empty string "".
        /// </summary>
        [JsonIgnore]
        public string           Driver     
        {
            // D defaults to an empty string, which the doc comment defines as a request for every
            // driver.
            get { return D;     }
            set { D = value;    }
        }
        
        /// <summary>
        /// The datetime offset to provide a lower limit on the selection time period.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset   FromDate
        {
            // F and T default to the extreme DateTimeOffset values, so leaving them unset requests
            // the widest range.
            get { return F;     }
            set { F = value;    }
        }
        
        /// <summary>
        /// The datetime offset to provide an upper limit on the selection time period.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset   ToDate
        {
            get { return T;     }
            set { T = value;    }
        }


        /// <summary>
        /// The name of the driver to search for. or all by providing an empty string "".
        /// </summary>
        public string           D           { get; set; } = "";
        
        /// <summary>
        /// The datetime offset to provide a lower limit on the selection time period.
        /// </summary>
        public DateTimeOffset   F           { get; set; } = DateTimeOffset.MinValue;
        
        /// <summary>
        /// The datetime offset to provide an upper limit on the selection time period.
        /// </summary>
        public DateTimeOffset   T           { get; set; } = DateTimeOffset.MaxValue;
    }
}
