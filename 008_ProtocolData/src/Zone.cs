using System.Collections.Generic;
using Newtonsoft.Json;

namespace Protocol.Data
{
    /// <summary>
    /// A single Zone Tariff. A Zone can be traveled to and is also a distance in from the origin point.<br/>
    /// Therefore the Zone SortIndex is important. The ZoneId is used internally to link the abbreviation with the sort index and only works locally.
    /// </summary>
    public class Zone
    {
        /// <summary>
        /// The clear name of the Zone.
        /// </summary>
        [JsonIgnore]
        public string            Name          
        {
            // Name and Abbreviation forward to N and A, which are the keys written to JSON.
            get { return N;     }
            set { N = value;    }
        }           
        
        /// <summary>
        /// The normal short Zone name or abbreviation.
        /// </summary>
        [JsonIgnore]
        public string            Abbreviation  
        {
            get { return A;     }
            set { A = value;    }
        }

        /// <summary>
        /// The sort position of the Zone. First is closest in and farthest is last.
        /// </summary>
        public int               S             { get; set; }         
        /// <summary>
        /// The sort position of the Zone. First is closest in and farthest is last.
        /// </summary>
        [JsonIgnore]
        public int               SortIndex
        {
            // SortIndex and S are the same value. Nothing in Zone or Zones sorts by it, so any
            // ordering is done by the code that reads them.
            get { return S;     }
            set { S = value;    }
        }              

        /// <summary>
        /// The central reference number describing the zone. Exclusivelky used internally.
        /// </summary>
        public int               Id            { get; set; }                          
        /// <summary>
        /// The central reference number describing the zone. Exclusivelky used internally.
        /// </summary>
        [JsonIgnore]
        public int               ZoneId        
        {
            // ZoneId forwards to Id. Unlike the other fields here, Id keeps a two-letter key on
            // the wire.
            get { return Id;    }
            set { Id = value;   }
        }


        /// <summary>
        /// The clear name of the Zone.
        /// </summary>
        public string            N             { get; set; } = "";
        /// <summary>
        /// The normal short Zone name or abbreviation.
        /// </summary>
        public string            A             { get; set; } = "";
    }

    /// <summary>
    /// A list with an value sets the zone tariffs for an entire program.
    /// </summary>
    public class Zones : List<Zone>
    {
        /// <summary>
        /// The name of the program that owns the zone data.
        /// </summary>
        [JsonIgnore]
        public string            ProgramName
        {
            // ProgramName forwards to P, which defaults to an empty string.
            get { return P;     }
            set { P = value;    }
        }


        /// <summary>
        /// The name of the program that owns the zone data.
        /// </summary>
        public string            P             { get; set; } = "";


                 /// <summary>
                 /// Contsructor to allow for a default programless collection.
                 /// </summary>
                 public Zones(){ }
                 /// <summary>
                 /// Constructor to allow the Programname to be initialized.
                 /// </summary>
                 /// <param name="programName">The name of the program that owns the zone data.</param>
                 public Zones( string programName )
                 {
                     // This assigns through the alias, so the value is stored in P. A null name
                     // replaces the empty default.
                     ProgramName = programName;
                 }
    }


    /// <summary>
    /// A List of Zone names with a Program Name value.
    /// </summary>
    public class ZoneNameList : List<string>
    {
        /// <summary>
        /// The name of the program that owns the zone data.
        /// </summary>
        [JsonIgnore]
        public string            ProgramName
        {
            // ProgramName forwards to P. The zone names themselves are the list entries.
            get { return P;     }
            set { P = value;    }
        }


        /// <summary>
        /// The name of the program that owns the zone data.
        /// </summary>
        public string            P             { get; set;    } = "";
    }
}
