/*
 * Holds account discounts and lists of them for JSON exchange. Here each short property comes
 * first, with an explicit zero default, and the long name after it is marked [JsonIgnore] and
 * reads and writes it. As a result the JSON keys are I, C, O, P, S, F, T and Ch.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Protocol.Data
{
  /// <summary>
  /// A discount of a company's account: the charge for a package type and service level between
  /// two zones (-1 for every zone). OverrideId is the kind of discount.
  /// </summary>
  //-----------------------------------------------------------------------------------------
  public class RedirectPackage
  //-----------------------------------------------------------------------------------------
  {
    public int I { get; set; } = 0;
    [JsonIgnore]
    public int Id { get { return I; } set { I = value; } }
    /// <summary>
    /// CompanyId is a long while every other id here is an int, so the C key can carry values
    /// beyond the 32-bit range.
    /// </summary>
    public long C { get; set; } = 0;
    [JsonIgnore]
    public long CompanyId { get { return C; } set { C = value; } }
    public int O { get; set; } = 0;
    [JsonIgnore]
    public int OverrideId { get { return O; } set { O = value; } }
    public int P { get; set; } = 0;
    [JsonIgnore]
    public int PackageTypeId { get { return P; } set { P = value; } }
    public int S { get; set; } = 0;
    [JsonIgnore]
    public int ServiceLevelId { get { return S; } set { S = value; } }
    public int F { get; set; } = 0;
    [JsonIgnore]
    public int FromZoneId { get { return F; } set { F = value; } }
    public int T { get; set; } = 0;
    [JsonIgnore]
    public int ToZoneId { get { return T; } set { T = value; } }
    /// <summary>
    /// The key is Ch because C already holds the company id. The charge is a decimal, so an amount
    /// such as 12.50 is kept exactly, without binary rounding.
    /// </summary>
    public decimal Ch { get; set; } = 0;
    [JsonIgnore]
    public decimal Charge { get { return Ch; } set { Ch = value; } }
  } // RedirectPackage

  //-----------------------------------------------------------------------------------------
  public class RedirectPackageList : List<RedirectPackage>
  //-----------------------------------------------------------------------------------------
  {
  } // RedirectPackageList

} // Protocol.Data
