using Newtonsoft.Json;

namespace Protocol.Data
{
    /// <summary>
    /// A lookup that fetches PreFetchCount records: the first or last ones, those from Key on
    /// (RANGE), or those matching Key (MATCH).
    /// </summary>
    public class PreFetch
    {
        public enum PREFETCH : byte
        {
            FIRST,
            LAST,
            RANGE,
            MATCH
        }

        [JsonIgnore]
        public PREFETCH Fetch { get => F; set => F = value; }
        public PREFETCH F { get; set; } = PREFETCH.FIRST;
        [JsonIgnore]
        public string Key { get => K; set => K = value; }
        public string K { get; set; } = "";
        [JsonIgnore]
        public int PreFetchCount { get => C; set => C = value; }
        public int C { get; set; }
    }
}
