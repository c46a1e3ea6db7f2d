using System.Collections.Generic;
using Newtonsoft.Json;

namespace Protocol.Data._Customers.Lanvaria
{
    /// <summary>
    /// A single route of LANVARIA data to track through roughly alphabetical sorting order.
    /// </summary>    
    public class LanvariaRoute
    {
        /// <summary>
        /// A closed route string of LANVARIA post codes.
        /// </summary>
        [JsonIgnore]
        public string                  PostalCode 
        {
            // P holds the whole post-code route as one string, not a list.
            get { return P;         }
            set { P = value;        }
        }

        /// <summary>
        /// The LANVARIA managed operational area.
        /// </summary>
        [JsonIgnore]
        public string                  Operation  
        {
            // Operation, Region and IdsRoute forward to O, R and I. All three default to empty
            // strings.
            get { return O;         }
            set { O = value;        }
        }

        /// <summary>
        /// The driver name. Can be foreign carreir name.
        /// </summary>
        [JsonIgnore]
        public string                  Region     
        {
            get { return R;         }
            set { R = value;        }
        }

        /// <summary>
        /// A new for a route for use mostly in CustomerMail.
        /// </summary>
        [JsonIgnore]
        public string                  IdsRoute   
        {
            get { return I;         }
            set { I = value;        }
        }


        /// <summary>
        /// A closed route string of LANVARIA post codes.
        /// </summary>
        public string                  P          { get; set;    } = "";

        /// <summary>
        /// The LANVARIA managed operational area.
        /// </summary>
        public string                  O          { get; set;    } = "";

        /// <summary>
        /// The driver name. Can be foreign carreir name.
        /// </summary>
        public string                  R          { get; set;    } = "";

        /// <summary>
        /// A new for a route for use mostly in CustomerMail.
        /// </summary>
        public string                  I         { get; set;    } = "";
    }


    /// <summary>
    /// A collection of LANVARIA Routes.<br/>
    /// Used in setting and getting LANVARIA post code and driver data from the server.
    /// </summary>
    public class LanvariaRoutes : List<LanvariaRoute>
    {
        /// <summary>
        /// The name of the program to save the LANVARIA post codes and driver data. 
        /// </summary>
        [JsonIgnore]
        public string                  Program
        {
            // P on the collection names the owning program. The individual routes carry no program
            // of their own.
            get { return P;         }
            set { P = value;        }
        }


        /// <summary>
        /// The name of the program to save the LANVARIA post codes and driver data. 
        /// </summary>
        public string                  P          { get; set;    } = "";
    }

    
    /// <summary>
    /// A list of route names to delete.<br/>
    /// Used in setting and getting LANVARIA post code and driver data from the server.
    /// </summary>
    public class LanvariaDeleteRoutes : List<string>
    {
        /// <summary>
        /// The name of the program that owns the routes.
        /// </summary>
        [JsonIgnore]
        public string                  Program
        {
            // The entries are route names, and P holds the program that owns them.
            get { return P;         }
            set { P = value;        }
        }


        /// <summary>
        /// The name of the program that owns the routes.
        /// </summary>
        public string                  P          { get; set;    } = "";
    }

    /// <summary>
    /// A list of post codes to erase from the data store.
    /// </summary>
    public class LanvariaDeletePostCodes : List<string>
    {
        /// <summary>
        /// The program for which to clear a set of post codes.
        /// </summary>
        [JsonIgnore]
        public string                  Program
        {
            // The entries are post codes to remove, scoped by P to a single program.
            get { return P;         }
            set { P = value;        }
        }


        /// <summary>
        /// The program for which to clear a set of post codes.
        /// </summary>
        public string                  P          { get; set;    } = "";
    }
}
