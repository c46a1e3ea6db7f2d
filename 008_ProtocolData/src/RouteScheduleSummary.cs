using System.Collections.Generic;

namespace Protocol.Data
{
    /// <summary>
    /// Used to provide a summary of the customers routes and its schedule
    /// </summary>
    public class RouteScheduleSummary: RouteSchedule
    {
        /// <summary>
        /// The company or customer name.
        /// </summary>
        public string CompanyName { get; set; } = "";

        /// <summary>
        /// Also know as Property Name, Floor, Building, Complex, Property or Plaza.
        /// </summary>
        public string Suite { get; set; } = "";

        /// <summary>
        /// Also known as Street Number and Street Name.
        /// </summary>
        public string AddressLine1 { get; set; } = "";
    }

    /// <summary>
    /// Provides the details of schedules and routes for each customer
    /// </summary>
    public class RouteScheduleAndRoutes : RouteSchedule
    {
        /// <summary>
        /// Provides each route for the schedule
        /// </summary>
        public List<RouteSummary> RouteSummary = new List<RouteSummary>();
    }

    /// <summary>
    /// Used to get the customers routes and its schedules
    /// </summary>
    public class CustomerRoutesSchedule
    {
        /// <summary>
        /// The customer identification
        /// </summary>
        public string CustomerCode { get; set; } = "";

        /// <summary>
        /// The schedules and routes
        /// </summary>
        public List<RouteScheduleAndRoutes> ScheduleAndRoutes = new List<RouteScheduleAndRoutes>();

        /// <summary>
        /// Indicates if both routing and scheduling are enabled for the device/driver
        /// </summary>
        public bool EnableRoutesForDevice { get; set; }
    }

    /// <summary>
    /// Provides a list of CustomerRoutesSchedule
    /// </summary>
    public class CustomerRoutesScheduleList : List<CustomerRoutesSchedule>
    {
    }

    /// <summary>
    /// A list of RouteSchedule summaries containing the name, description and day flags (e.g. Monday, Thursday) setup on a system
    /// </summary>
    public class RouteLookupSummaryList : List<RouteSchedule>
    {
    }
}
