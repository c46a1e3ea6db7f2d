using System;
using Newtonsoft.Json;

namespace Protocol.Data._Customers.Lanvaria
{
    /// <summary>
    /// The data transport container for verifying the existance of a satchel at some location under some driver control.
    /// </summary>
    public class VerifySatchel
    {
        /// <summary>
        /// The Program to associate the Satchel data to.
        /// </summary>
        [JsonIgnore]
        public string                  ProgramName 
        {
            // ProgramName, UserName and TripId forward to P, U and T. All three default to empty
            // strings.
            get { return P;         }
            set { P = value;        }
        }

        /// <summary>
        /// The user performing verification.
        /// </summary>
        [JsonIgnore]
        public string                  UserName  
        {
            get { return U;         }
            set { U = value;        }
        }

        /// <summary>
        /// The Satchel Jason barcode to verify.
        /// </summary>
        [JsonIgnore]
        public string                  TripId  
        {
            // T is a single string here, unlike the T list in ClaimTrips.
            get { return T;         }
            set { T = value;        }
        }

        /// <summary>
        /// The date & time of the verification.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset          DateTime 
        {
            // D defaults to DateTimeOffset.MinValue until the verification time is set.
            get { return D;         }
            set { D = value;        }
        }

        /// <summary>
        /// The geographical Latitude of the verification.
        /// </summary>
        [JsonIgnore]
        public double                  Latitude 
        {
            // La and Lo default to 0. An unset position reads as 0,0 and cannot be told apart from
            // a real reading there.
            get { return La;        }
            set { La = value;       }
        }

        /// <summary>
        /// The geographical Longitude of the verification.
        /// </summary>
        [JsonIgnore]
        public double                  Longitude 
        {
            get { return Lo;        }
            set { Lo = value;       }
        }


        /// <summary>
        /// The Program to associate the Satchel data to.
        /// </summary>
        public string                  P          { get; set;    } = "";

        /// <summary>
        /// The user performing verification.
        /// </summary>
        public string                  U         { get; set;    } = "";

        /// <summary>
        /// The Satchel Jason barcode to verify.
        /// </summary>
        public string                  T         { get; set;    } = "";

        /// <summary>
        /// The date & time of the verification.
        /// </summary>
        public DateTimeOffset          D          { get; set;    } = DateTimeOffset.MinValue;

        /// <summary>
        /// The geographical Latitude of the verification.
        /// </summary>
        public double                  La         { get; set;    }

        /// <summary>
        /// The geographical Longitude of the verification.
        /// </summary>
        public double                  Lo         { get; set;    }
    }
}
