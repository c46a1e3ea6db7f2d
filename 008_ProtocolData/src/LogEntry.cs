/*
 * Defines plain data records exchanged as JSON through Newtonsoft.Json: log entries, record lookup
 * requests and responses, distances between two companies, distance lists and map service keys.
 * Most records use one pattern. A short-named auto-property holds the value and is what gets
 * serialized, while a descriptive [JsonIgnore] property reads and writes that same short property.
 * This keeps the JSON keys short while code uses readable names. The list classes add nothing
 * beyond their constructors and give List<T> of each record a named type.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Protocol.Data
{

  // ----------------------------------------------------------------------------------------
  public class LogEntry
  // ----------------------------------------------------------------------------------------
  {
    /// <summary>
    /// The JSON key for this value is P, and this ignored alias only forwards to it, so renaming P
    /// changes the wire format while renaming PartitionKey does not.
    /// </summary>
    [JsonIgnore]
    public string PartitionKey { get { return P; } set { P = value; } }
    public string P { get; set; } = "";
    [JsonIgnore]
    public string RowKey { get { return R; } set { R = value; } }
    public string R { get; set; } = "";
    [JsonIgnore]
    public DateTimeOffset Timestamp { get { return T; } set { T = value; } }
    /// <summary>
    /// Defaults to DateTimeOffset.MinValue rather than the current time, so an entry whose
    /// timestamp is never set serializes with the minimum value.
    /// </summary>
    public DateTimeOffset T { get; set; } = DateTimeOffset.MinValue;
    [JsonIgnore]
    public string Operation { get { return O; } set { O = value; } }
    public string O { get; set; } = "";
    [JsonIgnore]
    public string Description { get { return D; } set { D = value; } }
    public string D { get; set; } = "";
    [JsonIgnore]
    public string Program { get { return Pg; } set { Pg = value; } }
    public string Pg { get; set; } = "";
    [JsonIgnore]
    public string Data { get { return Da; } set { Da = value; } }
    public string Da { get; set; } = "";
    /// <summary>
    /// Serialized as To, and TimeZoneOffset below is its ignored alias even though it is declared
    /// after it.
    /// </summary>
    public int To { get; set; } = 0;
    [JsonIgnore]
    public int TimeZoneOffset { get { return To; } set { To = value; } }

    // -------------------------------------------------------------------------------
    public LogEntry()
    // -------------------------------------------------------------------------------
    {

    }

    // -------------------------------------------------------------------------------
    public LogEntry( LogEntry e )
    // -------------------------------------------------------------------------------
    {
      // Copies all eight serialized fields straight into the backing properties; the aliases need
      // no copying because they hold no state of their own.
      P = e.P;
      R = e.R;
      T = e.T;
      O = e.O;
      D = e.D;
      Pg = e.Pg;
      Da = e.Da;
      To = e.To;
    }
  } // LogEntry

  // -------------------------------------------------------------------------------
  public class Log : List<LogEntry>
  // -------------------------------------------------------------------------------
  {
    public Log()
    {
    }
  }

  public class RecordLookupType
  {
    public enum RECORD_TYPE
    {
      /// <summary>
      /// COMPANY is the only record type and is also the default for R.
      /// </summary>
      COMPANY = 0
    }

    [JsonIgnore]
    public RECORD_TYPE RecordType { get { return R; } set { R = value; } }
    public RECORD_TYPE R { get; set; } = RECORD_TYPE.COMPANY;

    [JsonIgnore]
    public int Count { get { return C; } set { C = value; } }
    /// <summary>
    /// Count, like the Offset in RecordLookup, starts at -1 rather than 0.
    /// </summary>
    public int C { get; set; } = -1;
    public RecordLookupType() { }

  }

  // ----------------------------------------------------------------------------------------
  public class RecordLookup : RecordLookupType
  // ----------------------------------------------------------------------------------------
  {
    [JsonIgnore]
    public int Offset { get { return O; } set { O = value; } }
    public int O { get; set; } = -1;
    public RecordLookup() { }
  } // RecordLookup


  // ----------------------------------------------------------------------------------------
  public class RecordLookupResponse : RecordLookupType
  // ----------------------------------------------------------------------------------------
  {
    [JsonIgnore]
    public List<Company> CompanyList { get { return Co; } set { Co = value; } }
    /// <summary>
    /// Starts as an empty list, not null, so a response with no companies serializes Co as an empty
    /// array.
    /// </summary>
    public List<Company> Co { get; set; } = new List<Company>();

    public RecordLookupResponse() { }

  } // RecordLookupResponse


  // ----------------------------------------------------------------------------------------
  public class DistanceAndAddress
  // ----------------------------------------------------------------------------------------
  {
    [JsonIgnore]
    public Company FromCompany { get { return F; } set { F = value; } }
    public Company F { get; set; } = new Company();
    [JsonIgnore]
    public Company ToCompany { get { return T; } set { T = value; } }
    public Company T { get; set; } = new Company();
    /// <summary>
    /// D has no initializer, so the distance is 0 until set, while F and T start as new Company
    /// objects.
    /// </summary>
    public decimal D { get; set; }
    [JsonIgnore]
    public decimal DistanceInKilometres { get { return D; } set { D = value; } }
    [JsonIgnore]
    public Maps.Route.Route Route { get { return R; } set { R = value; } }
    public Maps.Route.Route R { get; set; } = new Maps.Route.Route();

    public DistanceAndAddress() { }


  } // DistanceAndAddress

  // ----------------------------------------------------------------------------------------
  public class DistancesAndAddresses : List<DistanceAndAddress>
  // ----------------------------------------------------------------------------------------
  {
    public DistancesAndAddresses() { }
  }

  // -------------------------------------------------------------------------------
  public class Distances : List<double>
  // -------------------------------------------------------------------------------
  {
    [JsonIgnore]
    public List<double> AsKilometres { get { return this.Select( distance => distance).ToList(); } }

    [JsonIgnore]
    public List<double> AsMiles
    {
      get
      {
        // Kilometres-to-miles factor: for example a stored 10 becomes 10 * 0.621371 = 6.21371 in
        // the result, again in a new list on each call.
        var convertToMiles = 0.621371;
        return this.Select( distance => distance * convertToMiles ).ToList();
      }
    }

  } // Distances

  // ----------------------------------------------------------------------------------------
  public class MapApiKeys
  // ----------------------------------------------------------------------------------------
  {
    /// <summary>
    /// The keys are serialized only under the one-letter names B, G and A, each defaulting to an
    /// empty string; these longer names are ignored aliases.
    /// </summary>
    [JsonIgnore]
    public string BingMapsKey
    {
      get
      {
        return B;
      }
      set
      {
        B = value;
      }
    }
    public string B { get; set; } = "";

    [JsonIgnore]
    public string GoogleMapsKey
    {
      get
      {
        return G;
      }
      set
      {
        G = value;
      }
    }
    public string G { get; set; } = "";

    [JsonIgnore]
    public string AzureMapKey
    {
      get
      {
        return A;
      }
      set
      {
        A = value;
      }
    }
    public string A { get; set; } = "";



    public MapApiKeys() { }
  } // MapApiKeys



} // Protocol.Data
