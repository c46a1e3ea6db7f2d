using System;
using System.Collections.Generic;
using System.Linq;

namespace Protocol.Data
{
    /// <summary>
    /// The service levels are used throughout delivery management and routing.
    /// They provide SLA's (Service Level Agreements) doe customers and label colour coding.
    /// Also as our driver apps drive the user through the runsheet items, they are presented sorted by their service level.
    /// </summary>
    public class ServiceLevelList : List<string>{
    }


    /// <summary>
    /// Geneally used to setup the visual side of service levels in manageement systems.
    /// </summary>
    public class ServiceLevelListDetailed : List<ServiceLevel> { 
    }

    /// <summary>
    /// as setup by the customer, service levels with matching foreground colours are found on label generation.
    /// </summary>
    public class ServiceLevelColour
    {
        /// <summary>
        /// The service level (e.g. Same Day, Next Day, 10:30AM).
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string ServiceLevel { get => S; set => S = value; }

        /// <summary>
        /// The background colour as ARGB (e.g. the colour black = 4278190080).
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public uint Background_ARGB { get => B; set => B = value; }

        /// <summary>
        /// The foreground colour as ARGB (e.g. the colour red =4294901760).
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public uint Foreground_ARGB { get => F; set => F = value; }


        /// <summary>
        /// Short name for ServiceLevel
        /// </summary>
        public string S { get; set; } = "";

        /// <summary>
        /// Short name for Background_ARGB
        /// </summary>
        public uint B { get; set; }

        /// <summary>
        /// Short name for Foreground_ARGB
        /// </summary>
        public uint F { get; set; }
    }

    /// <summary>
    /// List of service levels
    /// </summary>
    public class ServiceLevelColours : List<ServiceLevelColour>
    {

    }

    /// <summary>
    /// Used to alter a servicelevel with names, background/foreground ARGB colours. Plus setup if it can be used everyday. Also manage delivery time SLA's and user sorting order sequence.
    /// </summary>
    public class ServiceLevel
    {
        /// <summary>
        /// The old service level name. Mainly used for adding, updating or deleteting service levels.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string OldName { get => O; set => O = value; }


        /// <summary>
        /// The new service level name. Used for renaming.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string NewName { get => N; set => N = value; }

        /// <summary>
        /// The background colour as ARGB (e.g. the colour black = 4278190080).
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public uint BackgroundARGB { get => Bg; set => Bg = value; }

        /// <summary>
        /// The foreground colour as ARGB (e.g. the colour red =4294901760).
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public uint ForegroundARGB { get => Fg; set => Fg = value; }

        /// <summary>
        /// If true, this service level is available on Mondays
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool Monday { get => M; set => M = value; }

        /// <summary>
        /// If true, this service level is available on Tuesdays
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool Tuesday { get => T; set => T = value; }
        /// <summary>
        /// If true, this service level is available on Wednesday
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool Wednesday { get => W; set => W = value; }

        /// <summary>
        /// If true, this service level is available on Thursdays
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool Thursday { get => Th; set => Th = value; }

        /// <summary>
        /// If true, this service level is available on Fridays
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool Friday { get => F; set => F = value; }

        /// <summary>
        /// If true, this service level is available on Saturdays
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool Saturday { get => Sa; set => Sa = value; }

        /// <summary>
        /// If true, this service level is available on Sundays
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool Sunday { get => Su; set => Su = value; }

        /// <summary>
        /// Start time for the first delivery for the day
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public TimeSpan StartTime { get => St; set => St = value; }

        /// <summary>
        /// End time or last delivery time for the day
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public TimeSpan EndTime { get => Et; set => Et = value; }

        /// <summary>
        /// Expected hours, minutes and seconds the shipment/order will be delivered
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public TimeSpan DeliveryHours { get => Dh; set => Dh = value; }

        /// <summary>
        /// If this service level is applied to delivery or pickup of a shipment or order, WarningHours will indicate once matched
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public TimeSpan WarningHours { get => Wh; set => Wh = value; }

        /// <summary>
        /// If this service level is applied to delivery or pickup of a shipment or order, CriticalHours will indicate once this time has been matched
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public TimeSpan CriticalHours { get => Ch; set => Ch = value; }

        /// <summary>
        /// If this service level is applied to delivery or pickup of a shipment or order, BeyondHours will indicate once the BeyondHours has been reached
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public TimeSpan BeyondHours { get => Bh; set => Bh = value; }

