using Protocol.Data;

namespace Protocol.Data
{
    /// <summary>
    /// Used to update or add named schedule/routes setups
    /// </summary>
    public class RouteScheduleUpdate : RouteSchedule
    {
        /// <summary>
        /// The name of the program
        /// </summary>
        public string ProgramName { get; set; } = "";

        /// <summary>
        /// The customer this schedule and route is to be attached to
        /// </summary>
        public string CustomerCode { get; set; } = "";

    }
}
