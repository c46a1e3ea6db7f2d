using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Protocol.Data
{
    /// <summary>
    /// A complete download of a Trip with all its information.
    /// </summary>
    public class Trip : TripUpdate
    {
        /// <summary>
        /// A flag indicating whether the Trip is Ok.
        /// </summary>
        public bool                  O            { get; set;                 }
        /// <summary>
        /// Ok only forwards to O. JsonIgnore keeps the flag from being written a second time under
        /// the long name.
        /// </summary>
        [JsonIgnore]
        public bool                  Ok           
        {
            get { return O;         }
            set { O = value;        }
        }

        /// <summary>
        /// Signatures is the readable alias. S is what goes over the wire, and it starts as an
        /// empty list.
        /// </summary>
        [JsonIgnore] 
        public List<Signature>       Signatures   
        {
            get { return S;         }
            set { S = value;        }
        }
        
        /// <summary>
        /// A Collection of Signature objects that occur during the Trip's life.
        /// </summary>
        public List<Signature>       S            { get; set;                 } = new List<Signature>();


        /// <summary>
        /// Constructor to create an empty object.
        /// </summary>
        public Trip(){ }


        /// <summary>
        /// Copy a Trip object into a new Trip object.<br/>
        /// Copies only the relevant data.
        /// </summary>
        public Trip(Trip t) : base(t) { LastModified = t.LastModified; }


        /// <summary>
        /// Convert a TripUpdate object into a Trip object.<br/>
        /// All missing data is initialized to default values.
        /// </summary>
        public Trip(TripUpdate t) : base(t)
        {
        }
    }
}
