using Newtonsoft.Json;
using System;

namespace Protocol.Data
{
    /// <summary>
    /// Asks for the entries of one log between two dates, for Key (e.g. a staff or trip id).
    /// </summary>
    public class LogLookup
    {
        [JsonIgnore]
        public LOG Log { get => L; set => L = value; }
        public LOG L { get; set; } = LOG.LOGIN;
        [JsonIgnore]
        public string Key { get => K; set => K = value; }
        public string K { get; set; } = "";
        [JsonIgnore]
        public DateTime FromDate { get => F; set => F = value; }
        public DateTime F { get; set; }
        [JsonIgnore]
        public DateTime ToDate { get => T; set => T = value; }
        public DateTime T { get; set; }
    }
}
