using Protocol.Data;
using System.IO.Compression;
using Newtonsoft.Json;

namespace Protocol.Data
{
    /// <summary>
    /// used to send some general settings. Have a look at ASP pages (json),  and MAUI app (protobuf) 
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// as calculated by AspNet, see TickUtility
        /// </summary>
        public long LastAccountUpdate { get; set; }

        /// <summary>
        /// as calculated by AspNet, see TickUtility
        /// </summary>
        public long LastTripUpdate { get; set; }

        /// <summary>
        /// as calculated by AspNet, see TickUtility
        /// </summary>
        public long LastAddressUpdate { get; set; }
    }
}
