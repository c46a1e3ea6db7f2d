/*
 * Describes package types. Each PackageType carries a list of Cutoff records, visible weight
 * bounds, a label, a formula text and a set of boolean switches named after rate and cutoff
 * options. All of these are serialized under short keys and read through readable [JsonIgnore]
 * aliases. The copy constructor builds a PackageType whose Cutoffs is its own list filled with the
 * source's elements. PackageTypeNames pairs an id with a name, and the two list classes only give
 * List<T> named types.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Protocol.Data
{
  // ----------------------------------------------------------------------------------------
  public class PackageType
  // ----------------------------------------------------------------------------------------
  {
    [JsonIgnore]
    public List<Cutoff> Cutoffs { get { return Cf; } set { Cf = value; } }
    /// <summary>
    /// Starts as an empty list, so the copy constructor can call AddRange on it without first
    /// creating one.
    /// </summary>
    public List<Cutoff> Cf { get; set; } = new List<Cutoff>();
    [JsonIgnore]
    public string Description { get { return D; } set { D = value; } }
    public string D { get; set; } = "";
    public bool Ht { get; set; } = false;
    [JsonIgnore]
    public bool HideOnTripEntry { get { return Ht; } set { Ht = value; } }
    /// <summary>
    /// Both visible weight bounds are decimals that default to 0.
    /// </summary>
    public decimal MaW { get; set; } = 0;
    [JsonIgnore]
    public decimal MaximumVisibleWeight { get { return MaW; } set { MaW = value; } }
    public decimal MiW { get; set; } = 0;
    [JsonIgnore]
    public decimal MinimumVisibleWeight { get { return MiW; } set { MiW = value; } }
    [JsonIgnore]
    public string Label { get { return L; } set { L = value; } }
    public string L { get; set; } = "";
    [JsonIgnore]
    public string Formula { get { return F; } set { F = value; } }
    public string F { get; set; } = "";
    /// <summary>
    /// Each switch from here down to Ce is its own boolean, false by default, and no member in this
    /// class ties one to another.
    /// </summary>
    public bool HxR { get; set; } = false;
    [JsonIgnore]
    public bool HoursXRate { get { return HxR; } set { HxR = value; } }
    public bool WxR { get; set; } = false;
    [JsonIgnore]
    public bool WeightXRate { get { return WxR; } set { WxR = value; } }
    public bool PxR { get; set; } = false;
    [JsonIgnore]
    public bool PiecesXRate { get { return PxR; } set { PxR = value; } }
    public bool DxR { get; set; } = false;
    [JsonIgnore]
    public bool DistanceXRate { get { return DxR; } set { DxR = value; } }
    public bool Er { get; set; } = false;
    [JsonIgnore]
    public bool ExcessRate { get { return Er; } set { Er = value; } }
    public bool Up { get; set; } = false;
    [JsonIgnore]
    public bool UsePiecesForCutoffs { get { return Up; } set { Up = value; } }
    public bool Cu { get; set; } = false;
    [JsonIgnore]
    public bool Cumulative { get { return Cu; } set { Cu = value; } }
    public bool Lc { get; set; } = false;
    [JsonIgnore]
    public bool LimitMaxToNexCutoff { get { return Lc; } set { Lc = value; } }
    public bool Se { get; set; } = false;
    [JsonIgnore]
    public bool SimpleEnabled { get { return Se; } set { Se = value; } }
    public bool Fe { get; set; } = false;
    [JsonIgnore]
    public bool FormulasEnabled { get { return Fe; } set { Fe = value; } }
    public bool Ce { get; set; } = false;
    [JsonIgnore]
    public bool CutoffsEnabled { get { return Ce; } set { Ce = value; } }
    /// <summary>
    /// SortOrder is a ushort, so it ranges from 0 to 65535 and cannot be negative.
    /// </summary>
    public ushort So { get; set; } = 0;
    [JsonIgnore]
    public ushort SortOrder { get { return So; } set { So = value; } }
    public bool De { get; set; } = false;
    [JsonIgnore]
    public bool Deleted { get { return De; } set { De = value; } }
    /// <summary>
    /// PackageTypeId defaults to 0, while PackageTypeNames.Id defaults to -1.
    /// </summary>
    public int Pi { get; set; } = 0;
    [JsonIgnore]
    public int PackageTypeId { get { return Pi; } set { Pi = value; } }

    public PackageType() { }

    /// <summary>
    /// Copies every field of p through the aliases, which write the same short properties. Cutoffs
    /// is not replaced: p's elements are appended to this object's own list, so adding or removing
    /// cutoffs later on either object leaves the other's list as it was.
    /// </summary>
    public PackageType( PackageType p )
    {
      PackageTypeId = p.PackageTypeId;
      Cutoffs.AddRange( p.Cutoffs );
      Description = p.Description;
      HideOnTripEntry = p.HideOnTripEntry;
      MaximumVisibleWeight = p.MaximumVisibleWeight;
      MinimumVisibleWeight = p.MinimumVisibleWeight;
      Label = p.Label;
      Formula = p.Formula;
      HoursXRate = p.HoursXRate;
      WeightXRate = p.WeightXRate;
      PiecesXRate = p.PiecesXRate;
      DistanceXRate = p.DistanceXRate;
      ExcessRate = p.ExcessRate;
      UsePiecesForCutoffs = p.UsePiecesForCutoffs;
      Cumulative = p.Cumulative;
      LimitMaxToNexCutoff = p.LimitMaxToNexCutoff;
      SimpleEnabled = p.SimpleEnabled;
      FormulasEnabled = p.FormulasEnabled;
      CutoffsEnabled = p.CutoffsEnabled;
      SortOrder = p.SortOrder;
      Deleted = p.Deleted;
    }

  }

  // ----------------------------------------------------------------------------------------
  public class PackageTypeList : List<PackageType>
  // ----------------------------------------------------------------------------------------
  {
  }

  // ----------------------------------------------------------------------------------------
  public class PackageTypeNames
  // ----------------------------------------------------------------------------------------
  {
    /// <summary>
    /// Id starts at -1 and Name at an empty string.
    /// </summary>
    public int I { get; set; } = -1;
    [JsonIgnore]
    public int Id { get { return I; } set { I = value; } }
    public string N { get; set; } = "";
    [JsonIgnore]
    public string Name { get { return N; } set { N = value; } }
  } // PackageTypeNames

  // ----------------------------------------------------------------------------------------
  public class PackageTypeNamesList : List<PackageTypeNames>
  // ----------------------------------------------------------------------------------------
  {
  }
} // Protocol.Data
