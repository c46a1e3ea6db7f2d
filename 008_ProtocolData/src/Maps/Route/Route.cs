using System.Collections.Generic;
using Newtonsoft.Json;

namespace Protocol.Data.Maps.Route
{
    /// <summary>
    /// A geographical front position. Used for Start/End portions of Legs.<br/>
    /// Can also be a waypoint along the path of a route.
    /// </summary>
    public class Point
    {
        /// <summary>
        /// The north-south global position.
        /// </summary>
        [JsonIgnore]
        public decimal           Latitude        
        {
            // Coordinates are decimal here but double in the Lanvaria classes. Converting between
            // the two types may change trailing digits.
            get { return La;        }
            set { La = value;       }
        }
        
        /// <summary>
        /// The east-west global position.
        /// </summary>
        [JsonIgnore]
        public decimal           Longitude
        {
            get { return Lo;        }
            set { Lo = value;       }
        }


        /// <summary>
        /// The north-south global position.
        /// </summary>
        public decimal           La         { get; set;         }

        /// <summary>
        /// The east-west global position.
        /// </summary>
        public decimal           Lo         { get; set;         }
    }



    /// <summary>
    /// A data description of a leg in Map route.
    /// </summary>
    public class Step
    {
        /// <summary>
        /// The distance in kilometers and meters that the leg represents.
        /// </summary>
        [JsonIgnore]
        public decimal           Distance        
        {
            // Di and Du are plain decimals. Their units come from the doc comments, not from the
            // type.
            get { return Di;        }
            set { Di = value;       }
        }

        /// <summary>
        /// The time in hours and minutes that the leg represents.
        /// </summary>
        [JsonIgnore]
        public decimal           Duration        
        {
            get { return Du;        }
            set { Du = value;       }
        }

        /// <summary>
        /// The start point of the leg.
        /// </summary>
        [JsonIgnore]
        public Point             StartLocation   
        {
            // S and E start as new Points at 0,0, so an unset end of a leg reads as that position.
            get { return S;         }
            set { S = value;        }
        }
        
        /// <summary>
        /// The ending point of the leg.
        /// </summary>
        [JsonIgnore]
        public Point             EndLocation   
        {
            get { return E;        }
            set { E = value;       }
        }
        
        /// <summary>
        /// The human readable HtmlInstruction text for the Leg.
        /// </summary>
        [JsonIgnore]
        public string            HtmlInstructions 
        {
            get { return I;        }
            set { I = value;       }
        }

        
        /// <summary>
        /// The start point of the leg.
        /// </summary>
        public Point             S          { get; set;         } = new Point();

        /// <summary>
        /// The ending point of the leg.
        /// </summary>
        public Point             E          { get; set;         } = new Point();

        /// <summary>
        /// The human readable HtmlInstruction text for the Leg.
        /// </summary>
        public string            I          { get; set;         } = "";

              /// <summary>
              /// The distance in KM & M that the leg represents.
              /// </summary>
        public decimal           Di         { get; set;         }

              /// <summary>
              /// The time in hours and minutes that the leg represents.
              /// </summary>
        public decimal           Du         { get; set;         }
    }


    
    /// <summary>
    /// A section of a Step, steps are a group of Legs.
    /// </summary>
    public class Leg : Step
    {
        /// <summary>
        /// TheA collection of additional Detailed Leg information.
        /// </summary>
        [JsonIgnore]
        public List<Step>        Steps      
        {
            // Leg inherits S, E, I, Di and Du from Step and adds St and O, so a Leg's JSON is a
            // superset of a Step's.
            get { return St;    }
            set { St = value;   }
        }
    
        /// <summary>
        /// A simple orderly sequence number.
        /// </summary>
        [JsonIgnore]
        public int               Order      
        {
            // O is a plain int. Route is a List of Leg and keeps insertion order, not O order.
            get { return O;     }
            set { O = value;    }
        }

        
        /// <summary>
        /// TheA collection of additional Detailed Leg information.
        /// </summary>
        public List<Step>        St         { get; set;     } = new List<Step>();
    
        /// <summary>
        /// A simple orderly sequence number.
        /// </summary>
        public int               O          { get; set;     }
    }

 
    
    /// <summary>
    /// A Collection of many Legs.
    /// </summary>
    public class Route : List<Leg>
    {
    }
}
