using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Protocol.Data
{
    /// <summary>
    /// A System Log message arising out of file based error.<br/>
    /// Running processes sometimes encounter errors which may or may not have been due to user error, but we wish to keep records.<br/>
    /// This class is the data vessel to send the error information from the system to the server where it can be logged.<br/>
    /// There is no gurantee that every log will be logged.<br/>
    /// Often it will be handled in a batch and written to file when system is idle.
    /// </summary>
    public class WebLog
    {
        /// <summary>
        /// Base of a file name and also sometimes prepended to Program names.
        /// </summary>
        [JsonIgnore]
        public string               BasePath   
        {
            // Every readable property in WebLog forwards to a short twin. Only the short names B,
            // C, P, M and D appear in the JSON.
            get { return B;         }
            set { B = value;        }
        }

        /// <summary>
        /// The Carrier Id Name for the Machine the system is running on.
        /// </summary>
        [JsonIgnore]
        public string               CarrierId  
        {
            get { return C;         }
            set { C = value;        }
        }
        
        /// <summary>
        /// The Program Name that was being executed when the error occured.
        /// </summary>
        [JsonIgnore]
        public string               Program    
        {
            // P is the program name. The doc comment on B shows how B and P can be joined with a
            // dot to form a file name.
            get { return P;         }
            set { P = value;        }
        }

        /// <summary>
        /// The error message or other information.
        /// </summary>
        [JsonIgnore]
        public string               Message    
        {
            get { return M;         }
            set { M = value;        }
        }

        /// <summary>
        /// The date and time the log was created, which should be close to when the actual log ocurred.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset       LogDateTime     
        {
            // D defaults to DateTimeOffset.MinValue. A log sent without setting it carries that
            // value, not the current time.
            get { return D;         }
            set { D = value;        }
        }

        
        /// <summary>
        /// Base of a file name and also sometimes prepended to Program names (eg. BasePath + '.' + Program = "system.log").
        /// </summary>
        public string               B          { get; set; } = "";

        /// <summary>
        /// The Carrier Id Name for the Machine the system is running on.
        /// </summary>
        public string               C          { get; set; } = "";

        /// <summary>
        /// The Program Name that was being executed when the error occured.
        /// </summary>
        public string               P          { get; set; } = "";

        /// <summary>
        /// The error message or other information.
        /// </summary>
        public string               M          { get; set; } = "";

        /// <summary>
        /// The date and time the log was created, which should be close to when the actual log ocurred. 
        /// </summary>
        public DateTimeOffset       D          { get; set; } = DateTimeOffset.MinValue;
    }

    
    /// <summary>
    /// A list of Log messages.
    /// </summary>
    public class WebLogList : List<string>
    {
        /// <summary>
        /// Constructor to create an empty collection.
        /// </summary>
        public WebLogList( ) { }
    }

    
    /// <summary>
    /// A list of Log messages.
    /// </summary>
    public class WebLogCarrierList : List<string>
    {
        /// <summary>
        /// Constructor to create an empty collection.
        /// </summary>
        public WebLogCarrierList( ) { }
    }


    /// <summary>
    /// A class to specify details what to search for in the Web Logs.
    /// </summary>
    public class WebLogSearch
    {
        /// <summary>
        /// The Carrier Id name to search for.
        /// </summary>
        [JsonIgnore]
        public string               CarrierId
        {
            // In WebLogSearch, C, Lt, F, T and S are the JSON keys. These letters do not mean the
            // same things as the letters in WebLog.
            get { return C;         }
            set { C = value;        }
        }

        /// <summary>
        /// The Log Type name to search for.
        /// </summary>
        [JsonIgnore]
        public string               LogType
        {
            // Lt is a two-letter wire key. Renaming it changes the message format.
            get { return Lt;        }
            set { Lt = value;       }
        }

        /// <summary>
        /// The date and time to lower limit the selection time to. Log file times are inclusive.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset       FromDateTime 
        {
            // F starts at DateTimeOffset.MinValue and T starts at MaxValue. A search with neither
            // set is unbounded in time.
            get { return F;         }
            set { F = value;        }
        }

        /// <summary>
        /// The date and time to upper limit the selection time to. Log file times are inclusive.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset       ToDateTime 
        {
            get { return T;         }
            set { T = value;        }
        }

        /// <summary>
        /// The string to search for in the Log messages. (Future use)
        /// </summary>
        [JsonIgnore]
        public string               SearchString
        {
            // S is carried in the JSON even though the search string is marked for future use. It
            // defaults to empty.
            get { return S;         }
            set { S = value;        }
        }


        /// <summary>
        /// The Carrier Id name to search for.
        /// </summary>
        public string               C           { get; set; } = "";

        /// <summary>
        /// The Log Type name to search for.
        /// </summary>
        public string               Lt          { get; set; } = "";

        /// <summary>
        /// The date and time to lower limit the selection time to. Log file times are inclusive.
        /// </summary>
        public DateTimeOffset       F           { get; set; } = DateTimeOffset.MinValue;

        /// <summary>
        /// The date and time to upper limit the selection time to. Log file times are inclusive.
        /// </summary>
        public DateTimeOffset       T           { get; set; } = DateTimeOffset.MaxValue;

        /// <summary>
        /// The string to search for in the Log messages. (Future use)
        /// </summary>
        public string               S           { get; set; } = "";
    }
}
