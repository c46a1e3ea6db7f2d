/*
 * Describes a recurring copy of a trip and a list of such schedules. Every long-named property is
 * marked [JsonIgnore] and forwards to a short twin, so the JSON holds only keys such as I, T, Tt,
 * D, H, Mi, Tz, Dr, the month keys and the weekday-occurrence keys. The recurrence is held as flat
 * flags: twelve for the months and thirty-five for the weekday occurrences. The class only carries
 * these values and has no methods.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Protocol.Data
{
    /// <summary>
    /// When a copy of trip TripId is to be created, at Hour:Minute in the client's time zone: once,
    /// every time, or from Date on in the months and weekdays set (Monday1 is the first Monday of
    /// the month, Monday5 the fifth). An Id of -1 adds a new schedule.
    /// </summary>
    public class Schedule
    {
        /// <summary>
        /// ONDATE and every type after it take the trigger date.
        /// </summary>
        public enum TRIGGER_TYPE : byte
        {
            /// <summary>
            /// NotSelected is 0, the default of Tt, so a new Schedule has no trigger until one is
            /// chosen. By default Newtonsoft.Json writes these values as the numbers 0 to 3, so
            /// reordering them changes what is sent.
            /// </summary>
            NotSelected,
            ONCE,
            EVERY,
            ONDATE
        }

        [JsonIgnore]
        public long Id { get => I; set => I = value; }
        /// <summary>
        /// A freshly constructed Schedule has Id 0, not -1. An addition must therefore set Id to -1
        /// explicitly.
        /// </summary>
        public long I { get; set; }
        [JsonIgnore]
        public string TripId { get => T; set => T = value; }
        public string T { get; set; } = "";
        [JsonIgnore]
        public TRIGGER_TYPE TriggerType { get => Tt; set => Tt = value; }
        /// <summary>
        /// The key is Tt because T already holds the trip id.
        /// </summary>
        public TRIGGER_TYPE Tt { get; set; } = TRIGGER_TYPE.NotSelected;
        [JsonIgnore]
        public DateTimeOffset Date { get => D; set => D = value; }
        /// <summary>
        /// D has no initializer. default(DateTimeOffset) is the same instant as
        /// DateTimeOffset.MinValue, the value other requests here use for an unset date.
        /// </summary>
        public DateTimeOffset D { get; set; }
        [JsonIgnore]
        public byte Hour { get => H; set => H = value; }
        /// <summary>
        /// Hour and Minute are separate bytes rather than a TimeSpan; 14:05 is sent as H 14 and Mi
        /// 5. The byte range of 0 to 255 is wider than a clock's, and nothing in this class narrows
        /// it.
        /// </summary>
        public byte H { get; set; }
        [JsonIgnore]
        public byte Minute { get => Mi; set => Mi = value; }
        public byte Mi { get; set; }
        [JsonIgnore]
        public string ClientTimeZoneId { get => Tz; set => Tz = value; }
        /// <summary>
        /// Tz starts empty, and this class does not check its format.
        /// </summary>
        public string Tz { get; set; } = "";
        [JsonIgnore]
        public string Driver { get => Dr; set => Dr = value; }
        public string Dr { get; set; } = "";
        /// <summary>
        /// All twelve month flags default to false, so a schedule built without setting any month
        /// has none selected.
        /// </summary>
        [JsonIgnore]
        public bool January { get => Jan; set => Jan = value; }
        public bool Jan { get; set; }
        [JsonIgnore]
        public bool February { get => Feb; set => Feb = value; }
        public bool Feb { get; set; }
        [JsonIgnore]
        public bool March { get => Mar; set => Mar = value; }
        public bool Mar { get; set; }
        [JsonIgnore]
        public bool April { get => Apr; set => Apr = value; }
        public bool Apr { get; set; }
        /// <summary>
        /// The key for May is Ma, two letters, unlike the three-letter keys of the other months.
        /// </summary>
        [JsonIgnore]
        public bool May { get => Ma; set => Ma = value; }
        public bool Ma { get; set; }
        [JsonIgnore]
        public bool June { get => Jun; set => Jun = value; }
        public bool Jun { get; set; }
        [JsonIgnore]
        public bool July { get => Jul; set => Jul = value; }
        public bool Jul { get; set; }
        [JsonIgnore]
        public bool August { get => Aug; set => Aug = value; }
        public bool Aug { get; set; }
        [JsonIgnore]
        public bool September { get => Sep; set => Sep = value; }
        public bool Sep { get; set; }
        [JsonIgnore]
        public bool October { get => Oct; set => Oct = value; }
        public bool Oct { get; set; }
        [JsonIgnore]
        public bool November { get => Nov; set => Nov = value; }
        public bool Nov { get; set; }
        [JsonIgnore]
        public bool December { get => Dec; set => Dec = value; }
        public bool Dec { get; set; }
        /// <summary>
        /// Each weekday has five flags, one per occurrence in the month, keyed by a two-letter day
        /// prefix and the digit. For example, the second and fourth Tuesdays are Tu2 and Tu4.
        /// Monday5 can only match in a month that has five Mondays, such as a 31-day month that
        /// starts on a Monday.
        /// </summary>
        [JsonIgnore]
        public bool Monday1 { get => Mo1; set => Mo1 = value; }
        public bool Mo1 { get; set; }
        [JsonIgnore]
        public bool Monday2 { get => Mo2; set => Mo2 = value; }
        public bool Mo2 { get; set; }
        [JsonIgnore]
        public bool Monday3 { get => Mo3; set => Mo3 = value; }
        public bool Mo3 { get; set; }
        [JsonIgnore]
        public bool Monday4 { get => Mo4; set => Mo4 = value; }
        public bool Mo4 { get; set; }
        [JsonIgnore]
        public bool Monday5 { get => Mo5; set => Mo5 = value; }
        public bool Mo5 { get; set; }
        [JsonIgnore]
        public bool Tuesday1 { get => Tu1; set => Tu1 = value; }
        public bool Tu1 { get; set; }
        [JsonIgnore]
        public bool Tuesday2 { get => Tu2; set => Tu2 = value; }
        public bool Tu2 { get; set; }
        [JsonIgnore]
        public bool Tuesday3 { get => Tu3; set => Tu3 = value; }
        public bool Tu3 { get; set; }
        [JsonIgnore]
        public bool Tuesday4 { get => Tu4; set => Tu4 = value; }
        public bool Tu4 { get; set; }
        [JsonIgnore]
        public bool Tuesday5 { get => Tu5; set => Tu5 = value; }
        public bool Tu5 { get; set; }
        [JsonIgnore]
        public bool Wednesday1 { get => We1; set => We1 = value; }
        public bool We1 { get; set; }
        [JsonIgnore]
        public bool Wednesday2 { get => We2; set => We2 = value; }
        public bool We2 { get; set; }
        [JsonIgnore]
        public bool Wednesday3 { get => We3; set => We3 = value; }
        public bool We3 { get; set; }
        [JsonIgnore]
        public bool Wednesday4 { get => We4; set => We4 = value; }
        public bool We4 { get; set; }
        [JsonIgnore]
        public bool Wednesday5 { get => We5; set => We5 = value; }
        public bool We5 { get; set; }
        [JsonIgnore]
        public bool Thursday1 { get => Th1; set => Th1 = value; }
        public bool Th1 { get; set; }
        [JsonIgnore]
        public bool Thursday2 { get => Th2; set => Th2 = value; }
        public bool Th2 { get; set; }
        [JsonIgnore]
        public bool Thursday3 { get => Th3; set => Th3 = value; }
        public bool Th3 { get; set; }
        [JsonIgnore]
        public bool Thursday4 { get => Th4; set => Th4 = value; }
        public bool Th4 { get; set; }
        [JsonIgnore]
        public bool Thursday5 { get => Th5; set => Th5 = value; }
        public bool Th5 { get; set; }
        [JsonIgnore]
        public bool Friday1 { get => Fr1; set => Fr1 = value; }
        public bool Fr1 { get; set; }
        [JsonIgnore]
        public bool Friday2 { get => Fr2; set => Fr2 = value; }
        public bool Fr2 { get; set; }
        [JsonIgnore]
        public bool Friday3 { get => Fr3; set => Fr3 = value; }
        public bool Fr3 { get; set; }
        [JsonIgnore]
        public bool Friday4 { get => Fr4; set => Fr4 = value; }
        public bool Fr4 { get; set; }
        [JsonIgnore]
        public bool Friday5 { get => Fr5; set => Fr5 = value; }
        public bool Fr5 { get; set; }
        [JsonIgnore]
        public bool Saturday1 { get => Sa1; set => Sa1 = value; }
        public bool Sa1 { get; set; }
        [JsonIgnore]
        public bool Saturday2 { get => Sa2; set => Sa2 = value; }
        public bool Sa2 { get; set; }
        [JsonIgnore]
        public bool Saturday3 { get => Sa3; set => Sa3 = value; }
        public bool Sa3 { get; set; }
        [JsonIgnore]
        public bool Saturday4 { get => Sa4; set => Sa4 = value; }
        public bool Sa4 { get; set; }
        [JsonIgnore]
        public bool Saturday5 { get => Sa5; set => Sa5 = value; }
        public bool Sa5 { get; set; }
        /// <summary>
        /// The Sunday flags complete the grid of 35 weekday flags, five for each of the seven days,
        /// all false by default.
        /// </summary>
        [JsonIgnore]
        public bool Sunday1 { get => Su1; set => Su1 = value; }
        public bool Su1 { get; set; }
        [JsonIgnore]
        public bool Sunday2 { get => Su2; set => Su2 = value; }
        public bool Su2 { get; set; }
        [JsonIgnore]
        public bool Sunday3 { get => Su3; set => Su3 = value; }
        public bool Su3 { get; set; }
        [JsonIgnore]
        public bool Sunday4 { get => Su4; set => Su4 = value; }
        public bool Su4 { get; set; }
        [JsonIgnore]
        public bool Sunday5 { get => Su5; set => Su5 = value; }
        public bool Su5 { get; set; }
    }

    /// <summary>
    /// Schedules is a plain List&lt;Schedule&gt;, so it is written as a JSON array of schedule
    /// objects that use the short keys above.
    /// </summary>
    public class Schedules : List<Schedule>
    {
    }
}
