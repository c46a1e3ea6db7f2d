using Newtonsoft.Json;
using System;

namespace Protocol.Data
{
    /// <summary>
    /// Sent when a user signs out: how long the user was signed in. Time reads and writes the same
    /// three fields, with the whole hours in Hours.
    /// </summary>
    public class SignOut
    {
        [JsonIgnore]
        public uint Hours { get => H; set => H = value; }
        public uint H { get; set; }
        [JsonIgnore]
        public byte Minutes { get => M; set => M = value; }
        public byte M { get; set; }
        [JsonIgnore]
        public byte Seconds { get => S; set => S = value; }
        public byte S { get; set; }

        [JsonIgnore]
        public TimeSpan Time
        {
            get => new TimeSpan((int)H, M, S);
            set
            {
                H = (uint)value.TotalHours;
                M = (byte)value.Minutes;
                S = (byte)value.Seconds;
            }
        }
    }

    /// <summary>
    /// The reply to a reseller customer's login code and password. CarrierId, UserName and
    /// AccountId come as time-limited tokens.
    /// </summary>
    public class CustomerLogin
    {
        [JsonIgnore]
        public bool Ok { get => O; set => O = value; }
        public bool O { get; set; }
        [JsonIgnore]
        public bool Enabled { get => E; set => E = value; }
        public bool E { get; set; }
        [JsonIgnore]
        public string CarrierId { get => C; set => C = value; }
        public string C { get; set; } = "";
        [JsonIgnore]
        public string UserName { get => U; set => U = value; }
        public string U { get; set; } = "";
        [JsonIgnore]
        public string AccountId { get => A; set => A = value; }
        public string A { get; set; } = "";
    }

    public class ClientPreferences
    {
        [JsonIgnore]
        public bool Lanvaria { get => L; set => L = value; }
        public bool L { get; set; }
    }

    public class DevicePreferences
    {
    }

    public class LicenseKeys
    {
    }
}
