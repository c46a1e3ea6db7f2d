/*
 * Defines how a billable charge is configured and how one is applied to a trip. Charge holds an
 * identifier, label, account and display order, flags for where it shows and how tax, fuel
 * surcharge and payroll treat it, and the numbers and formula used to price it. TripCharge points
 * to a Charge by id and records the quantity, value and text for one trip, and Charges is a plain
 * list of Charge. Every value serializes under its short property name, with a long-named
 * JsonIgnore twin for code.
 */
namespace Protocol.Data
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class Charge
    {
        public bool D { get; set; }

        [JsonIgnore]
        public bool DeleteCharge { get { return D; } set { D = value; } }

        public string Ci { get; set; } = "";

        [JsonIgnore]
        public string ChargeId { get { return Ci; } set { Ci = value; } }

        public string L { get; set; } = "";

        [JsonIgnore]
        public string Label { get { return L; } set { L = value; } }

        public string Ai { get; set;  } = "";

        [JsonIgnore]
        public string AccountId { get { return Ai; } set { Ai = value; } }

        /// <summary>
        /// Relative order in which charges will be displayed.
        /// </summary>
        public short S { get; set; }

        [JsonIgnore]
        public short SortIndex { get { return S; } set { S = value; } }

        public bool It { get; set;  }

        [JsonIgnore]
        public bool IsText { get { return It; } set { It = value; } }

        public decimal V { get; set; }

        [JsonIgnore]
        public decimal Value { get { return V; } set { V = value; } }

        public string T { get; set;  } = "";

        [JsonIgnore]
        public string Text { get { return T; } set { T = value; } }

        public bool Ap { get; set; }

        [JsonIgnore]
        public bool AlwaysApplied { get { return Ap; } set { Ap = value; } }

        public short Ct { get; set; }

        [JsonIgnore]
        public short ChargeType { get { return Ct; } set { Ct = value; } }

        public short Dt { get; set; }

        [JsonIgnore]
        public short DisplayType { get { return Dt; } set { Dt = value; } }

        public bool Db { get; set; }

        [JsonIgnore]
        public bool DisplayOnWaybill { get { return Db; } set { Db = value; } }

        public bool Di { get; set; }

        [JsonIgnore]
        public bool DisplayOnInvoice { get { return Di; } set { Di = value; } }

        public bool De { get; set; }

        [JsonIgnore]
        public bool DisplayOnEntry { get { return De; } set { De = value; } }

        public bool Ds { get; set; }

        [JsonIgnore]
        public bool DisplayOnDriversScreen { get { return Ds; } set { Ds = value; } }

        /// <summary>
        /// A weight charge is calculated by dividing the weight by the value in this object.
        /// </summary>
        public bool Iw { get; set; }

        [JsonIgnore]
        public bool IsWeightCharge { get { return Iw; } set { Iw = value; } }

        /// <summary>
        /// A volume charge is calculated by dividing the volume by the value in this object.
        /// </summary>
        public bool Iv { get; set; }

        [JsonIgnore]
        public bool IsVolumeCharge { get { return Iv; } set { Iv = value; } }

        public bool Im { get; set; }

        [JsonIgnore]
        public bool IsMultiplier { get { return Im; } set { Im = value; } }

        /// <summary>
        /// Despite its key, Id is the IsDiscountable flag and not an identifier; the charge's
        /// identifier is Ci.
        /// </summary>
        public bool Id { get; set; }

        [JsonIgnore]
        public bool IsDiscountable { get { return Id; } set { Id = value; } }

        /// <summary>
        /// If is the wire key of IsFormula, and the Formula text itself is stored under F.
        /// </summary>
        public bool If { get; set; }

        [JsonIgnore]
        public bool IsFormula { get { return If; } set { If = value; } }

        public bool Ix { get; set; }

        [JsonIgnore]
        public bool IsTax { get { return Ix; } set { Ix = value; } }

        /// <summary>
        /// Mn and Mx are decimals that default to 0 when they are not supplied.
        /// </summary>
        public decimal Mn { get; set; }

        [JsonIgnore]
        public decimal Min { get { return Mn; } set { Mn = value; } }

        public decimal Mx { get; set;  }

        [JsonIgnore]
        public decimal Max { get { return Mx; } set { Mx = value; } }

        public string F { get; set; } = "";

        [JsonIgnore]
        public string Formula { get { return F; } set { F = value; } }

        public bool Ex { get; set;  }

        [JsonIgnore]
        public bool ExcludeFromTaxes { get { return Ex; } set { Ex = value; } }

        public bool Fc { get; set; }

        [JsonIgnore]
        public bool IsFuelSurcharge { get { return Fc; } set { Fc = value; } }

        public bool Es { get; set; }

        [JsonIgnore]
        public bool ExcludeFromFuelSurcharge { get { return Es; } set { Es = value; } }

        /// <summary>
        /// If set to TRUE, the current account will always be billed the value of this charge, regardless of any pricing scheme.
        /// </summary>
        public bool Io { get; set; }

        [JsonIgnore]
        public bool IsOverride { get { return Io; } set { Io = value; } }

        /// <summary>
        /// Op is a string holding the overridden package text, unlike the boolean Io beside it.
        /// </summary>
        public string Op { get; set; } = "";

        [JsonIgnore]
        public string OverridenPackage { get { return Op; } set { Op = value; } }

        public bool Ep { get; set; }

        [JsonIgnore]
        public bool ExcludeFromPayroll { get { return Ep; } set { Ep = value; } }
    }

    /// <summary>
    /// TripCharge has no label or flags of its own; the shared settings sit on the Charge whose
    /// ChargeId matches Ci.
    /// </summary>
    public class TripCharge
    {
        /// <summary>
        /// Reference to charge.
        /// </summary>
        public string Ci { get; set; } = "";

        [JsonIgnore]
        public string ChargeId { get { return Ci; } set { Ci = value; } }

        /// <summary>
        /// Q and V default to 0, so a TripCharge created without them records zero quantity and
        /// zero value.
        /// </summary>
        public decimal Q { get; set; }

        [JsonIgnore]
        public decimal Quantity { get { return Q; } set { Q = value; } }

        public decimal V { get; set; }

        [JsonIgnore]
        public decimal Value { get { return V; } set { V = value; } }

        public string T { get; set; } = "";

        [JsonIgnore]
        public string Text { get { return T; } set { T = value; } }
    }

    /// <summary>
    /// A plain List&lt;Charge&gt; with no ordering or de-duplication, so two entries may share a
    /// ChargeId.
    /// </summary>
    public class Charges : System.Collections.Generic.List<Charge>
    {
        public Charges()
        {
        }
    }
}
