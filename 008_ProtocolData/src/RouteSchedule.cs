namespace Protocol.Data
{
    /// <summary>
    /// A named schedule of routes, the base of the schedule summaries and updates.
    /// </summary>
    public class RouteSchedule
    {
    }

    /// <summary>
    /// One route of a schedule (RouteScheduleAndRoutes.RouteSummary).
    /// </summary>
    public class RouteSummary
    {
    }
}
