using System;

namespace Protocol.Data
{
    /// <summary>
    /// A Trip search by status.<br/>
    /// Used in cases where it is more efficient to search by Filter Indexes.
    /// </summary>
    public class SearchTripsByStatus
    {
        /// <summary>
        /// The status to start searching from.
        /// </summary>
        public STATUS            StartStatus      { get; set; }

        /// <summary>
        /// The status to end searching to.
        /// </summary>
        public STATUS            EndStatus        { get; set; }

        /// <summary>
        /// An trip identification string.<br/>
        /// If the string is not empty the search will be limited to this single trip.
        /// </summary>
        public string            TripId           { get; set; } = "";
    }


    /// <summary>
    /// A search by Trip Status and various other criteria.<br/>
    /// Not really efficient and can take a substancial amount of time, but is quite powerful.
    /// </summary>
    public class SearchTrips : SearchTripsByStatus
    {
        /// <summary>
        /// Enable/Disable search by reference number.<br/>
        /// When enabled the Reference string must also be set.
        /// </summary>
        public bool              ByReference      { get; set; }

        /// <summary>
        /// Limit results to this Trip Id.<br/>
        /// When true the TripId string must also be set.
        /// </summary>
        public bool              ByTripId         { get; set; }

        /// <summary>
        /// Enable/disable charges information in the results.<br/>
        /// Charges are more expensive to transfer and care should be exercised in using this feature.
        /// </summary>
        public bool              IncludeCharges   { get; set; }

        /// <summary>
        /// Enable/Disable pickup time search filtering.<br/>
        /// When enabled the Time The FilterDate and Time must be set.
        /// </summary>
        public bool              ByPUTime         { get; set; }
        
        /// <summary>
        /// Enable/Disable delivery time search filtering.<br/>
        /// When enabled the Time The FilterDate and Time must be set.
        /// </summary>
        public bool              ByDelTime        { get; set; }
        
        /// <summary>
        /// Enable/Disable verification time search filtering.<br/>
        /// When enabled the Time The FilterDate and Time must be set.
        /// </summary>
        public bool              ByVerTime        { get; set; }

        /// <summary>
        /// Search from date in the Trips filter time.<br/>
        /// When set the ByPUTime, ByDelTime, or ByVerTime should be also set.
        /// </summary>
        public DateTimeOffset    FromDate         { get; set; } = DateTimeOffset.Now;

        /// <summary>
        /// Search to date in the Trips filter time.<br/>
        /// When set the ByPUTime, ByDelTime, or ByVerTime should be also set.
        /// </summary>
        public DateTimeOffset    ToDate           { get; set; } = DateTimeOffset.Now;

        /// <summary>
        /// A reference string to search by.<br/>
        /// When set the ByReference should be set.
        /// </summary>
        public string            Reference        { get; set; } = "";
        
        /// <summary>
        /// The company code to search by.
        /// </summary>
        public string            CompanyCode      { get; set; } = "";

        /// <summary>
        /// Limit results to orders made from this origin.
        /// </summary>
        public string            SelectedCompanyPUAddressName
                                                  { get; set; } = "";

        /// <summary>
        /// Limit results to orders made to this destination.
        /// </summary>
        public string            SelectedCompanyDelAddressName
                                                  { get; set; } = "";
        
        /// <summary>
        /// A package type name to search by.
        /// </summary>
        public string            PackageType      { get; set; } = "";
        
        /// <summary>
        /// A service level name to search by.
        /// </summary>
        public string            ServiceLevel     { get; set; } = "";

        /// <summary>
        /// Limit results to this Unique User name.<br/>
        /// Not efficent. Only use if required.
        /// </summary>
        public string            UniqueUserId     { get; set; } = "";       
    }
}
