/*
 * Describes one preference setting. It holds an id, a one-byte data type code, a description, a
 * device preference string, enabled and ids-only flags, a display order, and separate value slots
 * for string, int, decimal and date-time values. The values are serialized under short keys and
 * read through readable [JsonIgnore] aliases. The copy constructor duplicates every field, and
 * Preferences gives a list of them a named type.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Protocol.Data
{
  // ----------------------------------------------------------------------------------------
  public class Preference
  // ----------------------------------------------------------------------------------------
  {
    /// <summary>
    /// Codes that Dt may hold, with Dt starting as BOOL (0); no member here checks that Dt is one
    /// of these seven values.
    /// </summary>
    public const byte BOOL = 0;
    public const byte STRING = 1;
    public const byte INT = 2;
    public const byte DECIMAL = 3;
    public const byte DATE_TIME = 4;
    public const byte LABEL = 5;
    public const byte BLOCK_TEXT = 6;

    public int I { get; set; } = 0;
    [JsonIgnore]
    public int Id { get { return I; } set { I = value; } }

    public byte Dt { get; set; } = BOOL;
    [JsonIgnore]
    public byte DataType { get { return Dt; } set { Dt = value; } }

    [JsonIgnore]
    public string Description { get { return De; } set { De = value; } }
    public string De { get; set; } = "";

    [JsonIgnore]
    public string DevicePreference { get { return Dp; } set { Dp = value; } }
    public string Dp { get; set; } = "";

    public bool Io { get; set; } = false;
    [JsonIgnore]
    public bool IdsOnly { get { return Io; } set { Io = value; } }

    public bool E { get; set; } = false;
    [JsonIgnore]
    public bool Enabled { get { return E; } set { E = value; } }

    public int Do { get; set; } = 0;
    [JsonIgnore]
    public int DisplayOrder { get { return Do; } set { Do = value; } }

    [JsonIgnore]
    public string StringValue { get { return Sv; } set { Sv = value; } }
    /// <summary>
    /// Each typed value has its own slot with its own default ("", 0, 0, DateTimeOffset.MinValue),
    /// and all of them are serialized whatever DataType says.
    /// </summary>
    public string Sv { get; set; } = "";

    public int Iv { get; set; } = 0;
    [JsonIgnore]
    public int IntValue { get { return Iv; } set { Iv = value; } }

    public decimal Dv { get; set; } = 0;
    [JsonIgnore]
    public decimal DecimalValue { get { return Dv; } set { Dv = value; } }

    [JsonIgnore]
    public DateTimeOffset DateTimeValue { get { return Tv; } set { Tv = value; } }
    public DateTimeOffset Tv { get; set; } = DateTimeOffset.MinValue;

    public Preference() { }

    /// <summary>
    /// Copies all eleven serialized values through their aliases.
    /// </summary>
    public Preference( Preference p )
    {
      Id = p.Id;
      DataType = p.DataType;
      Description = p.Description;
      DevicePreference = p.DevicePreference;
      IdsOnly = p.IdsOnly;
      Enabled = p.Enabled;
      DisplayOrder = p.DisplayOrder;
      StringValue = p.StringValue;
      IntValue = p.IntValue;
      DecimalValue = p.DecimalValue;
      DateTimeValue = p.DateTimeValue;
    }
  }

  // ----------------------------------------------------------------------------------------
  public class Preferences : List<Preference>
  // ----------------------------------------------------------------------------------------
  {
  }

}
