using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Protocol.Data.Customers.Priority
{
    /// <summary>
    /// A class that holds information about a driver commission result.
    /// </summary>
    public class PriorityDriverCommissions : List<PriorityDriverCommission>
    {

    }


    /// <summary>
    /// A class that holds information about a driver commission result.
    /// </summary>
    public class PriorityDriverCommission
    {
        /// <summary>
        /// A Commission Address information, is not the complete address, so there is no postal code.
        /// </summary>
        public class Address
        {
            /// <summary>
            /// Company name.
            /// </summary>
            [JsonIgnore]
            public string       CompanyName 
            {
                get { return C;     }
                set { C = value;    }
            }

            /// <summary>
            /// Callers street address.
            /// </summary>
            [JsonIgnore]
            public string       Street  
            {
                get { return S;     }
                set { S = value;    }
            }

            /// <summary>
            /// Callers city or district address.
            /// </summary>
            [JsonIgnore]
            public string       City    
            {
                get { return I;     }
                set { I = value;    }
            }


            /// <summary>
            /// Company name.
            /// </summary>
            public string       C           { get; set; } = "";

            /// <summary>
            /// Callers street address.
            /// </summary>
            public string       S           { get; set; } = "";

            /// <summary>
            /// Callers city or district address.
            /// </summary>
            public string       I           { get; set; } = "";


                             /// <summary>
                             /// Constructor to create an empty address object.
                             /// </summary> 
                             public Address() { }
        }



        /// <summary>
        /// An address object with partial address.
        /// </summary>
        [JsonIgnore]
        public Address          DeliveryAddress    
        {
            // De is created up front, so DeliveryAddress is non-null until a caller assigns null.
            get { return De;    }
            set { De = value;   }
        }

        /// <summary>
        /// Either the pickup or delivery completed date and time.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset   DateTime            
        {
            // Da defaults to DateTimeOffset.MinValue until it is set.
            get { return Da;    }
            set { Da = value;   }
        }

        /// <summary>
        /// The Trip unique ID.
        /// </summary>
        [JsonIgnore]
        public string           TripId              
        {
            // TripId and Reference forward to T and Re. Both default to empty strings.
            get { return T;     }
            set { T = value;    }
        }

        /// <summary>
        /// The Trip Reference number.
        /// </summary>
        [JsonIgnore]
        public string           Reference           
        {
            get { return Re;    }
            set { Re = value;   }
        }

        /// <summary>
        /// The distance traveled in the trip.
        /// </summary>
        public decimal          Di         { get; set;    }

        /// <summary>
        /// The distance traveled in the trip.
        /// </summary>
        [JsonIgnore]
        public decimal          Distance            
        {
            // Di is decimal, so a distance such as 12.35 round-trips without binary rounding.
            get { return Di;    }
            set { Di = value;   }
        }

        /// <summary>
        /// The commission amount.
        /// </summary>
        public decimal          C          { get; set;    }

        /// <summary>
        /// The commission amount.
        /// </summary>
        [JsonIgnore]
        public decimal          Commission          
        {
            // Commission is decimal so money amounts stay exact. This C is the amount, while
            // Address.C is a company name.
            get { return C;     }
            set { C = value;    }
        }
        
        /// <summary>
        /// The service level to be used in building the commission.
        /// </summary>
        [JsonIgnore]
        public string           ServiceLevel        
        {
            get { return Sl;    }
            set { Sl = value;   }
        }

        /// <summary>
        /// The name of the equipment carrying the package.
        /// </summary>
        [JsonIgnore]
        public string           ManifestName        
        {
            // ManifestName forwards to M, and ServiceLevel forwards to Sl. Both default to empty
            // strings.
            get { return M;     }
            set { M = value;    }
        }

        /// <summary>
        /// The Leg Number. This should transition from o to n in the trip timeline.
        /// </summary>
        public int              L          { get; set;    }
        
        /// <summary>
        /// The Leg Number. This should transition from o to n in the trip timeline.
        /// </summary>
        [JsonIgnore]
        public int              LegNumber           
        {
            // L is a plain int. The rising leg order the doc comment describes is left to the
            // producer.
            get { return L;     }
            set { L = value;    }
        }

        /// <summary>
        /// The formula that generated an error, otherwise empty string.
        /// </summary>
        [JsonIgnore]
        public string           Error               
        {
            // E stays empty when no formula failed, so a non-empty E marks a row in error.
            get { return E;     }
            set { E = value;    }
        }


        /// <summary>
        /// An address object with partial address.
        /// </summary>
        public Address          De         { get; set;    } = new Address( );

        /// <summary>
        /// Either the pickup or delivery completed date and time.
        /// </summary>
        public DateTimeOffset   Da         { get; set;    } = DateTimeOffset.MinValue;

        /// <summary>
        /// The Trip unique ID.
        /// </summary>
        public string           T          { get; set;    } = "";

        /// <summary>
        /// The Trip Reference number.
        /// </summary>
        public string           Re         { get; set;    } = "";

        /// <summary>
        /// The service level to be used in building the commission.
        /// </summary>
        public string           Sl         { get; set;    } = "";

        /// <summary>
        /// The name of the equipment carrying the package.
        /// </summary>
        public string           M          { get; set;    } = "";

        /// <summary>
        /// The formula that generated an error, otherwise empty string.
        /// </summary>
        public string           E          { get; set;    } = "";


        /// <summary>
        /// Constructor to create an empty object.
        /// </summary>
        public PriorityDriverCommission(){ }
    }


    /// <summary>
    /// A seriale transport of a Trip being commission modified.
    /// </summary>
    public class UpdateDriverCommission
    {

        /// <summary>
        /// The User account name.
        /// </summary>
        [JsonIgnore]
        public string                 AccountId                 
        {
            // Each readable property in this class forwards to the short key listed below it. The
            // letters are scoped to this class only.
            get { return A;         }
            set { A = value;        }
        }
        
        /// <summary>
        /// The driver identification.
        /// </summary>
        [JsonIgnore]
        public string                 StaffId                   
        {
            // StaffId forwards to S, the driver identification.
            get { return S;         }
            set { S = value;        }
        }
        
        /// <summary>
        /// The Trip Reference.
        /// </summary>
        [JsonIgnore]
        public string                 Reference                 
        {
            get { return Re;        }
            set { Re = value;       }
        }

        /// <summary>
        /// The Leg Numver.
        /// </summary>
        public int                    O          { get; set; }
        
        /// <summary>
        /// The Leg Numver.
        /// </summary>
        [JsonIgnore]
        public int                    SortOrder                 
        {
            // SortOrder and O hold the leg number under another name.
            get { return O;         }
            set { O = value;        }
        }

        /// <summary>
        /// The distance traveled.
        /// </summary>
        public decimal                D          { get; set; }

        /// <summary>
        /// The distance traveled.
        /// </summary>
        [JsonIgnore]
        public decimal                Distance                  
        {
            // In this class D is the decimal distance. Elsewhere in the file, D-style keys mean
            // other fields.
            get { return D;         }
            set { D = value;        }
        }
        
        /// <summary>
        /// The date & time the Trip occured.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset         DateTime                  
        {
            // Da defaults to DateTimeOffset.MinValue until the trip time is set.
            get { return Da;        }
            set { Da = value;       }
        }

        /// <summary>
        /// The service level that triggers the commission calculation.
        /// </summary>
        [JsonIgnore]
        public string                 ServiceLevel              
        {
            get { return Sl;        }
            set { Sl = value;       }
        }
        
        /// <summary>
        /// The unique Trip ID.
        /// </summary>
        [JsonIgnore]
        public string                 TripId                    
        {
            // TripId forwards to T, and Reference forwards to Re.
            get { return T;         }
            set { T = value;        }
        }
                
        /// <summary>
        /// A Route that pertains to the Trip.
        /// </summary>
        [JsonIgnore]
        public Maps.Route.Route       Route                     
        {
            // R starts as an empty Route list, so Route is never null unless a caller sets it to
            // null.
            get { return R;         }
            set { R = value;        }
        }
        
        /// <summary>
        /// The pickup company name.
        /// </summary>
        [JsonIgnore]
        public string                 PickupCompany             
        {
            get { return Pc;        }
            set { Pc = value;       }
        }

        /// <summary>
        /// The pickup company address street name.
        /// </summary>
        [JsonIgnore]
        public string                 PickupStreet              
        {
            // The pickup and delivery addresses are flattened into Pc, Ps, Pi and Dc, Ds, Di
            // instead of reusing the nested Address type.
            get { return Ps;        }
            set { Ps = value;       }
        }

        /// <summary>
        /// The pickup company address city name.
        /// </summary>
        [JsonIgnore]
        public string                 PickupCity                
        {
            get { return Pi;        }
            set { Pi = value;       }
        }

        /// <summary>
        /// The delivery company name.
        /// </summary>
        [JsonIgnore]
        public string                 DeliveryCompany           
        {
            get { return Dc;        }
            set { Dc = value;       }
        }

        /// <summary>
        /// The delivery company address street name.
        /// </summary>
        [JsonIgnore]
        public string                 DeliveryStreet            
        {
            get { return Ds;        }
            set { Ds = value;       }
        }

        /// <summary>
        /// The delivery company address city name.
        /// </summary>
        [JsonIgnore]
        public string                 DeliveryCity              
        {
            // DeliveryCity maps to Di, which here is a string city. It is not the decimal distance
            // Di of PriorityDriverCommission.
            get { return Di;        }
            set { Di = value;       }
        }
        
        /// <summary>
        /// The fomrula name to use in calculating the commission.
        /// </summary>
        [JsonIgnore]
        public string                 Formula                   
        {
            // F names the commission formula and defaults to an empty string.
            get { return F;         }
            set { F = value;        }
        }



        
        /// <summary>
        /// The User account name.
        /// </summary>
        public string                 A          { get; set; } = "";
        
        /// <summary>
        /// The driver identification.
        /// </summary>
        public string                 S          { get; set; } = "";
        
        /// <summary>
        /// The Trip Reference.
        /// </summary>
        public string                 Re         { get; set; } = "";
        
        /// <summary>
        /// The date & time the Trip occured.
        /// </summary>
        public DateTimeOffset         Da         { get; set; } = DateTimeOffset.MinValue;

        /// <summary>
        /// The service level that triggers the commission calculation.
        /// </summary>
        public string                 Sl         { get; set; } = "";
        
        /// <summary>
        /// The unique Trip ID.
        /// </summary>
        public string                 T          { get; set; } = "";
                
        /// <summary>
        /// A Route that pertains to the Trip.
        /// </summary>
        public Maps.Route.Route       R          { get; set; } = new Maps.Route.Route( );
        
        /// <summary>
        /// The pickup company name.
        /// </summary>
        public string                 Pc         { get; set; } = "";

        /// <summary>
        /// The pickup company address street name.
        /// </summary>
        public string                 Ps         { get; set; } = "";

        /// <summary>
        /// The pickup company address city name.
        /// </summary>
        public string                 Pi         { get; set; } = "";

        /// <summary>
        /// The delivery company name.
        /// </summary>
        public string                 Dc         { get; set; } = "";

        /// <summary>
        /// The delivery company address street name.
        /// </summary>
        public string                 Ds         { get; set; } = "";

        /// <summary>
        /// The delivery company address city name.
        /// </summary>
        public string                 Di         { get; set; } = "";
        
        /// <summary>
        /// The fomrula name to use in calculating the commission.
        /// </summary>
        public string                 F          { get; set; } = "";
    }
}
