using System.Collections.Generic;
using System.Linq;

namespace Protocol.Data
{
    /// <summary>
    /// Indicates if a customer allows the enabling of routes for its devices
    /// </summary>
    public class EnableRouteForeCustomer
    {
        /// <summary>
        /// Required for the system to detect if the customer allows routing.
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// The customer identification (e.g. A10005).
        /// </summary>
        public string CustomerCode { get; set; } = "";
    }

    /// <summary>
    /// Exchanges the routes name and if its enabled for the customer
    /// </summary>
    public class CustomerRouteBasic
    {
        /// <summary>
        /// The name of the route as written in CreateBasicRouteData and Route.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string RouteName { get => N; set => N = value; }

        /// <summary>
        /// If true, the route is allocated to the customer (for ShortPath purposes, to provide supplementary instructions).
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool Enabled { get => E; set => E = value; }


        /// <summary>
        /// The short name for RouteName.
        /// </summary>
        public string N { get; set; } = "";
        /// <summary>
        /// The short name for Enabled.
        /// </summary>
        public bool E { get; set; } = false;    
    }
    /// <summary>
    /// Used to setup which routes can be selected by the driver for delvieries pickups etc. ShortPath can follow on from this.
    /// </summary>
    public class CustomerRoutesBasic
    {
        /// <summary>
        /// The routes in this setup
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<CustomerRouteBasic> Routes { get => R; set => R = value; }
        /// <summary>
        /// The customer identification (e.g. A10005)
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string CustomerCode { get => C; set => C = value; }

        /// <summary>
        /// If true, enable this setup
        /// </summary>

        [Newtonsoft.Json.JsonIgnore]
        public bool EnableRoutesForCustomer { get => E; set => E = value; }

        /// <summary>
        /// The short hand for the routes
        /// </summary>
        public List<CustomerRouteBasic> R { get; set; } = new();

        /// <summary>
        /// The short hand for CustomerCode
        /// </summary>
        public string C { get; set; } = "";

        /// <summary>
        /// The short hand for EnableRoutesForCustomer 
        /// </summary>
        public bool E { get; set; } = false;
    }
    /// <summary>
    /// List of CustomerRoutesBasic
    /// </summary>
    public class CustomersRoutesBasic : List<CustomerRoutesBasic>
    {
    }
    /// <summary>
    /// Used to apply names to routes in a customer setup. Such as adding, updating and renaming a route. Route names are use by the driver and ShortPath's drivers runsheets.
    /// </summary>
    public class AddUpdateRenameRouteBasic
    {
        /// <summary>
        /// The customer identification (e.g. A10005)
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string CustomerCode { get => C; set => C = value; }

        /// <summary>
        /// The old name
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string OldName { get => O; set => O = value; }

        /// <summary>
        /// The new name
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string NewName { get => N; set => N = value; }

        /// <summary>
        /// The enabled state. True to enabled it. See CustomerRoutesBasic's notes
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool Enabled { get => E; set => E = value; }


        /// <summary>
        /// The short hand for CustomerCode
        /// </summary>
        public string C { get; set; } = "";
        /// <summary>
        /// The short hand for OldName
        /// </summary>
        public string O { get; set; } = "";
        /// <summary>
        /// The short hand for NewName
        /// </summary>
        public string N { get; set; } = "";
        /// <summary>
        /// The short hand for Enabled 
        /// </summary>
        public bool E { get; set; } = true;
    }
}
