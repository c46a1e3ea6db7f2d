/*
 * Carries crash text together with the account, the user and a time zone. TimeZone is stored as a
 * signed byte, so it holds only whole values from -128 to 127.
 */
using Newtonsoft.Json;

namespace Protocol.Data
{
    public class CrashReport
    {
        public string C { get; set; } = "";

        [JsonIgnore]
        public string CrashData { get { return C; } set { C = value; } }

        public sbyte TSbyte { get; set;  }

        [JsonIgnore]
        public sbyte TimeZone { get { return TSbyte; }  set { TSbyte = value; } }

        public string A { get; set;  } = "";

        [JsonIgnore]
        public string Account { get { return A; } set { A = value; } }

        public string U { get; set; } = "";

        [JsonIgnore]
        public string User { get { return U; } set { U = value; } }
    }
}
