using System.Collections.Generic;
using System.Linq;
using Protocol.Data;

namespace Protocol.Data
{
    /// <summary>
    /// Used to look up a simple STAFF table containg email, password.
    /// Primarily for our AspNet driver logins
    /// </summary>
    public class StaffLookup : PreFetch
    {
    }

    /// <summary>
    /// Used to retrieve staff info from our AspNet driver system's simple email and password staff store.
    /// </summary>
    public class StaffLookupSummary
    {

        /// <summary>
        /// Driver's ID (e.g. ER999999)
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string StaffId { get => S; set => S = value; }

        /// <summary>
        /// Driver's firstname
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string FirstName { get => F; set => F = value; }


        /// <summary>
        /// Driver's lastname
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string LastName { get => L; set => L = value; }

        /// <summary>
        /// Driver's street name and number if available
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string AddressLine1 { get => A; set => A = value; }
        /// <summary>
        /// These four short-named properties are what gets serialized; StaffId, FirstName, LastName
        /// and AddressLine1 only read and write them. Each defaults to "" so FullName never sees a
        /// missing value from an unset summary.
        /// </summary>
        public string S { get; set; } = "";
        public string F { get; set; } = "";
        public string L { get; set; } = "";
        public string A { get; set; } = "";

        /// <summary>
        /// Driver's fullname
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string FullName
        {
            // FullName has no setter and is [JsonIgnore], so it is rebuilt on every read and is
            // never sent or received.
            get
            {
                // The space is always added, so blank first and last names give " " rather than
                // "". A null part is treated as empty by the concatenation.
                return FirstName + " " + LastName;
            }
        }
    }

    /// <summary>
    /// List of StaffLookupSummary
    /// </summary>
    public class StaffLookupSummaryList : List<StaffLookupSummary> { }
}
