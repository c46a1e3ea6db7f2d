using Newtonsoft.Json;
using System.Collections.Generic;

namespace Protocol.Data
{
    /// <summary>
    /// The routes as the server's route actions take them (AddUpdateRoute and the calls beside it).
    /// </summary>
    public class Route
    {
    }

    public class RouteUpdate
    {
    }

    public class RouteLookup
    {
    }

    public class RouteCompanyList
    {
    }

    public class RouteCompanySummaryList
    {
    }

    public class RouteAndCompanyAddresses
    {
    }

    public class RouteManifestRequest
    {
    }

    public class RouteManifest
    {
    }

    /// <summary>
    /// The stops of a route, the first being where it starts, and how the server is to order them
    /// (the client's OPTIMISATION_METHOD).
    /// </summary>
    public class RouteOptimisationAddresses
    {
        [JsonIgnore]
        public List<Company> Companies { get => C; set => C = value; }
        public List<Company> C { get; set; } = new List<Company>();
        [JsonIgnore]
        public byte Method { get => M; set => M = value; }
        public byte M { get; set; }
    }
}
