using System.Collections.Generic;
using Newtonsoft.Json;

namespace Protocol.Data
{
    /// <summary>
    /// A collection of unique ID strings identifying one or more trips.
    /// </summary>
    public class TripIdListAndProgram
    {
        /// <summary>
        /// A list of identifying strings used for Trip Delete operations.
        /// </summary>
        [JsonIgnore]
        public List<string>          TripIds   
        {
            // TripIds and Program are aliases. Only T and P are written to JSON, so callers may
            // use either name.
            get { return T; }
            set { T = value; }
        }

        /// <summary>
        /// A program name that the data should be associated with.
        /// </summary>
        [JsonIgnore]
        public string                Program   
        {
            get { return P;         }
            set { P = value;        }
        }


        /// <summary>
        /// A list of identifying string. Each string will be the PrimaryKeyID of the trip.
        /// </summary>
        public List<string>          T         { get; set; } = new List<string>();

        /// <summary>
        /// A program name that the data should be associated with.
        /// </summary>
        public string                P         { get; set; } = "";
    }

    
    /// <summary>
    /// A collection of unique ID strings along with a related Program name.
    /// </summary>
    public class TripIdList : List<string>
    {
        /// <summary>
        /// A program name that the data should be associated with.
        /// </summary>
        [JsonIgnore]
        public string                Program   
        {
            // Program is an alias for P, the serialized program name.
            get { return P;         }
            set { P = value;        }
        }
        
        /// <summary>
        /// A program name that the data should be associated with.
        /// </summary>
        public string                P         { get; set; } = "";


        /// <summary>
        /// Constructor to create an empty collection.
        /// </summary>
        public TripIdList(){ }

        /// <summary>
        /// Constructor to initialize a collection with a range of existing collection.
        /// </summary>
        /// <param name="tripIds">A range of string data the represent some identity.</param>
        public TripIdList( IEnumerable<string> tripIds )
        {
            // AddRange throws ArgumentNullException when tripIds is null. An empty sequence leaves
            // the list empty.
            AddRange( tripIds );
        }

        /// <summary>
        /// Constructor to initialize a collection with a range of existing collection along with a program name.
        /// </summary>
        /// <param name="program">The name of a Program.</param>
        /// <param name="tripIds">A range of string data the represent some identity.</param>
        public TripIdList( string program, IEnumerable<string> tripIds) : this( tripIds )
        {
            // This runs after the chained constructor has added the ids. A null program is stored
            // as given and replaces the empty default.
            Program = program;
        }
    }
}
