/*
 * Models trip status updates in three layers. TripUpdateStatusBase holds the program, device
 * flags, three status values, a driver and a list of trip ids. TripUpdateStatus adds a set of
 * broadcast target flags, and TripUpdateMessage adds an action, a board and a trip sort order. Bit
 * flags are stored as a single ushort enum value, with boolean [JsonIgnore] properties that test
 * or set one bit each. Each copy constructor calls its base copy constructor first, so a message
 * copy gets the base fields, then the broadcast flags, then its own fields.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Protocol.Data
{
  // we have a base class containing only that data necessary to update a list of trip statusses.
  // then, we have a derived class with additional variables that are used to determine how the trip
  // should be handled (Broadcast) by the TripUpdater.

  public class TripUpdateStatusBase
  {
    [JsonIgnore]
    public string Program { get { return P; } set { P = value; } }
    public string P { get; set; } = "";

    //----------------------------------------------------------------------------------------------------------------------
    [System.Flags]
    public enum DEVICE_STATUS : ushort 
    //----------------------------------------------------------------------------------------------------------------------
    {
      /// <summary>
      /// Flag values are powers of two so they combine, and 3 means both received by the device and
      /// read by the driver.
      /// </summary>
      UNSET = 0,
      RECEIVED_BY_DEVICE = 1,
      READ_BY_DRIVER = 2
    };

    [JsonIgnore]
    public DEVICE_STATUS DeviceStatus { get { return Ds; } set { Ds = value; } }
    public DEVICE_STATUS Ds { get; set; } = DEVICE_STATUS.UNSET;

    /// <summary>
    /// The getter masks one bit out of Ds. The setter ORs the bit in for true, or clears it with
    /// its complement for false, then assigns the result to Ds again. For example, Ds = 1
    /// (RECEIVED_BY_DEVICE) with ReadByDriver set to true gives 3, and setting ReceivedByDevice to
    /// false then gives 2.
    /// </summary>
    [JsonIgnore]
    public bool ReceivedByDevice { get { return ( Ds & DEVICE_STATUS.RECEIVED_BY_DEVICE ) != 0; } set { Ds = ( value ) ? Ds |= DEVICE_STATUS.RECEIVED_BY_DEVICE : Ds &= ~DEVICE_STATUS.RECEIVED_BY_DEVICE; } }
    [JsonIgnore]
    public bool ReadByDriver { get { return ( Ds & DEVICE_STATUS.READ_BY_DRIVER ) != 0; } set { Ds = ( value ) ? Ds |= DEVICE_STATUS.READ_BY_DRIVER : Ds &= ~DEVICE_STATUS.READ_BY_DRIVER; } }
    [JsonIgnore]
    public STATUS Status { get { return S; } set { S = value; } }
    public STATUS S { get; set; } = STATUS.UNSET;
    [JsonIgnore]
    public STATUS1 Status1 { get { return S1; } set { S1 = value; } }
    public STATUS1 S1 { get; set; } = STATUS1.UNSET;
    [JsonIgnore]
    public STATUS2 Status2 { get { return S2; } set { S2 = value; } }
    public STATUS2 S2 { get; set; } = STATUS2.UNSET;

    // When driver status changes we get all the driver's active trip statusses. 
    [JsonIgnore]
    public List<string> TripIdList { get { return Ti; } set { Ti = value; } }
    public List<string> Ti { get; set; } = new List<string>();

    [JsonIgnore]
    public string Driver { get { return D; } set { D = value; } }
    public string D { get; set; } = ""; // need either the driver or the board to properly handle the update status function call

    public TripUpdateStatusBase() { }
    public TripUpdateStatusBase( TripUpdateStatusBase b )
    {
      Program = b.Program;
      DeviceStatus = b.DeviceStatus;
      Status = b.Status;
      Status1 = b.Status1;
      Status2 = b.Status2;
      // Assigns the same List instance, so the copy and b share one trip id list and a change
      // through either shows in both.
      TripIdList = b.TripIdList;
      Driver = b.Driver;
    }
  }

  //----------------------------------------------------------------------------------------
  public class TripUpdateStatus : TripUpdateStatusBase
  //----------------------------------------------------------------------------------------
  {
    //----------------------------------------------------------------------------------------------------------------------
    [System.Flags]
    public enum BROADCAST : ushort
    //----------------------------------------------------------------------------------------------------------------------
    {
      NONE = 0,
      DRIVERS_BOARD = 1,
      DISPATCH_BOARD = 2,
      DRIVER = 4,
      SEARCH_TRIPS = 8,

      /// <summary>
      /// CLIENTS is 1 | 2 | 8 = 11, every target except DRIVER, and ALL is 1 | 2 | 4 | 8 = 15.
      /// </summary>
      CLIENTS = DRIVERS_BOARD | DISPATCH_BOARD | SEARCH_TRIPS,
      ALL = DRIVERS_BOARD | DISPATCH_BOARD | DRIVER | SEARCH_TRIPS
    };

    [JsonIgnore]
    public BROADCAST Broadcast { get { return B; } set { B = value; } }
    public BROADCAST B { get; set; } = BROADCAST.NONE;

    /// <summary>
    /// Works like ReceivedByDevice with one bit of B per property; for example, starting from NONE
    /// and setting this and BroadcastToDriver gives 1 | 4 = 5.
    /// </summary>
    [JsonIgnore]
    public bool BroadcastToDriversBoard { get { return ( B & BROADCAST.DRIVERS_BOARD ) != 0; } set { B = ( value ) ? B |= BROADCAST.DRIVERS_BOARD : B &= ~BROADCAST.DRIVERS_BOARD; } }
    [JsonIgnore]
    public bool BroadcastToDispatchBoard { get { return ( B & BROADCAST.DISPATCH_BOARD ) != 0; } set { B = ( value ) ? B |= BROADCAST.DISPATCH_BOARD : B &= ~BROADCAST.DISPATCH_BOARD; } }
    [JsonIgnore]
    public bool BroadcastToDriver { get { return ( B & BROADCAST.DRIVER ) != 0; } set { B = ( value ) ? B |= BROADCAST.DRIVER : B &= ~BROADCAST.DRIVER; } }
    [JsonIgnore]
    public bool BroadcastToSearchTrips { get { return ( B & BROADCAST.SEARCH_TRIPS ) != 0; } set { B = ( value ) ? B |= BROADCAST.SEARCH_TRIPS : B &= ~BROADCAST.SEARCH_TRIPS; } }

    public TripUpdateStatus() { }
    public TripUpdateStatus( TripUpdateStatus s ) : base( s ) 
    {
      Broadcast = s.Broadcast;
    }
  }

  //----------------------------------------------------------------------------------------
  public class TripUpdateMessage : TripUpdateStatus
  //----------------------------------------------------------------------------------------
  {
    //----------------------------------------------------------------------------------------------------------------------
    // These actions trip the processing of an update message
    //----------------------------------------------------------------------------------------------------------------------
    public enum ACTION
    {
      UPDATE_STATUS,
      UPDATE_TRIP
    }

    [JsonIgnore]
    public ACTION Action { get { return A; } set { A = value; } }
    /// <summary>
    /// A new message defaults to UPDATE_STATUS with an empty board and an empty sort order.
    /// </summary>
    public ACTION A { get; set; } = ACTION.UPDATE_STATUS;
    [JsonIgnore]
    public string Board { get { return Bo; } set { Bo = value; } }
    public string Bo { get; set; } = ""; // only updating the board does not include the driver

    // When an update board message is sent we update all the trips on that board with the contained status and sort order.
    [JsonIgnore]
    public List<string> TripSortOrder { get { return Ts; } set { Ts = value; } }
    public List<string> Ts { get; set; } = new List<string>();

    public TripUpdateMessage() { }
    public TripUpdateMessage( TripUpdateMessage t ) : base( t )
    {
      Action = t.Action;
      Board = t.Board;
    }
    /// <summary>
    /// Builds a message from an existing status: base(s) copies the base fields and broadcast flags
    /// from s, and only the action and board come from the arguments.
    /// </summary>
    public TripUpdateMessage( ACTION action, string board, TripUpdateStatus s ) : base( s )
    {
      Action = action;
      Board = board;
    }
  }
}
