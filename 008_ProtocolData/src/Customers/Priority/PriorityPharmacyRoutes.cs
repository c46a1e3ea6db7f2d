/*
 * Pairs a pharmacy and its location code with its route names; PriorityDeviceRoutes is simply a
 * list of those pairings.
 */
using System.Collections.Generic;

namespace Protocol.Data.Customers.Priority
{
    public class PriorityPharmacyRoutes
    {
        public string              Pharmacy         { get; set; } = "";
        public string              LocationCode     { get; set; } = "";
        public List<string>        RouteNames       { get; set; } = new List<string>();
    }

    
    public class PriorityDeviceRoutes : List<PriorityPharmacyRoutes>
    {
    }
}
