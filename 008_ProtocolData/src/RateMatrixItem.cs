/*
 * Holds rate-matrix entries keyed by zone pair, package type and service level. Each long-named
 * property is marked [JsonIgnore] and forwards to a short key, so the JSON carries F, T, P, S, V
 * and Fo.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Protocol.Data
{
    /// <summary>
    /// The rate of a package type and service level between two zones: a value, or a formula.
    /// </summary>
    public class RateMatrixItem
    {
        [JsonIgnore]
        public int FromZoneId { get => F; set => F = value; }
        public int F { get; set; }
        [JsonIgnore]
        public int ToZoneId { get => T; set => T = value; }
        public int T { get; set; }
        [JsonIgnore]
        public int PackageTypeId { get => P; set => P = value; }
        public int P { get; set; }
        [JsonIgnore]
        public int ServiceLevelId { get => S; set => S = value; }
        public int S { get; set; }
        [JsonIgnore]
        public decimal Value { get => V; set => V = value; }
        public decimal V { get; set; }
        [JsonIgnore]
        public string Formula { get => Fo; set => Fo = value; }
        /// <summary>
        /// Formula starts as an empty string rather than null. Its key is Fo because F already
        /// holds the from-zone id.
        /// </summary>
        public string Fo { get; set; } = "";
    }

    public class RateMatrixItems : List<RateMatrixItem>
    {
    }

    public class Rate
    {
    }

    public class RateResult
    {
    }
}
