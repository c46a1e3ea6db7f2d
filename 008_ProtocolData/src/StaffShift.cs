/*
 * Shift data carried as JSON: each readable property is a JSON-ignored alias over a one- or
 * two-letter property that Newtonsoft serializes, so only the short names appear on the wire.
 * StaffShift holds one weekly window with its service level, StaffShiftUpdate adds a delete flag
 * and an original name, and the list and company types group shifts under a program name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Protocol.Data
{
    public class StaffShift
    {
        [JsonIgnore]
        public string ShiftName { get => N; set => N = value; }
        public string N { get; set; } = "";
        [JsonIgnore]
        public string Formula { get => F; set => F = value; }
        public string F { get; set; } = "";
        [JsonIgnore]
        public DAY_OF_WEEK StartDay { get => Sd; set => Sd = value; }
        /// <summary>
        /// Both days default to ALL_DAYS, so a shift whose days are never set is matched by time of
        /// day alone.
        /// </summary>
        public DAY_OF_WEEK Sd { get; set; } = DAY_OF_WEEK.ALL_DAYS;
        public TimeSpan S { get; set; }
        [JsonIgnore]
        public TimeSpan Start { get => S; set => S = value; }
        [JsonIgnore]
        public DAY_OF_WEEK EndDay { get => Ed; set => Ed = value; }
        public DAY_OF_WEEK Ed { get; set; } = DAY_OF_WEEK.ALL_DAYS;
        public TimeSpan E { get; set; }
        [JsonIgnore]
        public TimeSpan End { get => E; set => E = value; }
        [JsonIgnore]
        public string ServiceLevel { get => L; set => L = value; }
        /// <summary>
        /// Empty rather than null, since shift matching trims this value.
        /// </summary>
        public string L { get; set; } = "";
    }
    public class StaffShifts : List<StaffShift>
    {
        public StaffShifts() : base() { }
    }

    /// <summary>
    /// δ = D ? Delete shift : Put Shift
    /// </summary>
    public class StaffShiftUpdate : StaffShift
    {
        public bool D { get; set; }
        [JsonIgnore]
        public bool Delete { get => D; set => D = value; }
        [JsonIgnore]
        public string OriginalName { get => O; set => O = value; }
        public string O { get; set; } = "";
    }

    /// <summary>
    /// P = program name. Found in CompanyPrograms table
    /// </summary>
    public class StaffShiftsUpdate : List<StaffShiftUpdate>
    {
        [JsonIgnore]
        public string ProgramName { get => P; set => P = value; }
        public string P { get; set; } = "";
    }

    public class UpdateCompanyShifts
    {
        [JsonIgnore]
        public List<string> Shifts { get => S; set => S = value; }
        /// <summary>
        /// Holds shift names only, not StaffShift objects.
        /// </summary>
        public List<string> S { get; set; } = new List<string>();
        [JsonIgnore]
        public string ProgramName { get => P; set => P = value; }
        public string P { get; set; } = "";
        [JsonIgnore]
        public string CompanyName { get => C; set => C = value; }
        public string C { get; set; } = "";
    }
}
