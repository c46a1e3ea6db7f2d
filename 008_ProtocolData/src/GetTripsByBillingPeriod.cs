using System;
using Newtonsoft.Json;

namespace Protocol.Data
{
    /// <summary>
    /// A specification for searching Trips by specifing billing period parameters.<br/>
    /// To bill a company one uses a date-to-date range as well as using a periodic number like a week number or month number.<br/>
    /// All results are limited to the selected Account department.
    /// </summary>
    public class GetTripsByBillingPeriod
    {
        /// <summary>
        /// Enumerated flags that specify how the Trips will be searched.
        /// </summary>
        public enum SEARCH_BY : int
        {
            /// <summary>
            /// CALL_DATE is 0, so it is also the enum's default value. DELIVERY_DATE takes 1
            /// implicitly. B is serialized as this number, so keep the values fixed.
            /// </summary>
            CALL_DATE        = 0,
            DELIVERY_DATE        ,
        };


        /// <summary>
        /// The Account/Company name to limit the results to.
        /// </summary>
        [JsonIgnore]
        public string                       BillingCompanyName 
        { 
            // BillingCompanyName forwards to C, which defaults to an empty string and is never
            // null unless a caller sets it to null.
            get { return C;                       }
            set { C = value;                      }
        }

        /// <summary>
        /// The starting Billing period number.
        /// </summary>
        public short                        F                  { get; set; }
        /// <summary>
        /// The starting Billing period number.
        /// </summary>
        [JsonIgnore]
        public short                        FromBillingPeriod  
        { 
            // F and T are short, so a billing period number must lie between -32768 and 32767.
            get { return F;                       }
            set { F = value;                      }
        }


        /// <summary>
        /// The ending Billing period number.
        /// </summary>
        public short                        T                  { get; set;       }
        /// <summary>
        /// The ending Billing period number.
        /// </summary>
        [JsonIgnore]
        public short                        ToBillingPeriod    
        { 
            get { return T;                       }
            set { T = value;                      }
        }

        /// <summary>
        /// How the serch will occur.<br/>
        /// Sets whether searching is on CallDate or Delivery Date.
        /// </summary>
        [JsonIgnore]
        public SEARCH_BY                    SearchBy           
        { 
            // SearchBy forwards to B, which defaults to CALL_DATE.
            get { return B;                       }
            set { B = value;                      }
        }

        /// <summary>
        /// The starting date & time for searching.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset               FromDate           
        { 
            // Fd defaults to DateTimeOffset.MinValue and Td defaults to MaxValue. Leaving both
            // unset gives the widest possible date range.
            get { return Fd;                      }
            set { Fd = value;                     }
        }

        /// <summary>
        /// The ending date & time for searching.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset               ToDate             
        { 
            get { return Td;                      }
            set { Td = value;                     }
        }
        
        /// <summary>
        /// The starting Status for searching.
        /// </summary>
        [JsonIgnore]
        public STATUS                       FromStatus         
        { 
            // FromStatus and ToStatus forward to Fs and Ts, and both default to STATUS.UNSET.
            get { return Fs;                      }
            set { Fs = value;                     }
        }

        /// <summary>
        /// The ending Status for searching.
        /// </summary>
        [JsonIgnore]
        public STATUS                       ToStatus           
        { 
            get { return Ts;                      }
            set { Ts = value;                     }
        }
        

        /// <summary>
        /// The Account/Company name to limit the results to.
        /// </summary>
        public string                       C                  { get; set; } = "";

        /// <summary>
        /// How the serch will occur.<br/>
        /// Sets whether searching is on CallDate or Delivery Date.
        /// </summary>
        public SEARCH_BY                    B                  { get; set; } = SEARCH_BY.CALL_DATE;

        /// <summary>
        /// The starting date & time for searching.
        /// </summary>
        public DateTimeOffset               Fd                 { get; set; } = DateTimeOffset.MinValue;

        /// <summary>
        /// The ending date & time for searching.
        /// </summary>
        public DateTimeOffset               Td                 { get; set; } = DateTimeOffset.MaxValue;

        /// <summary>
        /// The starting Status for searching.
        /// </summary>
        public STATUS                       Fs                 { get; set; } = STATUS.UNSET;

        /// <summary>
        /// The ending Status for searching.
        /// </summary>
        public STATUS                       Ts                 { get; set; } = STATUS.UNSET;
    }
}