        /// <summary>
        /// A list of package types the service level is compatible with.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<string> PackageTypes { get => Pt; set => Pt = value; }

        /// <summary>
        /// When showing a list of all service levels, it provides an sortable sequence by id
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ushort SortOrder { get => So; set => So = value; }


        /// <summary>
        /// This is the service level Id field value
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int ServiceLevelId { get => Id; set => Id = value; }


        /// <summary>
        /// Short name for OldName
        /// </summary>
        public string O { get; set; } = "";

        /// <summary>
        /// Short name for NewName
        /// </summary>
        public string N { get; set; } = "";

        /// <summary>
        /// Short name for BackgroundARGB
        /// </summary>
        public uint Bg { get; set; } = uint.MaxValue;

        /// <summary>
        /// Short name for ForegroundARGB
        /// </summary>
        public uint Fg { get; set; } = 4278190080;

        /// <summary>
        /// Short name for Monday
        /// </summary>
        public bool M { get; set; } = false;

        /// <summary>
        /// Short name for Tuesday
        /// </summary>
        public bool T { get; set; } = false;

        /// <summary>
        /// Short name for Wednesday
        /// </summary>
        public bool W { get; set; } = false;

        /// <summary>
        /// Short name for Thursday
        /// </summary>
        public bool Th { get; set; } = false;

        /// <summary>
        /// Short name for Friday
        /// </summary>
        public bool F { get; set; } = false;

        /// <summary>
        /// Short name for Saturday
        /// </summary>
        public bool Sa { get; set; } = false;

        /// <summary>
        /// Short name for Sunday
        /// </summary>
        public bool Su { get; set; } = false;

        /// <summary>
        /// Each short-named property below is the member that Newtonsoft.Json actually writes,
        /// because the long-named wrappers above are [JsonIgnore]. Renaming one of these changes
        /// the JSON key and breaks any reader still using the old key. The start time defaults to
        /// the day's minimum, so a new service level is open from the beginning of the day.
        /// </summary>
        public TimeSpan St { get; set; } = Time.MinDayTimeSpan;
        /// <summary>
        /// The end time and the four hour limits below default to the day's maximum. This means a
        /// level nobody has configured never ends early and never reaches the warning, critical or
        /// beyond thresholds before the day is over.
        /// </summary>
        public TimeSpan Et { get; set; } = Time.MaxDayTimeSpan;
        /// <summary>
        /// Keep DeliveryHours, WarningHours, CriticalHours and BeyondHours as independent values.
        /// Nothing here checks that they are in order or that any of them falls between St and Et.
        /// </summary>
        public TimeSpan Dh { get; set; } = Time.MaxDayTimeSpan;
        public TimeSpan Wh { get; set; } = Time.MaxDayTimeSpan;
        public TimeSpan Ch { get; set; } = Time.MaxDayTimeSpan;
        public TimeSpan Bh { get; set; } = Time.MaxDayTimeSpan;
        /// <summary>
        /// This starts as an empty list, so an unset value serializes as [] rather than null.
        /// Setting PackageTypes to null through its wrapper stores null here, because no guard
        /// replaces it.
        /// </summary>
        public List<string> Pt { get; set; } = new List<string>();
        /// <summary>
        /// ushort limits the sort order to 0 to 65535. Every new level starts at 0, so several
        /// unsorted levels tie until a value is assigned.
        /// </summary>
        public ushort So { get; set; } = 0;
        /// <summary>
        /// 0 is the default and means no Id has been set yet. That is how a new level is told apart
        /// from one loaded with its Id field value.
        /// </summary>
        public int Id { get; set; } = 0;
    }

    /// <summary>
    /// Result from ServiceLevel process
    /// </summary>
    public class ServiceLevelResult
    {
        /// <summary>
        /// If ok= true the process was successful
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool Ok { get => K; set => K = value; }

        /// <summary>
        /// This defaults to a new ServiceLevel rather than null, so a failed result with K = false
        /// still carries a level object holding the defaults above.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ServiceLevel ServiceLevel { get => S; set => S = value; }

        /// <summary>
        /// Short name for Ok
        /// </summary>
        public bool K { get; set; } = false;

        /// <summary>
        /// Short name for ServiceLevel
        /// </summary>
        public ServiceLevel S { get; set; } = new();
    }
}
