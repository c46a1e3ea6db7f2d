/*
 * Describes a backup or restore request by name. Because T starts true, a new request is a test
 * restore until IsTestRestore is set to false; R starts false.
 */
using Newtonsoft.Json;

namespace Protocol.Data
{
    public class BackupRestore
    {
        public bool R { get; set; }

        [JsonIgnore]
        public bool IsRestore { get { return R; } set { R = value; } }

        public string N { get; set; } = "";

        [JsonIgnore]
        public string Name { get { return N; } set { N = value; } }

        public bool T { get; set; } = true;

        [JsonIgnore]
        public bool IsTestRestore { get { return T; } set { T = value; } }
    }
}
