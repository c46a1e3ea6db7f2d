/*
 * Holds one trip's record as a JSON object with short keys. Each field is declared twice: a
 * readable property marked JsonIgnore that only forwards to a short-named auto-property.
 * Newtonsoft.Json therefore writes and reads only the short names (Pg, T, A and so on), while code
 * uses the long names, and both always see the same value. The broadcast and device flags live in
 * two enum fields, B and Ds, and each bool property over them sets or clears one bit. The copy
 * constructor rebuilds the record field by field, but some nested objects stay shared with the
 * source.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Protocol.Data
{
    /// <summary>
    /// The trip fields that are sent to and from the server when a trip is added or updated; Trip
    /// adds the signatures and the Ok flag. Status1 is the main status, Status2 and Status3 the flag
    /// sets that go with it. The call, ready, due, pickup and delivery times are null until known.
    /// </summary>
    public class TripUpdate
    {
        [JsonIgnore]
        public string Program { get => Pg; set => Pg = value; }
        /// <summary>
        /// Pg, not Program, is the key that appears in the JSON. Renaming a short property changes
        /// the wire format, while the JsonIgnore long name can be renamed without touching the
        /// JSON.
        /// </summary>
        public string Pg { get; set; } = "";
        [JsonIgnore]
        public string TripId { get => T; set => T = value; }
        /// <summary>
        /// Starts as an empty string rather than null, like every other string field here, so a
        /// freshly built update can be read without null checks.
        /// </summary>
        public string T { get; set; } = "";
        [JsonIgnore]
        public string AccountId { get => A; set => A = value; }
        public string A { get; set; } = "";
        [JsonIgnore]
        public STATUS Status1 { get => S1; set => S1 = value; }
        /// <summary>
        /// Together with S2, this maps to the single older code through ToIds1Status. LIMBO becomes
        /// DELETED only when S2 has WAS_DELETED; otherwise LIMBO falls to the default arm and
        /// yields UNDELIVERED if S2 has UNDELIVERED, else UNSET.
        /// </summary>
        public STATUS S1 { get; set; } = STATUS.UNSET;
        [JsonIgnore]
        public STATUS1 Status2 { get => S2; set => S2 = value; }
        /// <summary>
        /// StatusExtensions tests this value with bitwise &amp;, so it can hold several flags at
        /// once. For example, CLAIMED | UNDELIVERED is shown by AsString as "UNDELIVERED CLAIM",
        /// and any other mix shows as "UNKNOWN".
        /// </summary>
        public STATUS1 S2 { get; set; } = STATUS1.UNSET;
        [JsonIgnore]
        public STATUS2 Status3 { get => S3; set => S3 = value; }
        public STATUS2 S3 { get; set; } = STATUS2.UNSET;
        [JsonIgnore]
        public string Driver { get => Dr; set => Dr = value; }
        public string Dr { get; set; } = "";
        [JsonIgnore]
        public string DriverNotes { get => Drn; set => Drn = value; }
        public string Drn { get; set; } = "";
        [JsonIgnore]
        public string Board { get => Bo; set => Bo = value; }
        public string Bo { get; set; } = "";
        [JsonIgnore]
        public string CurrentZone { get => Cz; set => Cz = value; }
        public string Cz { get; set; } = "";
        [JsonIgnore]
        public string Reference { get => R; set => R = value; }
        public string R { get; set; } = "";
        [JsonIgnore]
        public bool IsQuote { get => Q; set => Q = value; }
        public bool Q { get; set; }
        [JsonIgnore]
        public DateTimeOffset? CallTime { get => Ct; set => Ct = value; }
        /// <summary>
        /// Nullable, unlike VerifiedTime and LastModified, which use DateTimeOffset.MinValue as
        /// their unset value. Check HasValue before reading this and the other nullable times.
        /// </summary>
        public DateTimeOffset? Ct { get; set; }
        [JsonIgnore]
        public string CallerName { get => Cn; set => Cn = value; }
        public string Cn { get; set; } = "";
        [JsonIgnore]
        public string CallerPhone { get => Cp; set => Cp = value; }
        public string Cp { get; set; } = "";
        [JsonIgnore]
        public string CallerEmail { get => Ce; set => Ce = value; }
        public string Ce { get; set; } = "";
        [JsonIgnore]
        public string CallTakerId { get => Ctk; set => Ctk = value; }
        public string Ctk { get; set; } = "";
        [JsonIgnore]
        public DateTimeOffset? ReadyTime { get => Rt; set => Rt = value; }
        public DateTimeOffset? Rt { get; set; }
        [JsonIgnore]
        public DateTimeOffset? DueTime { get => Dt; set => Dt = value; }
        public DateTimeOffset? Dt { get; set; }
        [JsonIgnore]
        public DateTimeOffset? PickupTime { get => Pt; set => Pt = value; }
        public DateTimeOffset? Pt { get; set; }
        [JsonIgnore]
        public DateTimeOffset? DeliveryTime { get => Dlt; set => Dlt = value; }
        public DateTimeOffset? Dlt { get; set; }
        [JsonIgnore]
        public DateTimeOffset VerifiedTime { get => Vt; set => Vt = value; }
        /// <summary>
        /// Not nullable, so an unverified trip reads as DateTimeOffset.MinValue. Any comparison
        /// against a real time treats it as the earliest possible moment.
        /// </summary>
        public DateTimeOffset Vt { get; set; } = DateTimeOffset.MinValue;
        [JsonIgnore]
        public string BillingCompanyName { get => Bcn; set => Bcn = value; }
        public string Bcn { get; set; } = "";
        [JsonIgnore]
        public string BillingNotes { get => Bn; set => Bn = value; }
        public string Bn { get; set; } = "";
        [JsonIgnore]
        public string BillingAddressPhone { get => Bap; set => Bap = value; }
        public string Bap { get; set; } = "";
        [JsonIgnore]
        public string BillingAddressNotes { get => Ban; set => Ban = value; }
        public string Ban { get; set; } = "";
        [JsonIgnore]
        public long PickupCompanyId { get => Pci; set => Pci = value; }
        /// <summary>
        /// A long that defaults to 0, so 0 is what an update carries when no pickup company id was
        /// set.
        /// </summary>
        public long Pci { get; set; }
        [JsonIgnore]
        public string PickupCompanyName { get => Pcn; set => Pcn = value; }
        public string Pcn { get; set; } = "";
        [JsonIgnore]
        public string PickupContact { get => Pco; set => Pco = value; }
        public string Pco { get; set; } = "";
        [JsonIgnore]
        public string PickupNotes { get => Pn; set => Pn = value; }
        public string Pn { get; set; } = "";
        [JsonIgnore]
        public string PickupZone { get => Pz; set => Pz = value; }
        public string Pz { get; set; } = "";
        [JsonIgnore]
        public string PickupAddressBarcode { get => Pab; set => Pab = value; }
        public string Pab { get; set; } = "";
        [JsonIgnore]
        public string PickupAddressSuite { get => Pas; set => Pas = value; }
        public string Pas { get; set; } = "";
        [JsonIgnore]
        public string PickupAddressAddressLine1 { get => Pa1; set => Pa1 = value; }
        public string Pa1 { get; set; } = "";
        [JsonIgnore]
        public string PickupAddressAddressLine2 { get => Pa2; set => Pa2 = value; }
        public string Pa2 { get; set; } = "";
        [JsonIgnore]
        public string PickupAddressCity { get => Pac; set => Pac = value; }
        public string Pac { get; set; } = "";
        [JsonIgnore]
        public string PickupAddressRegion { get => Par; set => Par = value; }
        public string Par { get; set; } = "";
        [JsonIgnore]
        public string PickupAddressPostalCode { get => Papc; set => Papc = value; }
        public string Papc { get; set; } = "";
        [JsonIgnore]
        public string PickupAddressCountry { get => Pacn; set => Pacn = value; }
        public string Pacn { get; set; } = "";
        [JsonIgnore]
        public string PickupAddressPhone { get => Paph; set => Paph = value; }
        public string Paph { get; set; } = "";
        [JsonIgnore]
        public string PickupAddressNotes { get => Pan; set => Pan = value; }
        public string Pan { get; set; } = "";
        [JsonIgnore]
        public decimal PickupAddressLatitude { get => Pla; set => Pla = value; }
        /// <summary>
        /// Stored as decimal, whereas DeviceTripUpdate carries its position as double, so moving a
        /// location between the two types needs an explicit cast.
        /// </summary>
        public decimal Pla { get; set; }
        [JsonIgnore]
        public decimal PickupAddressLongitude { get => Plo; set => Plo = value; }
        public decimal Plo { get; set; }
        [JsonIgnore]
        public long DeliveryCompanyId { get => Dci; set => Dci = value; }
        public long Dci { get; set; }
        [JsonIgnore]
        public string DeliveryCompanyName { get => Dcn; set => Dcn = value; }
        public string Dcn { get; set; } = "";
        [JsonIgnore]
        public string DeliveryContact { get => Dco; set => Dco = value; }
        public string Dco { get; set; } = "";
        [JsonIgnore]
        public string DeliveryNotes { get => Dn; set => Dn = value; }
        public string Dn { get; set; } = "";
        [JsonIgnore]
        public string DeliveryZone { get => Dz; set => Dz = value; }
        public string Dz { get; set; } = "";
        [JsonIgnore]
        public string DeliveryAddressBarcode { get => Dab; set => Dab = value; }
        public string Dab { get; set; } = "";
        [JsonIgnore]
        public string DeliveryAddressSuite { get => Das; set => Das = value; }
        public string Das { get; set; } = "";
        [JsonIgnore]
        public string DeliveryAddressAddressLine1 { get => Da1; set => Da1 = value; }
        public string Da1 { get; set; } = "";
        [JsonIgnore]
        public string DeliveryAddressAddressLine2 { get => Da2; set => Da2 = value; }
        public string Da2 { get; set; } = "";
        [JsonIgnore]
        public string DeliveryAddressCity { get => Dac; set => Dac = value; }
        public string Dac { get; set; } = "";
        [JsonIgnore]
        public string DeliveryAddressRegion { get => Dar; set => Dar = value; }
        public string Dar { get; set; } = "";
        [JsonIgnore]
        public string DeliveryAddressPostalCode { get => Dapc; set => Dapc = value; }
        public string Dapc { get; set; } = "";
        [JsonIgnore]
        public string DeliveryAddressCountry { get => Dacn; set => Dacn = value; }
        public string Dacn { get; set; } = "";
        [JsonIgnore]
        public string DeliveryAddressCountryCode { get => Dacc; set => Dacc = value; }
        /// <summary>
        /// Only the delivery side has a country code field; the pickup address carries just the
        /// country text in Pacn.
        /// </summary>
        public string Dacc { get; set; } = "";
        [JsonIgnore]
        public string DeliveryAddressPhone { get => Daph; set => Daph = value; }
        public string Daph { get; set; } = "";
        [JsonIgnore]
        public string DeliveryAddressNotes { get => Dan; set => Dan = value; }
        public string Dan { get; set; } = "";
        [JsonIgnore]
        public decimal DeliveryAddressLatitude { get => Dla; set => Dla = value; }
        public decimal Dla { get; set; }
        [JsonIgnore]
        public decimal DeliveryAddressLongitude { get => Dlo; set => Dlo = value; }
        public decimal Dlo { get; set; }
        [JsonIgnore]
        public string ServiceLevel { get => Sl; set => Sl = value; }
        public string Sl { get; set; } = "";
        [JsonIgnore]
        public string PackageType { get => Pty; set => Pty = value; }
        public string Pty { get; set; } = "";
        [JsonIgnore]
        public decimal Pieces { get => Pi; set => Pi = value; }
        public decimal Pi { get; set; }
        [JsonIgnore]
        public decimal Weight { get => W; set => W = value; }
        public decimal W { get; set; }
        [JsonIgnore]
        public decimal OriginalPieceCount { get => Opc; set => Opc = value; }
        /// <summary>
        /// Kept apart from Pi. Nothing in this class links the two counts, so changing Pieces
        /// leaves OriginalPieceCount as it was.
        /// </summary>
        public decimal Opc { get; set; }
        [JsonIgnore]
        public decimal Pallets { get => Pl; set => Pl = value; }
        public decimal Pl { get; set; }
        [JsonIgnore]
        public List<TripPackage> Packages { get => Pk; set => Pk = value; }
        /// <summary>
        /// Starts allocated, but JSON holding null for Pk can set it to null. The copy constructor
        /// calls Select on this list, which throws ArgumentNullException in that case.
        /// </summary>
        public List<TripPackage> Pk { get; set; } = new List<TripPackage>();
        [JsonIgnore]
        public List<TripCharge> TripCharges { get => Tc; set => Tc = value; }
        /// <summary>
        /// Same rule as Pk: the copy constructor passes this list to the List constructor, which
        /// throws ArgumentNullException if it is null.
        /// </summary>
        public List<TripCharge> Tc { get; set; } = new List<TripCharge>();
        [JsonIgnore]
        public decimal DeliveryAmount { get => Da; set => Da = value; }
        public decimal Da { get; set; }
        [JsonIgnore]
        public decimal TotalAmount { get => Ta; set => Ta = value; }
        /// <summary>
        /// Stored exactly as received or assigned. This class does not total the charges in Tc into
        /// this or any other amount.
        /// </summary>
        public decimal Ta { get; set; }
        [JsonIgnore]
        public decimal TotalFixedAmount { get => Tfa; set => Tfa = value; }
        public decimal Tfa { get; set; }
        [JsonIgnore]
        public decimal TotalTaxAmount { get => Tta; set => Tta = value; }
        public decimal Tta { get; set; }
        [JsonIgnore]
        public decimal TotalPayrollAmount { get => Tpa; set => Tpa = value; }
        public decimal Tpa { get; set; }
        [JsonIgnore]
        public string POP { get => Pop; set => Pop = value; }
        public string Pop { get; set; } = "";
        [JsonIgnore]
        public string POD { get => Pod; set => Pod = value; }
        public string Pod { get; set; } = "";
        [JsonIgnore]
        public string UndeliverableNotes { get => Un; set => Un = value; }
        public string Un { get; set; } = "";
        [JsonIgnore]
        public DateTimeOffset LastModified { get => Lm; set => Lm = value; }
        public DateTimeOffset Lm { get; set; } = DateTimeOffset.MinValue;
        /// <summary>
        /// Where the server sends the trip on after the update, and what the driver's device has
        /// reported; the flags are the same as in TripUpdateStatus.
        /// </summary>
        public TripUpdateStatus.BROADCAST B { get; set; } = TripUpdateStatus.BROADCAST.NONE;
        /// <summary>
        /// The getter tests one bit of B, and the setter ORs the bit in or masks it out, leaving
        /// the other flags as they were. For example, with B = DISPATCH_BOARD, setting this true
        /// gives DISPATCH_BOARD | DRIVERS_BOARD, and setting it false again returns B to
        /// DISPATCH_BOARD.
        /// </summary>
        [JsonIgnore]
        public bool BroadcastToDriverBoard { get { return ( B & TripUpdateStatus.BROADCAST.DRIVERS_BOARD ) != 0; } set { B = ( value ) ? B | TripUpdateStatus.BROADCAST.DRIVERS_BOARD : B & ~TripUpdateStatus.BROADCAST.DRIVERS_BOARD; } }
        /// <summary>
        /// Same bit pattern as BroadcastToDriverBoard, on the DISPATCH_BOARD flag only.
        /// </summary>
        [JsonIgnore]
        public bool BroadcastToDispatchBoard { get { return ( B & TripUpdateStatus.BROADCAST.DISPATCH_BOARD ) != 0; } set { B = ( value ) ? B | TripUpdateStatus.BROADCAST.DISPATCH_BOARD : B & ~TripUpdateStatus.BROADCAST.DISPATCH_BOARD; } }
        /// <summary>
        /// Same bit pattern, on the DRIVER flag only. It is independent of DRIVERS_BOARD, so a trip
        /// can be sent to the driver without appearing on the drivers' board.
        /// </summary>
        [JsonIgnore]
        public bool BroadcastToDriver { get { return ( B & TripUpdateStatus.BROADCAST.DRIVER ) != 0; } set { B = ( value ) ? B | TripUpdateStatus.BROADCAST.DRIVER : B & ~TripUpdateStatus.BROADCAST.DRIVER; } }
        /// <summary>
        /// Serialized as Ds, with no long-name twin. The two bool properties below are views over
        /// this one value.
        /// </summary>
        public TripUpdateStatusBase.DEVICE_STATUS Ds { get; set; } = TripUpdateStatusBase.DEVICE_STATUS.UNSET;
        /// <summary>
        /// Sets or clears only RECEIVED_BY_DEVICE in Ds, with the same OR and mask pattern as the
        /// broadcast flags.
        /// </summary>
        [JsonIgnore]
        public bool ReceivedByDevice { get { return ( Ds & TripUpdateStatusBase.DEVICE_STATUS.RECEIVED_BY_DEVICE ) != 0; } set { Ds = ( value ) ? Ds | TripUpdateStatusBase.DEVICE_STATUS.RECEIVED_BY_DEVICE : Ds & ~TripUpdateStatusBase.DEVICE_STATUS.RECEIVED_BY_DEVICE; } }
        /// <summary>
        /// Independent of ReceivedByDevice: setting this true does not also mark the trip as
        /// received, so callers set each flag they need.
        /// </summary>
        [JsonIgnore]
        public bool ReadByDriver { get { return ( Ds & TripUpdateStatusBase.DEVICE_STATUS.READ_BY_DRIVER ) != 0; } set { Ds = ( value ) ? Ds | TripUpdateStatusBase.DEVICE_STATUS.READ_BY_DRIVER : Ds & ~TripUpdateStatusBase.DEVICE_STATUS.READ_BY_DRIVER; } }

        /// <summary>
        /// Gives JSON deserialization a constructor to start from, leaving every field at its
        /// initializer before the short-named properties are filled in.
        /// </summary>
        public TripUpdate() { }

        /// <summary>
        /// Copies every field except LastModified, which the server sets on each update (Trip's copy
        /// constructor carries it over itself). Each package is copied with its own copy
        /// constructor; the charge list is a new list holding the same charges.
        /// </summary>
        public TripUpdate(TripUpdate t)
        {
            // Assigning through the long names is the same as assigning the short-named
            // properties, because each long name only forwards to its short twin.
            Program = t.Program;
            TripId = t.TripId;
            AccountId = t.AccountId;
            Status1 = t.Status1;
            Status2 = t.Status2;
            Status3 = t.Status3;
            Driver = t.Driver;
            DriverNotes = t.DriverNotes;
            Board = t.Board;
            CurrentZone = t.CurrentZone;
            Reference = t.Reference;
            IsQuote = t.IsQuote;
            // DateTimeOffset? is a value type, so the copy's times are independent of the source
            // and null stays null.
            CallTime = t.CallTime;
            CallerName = t.CallerName;
            CallerPhone = t.CallerPhone;
            CallerEmail = t.CallerEmail;
            CallTakerId = t.CallTakerId;
            ReadyTime = t.ReadyTime;
            DueTime = t.DueTime;
            PickupTime = t.PickupTime;
            DeliveryTime = t.DeliveryTime;
            // Copied as is, including DateTimeOffset.MinValue when the source was never verified.
            VerifiedTime = t.VerifiedTime;
            BillingCompanyName = t.BillingCompanyName;
            BillingNotes = t.BillingNotes;
            BillingAddressPhone = t.BillingAddressPhone;
            BillingAddressNotes = t.BillingAddressNotes;
            PickupCompanyId = t.PickupCompanyId;
            PickupCompanyName = t.PickupCompanyName;
            PickupContact = t.PickupContact;
            PickupNotes = t.PickupNotes;
            PickupZone = t.PickupZone;
            PickupAddressBarcode = t.PickupAddressBarcode;
            PickupAddressSuite = t.PickupAddressSuite;
            PickupAddressAddressLine1 = t.PickupAddressAddressLine1;
            PickupAddressAddressLine2 = t.PickupAddressAddressLine2;
            PickupAddressCity = t.PickupAddressCity;
            PickupAddressRegion = t.PickupAddressRegion;
            PickupAddressPostalCode = t.PickupAddressPostalCode;
            PickupAddressCountry = t.PickupAddressCountry;
            PickupAddressPhone = t.PickupAddressPhone;
            PickupAddressNotes = t.PickupAddressNotes;
            PickupAddressLatitude = t.PickupAddressLatitude;
            PickupAddressLongitude = t.PickupAddressLongitude;
            DeliveryCompanyId = t.DeliveryCompanyId;
            DeliveryCompanyName = t.DeliveryCompanyName;
            DeliveryContact = t.DeliveryContact;
            DeliveryNotes = t.DeliveryNotes;
            DeliveryZone = t.DeliveryZone;
            DeliveryAddressBarcode = t.DeliveryAddressBarcode;
            DeliveryAddressSuite = t.DeliveryAddressSuite;
            DeliveryAddressAddressLine1 = t.DeliveryAddressAddressLine1;
            DeliveryAddressAddressLine2 = t.DeliveryAddressAddressLine2;
            DeliveryAddressCity = t.DeliveryAddressCity;
            DeliveryAddressRegion = t.DeliveryAddressRegion;
            DeliveryAddressPostalCode = t.DeliveryAddressPostalCode;
            DeliveryAddressCountry = t.DeliveryAddressCountry;
            DeliveryAddressCountryCode = t.DeliveryAddressCountryCode;
            DeliveryAddressPhone = t.DeliveryAddressPhone;
            DeliveryAddressNotes = t.DeliveryAddressNotes;
            DeliveryAddressLatitude = t.DeliveryAddressLatitude;
            DeliveryAddressLongitude = t.DeliveryAddressLongitude;
            ServiceLevel = t.ServiceLevel;
            PackageType = t.PackageType;
            Pieces = t.Pieces;
            Weight = t.Weight;
            OriginalPieceCount = t.OriginalPieceCount;
            Pallets = t.Pallets;
            DeliveryAmount = t.DeliveryAmount;
            TotalAmount = t.TotalAmount;
            TotalFixedAmount = t.TotalFixedAmount;
            TotalTaxAmount = t.TotalTaxAmount;
            TotalPayrollAmount = t.TotalPayrollAmount;
            POP = t.POP;
            POD = t.POD;
            UndeliverableNotes = t.UndeliverableNotes;
            // Each package gets a new TripPackage, but that constructor assigns Items = p.Items.
            // The item list is therefore shared: adding an item to a copied package also adds it
            // to the source's package.
            Packages = t.Packages.Select(P => new TripPackage(P)).ToList();
            // A new list holding the same TripCharge objects. Adding or removing a charge affects
            // only the copy, but changing a charge's fields is seen by both.
            TripCharges = new List<TripCharge>(t.TripCharges);
            // Copies the raw enum value, so every broadcast flag carries over in one step,
            // including combinations that no single bool property exposes.
            B = t.B;
            // Once this line runs, the copy's LastModified still holds its initializer,
            // DateTimeOffset.MinValue.
            Ds = t.Ds;
        }
    }
}
