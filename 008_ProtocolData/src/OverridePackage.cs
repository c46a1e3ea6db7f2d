/*
 * Pairs a from and a to package type id with an id, a company id, a company code and a sort index,
 * all serialized under short keys with readable ignored aliases, plus a named list type.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Protocol.Data
{
  //-----------------------------------------------------------------------------------------
  public class OverridePackage
  //-----------------------------------------------------------------------------------------
  {
    public int I { get; set; } = 0;
    [JsonIgnore]
    public int Id { get { return I; } set { I = value; } }
    /// <summary>
    /// CompanyId is a long while Id is an int, so the value under C may exceed the int range.
    /// </summary>
    public long C { get; set; } = 0;
    [JsonIgnore]
    public long CompanyId { get { return C; } set { C = value; } }
    public string Co { get; set; } = "";
    [JsonIgnore]
    public string CompanyCode { get { return Co; } set { Co = value; } }
    /// <summary>
    /// SortIndex is a short, limited to -32768 through 32767.
    /// </summary>
    public short S { get; set; } = 0;
    [JsonIgnore]
    public short SortIndex { get { return S; } set { S = value; } }
    public int F { get; set; } = 0;
    [JsonIgnore]
    public int FromPackageTypeId { get { return F; } set { F = value; } }
    public int T { get; set; } = 0;
    [JsonIgnore]
    public int ToPackageTypeId { get { return T; } set { T = value; } }
  } // OverridePackage

  //-----------------------------------------------------------------------------------------
  public class OverridePackageList : List<OverridePackage>
  //-----------------------------------------------------------------------------------------
  {
  } // OverridePackageList

} // Protocol.Data
